using System.Windows.Forms;
namespace DeploymentWizard
{
    public class WindowsXP
    {
        #region XP Manifest Processing
        /// <summary>
        /// Looks to see if the XP manifest resource can be extracted, if so forces
        /// the buttons of the form and its child controls to the system style.
        /// </summary>
        public static void XPVisualize(Form oForm)
        {
            // Any exception ends the walk without a trace, so controls after the failing one keep
            // their current style.
            try
            {
                // Without the manifest, FlatStyle.System would not give the themed look, so the
                // form is left untouched.
                if (!CStartUp.ExtractEmbeddedXpManfestResource()) return;
                // Only types whose immediate base is ButtonBase are switched; a class derived from
                // Button is not.
                for (int i = 0; i < oForm.Controls.Count; i++)
                {

                    //Buttons are determined to not respect System, so force them if they exist
                    if (oForm.Controls[i].GetType().BaseType == typeof(ButtonBase))
                    {
                        ((ButtonBase)oForm.Controls[i]).FlatStyle = FlatStyle.System;
                    }
                    // Containers such as panels or group boxes hold their own buttons, so every
                    // child is walked to any depth.
                    RecursivelyFormatForWinXP(oForm.Controls[i]);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// This is the recursive control parser for the XP manifest theme.
        /// </summary>
        private static void RecursivelyFormatForWinXP(Control control)
        {
            // A failure inside a nested container stops only that container's walk; the caller
            // continues with its next control.
            try
            {
                for (int i = 0; i < control.Controls.Count; i++)
                {

                    //Buttons are determined to not respect System, so force them if they exist
                    if (control.Controls[i].GetType().BaseType == typeof(ButtonBase))
                    {
                        ((ButtonBase)control.Controls[i]).FlatStyle = FlatStyle.System;
                    }
                    if (control.Controls.Count > 0)
                    {
                        RecursivelyFormatForWinXP(control.Controls[i]);
                    }
                }
            }
            catch
            {

            }
        }

        #endregion
    }
}

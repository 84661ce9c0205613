using System;
using IWshRuntimeLibrary;
using System.IO;

namespace DeploymentWizard
{
    /// <summary>
    /// Places where a shortcut is made
    /// </summary>
    public enum EShortCutAt { DESKTOP, QUICK_LAUNCH, START_UP, PROGRAMS }
    /// <summary>
    /// Programs a shortcut points to
    /// </summary>
    public enum EShortCutFor { UPGRADE_ANGEL, WRENCH_ENT }

    /// <summary>
    /// Manages shortcuts
    /// </summary>
    public static class CShortCutManager
    {
         #region Private Methods

        /// <summary>
        /// Returns the application path to set to the target of shortcut.
        /// </summary>
        /// <param name="veShortCutFor">Specifies whether the shortcut is of UpgradeAngel or WrenchEnt</param>
        /// <returns>string: Desired full path</returns>
        private static string GetApplicationPath(EShortCutFor veShortCutFor)
        {
            // Upgrade Angel points at its own running executable. WrenchENT is assumed to sit in
            // the same startup folder.
            if (veShortCutFor == EShortCutFor.UPGRADE_ANGEL)
                return CConstants.IDS_APPLICATION_FULL_PATH;
            else
                return CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE;
        }

        /// <summary>
        /// Returns the name of the shortcut
        /// </summary>
        /// <param name="veShortCutFor">Specifies whether the shortcut is of Upgrade Angel or WrenchENT</param>
        /// <returns>string: Name of the shortcut</returns>
        private static string GetApplicationShortCutName(EShortCutFor veShortCutFor)
        {
            if (veShortCutFor == EShortCutFor.UPGRADE_ANGEL)
                return CConstants.IDS_UPGRADE_WIZARD + ".lnk";
            else
                return CConstants.IDS_WRENCH_ENT + ".lnk";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns path for desired shortcut equivalents folders.
        /// </summary>
        /// <param name="veShortCutAt">Location to create shortcut</param>
        /// <param name="vbCreate">Create the folder if not exists</param>
        /// <returns></returns>
        public static string GetShortCutFolder(EShortCutAt veShortCutAt, bool vbCreate)
        {
            object oPath = null;
            object oLocation = null;
            string sPath = "";
            try
            {
                WshShell oWshShell;
                switch (veShortCutAt)
                {
                    // Tries the all-users desktop through the Windows Script Host first. A null or
                    // blank answer is forced into the catch block, which falls back to the current
                    // user's desktop.
                    case EShortCutAt.DESKTOP:
                        try
                        {
                            oLocation = "AllUsersDesktop";
                            oWshShell = new WshShellClass();
                            if (oWshShell == null || (oPath = oWshShell.SpecialFolders.Item(ref oLocation)) == null)
                                throw new Exception();
                            sPath = oPath.ToString().Trim();
                            if (sPath.Trim() == string.Empty)
                                throw new Exception();
                        }
                        catch
                        {
                            sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        }
                        break;
                    // Any failure leaves sPath empty, and callers then build a link path without a
                    // folder.
                    case EShortCutAt.QUICK_LAUNCH:
                        try
                        {
                            sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Internet Explorer\\Quick Launch";
                        }
                        catch
                        {
                        }
                        break;
                    case EShortCutAt.START_UP:
                        try
                        {
                            sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                        }
                        catch
                        {
                        }
                        break;
                    // PROGRAMS and any other value land here. This is the only branch that adds a
                    // WrenchENT.NET subfolder and the only one that honours vbCreate.
                    default:
                        try
                        {
                            oLocation = "AllUsersPrograms";
                            oWshShell = new WshShellClass();
                            if (oWshShell == null || (oPath = oWshShell.SpecialFolders.Item(ref oLocation)) == null)
                                throw new Exception();
                            sPath = oPath.ToString().Trim();
                            if (sPath.Trim() == string.Empty)
                                throw new Exception();
                        }
                        catch
                        {
                            sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                        }
                        // Trailing backslashes are stripped first so the join leaves exactly one
                        // separator, e.g. "C:\\Programs\\" becomes "C:\\Programs\\WrenchENT.NET".
                        sPath = CStartUp.DeleteSlashesAtEnd(sPath) + "\\" + CConstants.IDS_WRENCH_ENT_REG_DISPLAY;
                        if (vbCreate && !Directory.Exists(sPath))
                            Directory.CreateDirectory(sPath);
                        break;
                }
                return sPath;
            }
            catch
            {
                // An empty result also covers a failure to create the folder.
                return "";
            }
        }

        /// <summary>
        /// Returns whether the short cut in the desired path exists or not.
        /// </summary>
        /// <param name="veShortCutAt">Specifies the location</param>
        /// <param name="veShortCutFor">Specifies whether it is for UpgradeAngel or WrenchENT</param>
        /// <param name="roLinkFileInfo">LNK file info object of the shortcut</param>
        /// <param name="vbCreate">Create shortcut folder if it doesn't exist</param>
        /// <returns>Bool: Shortcut exists or not</returns>
        public static bool ShortCutExists(EShortCutAt veShortCutAt, EShortCutFor veShortCutFor, ref FileInfo roLinkFileInfo, bool vbCreate)
        {
            // Always sets roLinkFileInfo to the full .lnk path when it succeeds, whether or not
            // the file exists.
            try
            {
                string sLNKFile;
                string sOut= GetApplicationShortCutName(veShortCutFor);
                sLNKFile= GetShortCutFolder(veShortCutAt, vbCreate);
                string sLinkPath;
                 DirectoryInfo oESOFolder =  new DirectoryInfo(sLNKFile);
				 // Only Name is taken from this FileInfo, so the bare shortcut name is joined onto
				 // the folder.
				 FileInfo oUpgradeWizardLNK = new FileInfo(sOut);

				 sLinkPath = oESOFolder.FullName + "\\" + oUpgradeWizardLNK.Name;
				 oUpgradeWizardLNK = new FileInfo(sLinkPath);
				roLinkFileInfo = oUpgradeWizardLNK;
                return oUpgradeWizardLNK.Exists;
            }
            catch
            {
                // On any error it reports that the shortcut does not exist and leaves
                // roLinkFileInfo unchanged.
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Creates or deletes shortcut at specified location
        /// </summary>
        /// <param name="veShortCutAt">Specifies the location to plcae the shortcut</param>
        /// <param name="veShortCutFor">Specifies whether the shortcut is of UpgradeAngel or WrenchENT</param>
        /// <param name="vbCreate">Specifies whether to create or delete shortcut</param>
        /// <returns>bool: Operation succeded or not</returns>
        public static bool ManageShortCut(EShortCutAt veShortCutAt, EShortCutFor veShortCutFor, bool vbCreate)
        {
            bool bFileExists;
            FileInfo oShortCutPath = null;
            try
            {
                // bFileExists is not used further on. Delete and create both run without it.
                bFileExists = ShortCutExists(veShortCutAt, veShortCutFor, ref oShortCutPath, vbCreate);
            }
            catch
            {
                return false;
            }
            // Deleting a shortcut that does not exist still returns true. If ShortCutExists
            // failed, oShortCutPath is still null and the delete returns false.
            if (!vbCreate)
            {
                try
                {
                    oShortCutPath.Delete();
                }
                catch
                {
                    return false;
                }
                return true;
            }
            else
            {
                try
                {
                    WshShell oWshShell = new WshShellClass();
                    if (oWshShell == null)
                        return false;
                    IWshShortcut oShortcut;
                    // CreateShortcut opens or creates the .lnk in memory, and Save writes it,
                    // overwriting any existing link of the same name.
                    oShortcut = (IWshShortcut)(oWshShell.CreateShortcut(oShortCutPath.FullName));
                    oShortcut.TargetPath = GetApplicationPath(veShortCutFor);
                    oShortcut.Save();
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        #endregion
    }
}

/*
 * Runs an install or uninstall from a borderless splash window and reports its progress there. On
 * Load, server and proxy settings come from the encrypted config XML or from an INI file, or are
 * taken as already prepared when the source is the selection form. The server is tested and its id
 * and name are resolved onto the shared Tools object, and for INSTALL the target folder may be
 * redirected. DoOperation then starts a worker thread on ThreadOperations, whose WindowRefresh
 * event feeds RefreshControls. RefreshControls marshals each update to the UI thread and, on
 * success, may install the .NET Framework 4, relaunch applications and arm timer1 to exit. The
 * caller must set enumOperation and eReadFromObject before the form loads, because Load reads
 * both.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Data;
using DataBaseManager.Dataset;
using System.IO;
using Microsoft.Win32;

namespace DeploymentWizard
{
	/// <summary>
	/// Splash window that also owns the worker thread. The cancel button, the timer and the log
	/// button all end the process through Application.Exit.
	/// </summary>
	public class frmSplash : System.Windows.Forms.Form
	{
        /// <summary>
        /// Operation passed to DoOperation at the end of Load; it must be assigned before the form
        /// is shown.
        /// </summary>
        public CConstants.EOperation enumOperation;
        /// <summary>
        /// Selects the settings source in Load. A value other than CONFIG_FILE, INIFILE or
        /// SELECTIONFORM leaves iRetValue at 0, so no operation starts.
        /// </summary>
        public CConstants.EReadFrom eReadFromObject;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Button btnViewLog;
		private Button btnCancel;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The initializer is replaced in the constructor by the caller's instance, and the same
		/// instance is handed on to ThreadOperations.
		/// </summary>
		public Tools oTools = new Tools();
		/// <summary>
		/// Set only when DoOperation kills the matching process running from the startup folder; a
		/// non-empty value makes RefreshControls start that executable again after success.
		/// </summary>
		private string sWINDFileName = string.Empty;
		private ThreadOperations oThread = null;
		/// <summary>
		/// Worker thread. btnCancel_Click and timer1_Tick raise CConstants.ABORT_OPERATION and Join
		/// it before exiting.
		/// </summary>
		private System.Threading.Thread Thrd = null;
   		/// <summary>
   		/// Its signature matches RefreshControls so that method can re-post itself through Invoke;
   		/// the arguments are positional, so only their order in the object array matters.
   		/// </summary>
   		public delegate void WindowRefresher(int iTotal,int iCurrent,int iStatus,string sFileName);

		public frmSplash(ref Tools rTools)
		{
			oTools = rTools; 
			InitializeComponent();

			// Replaces the designer's TransparencyKey with the ActiveCaption colour used as
			// pictureBox1's back colour, so pixels of that colour become see-through on the
			// borderless form.
			this.TransparencyKey = pictureBox1.BackColor;
		}

        /// <summary>
        /// INSTALL first stops running copies of the application, then runs DownloadFiles on a new
        /// thread; UNINSTALL runs Uninstall the same way; any other value does nothing. The handler
        /// is attached before Start so the worker's first progress event is not missed.
        /// </summary>
        public void DoOperation(CConstants.EOperation eOperation)
        {
            if (eOperation == CConstants.EOperation.INSTALL)
            {
                int iProcessCount = 0;
                //Kill 'WrenchENT' process if it is running
                try
                {

                    Process oProcess = null;
                    // A known process id from CStartUp means only that process is killed;
                    // otherwise every process named CConstants.IDS_WRENCH_ENT is killed. Any
                    // exception is swallowed and installation goes on.
                    if (CStartUp.iProcessID > 0)
                    {
                        oProcess = Process.GetProcessById(CStartUp.iProcessID);
                        if (oProcess != null)
                        {
                            oProcess.Kill();
                        }
                    }
                    else
                    {
                        Process[] aWRenchEntProcess = Process.GetProcessesByName(CConstants.IDS_WRENCH_ENT);
                        if (aWRenchEntProcess.Length > 0)
                        {
                            iProcessCount = 0;
                            for (iProcessCount = 0; iProcessCount < aWRenchEntProcess.Length; iProcessCount++)
                                aWRenchEntProcess[iProcessCount].Kill();
                        }
                    }
                }
                catch { }

                //Kill 'WIND' process if it is running
                try
                {
                    Process[] aWINDProcess = Process.GetProcessesByName("WIND");
                    if (aWINDProcess.Length > 0)
                    {
                        ProcessModule oMod = null;
                        // Only the first process with that name is examined. It is killed only
                        // when one of its modules is the executable at exactly
                        // Application.StartupPath, and the comparison is case-sensitive.
                        ProcessModuleCollection oProcessModules = aWINDProcess[0].Modules;
                        for (int i = 0; i < oProcessModules.Count; i++)
                        {
                            oMod = oProcessModules[i];
                            if (oMod.ModuleName == "WIND.exe" && oMod.FileName == Application.StartupPath + "\\WIND.exe")
                            {
                                // The path is stored before the kill so it can be restarted once
                                // installation finishes.
                                sWINDFileName = oMod.FileName;
                                aWINDProcess[0].Kill();
                                break;
                            }
                        }
                    }
                }
                catch { }

                oThread = new ThreadOperations(ref oTools);
                oThread.WindowRefresh += new ThreadOperations.CallRefreshWindow(this.RefreshControls);
                // The thread is created with the default IsBackground of false, so it keeps the
                // process alive until it ends or is joined.
                Thrd = new System.Threading.Thread(new System.Threading.ThreadStart(oThread.DownloadFiles));
                Thrd.Start();
            }
            else if (eOperation == CConstants.EOperation.UNINSTALL)
            {
                oThread = new ThreadOperations(ref oTools);
                oThread.WindowRefresh += new ThreadOperations.CallRefreshWindow(this.RefreshControls);
                Thrd = new System.Threading.Thread(new System.Threading.ThreadStart(oThread.Uninstall));
                Thrd.Start();
            }
        }

		
		/// <summary>
		/// Progress callback. Only iStatus decides what is shown: 0 for downloading, 1 for
		/// finished, -1 for failed, and any other value changes nothing.
		/// </summary>
		private void RefreshControls(int iCurrent,int iTotal,int iStatus,string sFileName)
		{
			string sErr = string.Empty;
			try
			{
                // On the worker thread InvokeRequired is true, and Invoke runs this method on the
                // UI thread and waits. The worker therefore stays blocked through everything
                // below, including the framework installer and any message box.
                if(lblCaption.InvokeRequired)
                {
                    frmSplash.WindowRefresher oRefresh = new frmSplash.WindowRefresher(this.RefreshControls);
                    lblCaption.Invoke(oRefresh,new object[]{iCurrent,iTotal,iStatus,sFileName});
                }
                else
                {
				    // Load also calls this method directly on the UI thread with status 0, so the
				    // caption changes before any network work starts.
				    if(iStatus == 0)
				    {
					    lblCaption.Text = "Downloading latest updates. Please wait...";
				    }
				    else if(iStatus == 1)
				    {
                        // Check whether .Net framework 4 is already installed in the system or not.
                        RegistryKey oKeyPresent = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4");

                        // If the v4 key is missing and the installer file is also absent, the
                        // failure is logged and View Log and Cancel are shown.
                        if (oKeyPresent == null) // .Net framework 4 is not present in the system
                        {
                            // Installer expected directly inside CConstants.IDS_STARTUP_PATH; Load
                            // may already have redirected that folder to the INI target path.
                            string sFramework4 = "en_.net_framework_4_full_x86_x64_508940.exe";
                            // Check whether .Net framework 4 installation file is present or not.
                            if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + sFramework4))
                            {
                                Process p = new Process();
                                lblCaption.Text = "Installing latest .Net framework.Please wait...";
                                lblCaption.Refresh();
                                this.Refresh();
                                // The extension is removed before the name is handed to cmd.exe,
                                // which runs in the startup folder and so finds the installer there
                                // first.
                                sFramework4 = Path.GetFileNameWithoutExtension(sFramework4);
                                p.StartInfo.FileName = "cmd.exe";
                                p.StartInfo.WorkingDirectory = CConstants.IDS_STARTUP_PATH;
                                // cmd /c runs the installer with /passive and ends when it
                                // returns, so cmd's exit code carries the installer's code.
                                p.StartInfo.Arguments = " /c " + sFramework4 + " /passive";
                                
                                // UseShellExecute must be false for the redirections and
                                // CreateNoWindow to be accepted by Process.Start.
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.CreateNoWindow = true;
                                p.StartInfo.LoadUserProfile = true;
                                p.StartInfo.RedirectStandardError = true;
                                p.StartInfo.RedirectStandardInput = true;
                                p.StartInfo.RedirectStandardOutput = true;
                                p.Start();
                                // Blocks the UI thread until the installer finishes; the caption
                                // was repainted beforehand so the user sees the installing message
                                // meanwhile.
                                p.WaitForExit();
                                int iExitCode = p.ExitCode;
                                p.Close();

                                // Only exit code 0 relaunches and arms the exit timer. Every other
                                // code, shown or not, sets sErr, and the block further down then
                                // logs it and shows the buttons.
                                if (iExitCode == 0)  // .Net frame work 4 installed successfully
                                {
                                    // Start to the Wrench Application
                                    lblCaption.Text = "Starting Wrench now...";
                                    lblCaption.Refresh();

                                    if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE))
                                    {
                                        if (Process.Start(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE) == null)
                                        {
                                            MessageBox.Show("Starting WrenchENT failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                    }
                                    if (sWINDFileName != string.Empty)
                                    {
                                        Process.Start(sWINDFileName);
                                    }
                                    timer1.Enabled = true;
                                }
                                else if (iExitCode == 1602)
                                {
                                    MessageBox.Show("The user canceled installation.Cannot proceed", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "The user canceled installation.Cannot proceed.";
                                }
                                else if (iExitCode == 1603)
                                {
                                    MessageBox.Show("A fatal error occurred during installation.Failed to install .Net framework 4 in your system.please run the en_.net_framework_4_full_x86_x64_508940.exe file manually from the wrench installation folder", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = " Fatal error during installation (this error is returned if any custom action fails within an MSI-based setup)";
                                }
                                else if (iExitCode == 1614)
                                {
                                    MessageBox.Show("A restart is required to complete the installation.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "A restart is required to complete the installation.";
                                }
                                else if (iExitCode == 3010 || iExitCode == 1641)
                                {
                                    MessageBox.Show("A restart is required to complete the installation.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "A restart is required to complete the installation";
                                }
                                else if (iExitCode == 5100)
                                {
                                    MessageBox.Show("The user's computer does not meet system requirements or the user running setup does not have administrative privileges", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "The user running setup does not have administrative privileges or A previous beta version is installed (the algorithm is similar to the one for the .NET Framework 2.0 described  here, but the product codes are stored in the file named setup.sdb instead of install.ini) or A later version of the .NET Framework is already installed or The OS that setup is being run on is not supported or The OS that setup is being run on does not have the minimum service pack installed";
                                }
                                else if (iExitCode == 5101)
                                {
                                    MessageBox.Show("Internal state failure.Failed to install .Net framework 4 in your system.please run the en_.net_framework_4_full_x86_x64_508940.exe file manually from the wrench installation folder", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "Internal state failure.";
                                }
                                else
                                {
                                    MessageBox.Show("Failed to install .Net framework 4 in your system.please run the en_.net_framework_4_full_x86_x64_508940.exe file manually from the wrench installation folder", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    sErr = "Failed to install .Net framework 4 in your system.please run the en_.net_framework_4_full_x86_x64_508940.exe file manually from the wrench installation folder";
                                }
                            }
                            else
                            {
                                // A missing installer shows no message box; the text only reaches
                                // the log, and the caption then points the user to View Log.
                                sErr = "Failed to install .Net framework 4 in your system. The file " + sFramework4 + " is missing from the wrench installation folder";
                            }
                            // Failure path: the text is saved to the update log inside the current
                            // startup path, and View Log and Cancel become visible. timer1 stays
                            // off, so the form waits for a click.
                            if ((sErr != string.Empty) && (sErr.Length > 0))
                            {
                                oTools.SaveToFile(sErr, CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG);
                                lblCaption.Text = "Downloading failed. Please try again. View log for details.";
                                lblCaption.Refresh();
                                this.Refresh();
                                btnViewLog.Visible = true;
                                btnCancel.Visible = true;
                            }
                        }
                        else// .Net framework 4 is present in the system
                        {
                            // Only the existence of the v4 key is checked, not any value under it.
                            oKeyPresent.Close();
                            // Start to the Wrench Application
                            lblCaption.Text = "Starting Wrench now...";
                            lblCaption.Refresh();

                            if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE))
                            {
                                if (Process.Start(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE) == null)
                                {
                                    MessageBox.Show("Starting WrenchENT failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }

                            if (sWINDFileName != string.Empty)
                            {
                                Process.Start(sWINDFileName);
                            }
                            // timer1 has a 1000 ms interval, so the process exits about one second
                            // after the relaunch.
                            timer1.Enabled = true;
                        }
				    }
				    else if(iStatus == -1)
				    {
					    // Same failure display as the framework path, but nothing is written to
					    // the log here.
					    lblCaption.Text = "Downloading failed. Please try again. View log for details.";
					    lblCaption.Refresh();
					    this.Refresh();
					    btnViewLog.Visible = true;
                        btnCancel.Visible = true;
				    }
                }
			}
			catch(Exception ex)
			{
				// Any failure while updating the UI is reported here and not passed back to the
				// worker's Invoke call.
				MessageBox.Show("Error while displaying the object details:\n" + ex.ToString(),oTools.ApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			}
			finally
			{
                sErr = null;
			}
		}
	
		/// <summary>
		/// Resolves the server and connection settings, stores the server id and name on oTools,
		/// and starts the operation only when iRetValue reaches 1. A thrown exception shows a
		/// message and exits the application, while the early returns leave the splash open with no
		/// operation running.
		/// </summary>
		private void frmSplash_Load(object sender, System.EventArgs e)
		{
			int iRetVal = 0,iRetValue = 0,iServerID = 0;
			string[] sSQLQuery = new string[1];
			string sURL = string.Empty;
			string sProxyURL = string.Empty,sProxyUserName = string.Empty,sProxyPassword = string.Empty,sTargetPath = string.Empty;
			string sErr = string.Empty;
            string sCommonPath = string.Empty;
			string sEncrypted_URL = string.Empty,sEncrypted_EXT_URL = string.Empty,sEncrypted_PROXYURL = string.Empty,sEncrypted_PROXY_USERNAME = string.Empty,sEncrypted_PROXY_PASSWORD = string.Empty;
			string sEncrypted_SERVER_ID = string.Empty,sEncrypted_SERVER_NAME = string.Empty;
			string sEXT_URL_DEC=string.Empty,sPROXYURL_DEC=string.Empty,sPROXY_USERNAME_DEC=string.Empty,sPROXY_PASSWORD_DEC=string.Empty;
			string sSERVER_ID_DEC=string.Empty,sSERVER_NAME_DEC=string.Empty;
			System.Data.DataSet oDS = null;
 			try
			{
				// Direct call on the UI thread with status 0; the text argument is not displayed.
				RefreshControls(0,999,0,"Checking for new updates...");
                if (eReadFromObject == CConstants.EReadFrom.CONFIG_FILE)
                {
                    sCommonPath = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;
                    // Each read or decrypt overwrites iRetVal, and the values are not examined.
                    // The connection test below is the first check on what was read.
                    iRetVal = Manager.ReadData("SERVER", "SERVER_URL", ref sEncrypted_URL, sCommonPath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PUBLIC_SERVER_URL", ref sEncrypted_EXT_URL, sCommonPath , ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_URL", ref sEncrypted_PROXYURL, sCommonPath , ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_USER_NAME", ref sEncrypted_PROXY_USERNAME, sCommonPath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_PASSWORD", ref sEncrypted_PROXY_PASSWORD, sCommonPath, ref sErr);

                    iRetVal = Manager.ReadData("AUTHENTICATION", "SERVER_ID", ref sEncrypted_SERVER_ID, sCommonPath, ref sErr);
                    iRetVal = Manager.ReadData("AUTHENTICATION", "SERVER_NAME", ref sEncrypted_SERVER_NAME, sCommonPath, ref sErr);

                    Cryptography.Decrypt_String(sEncrypted_URL, ref sURL, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_EXT_URL, ref sEXT_URL_DEC, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_PROXYURL, ref sPROXYURL_DEC, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_PROXY_USERNAME, ref sPROXY_USERNAME_DEC, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_PROXY_PASSWORD, ref sPROXY_PASSWORD_DEC, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_SERVER_ID, ref sSERVER_ID_DEC, ref sErr);
                    Cryptography.Decrypt_String(sEncrypted_SERVER_NAME, ref sSERVER_NAME_DEC, ref sErr);

                    // Decrypted strings may hold '\0' characters. Removing them keeps the URLs
                    // usable and lets int.TryParse read the server id.
                    sURL = sURL.Replace("\0", "");
                    sEXT_URL_DEC = sEXT_URL_DEC.Replace("\0", "");
                    sPROXYURL_DEC = sPROXYURL_DEC.Replace("\0", "");
                    sPROXY_USERNAME_DEC = sPROXY_USERNAME_DEC.Replace("\0", "");
                    sPROXY_PASSWORD_DEC = sPROXY_PASSWORD_DEC.Replace("\0", "");
                    sSERVER_ID_DEC = sSERVER_ID_DEC.Replace("\0", "");
                    sSERVER_NAME_DEC = sSERVER_NAME_DEC.Replace("\0", "");

                    oTools.PrintDiagResult("Before Test COnnection");
                    // A result other than 1 throws with sErr, which ends in the catch at the
                    // bottom: a message, then Application.Exit.
                    if (oTools.TestConnection(sURL, sEXT_URL_DEC, sPROXYURL_DEC, sPROXY_USERNAME_DEC, sPROXY_PASSWORD_DEC, ref sErr) == 1)
                    {
                        oTools.PrintDiagResult("Test Connection success");
                        // A missing or unparsable id leaves iServerID at 0, which triggers the
                        // database lookups below.
                        int.TryParse(sSERVER_ID_DEC, out iServerID);
                        oTools.ServerID = iServerID;
                        oTools.ServerName = sSERVER_NAME_DEC;

                        // Fallback order: first an enabled server row whose SERVER_URL equals the
                        // configured URL, then the row with SERVER_ID 1. If neither is found, Load
                        // returns and the operation never starts.
                        if (oTools.ServerID == 0)
                        {
                            try
                            {
                                // The URL goes through CompileSQL before it is placed in the query
                                // text. The leading "*," is part of the string handed to GetData.
                                sSQLQuery[0] = "*, SELECT SERVER_DESC,SERVER_ID FROM SERVER_MST WHERE DISABLED =0 AND SERVER_URL = '" + oTools.CompileSQL(sURL) + "'";
                                iRetVal = oTools.GetData(oTools.Native, sSQLQuery, ref oDS, ref sErr);
                                if (oDS != null && oDS.Tables.Count > 0 && oDS.Tables[0].Rows.Count > 0)
                                {
                                    oTools.ServerName = oDS.Tables[0].Rows[0]["SERVER_DESC"].ToString();
                                    int.TryParse(oDS.Tables[0].Rows[0]["SERVER_ID"].ToString(), out iServerID);
                                    oTools.ServerID = iServerID;
                                }
                            }
                            catch (System.Exception)
                            { }
                            if (oTools.ServerID == 0)
                            {
                                sSQLQuery[0] = "*, SELECT SERVER_DESC FROM SERVER_MST WHERE SERVER_ID = 1";
                                iRetVal = oTools.GetData(oTools.Native, sSQLQuery, ref oDS, ref sErr);
                                if (oDS != null && oDS.Tables.Count > 0 && oDS.Tables[0].Rows.Count > 0)
                                {
                                    oTools.ServerName = oDS.Tables[0].Rows[0]["SERVER_DESC"].ToString();
                                    oTools.ServerID = 1; //Default ID
                                }
                                else
                                {
                                    MessageBox.Show("Unable to download the files. Server name is invalid.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                            }
                        }

                        // Reached only after a successful connection test and a resolved server;
                        // this value gates DoOperation.
                        iRetValue = 1;
                    }
                    else
                    {
                        throw new Exception(sErr);
                    }
                    // copy public URL if available to config 
                    if (sURL != "" || sURL != string.Empty)
                    {
                        if (oTools.TestConnection(sURL, sPROXYURL_DEC, sPROXY_USERNAME_DEC, sPROXY_PASSWORD_DEC, ref sErr) == 1)
                        {
                            iRetVal = WritePublicServerURLToConfig(sURL, ref sErr);
                            if (iRetVal != 1)
                            {
                                MessageBox.Show("Error occured while writing public server URL to WRENCHCONFIG. ERROR: " + sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else // check for external URL
                        {
                            if (sEXT_URL_DEC != "" || sEXT_URL_DEC != string.Empty)
                            {
                                if (oTools.TestConnection(sEXT_URL_DEC, sPROXYURL_DEC, sPROXY_USERNAME_DEC, sPROXY_PASSWORD_DEC, ref sErr) == 1)
                                {
                                    iRetVal = WritePublicServerURLToConfig(sURL, ref sErr);
                                    if (iRetVal != 1)
                                    {
                                        MessageBox.Show("Error occured while writing public server URL to WRENCHCONFIG. ERROR: " + sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (eReadFromObject == CConstants.EReadFrom.INIFILE)
                {
                    // The INI supplies plain-text values, including the target install folder, so
                    // nothing is decrypted on this path.
                    iRetVal = GetProxyDetails(ref sURL, ref sEXT_URL_DEC, ref sProxyURL, ref sProxyUserName, ref sProxyPassword, ref sSERVER_NAME_DEC, ref sTargetPath, ref sErr);
                    if (iRetVal != 1)
                        throw new Exception(sErr);
                        
                    if (oTools.TestConnection(sURL, sEXT_URL_DEC, sProxyURL, sProxyUserName, sProxyPassword, ref sErr) == 1)
                    {
                        // Unlike the config path, the server is matched by its description. There
                        // is no fallback to id 1, so an unknown name ends Load with a warning.
                        sSQLQuery[0] = "*,SELECT SERVER_ID, SERVER_DESC FROM SERVER_MST WHERE SERVER_DESC ='" + oTools.CompileSQL(sSERVER_NAME_DEC) + "'";
                        iRetVal = oTools.GetData(oTools.Native, sSQLQuery, ref oDS, ref sErr);
                        if (oDS != null && oDS.Tables.Count > 0 && oDS.Tables[0].Rows.Count > 0)
                        {
                            oTools.ServerID = Convert.ToInt32(oDS.Tables[0].Rows[0]["SERVER_ID"].ToString());
                            oTools.ServerName = oDS.Tables[0].Rows[0]["SERVER_DESC"].ToString();
                        }
                        else
                        {

                            MessageBox.Show("Unable to download the files. Server name is invalid.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        // in 'install' operation we need to write server details to the WrenchConfig 
                        if (CStartUp.IsPathReadOnly(sTargetPath, true)) return;
                        // From here on every path built from IDS_STARTUP_PATH points into the
                        // target folder: the config XML, the update log, the framework installer
                        // and the relaunched executable, in this method and in RefreshControls and
                        // btnViewLog_Click.
                        CConstants.IDS_STARTUP_PATH = sTargetPath;
                        CConstants.IDS_APPLICATION_FULL_PATH = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe";
                        // Paths are compared after ToUpper and Trim. When the wizard runs from
                        // another folder, its executable is copied into the target. Any existing
                        // copy is deleted first because File.Copy without overwrite throws if the
                        // destination exists.
                        if (Application.StartupPath.ToUpper().Trim() != CConstants.IDS_STARTUP_PATH.ToUpper().Trim())
                        {
                            if (File.Exists(CConstants.IDS_APPLICATION_FULL_PATH))
                            {
                                File.Delete(CConstants.IDS_APPLICATION_FULL_PATH);
                            }

                            File.Copy(Application.StartupPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe", CConstants.IDS_APPLICATION_FULL_PATH);
                        }

                        // Values are re-encrypted in the same form the CONFIG_FILE branch
                        // decrypts, so a later run can read them back from the config XML.
                        iRetVal = Cryptography.Encrypt_String(sURL, ref sEncrypted_URL, ref sErr);
                        iRetVal = Cryptography.Encrypt_String(sProxyURL, ref sEncrypted_PROXYURL, ref sErr);
                        iRetVal = Cryptography.Encrypt_String(sProxyUserName, ref sEncrypted_PROXY_USERNAME, ref sErr);
                        iRetVal = Cryptography.Encrypt_String(sProxyPassword, ref sEncrypted_PROXY_PASSWORD, ref sErr);
                        iRetVal = Cryptography.Encrypt_String(oTools.ServerID.ToString(), ref sEncrypted_SERVER_ID, ref sErr);
                        iRetVal = Cryptography.Encrypt_String(sSERVER_NAME_DEC, ref sEncrypted_SERVER_NAME, ref sErr);

                        // write into Config file
                        sCommonPath = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;
                        iRetVal = Manager.WriteData("SERVER", "SERVER_URL", sEncrypted_URL, sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("SERVER", "PROXY_URL", sEncrypted_PROXYURL, sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("SERVER", "PROXY_USER_NAME", sEncrypted_PROXY_USERNAME, sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("SERVER", "PROXY_PASSWORD", sEncrypted_PROXY_PASSWORD, sCommonPath, ref sErr);

                        // Saved login data and debug settings are cleared to empty strings for the
                        // new installation.
                        iRetVal = Manager.WriteData("AUTHENTICATION", "REMEMBER_ME", "", sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "LOGIN_NAME", "", sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "PASSWORD", "", sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_ID", sEncrypted_SERVER_ID, sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_NAME", sEncrypted_SERVER_NAME, sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "DEBUG_MODE", "", sCommonPath, ref sErr);
                        iRetVal = Manager.WriteData("AUTHENTICATION", "DEBUG_STATUS", "", sCommonPath, ref sErr);                        

                        // Only the result of the last WriteData call reaches this test; earlier
                        // write results are overwritten.
                        if (iRetVal == 1)
                        {
                            iRetValue = 1;
                        }
                    }
                    else
                    {
                        throw new Exception(sErr);
                    }
                    // copy public URL if available to config
                    if (sURL != "" || sURL != string.Empty)
                    {
                        if (oTools.TestConnection(sURL, sProxyURL, sProxyUserName, sProxyPassword, ref sErr) == 1)
                        {
                            iRetVal = WritePublicServerURLToConfig(sURL, ref sErr);
                            if (iRetVal != 1)
                            {
                                MessageBox.Show("Error occured while writing public server URL to WRENCHCONFIG. ERROR: " + sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        } 
                    }
                }
                else if (eReadFromObject == CConstants.EReadFrom.SELECTIONFORM)
                {
                    // The selection form has already prepared the settings, so the operation
                    // starts directly.
                    iRetValue = 1;
                }
                if (iRetValue == 1)
                {
                    DoOperation(enumOperation);
                }
			}
			catch(Exception ex)
			{
				// Handles every exception thrown above, including a failed connection test or INI
				// read, and shuts the application down.
				MessageBox.Show("Error Occured: " + ex.Message,oTools.ApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				Application.Exit();
			}
		}

        /// <summary>
        /// Looks up the public URL stored for this server and writes it, encrypted, to
        /// PUBLIC_SERVER_URL. If no row matches, it uses server id 1. It returns 1 on success and
        /// -1 with sErr set when the encryption or the write fails or on an exception.
        /// </summary>
        private int WritePublicServerURLToConfig(string vsServerURL, ref string sErr)
        {
            int retVal = -1;
            string[] sQuery = new string[1];
            DataSet rsResultSet = new DataSet();
            string sEXT_Server_URL = string.Empty, sEncrypted = string.Empty, sCommonPath = string.Empty;
            try
            {
                // The given URL goes through CompileSQL before it is embedded. The result decides
                // which EXT_SERVER_URL is copied.
                sQuery[0] = "*,SELECT EXT_SERVER_URL FROM SERVER_MST WHERE SERVER_URL = '" + oTools.CompileSQL(vsServerURL) + "'";
                retVal = oTools.GetData(oTools.Native, sQuery, ref rsResultSet, ref sErr);
                // With no result set or no tables, nothing is written, yet the method still
                // reaches retVal = 1 and reports success.
                if (rsResultSet != null && rsResultSet.Tables.Count > 0)
                {
                    if (rsResultSet.Tables[0].Rows.Count > 0)
                        sEXT_Server_URL = rsResultSet.Tables[0].Rows[0]["EXT_SERVER_URL"].ToString();
                    else
                    {
                        // in case installer running for first time , get it from DB
                        sQuery[0] = "*,SELECT EXT_SERVER_URL FROM SERVER_MST WHERE SERVER_ID = '1'";
                        retVal = oTools.GetData(oTools.Native, sQuery, ref rsResultSet, ref sErr);
                        if (rsResultSet != null && rsResultSet.Tables.Count > 0 && rsResultSet.Tables[0].Rows.Count > 0)
                        {
                            sEXT_Server_URL = rsResultSet.Tables[0].Rows[0]["EXT_SERVER_URL"].ToString();
                        }

                    }
                    // If neither lookup returns a row, sEXT_Server_URL is still empty, and that
                    // empty value is encrypted and written.
                    retVal = Cryptography.Encrypt_String(sEXT_Server_URL, ref sEncrypted, ref sErr);
                    sCommonPath = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;
                    if (retVal == 1)
                        retVal = Manager.WriteData("SERVER", "PUBLIC_SERVER_URL", sEncrypted, sCommonPath, ref sErr);
                    // A failed encryption skips the write, and either failure returns -1 with sErr
                    // as set by the failing call.
                    if (retVal != 1)
                        return -1;
                }

                retVal = 1;
            }
            catch (System.Exception e)
            {
                sErr = e.Message;
                retVal = -1;
            }
            return (retVal);
        }
		
		/// <summary>
		/// Reads seven keys from Wrench.ini in Application.StartupPath, not in IDS_STARTUP_PATH,
		/// into the caller's ref strings. The individual read results are not checked, so 1 comes
		/// back unless an exception is thrown, in which case rsErr gets its message and -1 is
		/// returned.
		/// </summary>
		private int GetProxyDetails(ref string rsURL,ref string rsPublicURL,ref string rsProxyURL,ref string rsProxyUserName,ref string rsProxyPassword, ref string rsServerName,ref string rsTargetpath,ref string rsErr)
		{
			try
			{
                string sFileName = Application.StartupPath + "\\Wrench.ini";

                oTools.GetPrivateProfileString("INSTALLATION", "SERVERNAME", sFileName, ref rsServerName, ref rsErr);
                oTools.GetPrivateProfileString("INSTALLATION", "TARGET", sFileName, ref rsTargetpath, ref rsErr);
                oTools.GetPrivateProfileString("SERVER", "URL", sFileName, ref rsURL, ref rsErr);
                oTools.GetPrivateProfileString("SERVER", "PUBLIC_URL", sFileName , ref rsPublicURL, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXYURL", sFileName, ref rsProxyURL, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXY_LOGIN", sFileName, ref rsProxyUserName, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXY_PWD", sFileName, ref rsProxyPassword, ref rsErr);

				return 1;
			}
			catch(Exception e)
			{
				rsErr = e.Message;
				return -1;
			}
		}
		
		/// <summary>
		/// Visible only after a failure. If the worker is still running, the shared abort flag is
		/// raised and Join blocks until the thread ends; then the application exits. Exceptions are
		/// swallowed.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{    
            try
            {
                if (Thrd != null && Thrd.IsAlive)
                {
                    CConstants.ABORT_OPERATION = 1;
                    Thrd.Join();
                }
                Application.Exit();
            }
            catch { }
		}

		/// <summary>
		/// Opens the update log through its file association and then exits. If the log file does
		/// not exist, nothing happens.
		/// </summary>
		private void btnViewLog_Click(object sender, System.EventArgs e)
		{
            try
            {
                if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG))
                {
                    // The log is opened through its file association; the application exits
                    // whether or not a process handle is returned.
                    if (Process.Start(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG) == null)
                    {
                        MessageBox.Show(CConstants.IDS_WRENCH_ENT_REG_DISPLAY + " cannot be started...", oTools.ApplicationName, MessageBoxButtons.OK);
                        Application.Exit();
                    }
                    else
                    {
                        Application.Exit();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to start: " + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Application.Exit();
            }
		}

		/// <summary>
		/// Armed only after a successful relaunch in RefreshControls, so the first tick, one second
		/// later, ends the application. A still-running worker is asked to abort and joined first.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			try
			{
				if(Thrd != null && Thrd.IsAlive)
				{
					CConstants.ABORT_OPERATION = 1;
					Thrd.Join();
				}
				Application.Exit();
			}
			catch {}
		}

		/// <summary>
		/// The label is hidden on every paint, and its text is drawn straight onto the picture in
		/// the label's colour and font so it sits over the image. The offset turns form coordinates
		/// into picture-box coordinates: the label at (64,271) and the picture box at (0,0) draw at
		/// (64,271). New text shows when the picture box repaints, as after the this.Refresh()
		/// calls in RefreshControls.
		/// </summary>
		private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			lblCaption.Visible = false;
			// The label position is offset from the picture box, so the text lands where the label
			// sits.
			using (SolidBrush oBrush = new SolidBrush(lblCaption.ForeColor))
				e.Graphics.DrawString(lblCaption.Text,lblCaption.Font,oBrush,lblCaption.Left - pictureBox1.Left,lblCaption.Top - pictureBox1.Top);
		}

		#region - Disposing the Form -
		/// <summary>
		/// Disposes the designer container, which holds timer1, before the base form disposes its
		/// controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region - InitializeComponent -
		
		/// <summary>
		/// Designer layout. pictureBox1 fills the 501x335 form and is added last, so it sits at the
		/// back with the label, the 371x3 strip and the two buttons above it. Both buttons start
		/// hidden, and timer1 ticks every 1000 ms once enabled.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSplash));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.lblCaption = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.btnViewLog = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(501, 335);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.UseWaitCursor = true;
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(65, 288);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(371, 3);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox2.TabIndex = 2;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.UseWaitCursor = true;
			this.pictureBox2.WaitOnLoad = true;
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblCaption.ForeColor = System.Drawing.Color.White;
			this.lblCaption.Location = new System.Drawing.Point(64, 271);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(115, 13);
			this.lblCaption.TabIndex = 3;
			this.lblCaption.Text = "Waiting for connection";
			this.lblCaption.UseWaitCursor = true;
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// btnViewLog
			// 
			this.btnViewLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnViewLog.Location = new System.Drawing.Point(339, 303);
			this.btnViewLog.Name = "btnViewLog";
			this.btnViewLog.Size = new System.Drawing.Size(75, 23);
			this.btnViewLog.TabIndex = 71;
			this.btnViewLog.Text = "&View Log";
			this.btnViewLog.UseVisualStyleBackColor = true;
			this.btnViewLog.UseWaitCursor = true;
			this.btnViewLog.Visible = false;
			this.btnViewLog.Click += new System.EventHandler(this.btnViewLog_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(416, 303);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 72;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.UseWaitCursor = true;
			this.btnCancel.Visible = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmSplash
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.ClientSize = new System.Drawing.Size(501, 335);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnViewLog);
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmSplash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Welcome";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
			this.UseWaitCursor = true;
			this.Load += new System.EventHandler(this.frmSplash_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

    }
}

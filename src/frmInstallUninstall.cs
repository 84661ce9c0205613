/*
 * Runs one install or uninstall pass for this window. On load it collects server and proxy
 * settings, tests the connection, stores the server ID and name in oTools and starts a worker
 * thread. The settings come from the encrypted config XML, from Wrench.ini, or are used as already
 * set. The worker reports through the WindowRefresh event into RefreshControls, which moves to the
 * UI thread and turns each report into progress, icon and button changes. The button caption set
 * there later decides what btnStart_Click does. Cancel and closing set the shared ABORT_OPERATION
 * flag and wait for the worker to end.
 */
using System;
using System.Data;
using DataBaseManager.Dataset;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DeploymentWizard
{
    public partial class frmInstallUninstall : Form
    {
        /// <summary>
        /// Read by Load, DoOperation and RefreshControls, so the caller must set it before the form
        /// loads; only INSTALL and UNINSTALL start any work.
        /// </summary>
        public CConstants.EOperation enumOperation;
        /// <summary>
        /// Chooses where Load gets its connection settings; a value other than the three handled
        /// leaves iErr at 0, so no operation starts.
        /// </summary>
        public CConstants.EReadFrom eReadFromObject;

        /// <summary>
        /// The constructor replaces this instance with the caller's Tools. Load then writes
        /// ServerID and ServerName into it before DoOperation hands it to the worker.
        /// </summary>
        public Tools oTools = new Tools();
        /// <summary>
        /// Created anew by each DoOperation call; its WindowRefresh event is how the worker reaches
        /// RefreshControls.
        /// </summary>
        ThreadOperations oThread = null;
        /// <summary>
        /// The running worker. Cancel and FormClosing test IsAlive on it to decide whether to
        /// prompt and Join.
        /// </summary>
        System.Threading.Thread Thrd = null;

        /// <summary>
        /// Keeps the passed Tools rather than the field's own new instance.
        /// </summary>
        public frmInstallUninstall(ref Tools rTools)
        {
            oTools = rTools;
            InitializeComponent();
        }

        /// <summary>
        /// Lets RefreshControls queue itself onto the UI thread; its shape must match
        /// RefreshControls so BeginInvoke can call it.
        /// </summary>
        public delegate void WindowRefresher(int iTotal, int iCurrent, int iStatus,
            string sFileName);

        /// <summary>
        /// Each branch wires a new worker to RefreshControls before starting it, so the first
        /// progress report cannot be missed. An operation value other than INSTALL or UNINSTALL
        /// starts nothing.
        /// </summary>
        public void DoOperation(CConstants.EOperation eOperation)
        {
            if (eOperation == CConstants.EOperation.INSTALL)
            {
                oThread = new ThreadOperations(ref oTools);
                oThread.WindowRefresh += new ThreadOperations.CallRefreshWindow(RefreshControls);
                
                // A new Thread is a foreground thread by default, so the process stays alive until
                // DownloadFiles returns, even after Application.Exit.
                Thrd = new System.Threading.Thread(new System.Threading.ThreadStart(oThread.DownloadFiles));
                Thrd.Start();
            }
            else if (eOperation == CConstants.EOperation.UNINSTALL)
            {
                oThread = new ThreadOperations(ref oTools);
                oThread.WindowRefresh += new ThreadOperations.CallRefreshWindow(RefreshControls);

                Thrd = new System.Threading.Thread(new System.Threading.ThreadStart(oThread.Uninstall));
                Thrd.Start();
            }
        }

        /// <summary>
        /// Called by Load on the UI thread and by the worker on its own thread. Arguments come in
        /// as current index, total, status code and a caption text.
        /// </summary>
        private void RefreshControls(int iCurrent, int iTotal, int iStatus, string sFileName)
        {
            FileInfo oFileInfo = null;
            try
            {
                // The worker thread calls this method through the WindowRefresh event. Control
                // access is posted to the UI thread with BeginInvoke, so the worker does not wait
                // for the UI thread, which may be waiting for the worker to end.
                if ((lblDownLoad.InvokeRequired || lblFileCount.InvokeRequired))
                {
                    WindowRefresher oUpdater = new WindowRefresher(RefreshControls);
                    // The arguments are passed on in the same order they came in, current then
                    // total. WindowRefresher declares total first, but BeginInvoke binds them by
                    // position, so the values still land correctly.
                    lblDownLoad.BeginInvoke(oUpdater, new object[] { iCurrent, iTotal, iStatus, sFileName});
                }
                else
                {
                    // The pair 0 and 999 marks the "working" state rather than a progress step:
                    // refresh icon, cleared labels and, for installs, the server line. Load uses
                    // it before any work starts.
                    if (iCurrent == 0 && iTotal == 999)
                    {
                        lblIcon.Image = DeploymentWizard.Properties.Resources.Refresh;
                        
                        lblDownLoad.Text = "";
                        lblFileCount.Text = "";

                        if (enumOperation == CConstants.EOperation.INSTALL)
                        {
                            lblServer.Visible = true;
                            lblServer.Text = "Downloading from " + oTools.ServerName;
                            lblCaption.Text = sFileName;
                        }
                    }
                    else
                    {
                        // Turns the worker's zero-based index into a count done. Index 4 of 10
                        // shows as 5 of 10. This runs only on the UI-thread pass, so the value is
                        // raised once.
                        iCurrent++;

                        // Status 0 is a progress step. Status 1 is success and -1 is failure; any
                        // other nonzero status only clears the labels and sets the caption.
                        if (iStatus == 0)
                        {
                            // An index past the total is not applied, so the bar is never given a
                            // value above its maximum for that step.
                            if (iCurrent <= iTotal)
                                pbvProgress.Value = iCurrent;
                            pbvProgress.MaxValue = iTotal;
                            pbvProgress.MinValue = 0;
                        }
                        else
                        {
                            // Any nonzero status ends the run, so the download and server lines
                            // are cleared and the worker's text becomes the caption.
                            lblDownLoad.Text = "";
                            lblServer.Text = "";
                            lblCaption.Text = sFileName;
                            if (iStatus == 1)
                            {
                                lblIcon.Image = DeploymentWizard.Properties.Resources.Tick;
                                if (enumOperation == CConstants.EOperation.INSTALL)
                                {
                                    btnStart.Text = "&Start Wrench";
                                    chkStartUp.Visible = true;
                                    // The checkbox starts out matching whether a start-up shortcut
                                    // already exists. btnStart_Click then adds or removes the
                                    // shortcut to match the user's choice.
                                    if (CShortCutManager.ShortCutExists(EShortCutAt.START_UP, EShortCutFor.UPGRADE_ANGEL, ref oFileInfo, true))
                                    {
                                        chkStartUp.Checked = true;
                                    }
                                    else
                                        chkStartUp.Checked = false;
                                }
                                else
                                    btnStart.Text = "&Finish";

                                btnStart.Visible = true;
                            }
                            else if (iStatus == -1)
                            {
                                // On failure the button becomes View Log, which btnStart_Click
                                // opens with the system's default program.
                                lblIcon.Image = DeploymentWizard.Properties.Resources.Exclamation;
                                btnStart.Text = "&View Log";
                                btnStart.Visible = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are shown and kept here, so neither the UI pass nor the worker's call
                // sees an exception.
                MessageBox.Show("Error while displaying the object details:\n" + ex.ToString(), oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Only when iErr ends at 1 does the operation start. Early returns leave the form open
        /// with nothing running, and thrown errors end the application.
        /// </summary>
        private void frmInstallUninstall_Load(object sender, EventArgs e)
        {
            int iRetVal = 0;
            int iErr = 0;
            int iServerID = 0;
            string[] sSQl = new string[1];
            string sURL = string.Empty;
            string sPublicURL = string.Empty;
            string sFilePath = string.Empty;
            string sErr = string.Empty;
            string sProxyURL = string.Empty;
            string sProxyUserName = string.Empty;
            string sProxyPassword = string.Empty;
            string sServerID = string.Empty;

            string sCryptURL = string.Empty;
            string sCryptPublicURL = string.Empty;
            string sCryptProxyURL = string.Empty;
            string sCryptProxyName = string.Empty;
            string sCryptProxyPwd = string.Empty;
            string sCryptServerID = string.Empty;
            string sCryptServerName = string.Empty;
            string sConfigFile = string.Empty;

            string sPlainTextURL = string.Empty;
            string sPlainTextPublicURL = string.Empty;
            string sPlainTextProxyURL = string.Empty;
            string sPlainTextProxyName = string.Empty;
            string sPlainTextProxyPwd = string.Empty;
            string sPlainTextServerID = string.Empty;
            string sPlainTextServerName = string.Empty;

            string sServerName = string.Empty;
            DataSet oDataSet = null;

            try
            {
                // Sets the "working" display before the slower reads and connection test below.
                RefreshControls(0, 999, 0, "Checking for new updates...");

                if (eReadFromObject == CConstants.EReadFrom.CONFIG_FILE)
                {
                    // The config XML lives in the start-up folder. Each value in it is stored
                    // encrypted and is decrypted below.
                    sFilePath = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;

                    // The return codes of these reads are not checked; a failed read leaves its
                    // string empty and the gap shows up at the connection test.
                    iRetVal = Manager.ReadData("SERVER", "SERVER_URL", ref sURL, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PUBLIC_SERVER_URL", ref sPublicURL, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_URL", ref sProxyURL, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_USER_NAME", ref sProxyUserName, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("SERVER", "PROXY_PASSWORD", ref sProxyPassword, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("AUTHENTICATION", "SERVER_ID", ref sServerID, sFilePath, ref sErr);
                    iRetVal = Manager.ReadData("AUTHENTICATION", "SERVER_NAME", ref sServerName, sFilePath, ref sErr);

                    Cryptography.Decrypt_String(sURL, ref sPlainTextURL, ref sErr);
                    Cryptography.Decrypt_String(sPublicURL, ref sPlainTextPublicURL, ref sErr);
                    Cryptography.Decrypt_String(sProxyURL, ref sPlainTextProxyURL, ref sErr);
                    Cryptography.Decrypt_String(sProxyUserName, ref sPlainTextProxyName, ref sErr);
                    Cryptography.Decrypt_String(sProxyPassword, ref sPlainTextProxyPwd, ref sErr);
                    Cryptography.Decrypt_String(sServerID, ref sPlainTextServerID, ref sErr);
                    Cryptography.Decrypt_String(sServerName, ref sPlainTextServerName, ref sErr);
                    // Every NUL character is removed from the decrypted text, so the values reach
                    // TestConnection and int.TryParse without them.
                    sPlainTextURL = sPlainTextURL.Replace("\0", "");
                    sPlainTextPublicURL = sPlainTextPublicURL.Replace("\0", "");
                    sPlainTextProxyURL = sPlainTextProxyURL.Replace("\0", "");
                    sPlainTextProxyName = sPlainTextProxyName.Replace("\0", "");
                    sPlainTextProxyPwd = sPlainTextProxyPwd.Replace("\0", "");
                    sPlainTextServerID = sPlainTextServerID.Replace("\0", "");
                    sPlainTextServerName = sPlainTextServerName.Replace("\0", "");

                    oTools.PrintDiagResult("Before Test COnnection");
                    if (oTools.TestConnection(sPlainTextURL, sPlainTextPublicURL, sPlainTextProxyURL, sPlainTextProxyName, sPlainTextProxyPwd, ref sErr) == 1)
                    {
                        oTools.PrintDiagResult("Test Connection success");
                        // A server ID that fails to parse leaves iServerID at 0. For example "abc"
                        // gives 0, which takes the fallback lookup below.
                        int.TryParse(sPlainTextServerID, out iServerID);
                        oTools.ServerID = iServerID;
                        oTools.ServerName = sPlainTextServerName;
                        if (oTools.ServerID == 0)
                        {
                            // With no usable server ID, the description of server 1 is looked up
                            // and that server is used.
                            sSQl[0] = "*, SELECT SERVER_DESC FROM SERVER_MST WHERE SERVER_ID = 1";
                            iRetVal = oTools.GetData(oTools.Native, sSQl, ref oDataSet, ref sErr);
                            if (oDataSet != null && oDataSet.Tables.Count > 0 && oDataSet.Tables[0].Rows.Count > 0)
                            {
                                oTools.ServerName = oDataSet.Tables[0].Rows[0]["SERVER_DESC"].ToString();
                                oTools.ServerID = 1;
                            }
                            else
                            {
                                // The return leaves the form open with no worker running.
                                MessageBox.Show("Unable to download the files. Server name is invalid.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                        }
                        iErr = 1;
                    }
                    else
                    {
                        // The catch below shows this message and exits the application.
                        throw new Exception(sErr);
                    }
                }
                else if (eReadFromObject == CConstants.EReadFrom.INIFILE)
                {
                    // The INI values are plain text, unlike the config XML, so they go straight to
                    // TestConnection.
                    if (GetProxyDetails(ref sURL, ref sPublicURL, ref sProxyURL, ref sProxyUserName, ref sProxyPassword, ref sServerName, ref sFilePath, ref sErr) != 1)
                        throw new Exception(sErr);

                    if (oTools.TestConnection(sURL, sPublicURL, sProxyURL, sProxyUserName, sProxyPassword, ref sErr) == 1)
                    {
                        // Single quotes are doubled so the name stays one SQL string literal:
                        // North'East becomes 'North''East'. A null name is searched as empty.
                        sSQl[0] = "*,SELECT SERVER_ID, SERVER_DESC FROM SERVER_MST WHERE SERVER_DESC ='" + (sServerName ?? string.Empty).Replace("'", "''") + "'";
                        iRetVal = oTools.GetData(oTools.Native, sSQl, ref oDataSet, ref sErr);
                        if (oDataSet != null && oDataSet.Tables.Count > 0 && oDataSet.Tables[0].Rows.Count > 0)
                        {
                            // A non-numeric SERVER_ID makes Convert.ToInt32 throw, which reaches
                            // the catch and exits.
                            oTools.ServerID = Convert.ToInt32(oDataSet.Tables[0].Rows[0]["SERVER_ID"].ToString());
                            oTools.ServerName = oDataSet.Tables[0].Rows[0]["SERVER_DESC"].ToString();
                        }
                        else
                        {
                            MessageBox.Show("Unable to download the files. Server name is invalid.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        // A read-only target stops the setup here, before any file is copied or
                        // the config is written.
                        if (CStartUp.IsPathReadOnly(sFilePath, true))
                            return;
                        else
                        {
                            // From here on the INI's TARGET folder becomes the start-up path. The
                            // config written below and btnStart_Click then use that folder.
                            CConstants.IDS_STARTUP_PATH = sFilePath;
                            CConstants.IDS_APPLICATION_FULL_PATH = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe";

                            // The comparison ignores case and surrounding spaces. The wizard
                            // executable is copied only when it runs from another folder.
                            if (Application.StartupPath.ToUpper().Trim() != CConstants.IDS_STARTUP_PATH.ToUpper().Trim())
                            {
                                // File.Copy without the overwrite flag throws if the file exists,
                                // so an older copy is deleted first.
                                if (File.Exists(CConstants.IDS_APPLICATION_FULL_PATH))
                                {
                                    File.Delete(CConstants.IDS_APPLICATION_FULL_PATH);
                                }
                                File.Copy(Application.StartupPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe", CConstants.IDS_APPLICATION_FULL_PATH);
                            }

                            // Values are encrypted the way the CONFIG_FILE branch decrypts them,
                            // so a later run can read this config back. The server ID stored is
                            // the one found in the database, not one from the INI.
                            iRetVal = Cryptography.Encrypt_String(sURL, ref sCryptURL, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(sPublicURL, ref sCryptPublicURL, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(sProxyURL, ref sCryptProxyURL, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(sProxyUserName, ref sCryptProxyName, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(sProxyPassword, ref sCryptProxyPwd, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(oTools.ServerID.ToString(), ref sCryptServerID, ref sErr);
                            iRetVal = Cryptography.Encrypt_String(sServerName, ref sCryptServerName, ref sErr);
                            sConfigFile = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;
                            iRetVal = Manager.WriteData("SERVER", "SERVER_URL", sCryptURL, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("SERVER", "PUBLIC_SERVER_URL", sCryptPublicURL, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("SERVER", "PROXY_URL", sCryptProxyURL, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("SERVER", "PROXY_USER_NAME", sCryptProxyName, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("SERVER", "PROXY_PASSWORD", sCryptProxyPwd, sConfigFile, ref sErr);
                            // Saved login, password and debug entries are blanked so the new
                            // config starts without them.
                            iRetVal = Manager.WriteData("AUTHENTICATION", "REMEMBER_ME", "", sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "LOGIN_NAME", "", sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "PASSWORD", "", sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_ID", sCryptServerID, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_NAME", sCryptServerName, sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "DEBUG_MODE", "", sConfigFile, ref sErr);
                            iRetVal = Manager.WriteData("AUTHENTICATION", "DEBUG_STATUS", "", sConfigFile, ref sErr);

                            // iRetVal holds only the last WriteData result, so that write alone
                            // decides whether the operation starts.
                            if (iRetVal == 1)
                            {
                                iErr = 1;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(sErr);
                    }
                }
                else if (eReadFromObject == CConstants.EReadFrom.SELECTIONFORM)
                {
                    // No reading or connection test happens here; the operation starts with oTools
                    // as it was given.
                    iErr = 1;
                }

                if (iErr == 1)
                {
                    DoOperation(enumOperation);
                }
            }
            catch (Exception ex)
            {
                // Any thrown error during load, including a failed connection test, ends the
                // application after the message.
                MessageBox.Show("Error Occured: " + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
            }
        }

        /// <summary>
        /// Reads Wrench.ini beside the executable into the ref parameters. It returns 1 whenever no
        /// exception is thrown, even if some keys are missing, and -1 with the message otherwise.
        /// </summary>
        private int GetProxyDetails(ref string rsURL, ref string rsPublicURL, ref string rsProxyURL, ref string rsProxyUserName, ref string rsProxyPassword, ref string rsServerName, ref string rsTargetpath, ref string rsErr)
        {
            try
            {
                string sIniFilePath = Application.StartupPath + "\\Wrench.ini";
                oTools.GetPrivateProfileString("INSTALLATION", "SERVERNAME", sIniFilePath, ref rsServerName, ref rsErr);
                oTools.GetPrivateProfileString("INSTALLATION", "TARGET", sIniFilePath, ref rsTargetpath, ref rsErr);
                oTools.GetPrivateProfileString("SERVER", "URL", sIniFilePath, ref rsURL, ref rsErr);
                oTools.GetPrivateProfileString("SERVER", "PUBLIC_URL", sIniFilePath, ref rsPublicURL, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXYURL", sIniFilePath, ref rsProxyURL, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXY_LOGIN", sIniFilePath, ref rsProxyUserName, ref rsErr);
                oTools.GetPrivateProfileString("PROXY", "PROXY_PWD", sIniFilePath, ref rsProxyPassword, ref rsErr);
                return 1;
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                return -1;
            }
        }
        
        /// <summary>
        /// The action comes from the caption RefreshControls gave the button: Start Wrench, View
        /// Log, or anything else such as Finish.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            try
            {
                Process oProcess;
                if (btnStart.Text == "&Start Wrench")
                {
                    // If the executable is missing nothing happens and the form stays open.
                    if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE))
                    {
                        // Adds or removes the start-up shortcut to match the checkbox, whichever
                        // state it started in.
                        if (chkStartUp.Checked)
                        {
                            CShortCutManager.ManageShortCut(EShortCutAt.START_UP, EShortCutFor.UPGRADE_ANGEL, true); 
                        }
                        else 
                        {
                            CShortCutManager.ManageShortCut(EShortCutAt.START_UP, EShortCutFor.UPGRADE_ANGEL, false);
                        }

                        oProcess = Process.Start(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_WRENCH_ENT_EXE);
                        // Process.Start returns null when no new process is started; the
                        // application exits either way, after a message in that case.
                        if (oProcess == null)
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
                else if (btnStart.Text == "&View Log")
                {
                    // The log file is opened through its file association; if it is missing the
                    // form stays open.
                    if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG))
                    {
                        oProcess = Process.Start(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG);
                        if (oProcess == null)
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
                else
                {
                    // Finish, or any other caption, just exits.
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to start: " + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // The prompt and Join apply only while the worker is running; otherwise the
                // application exits at once.
                if (Thrd != null && Thrd.IsAlive)
                {
                    if (MessageBox.Show("Are you sure to cancel the current operation?", oTools.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        return;
                    // Setting this shared flag asks the worker to stop. Join then blocks the UI
                    // thread until it returns, so the worker must check the flag, and it must not
                    // need the UI thread to finish; its RefreshControls calls are only posted.
                    CConstants.ABORT_OPERATION = 1;
                    Thrd.Join();
                }
                // After the Join the thread is no longer alive, so the FormClosing raised by
                // Application.Exit does not prompt again.
                Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to close Upgrade Angel: " + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Closing while the worker runs asks for confirmation. Answering no cancels the close;
        /// answering yes sets the abort flag and waits for the worker.
        /// </summary>
        private void frmInstallUninstall_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (Thrd != null && Thrd.IsAlive)
                {
                    if (MessageBox.Show("Are you sure to cancel the current operation?", oTools.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        // Cancelling the close leaves both the form and the worker running.
                        e.Cancel = true;
                        return;
                    }
                    // The same abort-and-wait sequence as the Cancel button. Any exception is
                    // ignored so the close goes on.
                    CConstants.ABORT_OPERATION = 1;
                    Thrd.Join();
                }
            }
            catch
            {
            }
        }
    }
}

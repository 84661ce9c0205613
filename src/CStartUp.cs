/*
 * Starts the upgrade program and carries out its install and uninstall housekeeping. Main first
 * runs RunningInstanceCheck, which blocks a second copy, sets the shared CConstants paths and may
 * relaunch a temp-folder copy when the folder is read-only. An argument of "-U" opens the
 * uninstall form; otherwise InitialiseUpgrade takes connection details from an encrypted config
 * XML, an INI file or a form, and opens the install splash form once a connection is confirmed.
 * The other methods manage the Add/Remove Programs registry entry, write embedded resources to
 * disk, and create hidden batch files that delete the executable and interop DLL after this
 * process exits. They rely on the CConstants paths being set first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using DeploymentWizard.Properties;
using DataBaseManager.Dataset;
using System.Data;
using System.Security.Permissions;
using Microsoft.Win32;

namespace DeploymentWizard
{
    /// <summary>
    /// All state is static and shared across forms. The flags below decide which extracted files
    /// the cleanup batch deletes.
    /// </summary>
    public static class CStartUp
    {
        # region Attributes
        /// <summary>
        /// Startup Path.
        /// </summary>
        private static string sStartUpPath = string.Empty;

        /// <summary>
        /// Proxy Password.
        /// </summary>
        private static string sProxyPassword = string.Empty;
        /// <summary>
        /// Proxy User Name.
        /// </summary>
        private static string sProxyUserName = string.Empty;
        /// <summary>
        /// URL of Proxy. 
        /// </summary>
        private static string sProxyURL = string.Empty;
        /// <summary>
        /// Server URL
        /// </summary>
        private static string sServerURL = string.Empty;
        /// <summary>
        /// Configuration file path
        /// </summary>
        private static string sConfigurationPath = string.Empty;        
        /// <summary>
        /// Server Id
        /// </summary>
        private static string sServerID = string.Empty;
        /// <summary>
        /// Server Name.
        /// </summary>
        private static string sServerName = string.Empty;
        /// <summary>
        /// Error Message
        /// </summary>
        private static string sErr = string.Empty;

        /// <summary>
        /// Config xml created.
        /// </summary>
        private static bool bConfigXmlCreated = false;
        /// <summary>
        /// Tells whther the temp com dll is created
        /// </summary>
        private static bool bComDllCreated = false;
        /// <summary>
        /// Tells whether the manifest for the COM dll is created or not.
        /// </summary>
        private static bool bXpManifestCreated = false;
        
        /// <summary>
        /// Tells whether it is the first time that wrench is launching.
        /// </summary>
        private static bool bFirstTime = false;
        /// <summary>
        /// Tells whether client changed the running location or not.
        /// </summary>
        private static bool bChangedRunningLocation = false;

        /// <summary>
        /// Backs the UNINSTALL property.
        /// </summary>
        private static bool bUnInstall = false;
        
        /// <summary>
        /// Tools method for accessing Common Tasks
        /// </summary>
        public static Tools oTools;

        /// <summary>
        /// Process ID of UpgradeAngel Executable. 
        /// </summary>
        public static int iProcessID;
        
        # endregion

        #region Public Properties

        /// <summary>
        /// This property tells whether unIstall is in processing or not.
        /// </summary>
        public static bool UNINSTALL
        {
            get { return bUnInstall; }
            set { bUnInstall = value; }
        }

        /// <summary>
        /// Property tells whether the tool is launched for the First time or not.
        /// </summary>
        public static bool FirstTimeRunning
        {
            get { return bFirstTime; }
        }

        /// <summary>
        /// Property tells whether Running location changed or not.
        /// </summary>
        public static bool ChangeInRunningLocation
        {
            get { return bChangedRunningLocation; }
        }

        /// <summary>
         /// Finds a short path for a given long path
        /// </summary>
        /// <param name="lpszLongPath">Long path</param>
        /// <param name="lpszShortPath">short path for the corresponding long path</param>
        /// <param name="cchBuffer">Size of the short path buffer</param>
        /// <returns>int: Length of the short path</returns>
        [DllImport("kernel32.Dll")]
        private static extern int GetShortPathName(string lpszLongPath, System.Text.StringBuilder lpszShortPath, int cchBuffer);

        /// <summary>
        /// Reads and sets whether the Config file is created by client launching or not.
        /// </summary>
        public static bool IsConfigXmlCreated
        {
            // When true, DeleteCOMDLLifNotInProperPlace deletes the config XML from the running
            // folder before it writes its cleanup batch.
            get { return bConfigXmlCreated; }
            set { bConfigXmlCreated = value; }
        }

        /// <summary>
        /// Reads and sets whether the Com DLL is copied to startup folder.
        /// </summary>
        public static bool IsComDllCreated
        {
            // ExtractEmbeddedCOMDLLResource sets this only when it writes the DLL itself. A DLL
            // that already existed stays false, so the cleanup batch leaves it in place.
            get { return bComDllCreated; }
            set { bComDllCreated = value; }
        }

        /// <summary>
        /// Reads and sets whether the XP manifest and Com dll manifest are correctly copied to startup location after Launching.
        /// </summary>
        public static bool IsXpManifestCreated
        {
            // ExtractEmbeddedXpManfestResource sets this only after it has written the manifest
            // file.
            get { return bXpManifestCreated; }
            set { bXpManifestCreated = value; }
        }

        #endregion

        #region MAIN
      
        /// <summary>
        /// UpgradeAngel startup code
        /// </summary>
        /// <param name="vsArgs">Command line arguments</param>
        [STAThread]
        public static void Main(string[] vsArgs)
        {
            // Must be created before RunningInstanceCheck, because that method's message boxes
            // read oTools.ApplicationName.
            oTools = new Tools();
            // This local hides the static field of the same name, which is why the field is
            // written through the class name below.
            int iProcessID = 0;
            // False means another instance is running, a temp-folder copy has been started
            // instead, or the check failed. In each case this process just ends.
            if (!RunningInstanceCheck())
                return;
            // The match ignores case and surrounding spaces, so " -u " selects uninstall.
            // CreateRegistryKeys writes this same flag into the UninstallString, so Add/Remove
            // Programs arrives here.
            if (vsArgs.Length == 1 && vsArgs[0].Trim().ToUpper() == "-U")
            {
                frmInstallUninstall frmInstall = new frmInstallUninstall(ref oTools);
                WindowsXP.XPVisualize(frmInstall);
                // The operation must be set before ShowDialog so the form runs in uninstall mode.
                frmInstall.enumOperation = CConstants.EOperation.UNINSTALL;
                frmInstall.ShowDialog();

                return;
            }
            else if (vsArgs.Length == 1)
            {
                // Any other single argument is read as a process ID. "1234" stores 1234, while a
                // non-numeric or non-positive value leaves the field at 0.
                int.TryParse(vsArgs[0].Trim(), out iProcessID);
                if(iProcessID>0)
                {
                    CStartUp.iProcessID = iProcessID;
                }
            }

            // This is reached with no arguments or with one argument that is not "-U".
            InitialiseUpgrade();
        }
        private static void InitialiseUpgrade()
        {
            try
            {
                int iStat = 0;
                // The executable's folder is where the config XML and the INI file are looked for.
                sStartUpPath = Application.StartupPath;
                string sPubServerURL = string.Empty;
                string TempIntServerURl = string.Empty;
                string TempPubServerURL = string.Empty;
                string TempPropProxyURL = string.Empty;
                string TempPropProxyUserName = string.Empty;
                string TempPropProxyPassword = string.Empty;
                // Starts at 1 (connected). Only the form branches can change it to a failure
                // value.
                int iConnectionStatus = 1;
                oTools.DiagStart();
                CConstants.EReadFrom eActConnectionDetails = CConstants.EReadFrom.CONFIG_FILE;
                // Connection details come from the first source found: the config XML in the
                // startup folder, then Wrench.ini, then the selection form.
                if (File.Exists(sStartUpPath + "\\" + CConstants.IDS_CONFIG_XML))
                {
                    // Resets the shared paths to the folder that holds the config file, overriding
                    // anything RunningInstanceCheck set.
                    CConstants.IDS_STARTUP_PATH = sStartUpPath;
                    CConstants.IDS_APPLICATION_FULL_PATH = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe";

                    oTools.PrintDiagResult("Config File");
                    sConfigurationPath = sStartUpPath + "\\" + CConstants.IDS_CONFIG_XML;
                    // Each value is stored encrypted in the file and read into a static field.
                    // Values in the SERVER section are needed for the connection test, and those
                    // in AUTHENTICATION are decrypted alongside them.
                    iStat = Manager.ReadData("SERVER", "SERVER_URL", ref sServerURL, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("SERVER", "PUBLIC_SERVER_URL", ref sPubServerURL, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("SERVER", "PROXY_URL", ref sProxyURL, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("SERVER", "PROXY_USER_NAME", ref sProxyUserName, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("SERVER", "PROXY_PASSWORD", ref sProxyPassword, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("AUTHENTICATION", "SERVER_ID", ref sServerID, sConfigurationPath, ref sErr);
                    iStat = Manager.ReadData("AUTHENTICATION", "SERVER_NAME", ref sServerName, sConfigurationPath, ref sErr);
                    TempIntServerURl = "";
                    TempPubServerURL = "";
                    TempPropProxyURL = "";
                    TempPropProxyUserName = "";
                    TempPropProxyPassword = "";
                    string TempServerID = "";
                    string TempServerName = "";
                    // Decrypted text goes into local strings, so the static fields keep the
                    // encrypted form.
                    iStat = Cryptography.Decrypt_String(sServerURL, ref TempIntServerURl, ref sErr);
                    iStat = Cryptography.Decrypt_String(sPubServerURL, ref TempPubServerURL, ref sErr);
                    iStat = Cryptography.Decrypt_String(sProxyURL, ref TempPropProxyURL, ref sErr);
                    iStat = Cryptography.Decrypt_String(sProxyUserName, ref TempPropProxyUserName, ref sErr);
                    iStat = Cryptography.Decrypt_String(sProxyPassword, ref TempPropProxyPassword, ref sErr);
                    iStat = Cryptography.Decrypt_String(sServerID, ref TempServerID, ref sErr);
                    iStat = Cryptography.Decrypt_String(sServerName, ref TempServerName, ref sErr);

                    // Removes NUL characters left in the decrypted output. For example, "abc\0\0"
                    // becomes "abc" before the value is used for the connection.
                    TempIntServerURl = TempIntServerURl.Replace("\0", "");
                    TempPubServerURL = TempPubServerURL.Replace("\0", "");
                    TempPropProxyURL = TempPropProxyURL.Replace("\0", "");
                    TempPropProxyUserName = TempPropProxyUserName.Replace("\0", "");
                    TempPropProxyPassword = TempPropProxyPassword.Replace("\0", "");
                    TempServerID = TempServerID.Replace("\0", "");
                    TempServerName = TempServerName.Replace("\0", "");
                    oTools.PrintDiagResult("Before Test COnnection");
                    // A result of 1 means the stored settings work and no form is shown. On any
                    // other result, the form below is prefilled with the decrypted values so the
                    // user can correct them.
                    if (oTools.TestConnection(TempIntServerURl, TempPubServerURL, TempPropProxyURL, TempPropProxyUserName, TempPropProxyPassword, ref sErr) == 1)
                    {
                        eActConnectionDetails = CConstants.EReadFrom.CONFIG_FILE;
                        iConnectionStatus = 1;
                    }
                    else
                    {
                        frmUpgradeAngel frmUpgrade = new frmUpgradeAngel();
                        frmUpgrade.ObjectTools = oTools;
                        frmUpgrade.sIntServerURL = TempIntServerURl;
                        frmUpgrade.sPubServerURL = TempPubServerURL;
                        frmUpgrade.sPropProxyURL = TempPropProxyURL;
                        frmUpgrade.sPropProxyUserName = TempPropProxyUserName;
                        frmUpgrade.sPropProxyPassword = TempPropProxyPassword;
                        frmUpgrade.ShowDialog();
                        // The form may hand back a different Tools object along with its
                        // connection status, so both are read back after it closes.
                        oTools = frmUpgrade.ObjectTools;
                        iConnectionStatus = frmUpgrade.iConnectionStatus;
                        // Marks that the working details came from the form and not from the file.
                        eActConnectionDetails = CConstants.EReadFrom.SELECTIONFORM;
                    }
                }
                else if (File.Exists(sStartUpPath + "\\Wrench.ini"))
                {
                    oTools.PrintDiagResult("Ini File");
                    eActConnectionDetails = CConstants.EReadFrom.INIFILE;
                    iConnectionStatus = 1;
                }
                else
                {
                    // With neither file present, the form opens empty and the user must enter
                    // every detail.
                    oTools.PrintDiagResult("From Form");
                    frmUpgradeAngel frmUpgrade = new frmUpgradeAngel();
                    frmUpgrade.ObjectTools = oTools;
                    frmUpgrade.ShowDialog();
                    oTools = frmUpgrade.ObjectTools;
                    iConnectionStatus = frmUpgrade.iConnectionStatus;
                    eActConnectionDetails = CConstants.EReadFrom.SELECTIONFORM;
                }
                // Only a status of 1 starts the install. The splash form is told which source
                // supplied the connection details.
                if (iConnectionStatus == 1)
                {
                    oTools.PrintDiagResult("Validate  Success");
                    frmSplash Install_Splashform = new frmSplash(ref oTools);
                    WindowsXP.XPVisualize(Install_Splashform);
                    Install_Splashform.enumOperation = CConstants.EOperation.INSTALL;
                    Install_Splashform.eReadFromObject = eActConnectionDetails;
                    Install_Splashform.ShowDialog();
                }
                else
                {
                    oTools.PrintDiagResult("Validate Failed");
                }
            }
            catch (Exception oEx)
            {
                // Any exception during startup shows a generic message, logs the full exception
                // text through oTools and ends the application.
                MessageBox.Show("Unable to download the upgrades.", "Upgrade Angel", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                oTools.PrintDiagResult(oEx.ToString());
                Application.Exit();
            }
        }
        #endregion

        #region MainMethods

        /// <summary>
        /// Creates the Registry Keys in Add-Remove programs
        /// </summary>
        /// <returns>bool: Success or not</returns>
        public static bool CreateRegistryKeys()
        {
            // The writability probe runs first so a user without registry rights gets false before
            // anything is written.
            if (!IsRegistryWritable())
                return false;

            try
            {
                // Asserting full registry permission lets the writes below pass code-access
                // checks. A failure to assert is ignored, and the writes themselves then decide
                // the result.
                new RegistryPermission(PermissionState.Unrestricted).Assert();
            }
            catch
            {
            }
            try
            {
                // Writes three values under Uninstall\<caption>. The UninstallString is the
                // executable path plus " -U", which Main routes to the uninstall form.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION, "DisplayName", CConstants.IDS_WRENCH_ENT_REG_DISPLAY);
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION, "UninstallString", CConstants.IDS_APPLICATION_FULL_PATH + " -U");
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION, "InstallLocation", CConstants.IDS_STARTUP_PATH);
            }
            catch
            {
                // If any write fails, the entry may be left partly written.
                return false;
            }
            finally
            {
                try
                {
                    // The assert is reverted in finally so the elevated permission does not
                    // outlast these writes, whether they succeed or fail.
                    System.Security.CodeAccessPermission.RevertAssert();
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the existing Registry keys from registry
        /// </summary>
        /// <returns>bool: Delete Successful or not.</returns>
        public static bool DeleteRegistryKeys()
        {
            RegistryKey localMachine = null;
            RegistryKey HKLMKey = null;
            try
            {
                // A missing key already counts as deleted, so this returns true without checking
                // write access.
                if (!IsRegistryKeyExists())
                    return true;
                // When reached from IsRegistryWritable, the key has just been written, so the
                // nested probe sees it exists and does not call back here again.
                if (!IsRegistryWritable())
                    return false;
                localMachine = Microsoft.Win32.Registry.LocalMachine;
                HKLMKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION);
                // DeleteSubKeyTree throws when the subkey is missing, so the key is opened first
                // to confirm it is there.
                if (HKLMKey!=null)
                    localMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION);

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the Uncommon uninstallation resources.
        /// </summary>
        public static bool DeleteSubKeyTree()
        {
             try
             {
                // The result is ignored, so cleanup goes on even when the registry entry could not
                // be removed.
                DeleteRegistryKeys();
                try
                {
                    // CShortCutManager calls the Windows Script Host COM library through this
                    // interop DLL, so the DLL must be on disk first. If it cannot be extracted, no
                    // shortcuts are removed.
                    if (ExtractEmbeddedCOMDLLResource())
                    {
                        // Each call deletes one shortcut and returns false on failure, which is
                        // ignored here.
                        CShortCutManager.ManageShortCut(EShortCutAt.PROGRAMS, EShortCutFor.UPGRADE_ANGEL, false);
                        CShortCutManager.ManageShortCut(EShortCutAt.PROGRAMS, EShortCutFor.WRENCH_ENT, false);
                        CShortCutManager.ManageShortCut(EShortCutAt.DESKTOP, EShortCutFor.WRENCH_ENT, false);
                        CShortCutManager.ManageShortCut(EShortCutAt.QUICK_LAUNCH, EShortCutFor.WRENCH_ENT, false);
                        CShortCutManager.ManageShortCut(EShortCutAt.START_UP, EShortCutFor.UPGRADE_ANGEL, false);
                    }
                    // A non-recursive delete: it throws if the program folder still holds files,
                    // and that exception is swallowed.
                    Directory.Delete(CShortCutManager.GetShortCutFolder(EShortCutAt.PROGRAMS, false));
                }
                catch
                {
                }
                // The batch file removes the executable and interop DLL once this process has
                // exited, because a running executable cannot delete itself.
                CreateSelfDeleteBatchFile();
            }
            catch
            {
            }
            // Returns true whatever happened above.
            return true;
        }

        /// <summary>
        /// Removes the last "\" character if string ends with that character
        /// </summary>
        /// <param name="vsPath">Path</param>
        /// <returns>string: Path</returns>
        public static string DeleteSlashesAtEnd(string vsPath)
        {
            // Trims spaces, then strips every trailing backslash. " C:\Temp\\ " becomes "C:\Temp"
            // and "C:\" becomes "C:". A null path throws.
            vsPath = vsPath.Trim();
            while(vsPath.EndsWith("\\"))
                vsPath = vsPath.Substring(0, vsPath.Length - 1);
            return vsPath;
        }

        /// <summary>
        /// Gets the config XML file path for writing
        /// </summary>
        /// <returns>string: Returns string empty for failure & some values for success</returns>
        public static string GetXmlConfigFilePathForWriting()
        {
            // Uses the startup folder set by RunningInstanceCheck, or Application.StartupPath when
            // that is blank. If the folder cannot be written, it falls back to the user's temp
            // folder.
            string sConfigXmlPath = DeleteSlashesAtEnd(CConstants.IDS_STARTUP_PATH.Trim() != "" ? CConstants.IDS_STARTUP_PATH : Application.StartupPath);
            if (IsPathReadOnly(sConfigXmlPath, false))
                sConfigXmlPath = DeleteSlashesAtEnd(System.IO.Path.GetTempPath());
            return sConfigXmlPath;
        }

        /// <summary>
        /// Gets the config XML file path for reading
        /// </summary>
        /// <returns>string: Returns string empty for failure & some values for success</returns>
        public static string GetXmlConfigFilePathForReading()
        {
            string sConfigXmlPath = DeleteSlashesAtEnd(CConstants.IDS_STARTUP_PATH.Trim() != "" ? CConstants.IDS_STARTUP_PATH : Application.StartupPath);
            // An existing config file wins even in a read-only folder, because reading it needs no
            // write access.
            if (System.IO.File.Exists(sConfigXmlPath + "\\" + CConstants.IDS_CONFIG_XML))
                return sConfigXmlPath;
            else
            {
                if (IsPathReadOnly(sConfigXmlPath, false))
                    sConfigXmlPath = DeleteSlashesAtEnd(System.IO.Path.GetTempPath());
                return sConfigXmlPath;
            }

        }

        /// <summary>
        /// Deletes the COM dll if it is not in proper place
        /// </summary>
        /// <returns>Bool: Success or not</returns>
        private static bool DeleteCOMDLLifNotInProperPlace()
        {
            string currentRunningPath;
            string shortPathComDLL = "";
            string szError = "";
            string shortPathExe="";
            // Uppercasing makes the path comparisons below case-insensitive, since Windows paths
            // ignore case.
            currentRunningPath = DeleteSlashesAtEnd(Application.StartupPath.Trim().ToUpper());

            // When running from a folder other than temp that matches the recorded startup path,
            // nothing is out of place and no cleanup is needed. A temp-folder run always goes on
            // to cleanup.
            if (currentRunningPath != DeleteSlashesAtEnd(System.IO.Path.GetTempPath().Trim().ToUpper()))
            {
                if (currentRunningPath == CConstants.IDS_STARTUP_PATH.ToUpper())
                    return true;
            }
            // The batch file is written into the running folder, so a read-only folder cannot be
            // cleaned.
            if (IsPathReadOnly(currentRunningPath, false))
                return false;

            try
            {

                // Setting the current directory makes the relative ".\_DelSelfCOM.BAT" land in,
                // and run from, the executable's folder.
                System.Environment.CurrentDirectory = Application.StartupPath;
                if (IsConfigXmlCreated)
                {
                    if (File.Exists(currentRunningPath + "\\" + CConstants.IDS_CONFIG_XML))
                    {
                        try
                        {
                            File.Delete(currentRunningPath + "\\" + CConstants.IDS_CONFIG_XML);
                        }
                        catch
                        {
                        }
                    }
                }

                System.Diagnostics.Process delProcess;
                ProcessStartInfo processInfo;
                // OpenOrCreate ensures the file exists. The StreamWriter below, opened with append
                // false, then overwrites any earlier contents.
                System.IO.FileStream fs = new System.IO.FileStream(@".\_DelSelfCOM.BAT", System.IO.FileMode.OpenOrCreate);
                fs.Close();
                System.IO.StreamWriter sw = new System.IO.StreamWriter(@".\_DelSelfCOM.BAT", false);
                sw.WriteLine("@echo off");
                // An 8.3 short path avoids spaces and long names inside the batch commands. If no
                // short name is returned, the full path is used.
                GetShortPath(currentRunningPath + @"\Interop.IWshRuntimeLibrary.dll", ref shortPathComDLL, ref szError);

                // Only a DLL that this process extracted is deleted, so one that was already in
                // the folder is kept.
                if (IsComDllCreated && File.Exists(shortPathComDLL))
                {
                    // The label and goto make the batch retry the delete until it succeeds, which
                    // waits out the lock held while this process is still running.
                    sw.WriteLine(":tryDll");
                    sw.WriteLine("del \"" + shortPathComDLL + "\"");
                    sw.WriteLine("if exist \"" + shortPathComDLL + "\" goto tryDll");
                }
                // When running as the temp-folder copy made by RunningInstanceCheck, that copied
                // executable is deleted as well.
                if (currentRunningPath == DeleteSlashesAtEnd(Path.GetTempPath().Trim().ToUpper()))
                {
                    GetShortPath(Application.ExecutablePath, ref shortPathExe, ref szError);
                    sw.WriteLine(":tryExe");
                    sw.WriteLine("del \"" + shortPathExe + "\"");
                    sw.WriteLine("if exist \"" + shortPathExe + "\" goto tryExe");
                }

                // The batch deletes itself as its last step.
                sw.WriteLine(@"del .\_DelSelfCOM.BAT");
                sw.Flush();
                sw.Close();
                processInfo = new System.Diagnostics.ProcessStartInfo(@".\_DelSelfCOM.BAT");
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Started hidden and not waited on, so it keeps retrying after this process exits.
                delProcess = System.Diagnostics.Process.Start(processInfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the batch file to delete the exising application(temperoraily) from the specified location
        /// </summary>
        /// <returns>Bool: Success or not.</returns>
        private static bool CreateSelfDeleteBatchFile()
        {
            string shortPathExe = "";
            string szError = "";
            string shortPathComDLL = "";
            try
            {
                // The batch file is written into the current folder, which must be writable. If
                // not, nothing is scheduled for deletion.
                if (IsPathReadOnly(CConstants.IDS_STARTUP_PATH, false))
                    return false;
                // Sets the folder in which the relative batch path below is created and started.
                System.Environment.CurrentDirectory = Application.StartupPath;
                System.Diagnostics.Process delProcess;
                System.Diagnostics.ProcessStartInfo processInfo;
                System.IO.FileStream fs = new System.IO.FileStream(@".\_DelSelf.BAT", System.IO.FileMode.OpenOrCreate);
                fs.Close();
                System.IO.StreamWriter sw = new System.IO.StreamWriter(@".\_DelSelf.BAT", false);
                // The short forms of the recorded executable and DLL paths are what the batch
                // deletes. Unlike the COM cleanup, both are always included here.
                GetShortPath(CConstants.IDS_APPLICATION_FULL_PATH, ref shortPathExe, ref szError);
                GetShortPath(CConstants.IDS_STARTUP_PATH + @"\Interop.IWshRuntimeLibrary.dll", ref shortPathComDLL, ref szError);
                sw.WriteLine("@echo off");
                // Each delete is retried in a loop until the file is gone, so it succeeds once
                // this process has released the file.
                sw.WriteLine(":tryExe");
                sw.WriteLine("del \"" + shortPathExe + "\"");
                sw.WriteLine("if exist \"" + shortPathExe + "\" goto tryExe");
                sw.WriteLine(":tryDll");
                sw.WriteLine("del \"" + shortPathComDLL + "\"");
                sw.WriteLine("if exist \"" + shortPathComDLL + "\" goto tryDll");
                // Deletes the batch file itself once both targets are removed.
                sw.WriteLine("del _DelSelf.BAT");
                sw.Flush();
                sw.Close();
                processInfo = new System.Diagnostics.ProcessStartInfo(@".\_DelSelf.BAT");
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                delProcess = System.Diagnostics.Process.Start(processInfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets short path of the file
        /// </summary>
        /// <param name="vsFullPath">Full path of the file</param>
        /// <param name="rsShortPath">Short path out</param>
        /// <param name="rsErr">Error & Warning messages</param>
        /// <returns>int: 1 Success - 1 Failure</returns>
        private static int GetShortPath(string vsFullPath, ref string rsShortPath, ref string rsErr)
        {
            int iRetStat = -1;
            long rt = -1;
            StringBuilder sbShortPath = new StringBuilder(256);
            try
            {
                // Kernel32 writes the 8.3 form into the buffer. When that fails, for example
                // because the file does not exist, the buffer stays empty.
                rt = GetShortPathName(vsFullPath, sbShortPath, 128);
                // An empty result falls back to the original path, so callers always get a usable
                // string.
                if (sbShortPath.ToString() != "")
                {
                    rsShortPath = sbShortPath.ToString();
                }
                else
                {
                    rsShortPath = vsFullPath;
                }
            }
            catch (Exception oEx)
            {
                rsErr = oEx.Message;
                return iRetStat;
            }
            // Returns 1 even when the fallback path was used. It returns -1 only when the call
            // threw.
            iRetStat = 1;
            return iRetStat;
        }

        /// <summary>
        /// Extracts the COM DLL .NET embedded in the Resource section to local location.
        /// </summary>
        /// <returns>bool: Dll extracted or not</returns>
        public static bool ExtractEmbeddedCOMDLLResource()
        {
            try
            {
                // The interop DLL must sit next to the executable for the COM shortcut code to
                // load it.
                string fileFullPath = DeleteSlashesAtEnd(Application.StartupPath) + @"\Interop.IWshRuntimeLibrary.dll";
                byte[] buffer = null;
                System.IO.FileStream fsOut = null;
                // A DLL that is already present counts as success but leaves IsComDllCreated
                // unchanged.
                if (File.Exists(fileFullPath))
                    return true;
                if (IsPathReadOnly(Application.StartupPath, false))
                    return false;
                buffer = Resources.Interop_IWshRuntimeLibrary;
                // CreateNew throws if the file appears between the check and the write, and this
                // then returns false.
                fsOut = new FileStream(fileFullPath, FileMode.CreateNew);
                fsOut.Write(buffer, 0, buffer.Length);
                fsOut.Close();
            }
            catch
            {
                return false;
            }
            // The assignment sets the flag and returns its new value, true.
            return IsComDllCreated = true;
        }

        /// <summary>
        /// Extracts the Manifest to style the UpgradeAngel.exe & WrenchENT.exe according to the XP theme.
        /// </summary>
        /// <returns>bool: Dll extracted or not</returns>
        public static bool ExtractEmbeddedXpManfestResource()
        {
            try
            {
                // Versions before 5.1 have no themes.
                if (Environment.OSVersion.Version < new Version(5, 1))
                    return false;

                // Named after the executable with ".manifest", so Windows applies the visual theme
                // to this program.
                string fileFullPath = DeleteSlashesAtEnd(Application.StartupPath) + "\\" + CConstants.IDS_UPGRADE_WIZARD_XP_MANIFEST;
                byte[] buffer= null;
                System.IO.FileStream fsOut=null;
                // An existing manifest is kept and reported as success.
                if (File.Exists(fileFullPath))
                    return true;
                if (IsPathReadOnly(Application.StartupPath, false))
                    return false;
                // The embedded manifest bytes are written unchanged into the new file.
                buffer = Resources.UpgradeAngel_exe;
                fsOut = new FileStream(fileFullPath, FileMode.CreateNew);
                fsOut.Write(buffer, 0, buffer.Length);
                fsOut.Close();
            }
            catch
            {
                return false;
            }
            // Sets IsXpManifestCreated and returns true in one expression.
            return IsXpManifestCreated = true;
        }
        
        /// <summary>
        /// Checks whether the UpgradeAngel registry key is created in add-remove programs
        /// </summary>
        /// <returns>bool: Exists or not</returns>
        public static bool IsRegistryKeyExists()
        {
            RegistryKey localMachine = null;
            RegistryKey HKLMKey = null;
            try
            {
                localMachine = Microsoft.Win32.Registry.LocalMachine;
                // Opens the key read-only just to test that it exists; null means it is absent.
                HKLMKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION);
                if (HKLMKey == null)
                    return false;
                // The handle is only needed for the test, so it is closed at once.
                HKLMKey.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether the registry keys can be modified.
        /// </summary>
        /// <returns>bool: Whether it exists or not</returns>
        public static bool IsRegistryWritable()
        {
            try
            {
                // Records whether the key existed so that the probe can be undone afterwards.
                bool bExists = IsRegistryKeyExists();
                // Probes by actually writing DisplayName. Without rights to HKEY_LOCAL_MACHINE
                // this throws, and the method returns false.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CConstants.IDS_APPLICATION_CAPTION, "DisplayName", CConstants.IDS_WRENCH_ENT_REG_DISPLAY);
                // If the key did not exist before, the probe's key is removed so the check leaves
                // the registry as it was.
                if (!bExists)
                    DeleteRegistryKeys();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns whether the path is read only or not
        /// </summary>
        /// <param name="vsPath">Path to check</param>
        /// <param name="vbShowMessages">Operate with messagebox</param>
        /// <returns></returns>
        public static bool IsPathReadOnly(string vsPath, bool vbShowMessages)
        {
            DirectoryInfo oDirInfo = null;
            try
            {
                oDirInfo = new DirectoryInfo(vsPath);
                // This test matches only when ReadOnly is the sole attribute. In every other case,
                // write access is probed below by creating and deleting a scratch folder.
                if (oDirInfo.Attributes == FileAttributes.ReadOnly)
                {
                    if (vbShowMessages)
                        MessageBox.Show("Installation path (" + vsPath + ") is readonly...\n\nSelect another path.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return true;
                }
                else
                {
                    try
                    {
                        // Shows a wait cursor while the folder is created and removed, and
                        // restores it on both exits.
                        Cursor.Current = Cursors.WaitCursor;
                        if (!Directory.Exists(vsPath + "\\WrenchEPCTempDir0001"))
                            Directory.CreateDirectory(vsPath + "\\WrenchEPCTempDir0001");
                        // The scratch folder is removed even if it already existed. A non-empty
                        // one throws, and the path is then reported read-only.
                        Directory.Delete(vsPath + "\\WrenchEPCTempDir0001");
                        Cursor.Current = Cursors.Default;
                        return false;
                    }
                    catch
                    {
                        Cursor.Current = Cursors.Default;
                        if (vbShowMessages)
                            MessageBox.Show("Installation path (" + vsPath + ") is readonly...\n\nSelect another path.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return true;
                    }
                }
            }
            catch (Exception oEx)
            {
                // If the path's details cannot be read, for example because it does not exist, it
                // is reported as not read-only.
                if (vbShowMessages)
                    MessageBox.Show("Getting details of the installation path (" + vsPath + ") failed.\n\nError:"+ oEx.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
        }
        
        /// <summary>
        /// Checks for the running instance
        /// </summary>
        /// <returns>bool: Running for first time or not</returns>
        public static bool RunningInstanceCheck()
        {
            bool bMultipleInstance;
            bool bFirstInstance;
            string sTempDirPath;

            try
            {
                //
                // Check multiple instances.
                //
                Process[] proc = Process.GetProcessesByName(CConstants.IDS_UPGRADE_WIZARD);
                // The count includes this process, so more than one means another copy is already
                // running.
                if (proc.Length > 1)
                {
                    MessageBox.Show("Another instance of Upgrade Angel is already running.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
               
                // The shared paths are cleared and then set from the running folder, so any
                // earlier values are dropped.
                CConstants.IDS_STARTUP_PATH = "";
                CConstants.IDS_APPLICATION_FULL_PATH = "";
                bMultipleInstance = bFirstInstance = true;
                CConstants.IDS_STARTUP_PATH = Application.StartupPath;
                CConstants.IDS_APPLICATION_FULL_PATH = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe";
                try
                {
                    // Creation errors are ignored; the checks below work with whatever exists.
                    if (!Directory.Exists(CConstants.IDS_STARTUP_PATH))
                        Directory.CreateDirectory(CConstants.IDS_STARTUP_PATH);
                }
                catch
                {
                }
                // A Version.xml beside the executable clears this flag, which skips the path
                // update near the end.
                if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML))
                    bMultipleInstance = false;
                sTempDirPath = System.IO.Path.GetTempPath();
                // From a read-only folder, the executable and its config are copied to the temp
                // folder and that copy is started in place of this instance, which returns false.
                // If the copy can't be started, this instance goes on.
                if (IsPathReadOnly(Application.StartupPath, false))
                {
                    //
                    // Check whether any config xml file exists.
                    // if yes copy to temporary location.
                    // copy this executable to temporary location.
                    // start a new process from temporary location.
                    //
                    try
                    {
                        // The config file is copied along with the executable so that the copy,
                        // whose startup folder is temp, can read the same connection details.
                        if (File.Exists(Application.StartupPath + "\\" + CConstants.IDS_CONFIG_XML))
                        {
                            if (File.Exists(sTempDirPath + "\\" + CConstants.IDS_CONFIG_XML))
                                File.Delete(sTempDirPath + "\\" + CConstants.IDS_CONFIG_XML);
                            File.Copy(Application.StartupPath + "\\" + CConstants.IDS_CONFIG_XML, sTempDirPath + "\\" + CConstants.IDS_CONFIG_XML);
                        }
                        // Any earlier copy is deleted first because File.Copy without overwrite
                        // throws when the target exists.
                        if (File.Exists(sTempDirPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe"))
                            File.Delete(sTempDirPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe");
                        File.Copy(Application.ExecutablePath, sTempDirPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe");
                        Process.Start(sTempDirPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe");
                        // Returning false makes Main exit, leaving the temp copy as the running
                        // instance.
                        return false;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Without Version.xml, the recorded paths are replaced with the trimmed folder
                    // and the real executable path, which may differ from the built name.
                    if (bMultipleInstance)
                    {
                        CConstants.IDS_STARTUP_PATH = DeleteSlashesAtEnd(Application.StartupPath).Trim();
                        CConstants.IDS_APPLICATION_FULL_PATH = Application.ExecutablePath;
                    }
                }
                // If the temp relaunch failed, the read-only branch also reaches here, so this
                // instance goes on running.
                return true;
            }
            catch
            {
                // Any unexpected error counts as a failed check, and Main exits.
                return false;
            }
        }

        /// <summary>
        /// Message box for safety in exit
        /// </summary>
        /// <param name="oParentForm">Parent form</param>
        /// <returns>Bool: Want to quit or not?</returns>
        public static bool QueryCancel(Form oParentForm)
        {
            // The default button is the second one (No), so pressing Enter keeps the program open.
            // It returns true only when the user picks Yes.
            return MessageBox.Show(oParentForm, "Are you sure to exit " + CConstants.IDS_APPLICATION_CAPTION +
                    "?", CConstants.IDS_APPLICATION_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)== DialogResult.Yes;
        }

        #endregion
    }
}

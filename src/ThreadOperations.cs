/*
 * Checks the installed components against the server's version index and downloads and verifies
 * each missing or outdated one. It then registers COM libraries and records the result in a local
 * version XML; it can also uninstall everything that XML lists. DownloadFiles drives the upgrade:
 * it queries the server through the Tools helper, compares each row with the local XML (after
 * CreateLocalVersionOfFile refreshes it), may stop a Windows service around the copy, and ends
 * with WriteXmlVersion and UpdateRegistry. Every progress message goes through RefreshControls,
 * which raises WindowRefresh and adds to an install log saved whenever an update was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO.Compression;

namespace DeploymentWizard
{
    /// <summary>
    /// VI_REGISTER values: COM components are registered with regsvr32
    /// </summary>
    public enum eRegisterType { COM = 1 }
    /// <summary>
    /// FILE_TYPE values: RESX files carry a file version
    /// </summary>
    public enum eFileType { RESX = 2 }

    /// <summary>
    /// This class does all major operation like download, Un-Install, Refresh, etc..
    /// </summary>
    public class ThreadOperations
    {
        /// <summary>
        /// Progress callback signature. Across this class the status argument is 0 while work is in
        /// progress, 1 on success and -1 on failure. The string argument carries the full
        /// human-readable message, not only a file name.
        /// </summary>
        public delegate void CallRefreshWindow(int iTotalCount, int CurrentPosition, int iStatus, string sFileName);
        /// <summary>
        /// Raised by RefreshControls for every progress message. If no handler is attached the call
        /// throws, and the catch in RefreshControls reports that through Tools instead of letting
        /// it propagate.
        /// </summary>
        public event CallRefreshWindow WindowRefresh;
        /// <summary>
        /// Running transcript of every progress message, one per line; DownloadFiles writes it to
        /// the install-update log in its finally block when an update was found.
        /// </summary>
        private string sInstallLog = string.Empty;
        /// <summary>
        /// Helper supplied by the constructor; every server query, file download and version check
        /// in this class goes through it.
        /// </summary>
        Tools oTools = null;

        /// <summary>
        /// Only stores the helper; no work starts until one of the public operations is called.
        /// </summary>
        public ThreadOperations(ref Tools roToos)
        {
            oTools = roToos;
        }

        /// <summary>
        /// Appends the message to sInstallLog before raising the event, so the transcript keeps it
        /// even when the handler throws. Any exception from the handler is caught and written
        /// through PrintDiagResult, so a broken listener never stops an operation.
        /// </summary>
        private void RefreshControls(int iCurrent, int iTotal, int iStatus, string sFileName)
        {
            try
            {
                sInstallLog = sInstallLog + "\r\n" + sFileName;
                WindowRefresh(iCurrent, iTotal, iStatus, sFileName);
            }
            catch (Exception ex1)
            {
                oTools.PrintDiagResult("Refresh Control Failed:" + ex1.ToString());
            }
        }
        /// <summary>
        /// This will insert a record in log file
        /// </summary>
        /// <param name="vsMsg"></param>
        public static void WriteLog(string vsMsg)
        {
            // Appends one tab-separated line, prefixed with a day-month-year hour:minute
            // timestamp, to a fixed log file in the user's temp folder. Any I/O failure is
            // swallowed, so logging can never interrupt a download.
            try
            {
                File.AppendAllText
                (Path.Combine(Path.GetTempPath(), "UpgaredeAngelLog.txt"),
                    (DateTime.Now.ToString("dd-MMM-yyyy HH:mm")) + "\t" + vsMsg + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the upgrade in phases: fetch and filter the server index, then scan for anything
        /// outdated (stopping at the first hit). Next it resolves a reachable server URL, downloads
        /// and verifies each outdated file, registers COM libraries and deletes essential-flagged
        /// files. Last it writes the new local version XML and shortcuts. Early returns skip every
        /// later phase, but the finally block still saves the transcript and restarts the service
        /// if this run stopped it.
        /// </summary>
        public void DownloadFiles()
        {
            // Holds the latest Tools return code; 1 means success for every Tools call made here.
            int iOperation = -1;
            int iStart = 0;
            int iEnd = 0;
            // Set to 1 by any failure; at the end it chooses between writing the new version XML
            // and showing the failure message.
            int iError = 0;
            int iDownloaded = 0;
            // Compared after each version check, and any difference triggers a download. Both are
            // set to 1 when CheckVersion reports a match, so the comparison passes.
            int serverVersion = 0;
            int clientVersion = 0;
            // Becomes 1 as soon as one component needs downloading; it gates the download phase
            // and the saving of the transcript in finally.
            int iDownloads = 0;
            string sErr = "";
            string vaultPath = "";
            string siteUrl = "";
            string destPath = "";
            string registerPath = "";
            string serverSiteUrl = string.Empty;
            string serverVaultPath = string.Empty;
            string[] sqlQry = new string[1];
            DataSet oDsLocal = new DataSet();
            DataRow oDRowLocal = null;
            DataRow[] oDRowLocalArr;
            DataSet oDsClient = new DataSet();
            DataSet oDsConfig = new DataSet();
            DataSet oDsDllNames = new DataSet();
            DataSet oDsEssential = new DataSet();
            Cursor.Current = Cursors.WaitCursor;
            // Remembers whether this run stopped the service, so finally restarts it only in that
            // case.
            bool IsWFWStopped = false;
            string strOSBit = string.Empty;
            try
            {
                // Picks the X64 or X86 subfolder name used later when building download paths for
                // platform-specific files.
                if (Environment.Is64BitOperatingSystem)
                    strOSBit = "X64";
                else
                    strOSBit = "X86";
                RefreshControls(0, 999, 0, "Checking for new updates...");
                sqlQry[0] = "*,Select * From VERSION_INDEX WHERE VI_IS_ESSENTIAL<>-1 Order By VI_COMPONENT"; // Use *,
                // Fetches every non-essential row. Rows with VI_IS_ESSENTIAL = -1 are handled
                // separately near the end, where their files are deleted instead of installed.
                iOperation = oTools.GetData(oTools.Native, sqlQry, ref oDsClient, ref sErr);
                // A non-success code or an empty result aborts with a message box; nothing on disk
                // has changed yet.
                if (iOperation != 1 || !(oDsClient.Tables.Count > 0))
                {
                    MessageBox.Show("Failed to get version data from server.  " +
                            "Please contact your administrator \nSystem Error: " + sErr,
                            oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Names of the integration DLLs configured on the server
                sqlQry[0] = "*,SELECT DLL_NAME FROM CONFIG_INTEGRATION_DTL";
                // The filter below uses this result only when it returned at least one row, so an
                // empty or failed query keeps every integration component.
                iOperation = oTools.GetData(oTools.Native, sqlQry, ref oDsDllNames, ref sErr);
                sqlQry[0] = "*,SELECT FILE_CHUNK_SIZE FROM SYS_CONFIG";
                iOperation = oTools.GetData(oTools.Native, sqlQry, ref oDsConfig, ref sErr);
                // The chunk size is stored on the helper only when the query succeeded and
                // returned a row; otherwise the helper keeps its existing value.
                if (iOperation == 1 && oDsConfig != null && oDsConfig.Tables.Count > 0 && oDsConfig.Tables[0].Rows.Count > 0)
                {
                    oTools.iFileChunkSize = Convert.ToInt32(oDsConfig.Tables[0].Rows[0]["FILE_CHUNK_SIZE"].ToString());
                }

                // Named so later lookups and WriteXmlVersion can address the table as
                // VERSION_INDEX, matching the table name in the local XML.
                oDsClient.Tables[0].TableName = "VERSION_INDEX";

                // Drop integration components that are not configured on the server
                oDsClient.Tables[0].DefaultView.RowFilter = "IS_COMPONENT=1";
                // Filtering enumerates a copy, because rows are removed from the live table inside
                // the loop, and removing rows from a collection while enumerating it throws.
                DataTable dtComponents = oDsClient.Tables[0].DefaultView.ToTable();
                oDsClient.Tables[0].DefaultView.RowFilter = "";
                DataRow[] drOut = null;
                foreach (DataRow dr in dtComponents.Rows)
                {
                    if (oDsDllNames != null && oDsDllNames.Tables.Count > 0 && oDsDllNames.Tables[0].Rows.Count > 0)
                    {
                        // A component is dropped when its VI_COMPONENT has no exact DLL_NAME
                        // match. Example: if the server lists only A.dll, an IS_COMPONENT=1 row
                        // for B.dll is removed before any comparison or download.
                        if (oDsDllNames.Tables[0].Select("DLL_NAME='" + dr["VI_COMPONENT"].ToString() + "'").Length == 0)
                        {
                            // The row is located again by VI_ID in the live table, since rows of
                            // the copy cannot be removed from the original.
                            drOut = oDsClient.Tables[0].Select("VI_ID=" + dr["VI_ID"].ToString());
                            if (drOut.Length != 0)
                            {
                                oDsClient.Tables[0].Rows.Remove(drOut[0]);
                                oDsClient.Tables[0].AcceptChanges();
                            }
                        }
                    }
                }
                drOut = null;

                // if xml file is not exists, considered as the version is not latest, need upgradation
                if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML))
                {
                    try
                    {
                        // An unreadable XML is ignored and leaves oDsLocal empty, which the checks
                        // below treat like a missing file, so every installed component compares
                        // as outdated.
                        oDsLocal.ReadXml(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML, XmlReadMode.ReadSchema);
                    }
                    catch
                    {
                    }
                }
                // Lets Select filters such as the service-library check match component names
                // regardless of case.
                oDsClient.CaseSensitive = false;
                // Taken after the filter, so both loops index only rows still present.
                iEnd = oDsClient.Tables[0].Rows.Count;

                // A local XML with neither FILE_TYPE nor FILE_VERSION is discarded, so every
                // component is treated as having no local record. Otherwise each RESX row's
                // FILE_VERSION is refreshed from the file on disk before comparison, and a failure
                // there ends the run with status -1.
                if (oDsLocal != null && oDsLocal.Tables.Count > 0 && oDsLocal.Tables[0].Columns.Count > 0)
                {
                    if (oDsLocal.Tables[0].Columns.Contains("FILE_TYPE") || oDsLocal.Tables[0].Columns.Contains("FILE_VERSION"))
                    {
                        if (!CreateLocalVersionOfFile(ref oDsLocal, "VERSION_INDEX", ref sErr))
                        {
                            iError = 1;
                            iDownloads = 1;
                            RefreshControls(0, 0, -1, "Error(" + sErr + ")");
                            return;
                        }
                    }
                    else
                        oDsLocal = new DataSet();
                }

                // Find out whether any component needs to be downloaded
                for (iStart = 0; iStart < iEnd; iStart++)
                {
                    // This first pass only decides whether an update exists: it breaks at the
                    // first missing or outdated component and downloads nothing. The abort flag is
                    // checked once per row; returning still runs finally.
                    if (CConstants.ABORT_OPERATION == 1)
                        return;
                    DataRow drComponent = oDsClient.Tables[0].Rows[iStart];
                    string sComponent = drComponent["VI_COMPONENT"].ToString();
                    string sTargetPath = drComponent["VI_TARGET_PATH"].ToString();
                    // Don't download Upgradeangel now..
                    if (sComponent == "UpgradeAngel.exe")
                        continue;
                    // Target path resolution used throughout: empty means the startup folder, a
                    // second character of ':' means an absolute drive path, and anything else is
                    // relative to the startup folder. Example: target 'Lib' with 'a.dll' gives
                    // '<startup>\Lib\a.dll'; target 'D:\Apps' gives 'D:\Apps\a.dll'.
                    if (sTargetPath == "")
                    {
                        destPath = CConstants.IDS_STARTUP_PATH + "\\" + sComponent;
                    }
                    else if (sTargetPath.Substring(1, 1) == ":")
                    {
                        destPath = sTargetPath + "\\" + sComponent;
                    }
                    else
                    {
                        destPath = CConstants.IDS_STARTUP_PATH + "\\" + sTargetPath + "\\" + sComponent;
                    }

                    if (!File.Exists(destPath))
                    {
                        // A missing file triggers an update, except under the Videos target, whose
                        // absence alone never does; the download loop skips those files as well.
                        if (!sTargetPath.Trim().Equals("Videos"))
                        {
                            // under the hope that the file does not exist, install the latest one
                            iDownloads = 1;
                            break;
                        }
                        continue;
                    }

                    try
                    {
                        // Parsed before the comparison, so a non-numeric VI_VERSION throws here
                        // and ends the run through the catch below.
                        serverVersion = Convert.ToInt32(drComponent["VI_VERSION"].ToString());
                        // Check Aginst Server file Version with Local file Version
                        if (oDsLocal != null && oDsLocal.Tables.Count > 0 && oDsLocal.Tables["VERSION_INDEX"].Rows.Count > 0)
                        {
                            oDsLocal.Tables["VERSION_INDEX"].CaseSensitive = false;
                            // Matches this component in the local XML by trimmed name. No match
                            // leaves clientVersion at -1, which differs from any server version
                            // other than -1 and so triggers an update.
                            oDRowLocalArr = oDsLocal.Tables["VERSION_INDEX"].Select("TRIM(VI_COMPONENT) = '" + sComponent.Trim() + "'");
                            if (oDRowLocalArr.Length == 0)
                            {
                                clientVersion = -1;
                            }
                            else
                            {
                                oDRowLocal = oDRowLocalArr[0];
                                // In this pass a return of 1 means the installed file matches and
                                // 2 means the client is newer, which is raised as an error; any
                                // other value means an update is needed.
                                iOperation = oTools.CheckVersion(destPath, oDRowLocal, drComponent, ref sErr);
                                if (iOperation == 1)
                                {
                                    clientVersion = 1;
                                    serverVersion = 1;
                                }
                                else
                                {
                                    if (iOperation == 2)
                                    {
                                        throw new Exception(("Your client file " + sComponent + " contains Greatest version than in Server.  " + "Please contact your administrator"));
                                    }
                                    iDownloads = 1;
                                    break;
                                }
                            }
                        }
                        // if version not exists in server xml, install new
                        else
                        {
                            clientVersion = -1;
                        }
                        // Example: a component with no local record gives -1 against a server
                        // version of 4, so iDownloads becomes 1 and the scan stops.
                        if (clientVersion != serverVersion)
                        {
                            iDownloads = 1;
                            break;
                        }
                    }
                    catch (Exception exp1)
                    {
                        // Any failure in the check, including the client-newer exception, is
                        // reported with status -1 and ends the run before anything is downloaded;
                        // iDownloads is 1, so finally saves the transcript.
                        iError = 1;
                        iDownloads = 1;
                        RefreshControls(0, 0, -1, "Error(" + exp1.Message + ")");
                        return;
                    }
                }

                // Nothing is outdated, so success is reported without touching files, the service
                // or the local XML.
                if (iDownloads == 0)
                {
                    RefreshControls(0, 0, 1, "Current Wrench Enterprise installation is up to date.");
                    return;
                }

                RefreshControls(0, 999, 0, "Latest Updates are available. Please wait while it is getting downloaded.");

                DataSet oDsPath = new DataSet();
                // Reads the vault root and up to three candidate URLs for the configured server
                // ID.
                sqlQry[0] = "*, SELECT SERVER_VAULT_PATH,SERVER_URL,ALTERNATE_SERVER_URL,EXT_SERVER_URL FROM SERVER_MST WHERE SERVER_ID =" + oTools.ServerID.ToString();
                iOperation = oTools.GetData(oTools.Native, sqlQry, ref oDsPath, ref sErr);
                // Only -1 counts as failure here; if no row comes back, serverSiteUrl and
                // serverVaultPath stay empty and the downloads proceed with those empty values.
                if (iOperation != -1)
                {
                    if (oDsPath != null && oDsPath.Tables.Count > 0 && oDsPath.Tables[0].Rows.Count > 0)
                    {
                        try
                        {
                            // Tries SERVER_URL, then ALTERNATE_SERVER_URL, then EXT_SERVER_URL,
                            // keeping the first one that is non-empty and reachable. If none
                            // qualifies, the run stops with a message before any file is replaced.
                            serverSiteUrl = oDsPath.Tables[0].Rows[0]["SERVER_URL"].ToString();
                            if (serverSiteUrl.Length == 0 || !oTools.IsURLAccessible(serverSiteUrl))
                            {
                                serverSiteUrl = string.Empty;
                                serverSiteUrl = oDsPath.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString();
                                if (serverSiteUrl.Length == 0 || !oTools.IsURLAccessible(serverSiteUrl))
                                {
                                    serverSiteUrl = string.Empty;
                                    serverSiteUrl = oDsPath.Tables[0].Rows[0]["EXT_SERVER_URL"].ToString();
                                    if (serverSiteUrl.Length == 0 || !oTools.IsURLAccessible(serverSiteUrl))
                                    {
                                        MessageBox.Show("Unable to connect to the server with specified URL.", oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        return;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // If the reachability check itself throws, the primary URL is used
                            // without further testing.
                            serverSiteUrl = oDsPath.Tables[0].Rows[0]["SERVER_URL"].ToString();
                        }
                        serverVaultPath = oDsPath.Tables[0].Rows[0]["SERVER_VAULT_PATH"].ToString();
                    }
                }
                // the file watcher service holds these libraries, stop it while they are replaced
                if (oDsClient.Tables[0].Select("VI_COMPONENT= 'Shared.DLL' OR VI_COMPONENT= 'NucleusGateWay.DLL' OR VI_COMPONENT= 'WMsg.DLL'").Length != 0)
                {
                    // The service is stopped only when the index lists one of these three
                    // libraries. StopService returns 1 once the stop request is accepted, even if
                    // the one-second wait runs out.
                    if (StopService("Wrench File Watcher", 1000) == 1)
                    {
                        IsWFWStopped = true;
                    }
                }
                // Second pass, the downloads: unlike the first pass it visits every row and
                // compares each file again. It skips the named executable, the Videos target and
                // the two help files.
                for (iStart = 0; iStart < iEnd; iStart++)
                {
                    if (CConstants.ABORT_OPERATION == 1)
                    {
                        return;
                    }
                    DataRow drComponent = oDsClient.Tables[0].Rows[iStart];
                    string sComponent = drComponent["VI_COMPONENT"].ToString();
                    string sTargetPath = drComponent["VI_TARGET_PATH"].ToString();

                    // These rows are never downloaded here; at the end their recorded versions are
                    // taken from the local XML or lowered instead.
                    if (sComponent == "UpgradeAngel.exe" || sTargetPath.Trim().Equals("Videos")
                        || sComponent == "Administrators Manual.chm" || sComponent == "WrenchENT.chm")
                        continue;

                    vaultPath = drComponent["VI_VAULT_PATH"].ToString();
                    // Download source under the vault root: these two executables come straight
                    // from CLIENT_FILES. A vault path inside an X86 or X64 folder, or a RESX file
                    // type, maps to this machine's bitness folder; anything else comes from
                    // CLIENT_FILES. Example on 64-bit Windows: '...\CLIENT_FILES\X86\a.dll'
                    // becomes '<vault>\CLIENT_FILES\X64\a.dll'.
                    if (sComponent.ToUpper() == "WIND.EXE" || sComponent.ToUpper() == "UPGRADEANGEL.EXE")
                    {
                        siteUrl = Path.Combine(serverVaultPath, "CLIENT_FILES", sComponent);
                    }
                    else
                    {
                        if (vaultPath.Contains("\\CLIENT_FILES\\X86\\" + sComponent) ||
                            vaultPath.Contains("\\CLIENT_FILES\\X64\\" + sComponent))
                        {
                            siteUrl = Path.Combine(serverVaultPath, "CLIENT_FILES", strOSBit, sComponent);
                        }
                        else
                        {
                            siteUrl = Path.Combine(serverVaultPath, "CLIENT_FILES", sComponent);

                            if (drComponent["FILE_TYPE"].ToString().Trim() == ((int)eFileType.RESX).ToString())
                            {
                                if (sComponent.ToUpper() != "WIND.EXE" && sComponent.ToUpper() != "UPGRADEANGEL.EXE")
                                {
                                    siteUrl = Path.Combine(serverVaultPath, "CLIENT_FILES", strOSBit, sComponent);
                                }
                            }
                        }
                    }
                    // Logs every source path to the temp log, whether or not the file ends up
                    // downloaded.
                    WriteLog(siteUrl);
                    // Same target resolution as the first pass, but here missing folders are
                    // created so the download has somewhere to write.
                    if (sTargetPath == "")
                    {
                        destPath = CConstants.IDS_STARTUP_PATH + @"\" + sComponent;
                    }
                    else if (sTargetPath.Substring(1, 1) == ":")
                    {
                        if (!Directory.Exists(sTargetPath))
                        {
                            Directory.CreateDirectory(sTargetPath);
                        }
                        destPath = sTargetPath + "\\" + sComponent;
                    }
                    else
                    {
                        destPath = CConstants.IDS_STARTUP_PATH + @"\" + sTargetPath + @"\" + sComponent;
                        if (!Directory.Exists(CConstants.IDS_STARTUP_PATH + @"\" + sTargetPath))
                        {
                            Directory.CreateDirectory(CConstants.IDS_STARTUP_PATH + @"\" + sTargetPath);
                        }
                    }

                    // A missing file is downloaded without any version comparison.
                    if (!File.Exists(destPath))
                    {
                        try
                        {
                            RefreshControls(iStart, iEnd, 0, "Downloading... " + sComponent);
                            // One retry follows a failed download. After a second failure an error
                            // line is shown, but the run goes on to the checks below, which decide
                            // whether to stop.
                            iOperation = oTools.GetFile(siteUrl, destPath, serverSiteUrl, ref sErr);
                            if (iOperation != 1)
                            {
                                WriteLog("GetFileError: " + destPath + "--->" + sErr);
                                iOperation = oTools.GetFile(siteUrl, destPath, serverSiteUrl, ref sErr);
                                if (iOperation != 1)
                                {
                                    WriteLog("GetFileError: " + destPath + "--->" + sErr);
                                    RefreshControls(iStart, iEnd, -1, "Error downloading... " + sComponent + ": " + sErr + ")");
                                }
                            }

                            // Reset to -1 so a file that still does not exist fails the check
                            // below instead of reusing the download's return code.
                            iOperation = -1;
                            if (File.Exists(destPath))
                            {
                                // The downloaded file must match the server row's version and then
                                // pass CompareFile against the server copy. Either mismatch stops
                                // the whole run with iError set, and files replaced earlier in the
                                // loop stay in place.
                                iOperation = oTools.CheckVersionWithServer(destPath, drComponent, ref sErr);
                            }
                            if (iOperation != 1)
                            {
                                iError = 1;
                                RefreshControls(iStart, iEnd, -1, "Error downloading... " + sComponent + ": " + sErr + ")");
                                return;
                            }
                            iOperation = oTools.CompareFile(destPath, siteUrl, serverSiteUrl, ref sErr);
                            if (iOperation != 1)
                            {
                                iError = 1;
                                RefreshControls(iStart, iEnd, -1, "Error downloading... " + sComponent + ": " + sErr + ")");
                                return;
                            }

                            iDownloaded++;
                        }
                        catch (Exception exp)
                        {
                            iError = 1;
                            RefreshControls(iStart, iEnd, -1, "Error(" + exp.Message + ")");
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Existing file: the version comparison is repeated with different
                            // handling. Any CheckVersion result below 1 forces a download, 2 still
                            // aborts, and 1 marks the file current.
                            serverVersion = Convert.ToInt32(drComponent["VI_VERSION"].ToString());
                            // Check Aginst Server file Version with Local file Version
                            if (oDsLocal != null && oDsLocal.Tables.Count > 0 && oDsLocal.Tables["VERSION_INDEX"].Rows.Count > 0)
                            {
                                oDsLocal.Tables["VERSION_INDEX"].CaseSensitive = false;
                                oDRowLocalArr = oDsLocal.Tables["VERSION_INDEX"].Select("TRIM(VI_COMPONENT) = '" + sComponent.Trim() + "'");
                                if (oDRowLocalArr.Length == 0)
                                {
                                    clientVersion = -1;
                                }
                                else
                                {
                                    oDRowLocal = oDRowLocalArr[0];
                                    iOperation = oTools.CheckVersion(destPath, oDRowLocal, drComponent, ref sErr);
                                    // Example: CheckVersion returns 0, so clientVersion -1 and
                                    // serverVersion 1 differ and the file is fetched again.
                                    if (iOperation < 1)
                                    {
                                        clientVersion = -1;
                                        serverVersion = 1;
                                    }
                                    else
                                    {
                                        if (iOperation == 2)
                                        {
                                            throw new Exception(("Version conflict. Wrench client is higher version than server.\n" + "You may need to upgrade server or install a different client to work with this server"));
                                        }
                                        if (iOperation == 1)
                                        {
                                            clientVersion = 1;
                                            serverVersion = 1;
                                        }
                                    }
                                }
                            }
                            // if version not exists in server xml, install new
                            else
                            {
                                clientVersion = -1;
                            }
                            if (clientVersion != serverVersion)
                            {
                                RefreshControls(iStart, iEnd, 0, "Downloading... " + sComponent);
                                // One retry follows a failed download. Unlike the missing-file
                                // branch, the second attempt's result is only logged, and the
                                // existence and version checks below decide the outcome.
                                iOperation = oTools.GetFile(siteUrl, destPath, serverSiteUrl, ref sErr);
                                if (iOperation != 1)
                                {
                                    WriteLog("GetFileError: " + destPath + "--->" + sErr);
                                    iOperation = oTools.GetFile(siteUrl, destPath, serverSiteUrl, ref sErr);
                                    WriteLog("GetFileError: " + destPath + "--->" + sErr);
                                }

                                iOperation = -1;
                                if (File.Exists(destPath))
                                {
                                    iOperation = oTools.CheckVersionWithServer(destPath, drComponent, ref sErr);
                                }
                                if (iOperation != 1)
                                {
                                    iError = 1;
                                    RefreshControls(iStart, iEnd, -1, "Error downloading... " + sComponent + ": (" + sErr + ")");
                                    return;
                                }
                                iOperation = oTools.CompareFile(destPath, siteUrl, serverSiteUrl, ref sErr);
                                if (iOperation != 1)
                                {
                                    iError = 1;
                                    RefreshControls(iStart, iEnd, -1, "Error downloading... " + sComponent + ": " + sErr + ")");
                                    return;
                                }
                                iDownloaded++;
                            }
                            else
                            {
                                RefreshControls(iStart, iEnd, 0, "Component '" + sComponent + "' is uptodate...");
                            }
                        }
                        catch (Exception exp1)
                        {
                            iError = 1;
                            RefreshControls(iStart, iEnd, -1, "Error(" + exp1.Message + ")");
                            return;
                        }
                    }
                }
                try
                {
                    registerPath = CConstants.IDS_STARTUP_PATH + "\\regsvr32.exe";
                    // Runs regsvr32 from the system folder with /s for every row whose VI_REGISTER
                    // equals the COM value. The library is looked for only in the startup folder,
                    // and one absent there is skipped without a message.
                    for (iStart = 0; iStart < iEnd; iStart++)
                    {
                        // A non-numeric VI_REGISTER throws and is reported through the catch
                        // below.
                        if (Convert.ToInt32(oDsClient.Tables[0].Rows[iStart]["VI_REGISTER"].ToString()) == (int)eRegisterType.COM)
                        {
                            if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\regsvr32.exe"))
                            {
                                iError = 1;
                                RefreshControls(iStart, iEnd, -1, "Error(" + registerPath + " does not exists)");
                                return;
                            }
                            registerPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\regsvr32.exe";
                            vaultPath = CConstants.IDS_STARTUP_PATH + "\\" + oDsClient.Tables[0].Rows[iStart]["VI_COMPONENT"].ToString();
                            if (File.Exists(vaultPath))
                            {
                                // Process.Start returns without waiting, so a registration may
                                // still be running when the method continues.
                                Process.Start(registerPath, "/s \"" + vaultPath + "\"");
                            }
                        }
                    }
                }
                catch (Exception exRegister)
                {
                    iError = 1;
                    RefreshControls(iStart, iEnd, -1, "Error(" + exRegister.Message + ")");
                    return;
                }
                // Essential rows (VI_IS_ESSENTIAL = -1, excluding IS_COMPONENT 2) are not
                // installed by this method; the loop below deletes their files from the resolved
                // target location if present.
                sqlQry[0] = "*,Select * From VERSION_INDEX WHERE VI_IS_ESSENTIAL = -1 AND IS_COMPONENT<>2  Order By VI_COMPONENT"; // Use *,
                iOperation = oTools.GetData(oTools.Native, sqlQry, ref oDsEssential, ref sErr);
                // A failure here returns after the downloads have finished, so the local version
                // XML is not rewritten.
                if (iOperation != 1 || !(oDsEssential.Tables.Count > 0))
                {
                    MessageBox.Show("Failed to get version data from server.  " + "Please contact your administrator \nSystem Error: " + sErr,
                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                string destpath = string.Empty;
                foreach (DataRow drFileTransfer in oDsEssential.Tables[0].Rows)
                {
                    if (drFileTransfer["VI_TARGET_PATH"].ToString() == "")
                    {
                        destpath = CConstants.IDS_STARTUP_PATH + "\\" + drFileTransfer["VI_COMPONENT"].ToString();
                    }
                    else
                    {
                        if (drFileTransfer["VI_TARGET_PATH"].ToString().Substring(1, 1) == ":")
                        {
                            destpath = drFileTransfer["VI_TARGET_PATH"].ToString() + "\\" + drFileTransfer["VI_COMPONENT"].ToString();
                        }
                        else
                            destpath = CConstants.IDS_STARTUP_PATH + "\\" + drFileTransfer["VI_TARGET_PATH"].ToString() + "\\" + drFileTransfer["VI_COMPONENT"].ToString();
                    }
                    if (destpath != string.Empty)
                    {
                        if (File.Exists(destpath))
                        {
                            File.Delete(destpath);
                        }
                    }
                }

                // Only a run without errors records the new state; otherwise the user is pointed
                // to the install log that finally saves.
                if (iError != 1)
                {
                    try
                    {
                        DataRow[] drInc = null;
                        // With a local XML, the Videos rows and the two help files keep their
                        // local versions in the new XML, since this run never downloaded them.
                        // Example: the server lists a video at version 7 while the local XML says
                        // 5, so 5 is written.
                        if (oDsLocal != null && oDsLocal.Tables.Count > 0)
                        {
                            foreach (DataRow drInclude in oDsLocal.Tables[0].Select("VI_TARGET_PATH ='Videos'"))
                            {
                                drInc = oDsClient.Tables[0].Select("VI_TARGET_PATH ='Videos' AND VI_COMPONENT='" + drInclude["VI_COMPONENT"].ToString() + "'");
                                if (drInc.Length != 0)
                                {
                                    drInc[0]["VI_VERSION"] = drInclude["VI_VERSION"];
                                    drInc[0]["FILE_VERSION"] = drInclude["FILE_VERSION"];
                                }
                            }

                            foreach (DataRow dr in oDsLocal.Tables[0].Select("VI_COMPONENT ='WrenchENT.chm' OR VI_COMPONENT ='Administrators Manual.chm'"))
                            {
                                drInc = oDsClient.Tables[0].Select("VI_COMPONENT='" + dr["VI_COMPONENT"].ToString() + "'");
                                if (drInc.Length != 0)
                                {
                                    drInc[0]["VI_VERSION"] = dr["VI_VERSION"];
                                    drInc[0]["FILE_VERSION"] = dr["FILE_VERSION"];
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Without a local XML, Videos rows are written one version below
                                // the server's, floored at 0: version 3 becomes 2 and 0 stays 0.
                                // Errors in this adjustment are ignored.
                                int iFileVersion = 0;
                                int iVIVersion = 0;
                                if (oDsClient != null && oDsClient.Tables.Count > 0 && oDsClient.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drInclude in oDsClient.Tables[0].Select("VI_TARGET_PATH ='Videos'"))
                                    {
                                        Int32.TryParse(drInclude["FILE_VERSION"].ToString(), out iFileVersion);
                                        Int32.TryParse(drInclude["VI_VERSION"].ToString(), out iVIVersion);

                                        if (iFileVersion > 0)
                                            iFileVersion--;
                                        if (iVIVersion > 0)
                                            iVIVersion--;

                                        drInclude["VI_VERSION"] = iVIVersion;
                                        drInclude["FILE_VERSION"] = iFileVersion;
                                    }
                                }
                                if (oDsLocal != null && oDsLocal.Tables.Count > 0 && oDsLocal.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in oDsLocal.Tables[0].Select("VI_COMPONENT ='WrenchENT.chm' OR VI_COMPONENT ='Administrators Manual.chm'"))
                                    {
                                        Int32.TryParse(dr["FILE_VERSION"].ToString(), out iFileVersion);
                                        Int32.TryParse(dr["VI_VERSION"].ToString(), out iVIVersion);

                                        if (iFileVersion > 0)
                                            iFileVersion--;
                                        if (iVIVersion > 0)
                                            iVIVersion--;

                                        dr["VI_VERSION"] = iVIVersion;
                                        dr["FILE_VERSION"] = iFileVersion;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Commits the edits above so the rows are written as plain current values.
                        oDsClient.Tables[0].AcceptChanges();
                        // WriteXmlVersion changes oDsClient itself before saving it with its
                        // schema; shortcuts and registry keys are handled only after the write
                        // succeeds.
                        WriteXmlVersion(oDsClient, "VERSION_INDEX");
                        UpdateRegistry(true);
                        RefreshControls(0, 0, 1, "Updates are successfully downloaded. You can start using Wrench Enterprise now.");
                    }
                    catch (Exception exWrite)
                    {
                        // A failure while writing the XML lands here; the downloaded files stay in
                        // place.
                        RefreshControls(0, 0, -1, "Error " + exWrite.Message + " during writing the xml file " + CConstants.IDS_VERSION_XML);
                    }
                }
                else
                {
                    RefreshControls(0, 0, -1, "Upgrade failed. Please refer '" + CConstants.IDS_INSTALL_UPDATE_LOG + "' for details.");
                }
            }
            catch (Exception ex)
            {
                // An exception not handled by an inner catch is shown in a message box; finally
                // still runs.
                MessageBox.Show("Unable to download file.\n" + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            finally
            {
                // Saved whenever an update was found, failed runs included, so the log named in
                // the failure message has content.
                if (iDownloads == 1)
                {
                    oTools.SaveToFile(sInstallLog, CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_INSTALL_UPDATE_LOG);
                }
                // Restarts the service only if this run stopped it, also after errors and aborts.
                if (IsWFWStopped == true)
                {
                    StartService("Wrench File Watcher", 1000);
                }
            }
        }
        /// <summary>
        /// Deletes every file recorded in the local version XML, then the config and version XML
        /// themselves, then the registry subtree. Nothing happens and nothing is reported when the
        /// version XML is absent. Any failure stops the loop and reports status -1, leaving the
        /// remaining files in place.
        /// </summary>
        public void Uninstall()
        {
            DataSet oDs = new DataSet();
            int i = 0;
            int iEnd = 0;
            // Resets the shared startup path to this executable's folder, so every path below
            // resolves from there.
            CConstants.IDS_STARTUP_PATH = Application.StartupPath;
            if (File.Exists(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML))
            {
                try
                {
                    RefreshControls(0, 999, 0, "");
                    oDs.ReadXml(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML, XmlReadMode.ReadSchema);
                    iEnd = oDs.Tables[0].Rows.Count;
                    foreach (DataRow dr in oDs.Tables[0].Rows)
                    {
                        if (CConstants.ABORT_OPERATION == 1)
                            return;

                        // Counted before the skip, so progress counts the row that is kept.
                        i++;
                        // This executable's row is kept on disk.
                        if (dr["VI_COMPONENT"].ToString() == "UpgradeAngel.exe")
                            continue;
                        // Same three-way target resolution as DownloadFiles. File.Delete does not
                        // throw for a file that is absent from an existing folder, so such files
                        // are passed over.
                        if (dr["VI_TARGET_PATH"].ToString() == string.Empty)
                            File.Delete(CConstants.IDS_STARTUP_PATH + "\\" + dr["VI_COMPONENT"].ToString());
                        else if (dr["VI_TARGET_PATH"].ToString().Substring(1, 1) == ":")
                            File.Delete(dr["VI_TARGET_PATH"].ToString() + "\\" + dr["VI_COMPONENT"].ToString());
                        else
                            File.Delete(CConstants.IDS_STARTUP_PATH + "\\" + dr["VI_TARGET_PATH"].ToString() + "\\" + dr["VI_COMPONENT"].ToString());
                        RefreshControls(i, iEnd, 0, "Removing..." + dr["VI_COMPONENT"].ToString());
                    }
                    File.Delete(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML);
                    File.Delete(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML);
                    // With false, UpdateRegistry only removes the registry subtree; no shortcut
                    // call is made.
                    UpdateRegistry(false);
                    RefreshControls(0, 0, 1, "Successfully uninstalled Wrench Enterprise.");
                }
                catch (Exception ex)
                {
                    RefreshControls(0, 0, -1, "Error while Uninstall: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Extracts two embedded resources on every call. With true, it calls ManageShortCut for
        /// the programs, desktop and quick-launch locations and CreateRegistryKeys when the
        /// registry is writable. With false, it calls DeleteSubKeyTree when writable. Errors are
        /// shown in a message box rather than thrown, so callers always continue.
        /// </summary>
        private void UpdateRegistry(bool bValue)
        {
            FileInfo oWrenchEntShortCut = null;
            try
            {
                // Extract Embedded Resources
                CStartUp.ExtractEmbeddedXpManfestResource();
                CStartUp.ExtractEmbeddedCOMDLLResource();

                if (bValue == true)
                {
                    // If no-one exists, add add shortcuts..
                    if (!CShortCutManager.ShortCutExists(EShortCutAt.PROGRAMS, EShortCutFor.WRENCH_ENT, ref oWrenchEntShortCut, true))
                    {
                        // Reached only when the programs shortcut is not found; an existing one
                        // skips all four shortcut calls and the registry keys.
                        CShortCutManager.ManageShortCut(EShortCutAt.PROGRAMS, EShortCutFor.UPGRADE_ANGEL, true);
                        CShortCutManager.ManageShortCut(EShortCutAt.PROGRAMS, EShortCutFor.WRENCH_ENT, true);
                        CShortCutManager.ManageShortCut(EShortCutAt.DESKTOP, EShortCutFor.WRENCH_ENT, true);
                        CShortCutManager.ManageShortCut(EShortCutAt.QUICK_LAUNCH, EShortCutFor.WRENCH_ENT, true);
                        if (CStartUp.IsRegistryWritable())
                        {
                            CStartUp.CreateRegistryKeys();
                        }
                    }
                }
                else
                {
                    if (CStartUp.IsRegistryWritable())
                    {
                        CStartUp.DeleteSubKeyTree();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error updating registry: " + ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// Turns the server index into the local version record. It drops VI_VAULT_PATH and
        /// VI_REGISTER, adds a REQUIRED column set to 1 on every row, and appends a one-row
        /// SERVER_URL table holding the helper's URL. It writes with the schema so ReadXml with
        /// ReadSchema can restore the column types. The passed DataSet is modified in place, and
        /// errors are rethrown to the caller.
        /// </summary>
        private void WriteXmlVersion(DataSet oDsServer, string sTableName)
        {
            try
            {
                // Returns quietly for a null or table-less set or an empty name; a name missing
                // from the set throws and reaches the caller.
                if (!(oDsServer != null && oDsServer.Tables.Count > 0) || !(sTableName.Length > 0))
                    return;
                if (oDsServer.Tables[sTableName].Columns.Contains("VI_VAULT_PATH"))
                    oDsServer.Tables[sTableName].Columns.Remove("VI_VAULT_PATH");
                if (oDsServer.Tables[sTableName].Columns.Contains("VI_REGISTER"))
                    oDsServer.Tables[sTableName].Columns.Remove("VI_REGISTER");
                if (!oDsServer.Tables[sTableName].Columns.Contains("REQUIRED"))
                    oDsServer.Tables[sTableName].Columns.Add("REQUIRED", typeof(System.Int32));
                // Rows come from the first table while the columns were changed on the named one;
                // these are the same table when the set holds one table, as it does when
                // DownloadFiles calls this.
                foreach (DataRow dr in oDsServer.Tables[0].Rows)
                {
                    dr["REQUIRED"] = 1;
                }
                oDsServer.Tables[0].AcceptChanges();
                //Add the wrench URL At Nex table
                DataTable dt = new DataTable();
                dt.TableName = "SERVER_URL";
                dt.Columns.Add("URL", typeof(System.String));
                DataRow drURL = dt.NewRow();
                drURL["URL"] = oTools.URL;
                dt.Rows.Add(drURL);
                // The caller's DataSet now holds this extra table as well.
                oDsServer.Tables.Add(dt);

                oDsServer.AcceptChanges();
                oDsServer.WriteXml(CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_VERSION_XML, XmlWriteMode.WriteSchema);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refreshes FILE_VERSION for every RESX row in the named table from the file on disk,
        /// using the download code's target-path resolution. An empty name falls back to
        /// VERSION_INDEX. Returns false without changes for a null or empty set. Returns false with
        /// sErr set on any exception, such as a missing table or FILE_TYPE column.
        /// </summary>
        public bool CreateLocalVersionOfFile(ref DataSet oDsClient, string sTableName, ref string sErr)
        {
            string filePath = string.Empty;
            string fileVersion = string.Empty;
            try
            {
                if (!(sTableName.Length > 0))
                    sTableName = "VERSION_INDEX";
                if (oDsClient == null || !(oDsClient.Tables.Count > 0))
                    return false;
                foreach (DataRow dr in oDsClient.Tables[sTableName].Select("FILE_TYPE=" + ((int)eFileType.RESX).ToString()))
                {
                    if (dr["VI_TARGET_PATH"].ToString() == "")
                    {
                        filePath = CConstants.IDS_STARTUP_PATH + "\\" + dr["VI_COMPONENT"].ToString();
                    }
                    else
                    {
                        if (dr["VI_TARGET_PATH"].ToString().Substring(1, 1) == ":")
                        {
                            filePath = dr["VI_TARGET_PATH"].ToString() + "\\" + dr["VI_COMPONENT"].ToString();
                        }
                        else
                        {
                            filePath = CConstants.IDS_STARTUP_PATH + "\\" + dr["VI_TARGET_PATH"].ToString() + "\\" + dr["VI_COMPONENT"].ToString();
                        }
                    }
                    if (oTools.CollectVersion(filePath, ref fileVersion, ref sErr))
                        dr["FILE_VERSION"] = fileVersion;
                    else
                        dr["FILE_VERSION"] = "0.0.0.0";
                }
                // Commits the edits so the rows read as unmodified for later comparisons.
                oDsClient.AcceptChanges();
                return true;
            }
            catch (Exception Ex)
            {
                sErr = Ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Requests a start and waits up to the timeout for Running. Every failure is ignored and
        /// nothing is returned, whether the service is missing, already running or the wait times
        /// out.
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
            }
            finally
            {
                service.Dispose();
            }
        }
        /// <summary>
        /// Returns 1 once Stop has been accepted and -1 when the request itself fails, such as for
        /// an unknown service. The wait runs after ret is set, so a timeout still returns 1 even
        /// though the service may not have stopped yet.
        /// </summary>
        public static int StopService(string serviceName, int timeoutMilliseconds)
        {
            int ret = -1;
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                ret = 1;
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {
            }
            finally
            {
                service.Dispose();
            }
            return ret;
        }
    }
}

/*
 * Wraps one shared web service proxy, oWrenchServer, so the wizard can log in, run SQL on the
 * server, move files between the local disk and a server-side vault, and compare local file
 * versions with versions the server lists. Callers either set ServerURL and the proxy properties
 * and call Initilise, or call a TestConnection overload; both point the shared proxy at a URL that
 * every later call uses. Most server calls first build a fresh encrypted token with CreateToken,
 * then return 1 on success or -1 with the reason in a ref error string. Downloads use chunked or
 * web-request transfer, depending on a mode read once from the server and cached. The class also
 * reads and rewrites INI files line by line and offers file encryption and timing-log helpers.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Net;
namespace DeploymentWizard
{
    public class Tools
    {
        /// <summary>
        /// The numbers match the integer in the server's CONFIG_TRANSPORT.FILE_TRANSPORT column,
        /// which GetFile compares against; 2 and 3 both lead to the web-request download.
        /// </summary>
        private enum TransportModeFiles
        {
            ChunkBased = 1,
            WebRequest = 2,
            WebRequestPost = 3
        }
        /// <summary>
        /// Values are compared with the integer in a version row's FILE_TYPE column; in this class
        /// only WrenchDllExe changes behaviour, selecting numeric comparison in CheckVersion and a
        /// file-version check in CheckVersionWithServer.
        /// </summary>
        public enum FileType
        {
            ServerDllExe = 0,
            NonDllInServer = 1,
            WrenchDllExe = 2,
            NonDllInWrench = 3,
            HelpFiles = 4,
            OtherFiles = 5
        }
        /// <summary>
        /// Filled by GetFileUploadDetails, which assigns only ChunkSize, in thousands of bytes as
        /// read from SYS_CONFIG.
        /// </summary>
        private struct UploadDetails
        {
            public int FileUploadMode;
            public int ChunkSize;
        }
        #region Variable Declaration
        int miServerID = 0;
        private Int64 iLogID = 0;
        string msURLPath = "";
        string msLoginName = "";
        string msServerName = "";
        string msUserName = "";
        string msApplicationPath = "";
        string msApplicationName = "";
        string msNative = "NATIVE";
        /// <summary>
        /// Holds the result of the last Login query; Login reads table 0 as the user row.
        /// </summary>
        DataSet oDs;
        private string msValtURL = "";

        private string sServerURL = "";
        private string sProxyURL = "";
        private string sProxyUserName = "";
        private string sProxyPassword = "";

        private string sClientVersion = string.Empty;
        private string sServerVersion = string.Empty;

        System.Diagnostics.FileVersionInfo myFileVersion;

        /// <summary>
        /// Shared result holder for CheckVersion and CheckVersionWithServer; most other methods
        /// declare a local iRet that hides this field.
        /// </summary>
        private int iRet = -1;
        /// <summary>
        /// Cached transport mode: it is 0 until GetFile first asks the server, and any value of 0
        /// or below makes the next GetFile ask again.
        /// </summary>
        int miFileTransportMode = 0;
        /// <summary>
        /// These three values are joined into every token by CreateToken; if any one is empty,
        /// token creation fails.
        /// </summary>
        string sServerToken_UserID = "----------";
        string sServerToken_MACID = "00:13:D3:C7:D2:05";
        string sServerToken_DateTime = "31-DEC-3000";
        /// <summary>
        /// Passed to every GetData and ExecuteSQL server call; nothing in this class changes it
        /// from 0.
        /// </summary>
        int iUseTransaction = 0;
        /// <summary>
        /// The single proxy shared by nearly every method. Initilise, the TestConnection overloads
        /// and DBTransaction change its Url, Proxy and CookieContainer in place, so those settings
        /// carry over to all later calls.
        /// </summary>
        wrenchserver.WrenchServer oWrenchServer = new wrenchserver.WrenchServer();
        public int iFileChunkSize = 0;
        public DataSet oDsMessageCache;
        public DataSet oDsMessageLookUp;
        #endregion

        #region "Class Initilisation"
        public Tools()
        {
        }
        #endregion

        #region "Properties"
        public int ServerID
        {
            get
            {
                return miServerID;
            }
            set
            {
                miServerID = value;
            }

        }
        public string URL
        {
            get
            {
                return msURLPath;
            }
            set
            {
                msURLPath = value;
            }
        }
        public string LoginName
        {
            get
            {
                return msLoginName;
            }
            set
            {
                msLoginName = value;
            }
        }
        public string ServerName
        {
            get
            {
                return msServerName;
            }
            set
            {
                msServerName = value;
            }
        }
        public string UserName
        {
            get
            {
                return msUserName;
            }
            set
            {
                msUserName = value;
            }
        }
        public string ApplicationPath
        {
            get
            {
                return msApplicationPath;
            }
            set
            {
                msApplicationPath = value;
            }
        }
        public string ApplicationName
        {
            get
            {
                return msApplicationName;
            }
            set
            {
                msApplicationName = value;
            }
        }
        /// <summary>
        /// Read-only target name that this class passes to GetData.
        /// </summary>
        public string Native
        {
            get
            {
                return msNative;
            }
        }
        public string VaultURL
        {
            get
            {
                return msValtURL;
            }
            set
            {

                // Empty or whitespace-only values are ignored and the old value is kept; a null
                // value throws. A value that already ends in a slash or backslash is stored
                // untrimmed; otherwise it is trimmed and a backslash appended, so " C:\vault "
                // becomes "C:\vault\".
                if (!value.Trim().Equals(""))
                {
                    if (value.Trim().EndsWith(@"\") || value.Trim().EndsWith(@"/"))
                    {
                        msValtURL = value;
                    }
                    else
                    {
                        msValtURL = value.Trim() + @"\";
                    }
                }
            }
        }
        public Int64 LogID
        {
            get
            {
                return iLogID;
            }
            set
            {
                iLogID = value;
            }
        }

        public string ServerURL
        {
            get
            {
                return sServerURL;
            }
            set
            {
                sServerURL = value;
            }
        }

        public string ProxyURL
        {
            get
            {
                return sProxyURL;
            }
            set
            {
                sProxyURL = value;
            }
        }

        public string ProxyUserName
        {
            get
            {
                return sProxyUserName;
            }
            set
            {
                sProxyUserName = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                return sProxyPassword;
            }
            set
            {
                sProxyPassword = value;
            }
        }
        #endregion

        #region "Function Call Methods"

        /// <summary>
        /// Copies ServerURL into the shared proxy and, when ProxyURL is not blank, attaches a web
        /// proxy with the stored credentials. A blank ProxyURL leaves any proxy set earlier in
        /// place. Call this after setting those properties and before server calls that go through
        /// oWrenchServer.
        /// </summary>
        public void Initilise()
        {
            oWrenchServer.Url = sServerURL;

            if (sProxyURL.Trim() != "")
            {
                NetworkCredential credential = new NetworkCredential(sProxyUserName, sProxyPassword);
                // The second argument makes local addresses bypass the proxy.
                WebProxy proxy = new WebProxy(sProxyURL, true);
                proxy.Credentials = credential;
                this.oWrenchServer.Proxy = proxy;
            }
        }

        /// <summary>
        /// Streams inName through the symmetric encryptor into outName. Returns 1, or -1 with the
        /// exception text in sErr if a read or write fails; exceptions thrown while opening either
        /// file are not caught and reach the caller. DecryptData undoes this with the same
        /// algorithm setup.
        /// </summary>
        public int EncryptData(string inName, string outName, ref string sErr)
        {
            // IV placeholder
            byte[] rgbIV = new byte[16];

            // Key placeholder
            byte[] rgbKey = new byte[16];

            // Create instance of Rijndael for symetric encryption of the data.
            System.Security.Cryptography.SymmetricAlgorithm rjndl =
                                System.Security.Cryptography.SymmetricAlgorithm.Create();

            System.IO.FileStream fsInput = new System.IO.FileStream(inName,
                FileMode.Open,
                FileAccess.Read);
            // Create a file stream to read the source file.

            System.IO.FileStream fsEncrypted = new System.IO.FileStream(outName,
                            FileMode.OpenOrCreate,
                            FileAccess.Write);
            // Create a file stream to write the encrypted file.
            fsEncrypted.SetLength(0);

            // OpenOrCreate does not shorten an existing file, so the length is reset above to keep
            // old bytes from trailing the new output. Input is read 64 bytes at a time, so a
            // 100-byte file is read as 64 and then 36 bytes.
            byte[] bin = new byte[64];
            // This is intermediate storage for the encryption.

            long rdlen = 0;
            // This is the total number of bytes written.

            long totlen = fsInput.Length;
            // This is the total length of the input file.

            int len;
            // This is the number of bytes to be written at a time.

            System.Security.Cryptography.CryptoStream encStream =
                new System.Security.Cryptography.CryptoStream(fsEncrypted,
                rjndl.CreateEncryptor(rgbKey, rgbIV),
                System.Security.Cryptography.CryptoStreamMode.Write);
            // Create a CryptoStream through which we are going to be
            // writing.

            try
            {
                // Loops until the count of bytes read reaches the length taken before reading
                // started.
                while (rdlen < totlen)
                {
                    len = fsInput.Read(bin, 0, 64);
                    encStream.Write(bin, 0, len);
                    rdlen = rdlen + len;
                }
            }
            catch (Exception ex)
            {
                // Closing the crypto stream can itself throw while it flushes, so that close is
                // wrapped; the two file streams are then closed directly and -1 is returned.
                sErr = ex.Message;
                try
                {
                    encStream.Close();
                }
                catch
                {
                }
                fsEncrypted.Close();
                fsInput.Close();
                return -1;
            }
            // Closing encStream writes the cipher's final padded block, so it must come before the
            // file streams are closed.
            encStream.Close();
            fsEncrypted.Close();
            fsInput.Close();
            return 1;
        }

        /// <summary>
        /// Mirror of EncryptData: streams inName through the decryptor into outName, returning 1,
        /// or -1 with the message in sErr when a read or write fails. Errors while opening the
        /// files are not caught.
        /// </summary>
        public int DecryptData(string inName, string outName, ref string sErr)
        {
            // IV placeholder
            byte[] rgbIV = new byte[16];

            // Key placeholder
            byte[] rgbKey = new byte[16];

            // Create instance of Rijndael for
            // symetric decryption of the data.
            System.Security.Cryptography.SymmetricAlgorithm rjndl =
                                System.Security.Cryptography.SymmetricAlgorithm.Create();

            System.IO.FileStream fsread = new System.IO.FileStream(inName,
                FileMode.Open,
                FileAccess.Read);
            // Create a file stream to read the encrypted source file.

            System.IO.FileStream fsDecrypted = new System.IO.FileStream(outName,
                            FileMode.OpenOrCreate,
                            FileAccess.Write);
            // Create a file stream to take 
            // the destination of the decryption.
            fsDecrypted.SetLength(0);

            byte[] bin = new byte[64];
            // This is intermediate storage for the decryption.

            long rdlen = 0;
            // This is the total number of bytes written.

            long totlen = fsread.Length;
            // This is the total length of the input file.

            int len;
            // This is the number of bytes to be written at a time.

            System.Security.Cryptography.CryptoStream decStream =
                new System.Security.Cryptography.CryptoStream(fsDecrypted,
                rjndl.CreateDecryptor(rgbKey, rgbIV),
                System.Security.Cryptography.CryptoStreamMode.Write);
            // Create a CryptoStream through which we are going to be
            // writing.

            try
            {
                while (rdlen < totlen)
                {
                    len = fsread.Read(bin, 0, 64);
                    decStream.Write(bin, 0, len);
                    rdlen = rdlen + len;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                try
                {
                    decStream.Close();
                }
                catch
                {
                }
                fsDecrypted.Close();
                fsread.Close();
                return -1;
            }
            // Closing decStream decrypts the last block and strips its padding; the output file is
            // complete only after this call.
            decStream.Close();
            fsDecrypted.Close();
            fsread.Close();
            return 1;
        }
        #endregion

        #region "Database Access Methods"

        /// <summary>
        /// Fills roDsServerData from the server and returns 1, or -1 when the call returns less
        /// than 1 or throws. An exception whose message contains "Response is not well-formed XML."
        /// triggers one repeat of the call; if that repeat returns 1, control leaves the catch and
        /// reaches the success line. Any other exception puts its message in rsErr.
        /// </summary>
        public int GetServerList(ref DataSet roDsServerData, ref string rsErr)
        {
            int iRet = -1;
            int iReTry = -1;

            try
            {
                iRet = oWrenchServer.GetServerList(ref roDsServerData, ref rsErr);
                if (iRet < 1)
                {
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (ex.Message.Contains("Response is not well-formed XML."))
                    {
                        iRet = oWrenchServer.GetServerList(ref roDsServerData, ref rsErr);
                        if (iRet < 1)
                        {
                            goto L0;
                        }
                    }
                    else
                    {
                        rsErr = ex.Message;
                        goto L0;
                    }
                }
                catch (Exception ex1)
                {
                    rsErr = ex1.Message;
                    iReTry = -1;
                    goto L0;
                }
            }
            iReTry = 1;
        L0:
            return iReTry;
        }

        /// <summary>
        /// Makes a single server call with no retry: returns 1 when the server returns 1 or more,
        /// else -1, with any exception text placed in rsErr.
        /// </summary>
        public int GetVersionIndex(ref DataSet roDsVersionList, ref string rsErr)
        {
            int iRet = -1;
            int iSuccess = -1;

            try
            {
                iRet = oWrenchServer.GetVersionIndex(ref roDsVersionList, ref rsErr);
                if (iRet < 1)
                {
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;
            }

            iSuccess = 1;

        L0:

            return iSuccess;
        }

        /// <summary>
        /// Checks the login against USER_MSTR on the server and returns 1 only when every check
        /// passes, else -1. The checks run in order: query success, user row present, USERDISABLED
        /// not 1, name and password match, then the validity period. Each failed check shows a
        /// warning box and leaves rsErr untouched; only unexpected exceptions fill rsErr. The query
        /// result stays in the oDs field after the call.
        /// </summary>
        public int Login(string vsLoginName, string vsPassword, int ServerID, ref string rsErr)
        {
            int iRet = -1;
            int bLoginSuccess = -1;
            string sServerDate = "";
            string strErr = "";
            string[] sGetSql = new string[3];

            #region "Validate User Name And Password"
            try
            {
                DataSet ds = new DataSet();
                ds.Tables.Add("VALIDATE_USER");
                ds.AcceptChanges();
                // Load dataset with columns
                ds.Tables[0].Columns.Add("LOGIN_NAME", typeof(string));
                ds.Tables[0].Columns.Add("PASSWORD", typeof(string));
                ds.Tables[0].Columns.Add("SERVER_ID", typeof(int));
                ds.AcceptChanges();

                DataRow dr = ds.Tables[0].NewRow();
                dr["LOGIN_NAME"] = CompileSQL(vsLoginName);
                dr["PASSWORD"] = CompileSQL(vsPassword);
                dr["SERVER_ID"] = ServerID;
                ds.Tables[0].Rows.Add(dr);
                ds.AcceptChanges();
                try
                {
                    // The validity period is judged against the server's clock, falling back to
                    // the local clock when the server call throws or does not return 1. Both are
                    // formatted as "yyyy/MM/dd HH:mm" so Convert.ToDateTime can read them back
                    // below.
                    iRet = oWrenchServer.GetDate(ref sServerDate, ref strErr);
                    if (iRet == 1)
                    {
                        sServerDate = Convert.ToDateTime(sServerDate).ToString("yyyy/MM/dd HH:mm");
                    }
                    else
                    {
                        sServerDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                    }
                }
                catch
                {
                    sServerDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                }

                // The login name passes through CompileSQL, so a single quote is doubled inside
                // the literal. All three statements go to the server in one GetData call.
                sGetSql[0] = "*, SELECT LOGIN_NAME, PASSWORD, USER_NAME, VALID_FROM, VALID_TO, USERDISABLED,ENABLE_PROJ_SECURITY FROM USER_MSTR WHERE LOGIN_NAME = '" + CompileSQL(vsLoginName) + "'";
                sGetSql[1] = "*, SELECT MAX(LOG_ID) AS MAX_LOG_ID FROM USER_LOG";
                sGetSql[2] = "*, SELECT TASK_SECURITY FROM SYS_CONFIG";

                iRet = GetData(msNative, sGetSql, ref oDs, ref strErr);
                if (iRet == -1)
                {
                    MessageBox.Show(strErr, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    goto L0;
                }
                if (oDs.Tables[0].Rows.Count == 0)
                {
                    MessageBox.Show("Invalid Login name" + Environment.NewLine + strErr, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    goto L0;
                }
                // USERDISABLED goes through Convert.ToInt32, so a null or non-numeric value throws
                // and ends in the outer catch with -1.
                if (Convert.ToInt32(oDs.Tables[0].Rows[0]["USERDISABLED"].ToString()) == 1)
                {
                    MessageBox.Show("Login Disabled...Please contact your administrator", ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    goto L0;
                }
                // Login names are compared case-insensitively after trimming; the stored password
                // must equal the trimmed input exactly, case included.
                if (!oDs.Tables[0].Rows[0]["LOGIN_NAME"].ToString().Trim().ToUpper().Equals(vsLoginName.Trim().ToUpper()) ||
                    !oDs.Tables[0].Rows[0]["PASSWORD"].ToString().Equals(vsPassword.Trim()))
                {
                    MessageBox.Show("Invalid Login/Password...", ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    goto L0;
                }
                try
                {
                    // The period is checked only when both VALID_FROM and VALID_TO are non-null,
                    // and both ends are inclusive, so a server date equal to either bound passes.
                    // A bound that fails to parse returns -1 with no message and no rsErr.
                    if (oDs.Tables[0].Rows[0]["VALID_FROM"] != DBNull.Value && oDs.Tables[0].Rows[0]["VALID_TO"] != DBNull.Value)
                    {
                        DateTime startDate = Convert.ToDateTime(oDs.Tables[0].Rows[0]["VALID_FROM"].ToString().Trim());
                        DateTime endDate = Convert.ToDateTime(oDs.Tables[0].Rows[0]["VALID_TO"].ToString().Trim());
                        DateTime serverDate = Convert.ToDateTime(sServerDate);
                        if (serverDate < startDate || serverDate > endDate)
                        {
                            MessageBox.Show("Invalid Login Period. Contact Administrator.", ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            goto L0;
                        }
                    }
                }
                catch
                {
                    goto L0;
                }

            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;

            }
            bLoginSuccess = 1;
        L0:
            return bLoginSuccess;
            #endregion "Validate User Name And Password"
        }

        /// <summary>
        /// Sends a fresh token to the server's LogOut. Returns 1 only if token creation and the
        /// server call both return 1; otherwise -1 with the reason in rsErr.
        /// </summary>
        public int LogOut(ref string rsErr)
        {
            int iRet = -1;
            int bLoginSuccess = -1;
            string sToken = "";

            try
            {
                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }

                iRet = oWrenchServer.LogOut(sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;
            }
            bLoginSuccess = 1;
        L0:
            return bLoginSuccess;
        }

        /// <summary>
        /// Returns the server date in rsDate as "yyyy/MM/dd HH:mm". If the server's text cannot be
        /// parsed, the local clock is used instead. This happens before the return code is checked,
        /// so rsDate is filled even when the method returns -1, unless the server call itself
        /// throws.
        /// </summary>
        public int GetDate(ref string rsDate, ref string rsErr)
        {
            int iRet = -1;
            try
            {
                iRet = oWrenchServer.GetDate(ref rsDate, ref rsErr);
                try
                {
                    rsDate = Convert.ToDateTime(rsDate).ToString("yyyy/MM/dd HH:mm");
                }
                catch
                {
                    rsDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                }

                if (!iRet.Equals(1))
                {
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                iRet = -1;
                goto L0;
            }
            iRet = 1;
        L0:
            return iRet;
        }

        /// <summary>
        /// Runs the statements in vsSQL on the server under a fresh token and fills roDs; returns 1
        /// on success, else -1 with rsErr set. When the call throws with "Response is not
        /// well-formed XML." in its message, it is made once more.
        /// </summary>
        public int GetData(string vsTargetDB, string[] vsSQL, ref DataSet roDs, ref string rsErr)
        {
            int iRet = -1;
            string sToken = "";
            int iRecordCount = -1;

            try
            {
                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }

                iRet = oWrenchServer.GetData(sToken, vsSQL, iUseTransaction, ref roDs, ref rsErr, ref iRecordCount);

                if (!iRet.Equals(1))
                {
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (ex.Message.Contains("Response is not well-formed XML."))
                    {
                        // The retry builds a new token, which carries a new timestamp.
                        iRet = CreateToken(ref sToken, ref rsErr);
                        if (!iRet.Equals(1))
                        {
                            goto L0;
                        }

                        iRet = oWrenchServer.GetData(sToken, vsSQL, iUseTransaction, ref roDs, ref rsErr, ref iRecordCount);

                        if (!iRet.Equals(1))
                        {
                            iRet = -1;
                            goto L0;
                        }
                    }
                    else
                    {
                        rsErr = ex.Message;
                        iRet = -1;
                        goto L0;
                    }
                }
                catch (Exception exEX)
                {
                    rsErr = exEX.Message;
                    iRet = -1;
                    goto L0;
                }

            }
            iRet = 1;
        L0:
            return iRet;
        }

        /// <summary>
        /// Runs the statements in vsSQLs on the server and returns each statement's status code as
        /// a string in rsStatus, in the same order. rsStatus is replaced with a new array on every
        /// call. The statuses are copied before the overall result is checked, so they are
        /// available even when the method returns -1.
        /// </summary>
        public int ExecuteSQL(string vsTargetDB, string[] vsSQLs, ref string[] rsStatus, ref string rsErr)
        {
            int iRet = -1;
            int iIndex = 0;
            int[] iStatus = null;
            string sToken = "";
            try
            {
                iStatus = new int[vsSQLs.Length];
                rsStatus = null;
                rsStatus = new string[vsSQLs.Length];

                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }

                iRet = oWrenchServer.ExecuteSQL(sToken, vsSQLs, iUseTransaction, ref iStatus, ref rsErr);
                for (iIndex = 0; iIndex < rsStatus.Length; iIndex++)
                {
                    rsStatus[iIndex] = iStatus[iIndex].ToString();
                }
                if (!iRet.Equals(1))
                {
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                iRet = -1;
                goto L0;
            }
            iRet = 1;
        L0:
            return iRet;
        }

        /// <summary>
        /// Uploads a local file to vsTargetPath in the vault in a single call, holding the whole
        /// file in memory. Missing and read-only files are rejected before the file is opened. Only
        /// a server result of -1 counts as failure; any other value returns 1.
        /// </summary>
        public int PutFile(string vsLocalPath, string vsTargetPath, ref string rsErr)
        {
            int iRet = -1;
            string sToken = "";

            # region "Validate Local File"
            try
            {
                if (!File.Exists(vsLocalPath))
                {
                    rsErr = "Supplied file doesnot exists";
                    return -1;
                }
                // The read-only test looks for "ReadOnly" among the attribute names, so it also
                // matches when other flags are set with it, as in "ReadOnly, Archive".
                if (File.GetAttributes(vsLocalPath).ToString().Contains("ReadOnly"))
                {
                    rsErr = "You cann't add a 'ReadOnly' file to WRENCH";
                    return -1;
                }
            }
            catch (Exception exR)
            {
                rsErr = exR.Message;
                return -1;
            }
            #endregion
            #region "Open file stream"
            FileStream sourceFileStream = new FileStream(vsLocalPath, FileMode.Open);

            #endregion "Open file stream"
            try
            {
                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    sourceFileStream.Close();
                    return -1;
                }
                #region "Put file in vault"
                // The buffer is sized from the stream length and filled with one Read call.
                // Convert.ToInt32 throws for files longer than Int32.MaxValue bytes, which ends in
                // the catch with -1.
                Byte[] fileBytes = new Byte[sourceFileStream.Length];
                sourceFileStream.Read(fileBytes, 0, Convert.ToInt32(sourceFileStream.Length));

                iRet = oWrenchServer.PutFile(sToken, vsTargetPath, fileBytes, ref rsErr);
                if (iRet == -1)
                {
                    sourceFileStream.Close();
                    return -1;
                }
                #endregion "Put file in vault"

                sourceFileStream.Close();
            }
            catch (Exception ex)
            {
                try
                {
                    sourceFileStream.Close();
                }
                catch
                {
                }
                rsErr = ex.Message;
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Reads FILE_TRANSPORT from CONFIG_TRANSPORT and returns it as an integer. Returns -1 when
        /// the query fails, finds no row, holds null or does not parse. The XML-error branch in the
        /// catch repeats the same query once.
        /// </summary>
        private int GetTransportMode()
        {


            int iRet = -1;

            string[] vsSQL = new string[1];
            DataSet rnDs = new DataSet();
            string rsStatus = string.Empty;
            int i = 0;

            try
            {
                vsSQL[0] = "*,Select FILE_TRANSPORT from CONFIG_TRANSPORT";

                if (GetData(Native, vsSQL, ref rnDs, ref rsStatus) == 1)
                {
                    if (rnDs != null && rnDs.Tables.Count > 0 && rnDs.Tables[0].Rows.Count > 0 && !rnDs.Tables[0].Rows[0]["FILE_TRANSPORT"].Equals(DBNull.Value))
                    {
                        if (Int32.TryParse(rnDs.Tables[0].Rows[0]["FILE_TRANSPORT"].ToString(), out i))
                            iRet = i;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (ex.Message.Contains("Response is not well-formed XML."))
                    {
                        vsSQL[0] = "*,Select FILE_TRANSPORT from CONFIG_TRANSPORT";

                        if (GetData(Native, vsSQL, ref rnDs, ref rsStatus) == 1)
                        {
                            if (rnDs != null && rnDs.Tables.Count > 0 && rnDs.Tables[0].Rows.Count > 0 && !rnDs.Tables[0].Rows[0]["FILE_TRANSPORT"].Equals(DBNull.Value))
                            {
                                if (Int32.TryParse(rnDs.Tables[0].Rows[0]["FILE_TRANSPORT"].ToString(), out i))
                                    iRet = i;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return iRet;
        }

        /// <summary>
        /// Downloads a vault file to sLocalPath and returns 1 or -1. Any existing local file is
        /// deleted first, clearing read-only so the delete succeeds; the chunked path appends, so
        /// old content would otherwise stay at the front. A string ServerURL routes the transfer to
        /// that satellite server; any other object uses the shared proxy.
        /// </summary>
        public int GetFile(string sValutPath, string sLocalPath, object ServerURL, ref string rsErr)
        {
            string sToken = string.Empty;
            int iRet = -1;

            try
            {
                if (!(CreateToken(ref sToken, ref rsErr) == 1))
                    throw new Exception(rsErr);

                if (File.Exists(sLocalPath))
                {
                    if (File.GetAttributes(sLocalPath).ToString().Contains("ReadOnly"))
                    {
                        File.SetAttributes(sLocalPath, FileAttributes.Normal);
                        File.Delete(sLocalPath);
                    }
                    else
                        File.Delete(sLocalPath);
                }

                // The transport mode is looked up once and cached. A lookup result of -1 is
                // stored, but because it is 0 or below, the next call looks it up again. Mode 1
                // uses chunks, modes 2 and 3 use the web request, and anything else fails with a
                // configuration message.
                if (miFileTransportMode <= 0)
                    miFileTransportMode = GetTransportMode();

                if (miFileTransportMode == (int)TransportModeFiles.ChunkBased)
                {
                    if (GetFile_InChunks(sToken, sValutPath, sLocalPath, ServerURL, ref rsErr) == 1)
                        iRet = 1;
                }
                else if (miFileTransportMode == (int)TransportModeFiles.WebRequest
                  || miFileTransportMode == (int)TransportModeFiles.WebRequestPost)
                {
                    if (GetFile_WebRequest(sToken, sValutPath, sLocalPath, ServerURL, ref rsErr) == 1)
                        iRet = 1;
                }
                else
                {
                    rsErr = "Invalid transport configuration. Please inform system administrator.";
                }

                return iRet;
            }
            catch (System.Exception ex)
            {
                rsErr = ex.Message;
                return -1;
            }
            finally
            {
                sToken = null;
            }
        }

        /// <summary>
        /// Reads FILE_CHUNK_SIZE from SYS_CONFIG. Throws when the query fails or the value is
        /// missing or empty, and Convert.ToInt32 throws for a non-numeric value. Callers multiply
        /// ChunkSize by 1000 to get bytes.
        /// </summary>
        private UploadDetails GetFileUploadDetails()
        {
            string rsErr = string.Empty;
            string[] sfSQL = new string[1];
            DataSet rnDs = new DataSet();
            UploadDetails objUploadDetails = new UploadDetails();

            sfSQL[0] = "*, SELECT FILE_CHUNK_SIZE FROM SYS_CONFIG";
            if (GetData(Native, sfSQL, ref rnDs, ref rsErr) < 1)
                throw new Exception(rsErr);

            if (rnDs != null && rnDs.Tables.Count != 0
                && rnDs.Tables[0].Rows.Count != 0
                && !rnDs.Tables[0].Rows[0]["FILE_CHUNK_SIZE"].ToString().Equals(string.Empty))
            {
                objUploadDetails.ChunkSize = Convert.ToInt32(rnDs.Tables[0].Rows[0]["FILE_CHUNK_SIZE"].ToString());
            }
            else
                throw new Exception("Failed to get file upload details from server");

            return objUploadDetails;
        }

        /// <summary>
        /// Probes sURL with a throwaway proxy instance by calling GetDate. Returns true only when
        /// the result is 0 or more and no error text came back. No web proxy is applied, and the
        /// shared oWrenchServer is left untouched.
        /// </summary>
        public bool IsURLAccessible(string sURL)
        {
            wrenchserver.WrenchServer objWrenchServer = new wrenchserver.WrenchServer();
            string sErrMsg = string.Empty;
            string sTempRetVal = string.Empty;

            try
            {
                objWrenchServer.Url = sURL;
                int iRet = objWrenchServer.GetDate(ref sTempRetVal, ref sErrMsg);

                if (iRet < 0 || sErrMsg.Length > 0)
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                objWrenchServer = null;
            }
        }

        /// <summary>
        /// Pulls the file from the server in pieces and appends each piece to sLocalPath, opening
        /// and closing the file for every piece. The chunk size comes from the server in thousands
        /// of bytes, so a FILE_CHUNK_SIZE of 5000 asks for 5,000,000 bytes per call.
        /// </summary>
        private int GetFile_InChunks(string vsToken, string sValutPath, string sLocalPath, object ServerURL, ref string rsErr)
        {
            Byte[] fileBytes = new Byte[1];
            int bEof = 0;
            int iStatus = 2;
            int ichunksize = 2 * 5000000;
            wrenchserver.WrenchServer objWrenchServer = null;

            try
            {
                ichunksize = GetFileUploadDetails().ChunkSize * 1000;

                // A string ServerURL means a satellite server with its own proxy settings from the
                // INI; any other object uses the shared proxy.
                if (!ServerURL.GetType().Equals(typeof(string)))
                    objWrenchServer = this.oWrenchServer;
                else
                    objWrenchServer = GetSatelliteServer(ServerURL.ToString());

                // The loop ends only when the server returns 1; -1 aborts, and any other status
                // asks for the next piece. The piece that comes back with status 1 is still
                // written, because the write follows the check.
                while (!(iStatus == 1))
                {
                    iStatus = objWrenchServer.GetFileNew(vsToken, sValutPath, ref fileBytes, ref bEof, ichunksize, ref rsErr);
                    if (iStatus == -1)
                        throw new Exception(rsErr);

                    using (FileStream sw = new FileStream(sLocalPath, System.IO.FileMode.Append))
                    {
                        sw.Write(fileBytes, 0, fileBytes.Length);
                        sw.Close();
                    }
                }
                return 1;
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Downloads through a plain web request instead of a service call. The server clones the
        /// vault file into its TEMP folder, the client streams that copy to sLocalPath, and the
        /// finally block asks the server to delete the temporary copy. Returns 1 only when the
        /// response stream has been fully copied; otherwise rsErr names the step that failed. A
        /// wait cursor is shown for the duration.
        /// </summary>
        private int GetFile_WebRequest(string vsToken, string sValutPath, string sLocalPath, object ServerURL, ref string rsErr)
        {
            int iSuccess = -1;

            int bufferSize = 1024 * 4;
            int bytesRead = 0;

            Int64 iTotalBytesRead = 0;
            Int64 iTotalBytesToBeRead = 0;

            string sClientURL = string.Empty;
            string sTempFileName = string.Empty;
            string sTempDate1 = string.Empty;
            string sMail = string.Empty;
            string sSecond = string.Empty;
            string sFileName = string.Empty;

            System.IO.Stream inputStream = null;
            System.IO.Stream outputStream = null;
            WebRequest request = null;
            WebResponse response = null;
            wrenchserver.WrenchServer objWrenchServer = null;

            byte[] buffer = null;
            UploadDetails objUploadDetails;

            bool bWrenchDownloaded = false;
            DateTime AppDate = default(DateTime);
            DateTime dt = default(DateTime);

            string sTimeSpan = string.Empty;

            try
            {

                Cursor.Current = Cursors.WaitCursor;

                if (!ServerURL.GetType().Equals(typeof(string)))
                    objWrenchServer = this.oWrenchServer;
                else
                    objWrenchServer = GetSatelliteServer(ServerURL.ToString());

                // Failing to read the server date aborts the download before any temp file is
                // requested; the catch prefixes the message.
                if (GetDate(ref sTempDate1, ref sTimeSpan) != 1)
                    throw new Exception("Failed to get server date.");

                // If the server cannot supply a temp path, the method returns -1 with whatever
                // rsErr the server set and no extra prefix.
                if (objWrenchServer.GetTempFilePath(vsToken, (int)Tools.TransportModeFiles.WebRequest, string.Empty, ref sTempFileName, ref rsErr) == 1)
                {
                    //get file upload details - upload chunk size
                    objUploadDetails = GetFileUploadDetails();
                    // The chunk size sets the read buffer: a FILE_CHUNK_SIZE of 64 gives a
                    // 64,000-byte buffer, while zero or less keeps the 4,096-byte default.
                    if (objUploadDetails.ChunkSize > 0)
                        bufferSize = objUploadDetails.ChunkSize * 1000;


                    // The temp file's URL is built from the service URL by removing its last path
                    // segment and appending "TEMP/" plus the temp file name, so a service at
                    // .../app/Svc.asmx serves the copy at .../app/TEMP/<name>.
                    sClientURL = Path.Combine(objWrenchServer.Url.Substring(0, objWrenchServer.Url.Length - Path.GetFileName(objWrenchServer.Url).Length), "TEMP/" + Path.GetFileName(sTempFileName));

                    if (objWrenchServer.CloneFile(vsToken, sValutPath, sTempFileName, ref rsErr) == 1)
                    {
                        // If the size lookup fails, 1,024,000 bytes is taken as the expected total
                        // and the error text is cleared, so it does not end up in later messages.
                        if (objWrenchServer.GetFileInfo(sValutPath, ref sMail, ref sSecond, ref iTotalBytesToBeRead, ref rsErr) != 1)
                        {
                            iTotalBytesToBeRead = 1024 * 1000;
                            rsErr = "";
                        }

                        request = WebRequest.Create(sClientURL);
                        if (request != null)
                        {
                            response = request.GetResponse();
                            if (response != null)
                            {
                                inputStream = response.GetResponseStream();
                                outputStream = System.IO.File.Create(sLocalPath);
                                buffer = new byte[bufferSize];
                                // Copies until Read returns 0; File.Create above truncates any
                                // existing file at sLocalPath.
                                while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    outputStream.Write(buffer, 0, bytesRead);
                                    iTotalBytesRead += bytesRead;

                                    dt = System.Convert.ToDateTime(sTempDate1);
                                    if ((dt.Second - AppDate.Second) >= 2 && !bWrenchDownloaded)
                                    {
                                        if (((float)iTotalBytesRead) / ((float)iTotalBytesToBeRead) <= 0.25)
                                        {
                                            bWrenchDownloaded = true;
                                        }
                                    }
                                }
                                iSuccess = 1;
                            }
                            else
                            {
                                rsErr = "Failed to get web response on the file. Please try again. \r\nERROR : " + rsErr;
                            }
                        }
                        else
                        {
                            rsErr = "Failed to create web request for the file. Please try again. \r\nERROR : " + rsErr;
                        }
                    }
                    else
                    {
                        rsErr = "Failed to retrieve file from vault. \r\nERROR : " + rsErr;
                    }
                }
            }
            catch (Exception ex)
            {
                rsErr = "Unexpected error while downloading file . ERROR : " + ex.Message;
            }
            finally
            {
                // Cleanup runs on every path. The server-side temp copy is removed whenever a temp
                // name was obtained, and failures during cleanup are ignored so they cannot
                // replace the download result.
                try
                {
                    if (outputStream != null) outputStream.Close();
                    if (response != null) response.Close();
                    if (inputStream != null) inputStream.Close();
                    if (sTempFileName != string.Empty)
                    {
                        objWrenchServer.KillFile(vsToken, sTempFileName, ref sFileName);
                    }
                }
                catch (Exception)
                {

                }
                inputStream = null;
                outputStream = null;
                request = null;
                response = null;
                buffer = null;
                Cursor.Current = Cursors.Default;
            }
            return iSuccess;
        }

        /// <summary>
        /// Builds a separate proxy instance for another server URL, taking web proxy settings from
        /// Wrench.ini in ApplicationPath. When the INI has no PROXY section or PROXYURL key, the
        /// URL stays empty and no proxy is attached. Any error is swallowed, and the instance is
        /// returned without a proxy.
        /// </summary>
        private wrenchserver.WrenchServer GetSatelliteServer(string SatelliteServerURL)
        {
            string sProxyURL = string.Empty, sProxyUSER = string.Empty, sProxyPASSWORD = string.Empty, rsErr = string.Empty;

            wrenchserver.WrenchServer objSatelliteServer = new wrenchserver.WrenchServer();
            objSatelliteServer.Url = SatelliteServerURL;

            try
            {
                GetProxyDetails(ref sProxyURL, ref sProxyUSER, ref sProxyPASSWORD, ref rsErr);
                if (!sProxyURL.Trim().Equals(string.Empty))
                {
                    NetworkCredential credential = new NetworkCredential(sProxyUSER, sProxyPASSWORD);
                    WebProxy proxy = new WebProxy(sProxyURL, true);
                    proxy.Credentials = credential;
                    objSatelliteServer.Proxy = proxy;
                }
            }
            catch
            {
            }

            return objSatelliteServer;
        }

        /// <summary>
        /// Reads the three PROXY keys from Wrench.ini. The result of each lookup is ignored, so the
        /// method returns 1 even when keys are missing; a missing key leaves the caller's variable
        /// unchanged and leaves the last lookup's error in rsErr.
        /// </summary>
        private int GetProxyDetails(ref string rsProxyURL, ref string rsProxyUserName, ref string rsProxyPassword, ref string rsErr)
        {
            try
            {
                // With an empty ApplicationPath the path becomes "\Wrench.ini", at the root of the
                // current drive.
                string INIPath = msApplicationPath + "\\Wrench.ini";
                GetPrivateProfileString("PROXY", "PROXYURL", INIPath, ref rsProxyURL, ref rsErr);
                GetPrivateProfileString("PROXY", "PROXYUSER", INIPath, ref rsProxyUserName, ref rsErr);
                GetPrivateProfileString("PROXY", "PROXYPASSWORD", INIPath, ref rsProxyPassword, ref rsErr);
                return 1;
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Reads one value from an INI file. It finds the section header case-insensitively, then
        /// scans the following lines until one starts with "[", and returns 1 with the trimmed
        /// value in rsValue. On failure rsValue is left unchanged, rsErr explains why, and -1 is
        /// returned.
        /// </summary>
        public int GetPrivateProfileString(string vsSection, string vsKey,
            string vsINIPath, ref string rsValue, ref string rsErr)
        {
            /*------------------------------------------------*/
            /* Parameters : Section name of the value to get */
            /*              Key name of the value to get     */
            /* Return     : 1 if successful, else -1         */
            /*------------------------------------------------*/

            /*-----------------*/
            /* Local Variables */
            /*-----------------*/
            string sFILE_PATH = "", sReadLine = "", sSection = "", sKey = "", sValue = "", sNewString = "";
            StreamReader oStreamReader;
            int iRet = 0, iFound = 0, iPos = 0, iKeyLen = 0;
            string sKeyKnot = "";

            /*---------------------*/
            /* Initial Validations */
            /*---------------------*/
            iRet = -1;
            // The double-quote character, used below to strip quotes from around a value.
            sKeyKnot = System.Convert.ToString('"');

            oStreamReader = null;
            sNewString = "";

            if (vsSection.Trim() == "" || vsKey.Trim() == "")
            {
                rsErr = "Invalid Section or Key name.";
                goto ERR_ABORT;
            }

            /*-----------------------*/
            /* Adjust Section string */
            /*-----------------------*/
            sSection = vsSection.ToUpper();
            // The section is upper-cased and wrapped in brackets, so "proxy" and "[PROXY]" both
            // look for the header [PROXY].
            if (!sSection.StartsWith("["))
                sSection = "[" + sSection;
            if (!sSection.EndsWith("]"))
                sSection += "]";

            sKey = vsKey.ToUpper();

            /*-------------------------------*/
            /* Adjust the file name and path */
            /*-------------------------------*/
            try
            {

                sFILE_PATH = vsINIPath;
            }
            catch (Exception e)
            {
                rsErr = "Failed to locate configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            /*---------------------------------------*/
            /* Attempt opening the configuration     */
            /* file to read the required information */
            /*--------------------------------------*/
            try
            {
                oStreamReader = File.OpenText(sFILE_PATH);
            }
            catch (Exception e)
            {
                rsErr = "Failed to open Configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            /*--------------------------------*/
            /* Search for the required Section*/
            /*--------------------------------*/
            sReadLine = oStreamReader.ReadLine();
            // Header lines are compared after trimming and upper-casing, so "  [proxy] " matches
            // [PROXY]. Reaching the end of the file sets a missing-section error and returns -1.
            iFound = 0;
            while (sReadLine != null)
            {
                sReadLine = sReadLine.ToUpper().Trim();
                if (sReadLine == sSection)
                {
                    iFound = 1;
                    break;
                }
                else
                    sReadLine = oStreamReader.ReadLine();

            }

            if (iFound == 0)
            {
                rsErr = "Specified section does not exist!";
            }
            else
            {
                /*-------------------------*/
                /* Search for the required KEY in this section     */
                /*-------------------------*/
                sReadLine = oStreamReader.ReadLine();
                iFound = 0;

                while (sReadLine != null)
                {
                    sReadLine = sReadLine.Trim();

                    // if another section is reached and the key is yet not found,
                    // then there is no use in searching any further since key cannot
                    // be in any of the following sections, but was also not found in current section.
                    if (sReadLine.StartsWith("["))
                    {
                        // Reaching the next header ends the search in this section with -1.
                        rsErr = "Specified KEY does not exist!";
                        goto ERR_ABORT;
                    }

                    //get length of the key and extract the key from the line read
                    iKeyLen = sKey.Length;
                    // A line matches when its first characters equal the key, ignoring case, so
                    // key PROXYURL also matches a line starting with PROXYURLX.
                    if (sReadLine.Length >= iKeyLen)
                    {
                        sNewString = sReadLine.Substring(0, iKeyLen);
                    }

                    if (sNewString.ToUpper() == sKey)
                    {
                        // take v alue from the read line, which is after the "="
                        iPos = sReadLine.IndexOf("=");

                        // The value is the text after the first "="; if the line has no "=",
                        // IndexOf gives -1 and the whole line becomes the value.
                        if (iPos != 0)
                        {
                            // One leading and one trailing double quote are removed, so
                            // PROXYURL="abc" yields abc; the value is trimmed afterwards.
                            sValue = sReadLine.Substring(iPos + 1);

                            //if key has double quotes then remove it before returning it.
                            if (sValue.StartsWith(sKeyKnot))
                            {
                                sValue = sValue.Substring(1);
                            }
                            if (sValue.EndsWith(sKeyKnot))
                            {
                                sValue = sValue.Substring(0);
                            }
                            if (sValue.EndsWith(sKeyKnot))
                            {
                                sValue = sValue.Substring(0, sValue.Length - 1);
                            }

                            iFound = 1;
                            break;
                        }
                    }
                    sReadLine = oStreamReader.ReadLine();
                }

                if (iFound == 0)
                    rsErr = "Specified KEY does not exist!";
                else
                {
                    rsValue = sValue.Trim();
                    iRet = 1;
                }
            }

            /*-------------------------*/
            /* Close the configuration */
            /* file opened for reading */
            /*-------------------------*/
        ERR_ABORT:
            try
            {
                // Reached on both success and failure, so the reader is closed on every path that
                // opened it.
                oStreamReader.Close();
            }
            catch (Exception e)
            {
                rsErr = rsErr + "\n\n Also failed to close configuration file (" + e.Message + ")";
            }

            return iRet;
        }
        #endregion "Database Access Methods"

        #region "File Operation Methods"
        /// <summary>
        /// Asks the server to copy vsSourcePath to vsTargetPath in the vault under a fresh token.
        /// Returns 1 unless token creation fails, the call throws, or the server returns a negative
        /// value; a result of 0 counts as success.
        /// </summary>
        public int CloneFile(string vsSourcePath, string vsTargetPath, ref string rsErr)
        {
            int iRet = -1;
            int iSuccess = -1;
            string sToken = "";
            try
            {
                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }

                iRet = oWrenchServer.CloneFile(sToken, vsSourcePath, vsTargetPath, ref rsErr);

                if (iRet < 0)
                {
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;
            }
            iSuccess = 1;
        L0:
            return iSuccess;
        }

        /// <summary>
        /// Asks the server to delete vsPath under a fresh token. Returns 1 unless token creation
        /// fails, the call throws, or the server returns a negative value; a result of 0 counts as
        /// success.
        /// </summary>
        public int KillFile(string vsPath, ref string rsErr)
        {
            int iRet = -1;
            int iSuccess = -1;
            string sToken = "";

            try
            {
                iRet = CreateToken(ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    goto L0;
                }

                iRet = oWrenchServer.KillFile(sToken, vsPath, ref rsErr);

                if (iRet < 0)
                {
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;
            }
            iSuccess = 1;
        L0:
            return iSuccess;
        }
        #endregion "File Operation Methods"

        #region "Database Transaction Methods'
        /// <summary>
        /// Passes a transaction code to the server and returns its result, or -1 if the call
        /// throws. On "B" a fresh CookieContainer is attached first, so later calls on the shared
        /// proxy send the same cookies. On "C" or "R" the container is removed after the call, and
        /// later calls send none.
        /// </summary>
        public int DBTransaction(string vsTransactionCode, ref string rsErr)
        {
            int iRet = -1;
            string sToken = string.Empty;
            int iTokenRet = CreateToken(ref sToken, ref rsErr);

            try
            {
                if (vsTransactionCode == "B")
                {
                    oWrenchServer.CookieContainer = new CookieContainer();
                }
                iRet = oWrenchServer.DBTransaction(sToken, vsTransactionCode, ref rsErr);
                if (vsTransactionCode == "C" || vsTransactionCode == "R")
                {
                    oWrenchServer.CookieContainer = null;
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
            }
            return iRet;
        }
        #endregion

        #region "Configuration File Methods"
        /// <summary>
        /// Sets KEY=value in a section of CommonApplicationData\EPCWrench.ini. It copies the file
        /// line by line into Wrench.tmp in the same folder, replaces matching key lines, then
        /// writes the temp copy back over the INI, returning 1 when the key was found. If the
        /// section is missing, rsErr is set and the INI is left untouched. If the section exists
        /// but the key does not, the INI is still rewritten from the copy.
        /// </summary>
        public int SetPrivateProfileString(string vsSection, string vsKey,
            string vsValue, ref string rsErr)
        {
            /*------------------------------------------------*/
            /* Parameters : Section name of the value to set  */
            /*              Key name of the value to set      */
            /* Return     : 1 if successful, else -1         */
            /*------------------------------------------------*/

            /*-----------------*/
            /* Local Variables */
            /*-----------------*/
            string sFILE_PATH = "", sTempFilePath = "", sReadLine = "", sTempString = "";
            string sSection = "", sKey = "", sValue = "";
            StreamReader oStreamReader = null;
            StreamWriter oStreamWriter = null;

            int iRet = 0, iFound = 0, iKeyLen = 0;

            /*---------------------*/
            /* Initial Validations */
            /*---------------------*/
            iRet = -1;

            oStreamReader = null;
            oStreamWriter = null;

            if (vsSection.Trim() == "" || vsKey.Trim() == "")
            {
                rsErr = "Invalid Section or Key name.";
                goto ERR_ABORT;
            }

            /*-----------------------*/
            /* Adjust Section string */
            /*-----------------------*/
            sSection = vsSection.ToUpper();
            if (!sSection.StartsWith("["))
                sSection = "[" + sSection;
            if (!sSection.EndsWith("]"))
                sSection += "]";

            sKey = vsKey.ToUpper();

            /*-------------------------------*/
            /* Adjust the file name and path */
            /*-------------------------------*/
            try
            {
                sFILE_PATH = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sFILE_PATH += "\\EPCWrench.ini";

                // Opening the temp path without append truncates it, so each run starts from an
                // empty copy.
                sTempFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sTempFilePath += "\\Wrench.tmp";

                /*------------------------*/
                /* Create the temporary   */
                /* file before proceeding */
                /*------------------------*/
                oStreamWriter = new StreamWriter(sTempFilePath);
                oStreamWriter.Close();
            }
            catch (Exception e)
            {
                rsErr = "Failed to locate configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            /*---------------------------------------*/
            /* Attempt opening the configuration     */
            /* file to read the required information */
            /* in the section given.                 */
            /*--------------------------------------*/
            try
            {
                oStreamReader = File.OpenText(sFILE_PATH);
            }
            catch (Exception e)
            {
                rsErr = "Failed to open Configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            sReadLine = oStreamReader.ReadLine();

            /*---------------------------------------------*/
            /* Open the write file in append mode and save */
            /* the read information                        */
            /*---------------------------------------------*/
            oStreamWriter = new StreamWriter(sTempFilePath, true);
            oStreamWriter.WriteLine(sReadLine);
            oStreamWriter.Close();

            /*--------------------------------*/
            /* Search for the required Section*/
            /*--------------------------------*/
            iFound = 0;
            // Every line up to and including the section header is copied unchanged, with the
            // header written once before the loop breaks.
            while (sReadLine != null)
            {
                sReadLine = sReadLine.ToUpper().Trim();
                if (sReadLine == sSection)
                {
                    iFound = 1;
                    sReadLine = oStreamReader.ReadLine();
                    break;
                }
                else
                {
                    sReadLine = oStreamReader.ReadLine();
                    oStreamWriter = new StreamWriter(sTempFilePath, true);
                    oStreamWriter.WriteLine(sReadLine);
                    oStreamWriter.Close();
                }

            }

            if (iFound == 0)
            {
                rsErr = "Specified section does not exist!";
            }
            else
            {
                /*-------------------------*/
                /* Search for the required KEY in this section     */
                /*-------------------------*/
                iFound = 0;
                // The section is taken to end at its first empty line or at end of file, not at
                // the next header. Lines inside it are written trimmed, and every line starting
                // with the key becomes the upper-case key, "=" and vsValue; for example, setting b
                // turns "proxyurl = a" into "PROXYURL=b".
                while (sReadLine != null && sReadLine.Length > 0)
                {
                    sReadLine = sReadLine.Trim();

                    iKeyLen = sKey.Length;
                    sTempString = sReadLine;
                    if (sReadLine.Length >= iKeyLen)
                    {
                        sTempString = sReadLine.Substring(0, iKeyLen);
                    }

                    if (sTempString.ToUpper() == sKey)
                    {
                        oStreamWriter = new StreamWriter(sTempFilePath, true);
                        oStreamWriter.WriteLine(sKey + "=" + vsValue);
                        oStreamWriter.Close();
                        iFound = 1;
                    }
                    else
                    {
                        oStreamWriter = new StreamWriter(sTempFilePath, true);
                        oStreamWriter.WriteLine(sReadLine);
                        oStreamWriter.Close();
                    }

                    sReadLine = oStreamReader.ReadLine();
                }

                // The lines after the first blank line are copied as they are.
                while (sReadLine != null)
                {
                    oStreamWriter = new StreamWriter(sTempFilePath, true);
                    oStreamWriter.WriteLine(sReadLine);
                    oStreamWriter.Close();
                    sReadLine = oStreamReader.ReadLine();
                }

                if (iFound == 0)
                {
                    rsErr = "Specified KEY not found!";
                }
                else
                {
                    vsValue = sValue.Trim();

                    iRet = 1;
                }

                // The temp copy becomes the new INI only after both streams are closed; the whole
                // copy is read into memory and written over the original.
                oStreamReader.Close();
                oStreamWriter.Close();

                oStreamReader = File.OpenText(sTempFilePath);
                sReadLine = oStreamReader.ReadToEnd();
                oStreamReader.Close();

                oStreamWriter = new StreamWriter(sFILE_PATH);
                oStreamWriter.Write(sReadLine);
                oStreamWriter.Close();
            }


            /*-------------------------*/
            /* Close the configuration */
            /* file opened for reading */
            /*-------------------------*/
        ERR_ABORT:
            try
            {
                oStreamReader.Close();
            }
            catch (Exception e)
            {
                rsErr = rsErr + "\n\n Also failed to close configuration file (" + e.Message + ")";
            }

            return iRet;
        }

        /// <summary>
        /// Same copy-and-replace procedure as the overload above, but applied to the INI at
        /// sINIPath, which must already exist. The temp copy still lives at
        /// CommonApplicationData\Wrench.tmp, the same path the other overload uses.
        /// </summary>
        public int SetPrivateProfileString(string vsSection, string vsKey,
            string vsValue, string sINIPath, ref string rsErr)
        {
            /*------------------------------------------------*/
            /* Parameters : Section name of the value to set  */
            /*              Key name of the value to set      */
            /* Return     : 1 if successful, else -1         */
            /*------------------------------------------------*/

            /*-----------------*/
            /* Local Variables */
            /*-----------------*/
            string sFILE_PATH = "", sTempFilePath = "", sReadLine = "", sTempString = "";
            string sSection = "", sKey = "", sValue = "";
            StreamReader oStreamReader = null;
            StreamWriter oStreamWriter = null;

            int iRet = 0, iFound = 0, iKeyLen = 0;

            /*---------------------*/
            /* Initial Validations */
            /*---------------------*/
            iRet = -1;

            oStreamReader = null;
            oStreamWriter = null;

            if (vsSection.Trim() == "" || vsKey.Trim() == "")
            {
                rsErr = "Invalid Section or Key name.";
                goto ERR_ABORT;
            }

            /*-----------------------*/
            /* Adjust Section string */
            /*-----------------------*/
            sSection = vsSection.ToUpper();
            if (!sSection.StartsWith("["))
                sSection = "[" + sSection;
            if (!sSection.EndsWith("]"))
                sSection += "]";

            sKey = vsKey.ToUpper();

            /*-------------------------------*/
            /* Adjust the file name and path */
            /*-------------------------------*/
            try
            {
                sFILE_PATH = sINIPath;

                // A missing INI returns -1 before the temp file is touched.
                if (!System.IO.File.Exists(sFILE_PATH))
                {
                    rsErr = "File not found : " + sFILE_PATH;
                    iRet = -1;
                    goto ERR_ABORT;
                }

                sTempFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sTempFilePath += "\\Wrench.tmp";

                /*------------------------*/
                /* Create the temporary   */
                /* file before proceeding */
                /*------------------------*/
                oStreamWriter = new StreamWriter(sTempFilePath);
                oStreamWriter.Close();
            }
            catch (Exception e)
            {
                rsErr = "Failed to locate configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            /*---------------------------------------*/
            /* Attempt opening the configuration     */
            /* file to read the required information */
            /* in the section given.                 */
            /*--------------------------------------*/
            try
            {
                oStreamReader = File.OpenText(sFILE_PATH);
            }
            catch (Exception e)
            {
                rsErr = "Failed to open Configuration file. ERROR : " + e.Message;
                goto ERR_ABORT;
            }

            sReadLine = oStreamReader.ReadLine();

            /*---------------------------------------------*/
            /* Open the write file in append mode and save */
            /* the read information                        */
            /*---------------------------------------------*/
            oStreamWriter = new StreamWriter(sTempFilePath, true);
            oStreamWriter.WriteLine(sReadLine);
            oStreamWriter.Close();

            /*--------------------------------*/
            /* Search for the required Section*/
            /*--------------------------------*/
            iFound = 0;
            while (sReadLine != null)
            {
                sReadLine = sReadLine.ToUpper().Trim();
                if (sReadLine == sSection)
                {
                    iFound = 1;
                    sReadLine = oStreamReader.ReadLine();
                    break;
                }
                else
                {
                    sReadLine = oStreamReader.ReadLine();
                    oStreamWriter = new StreamWriter(sTempFilePath, true);
                    oStreamWriter.WriteLine(sReadLine);
                    oStreamWriter.Close();
                }

            }

            if (iFound == 0)
            {
                rsErr = "Specified section does not exist!";
            }
            else
            {
                /*-------------------------*/
                /* Search for the required KEY in this section     */
                /*-------------------------*/
                iFound = 0;
                while (sReadLine != null && sReadLine.Length > 0)
                {
                    sReadLine = sReadLine.Trim();

                    iKeyLen = sKey.Length;
                    sTempString = sReadLine;
                    if (sReadLine.Length >= iKeyLen)
                    {
                        sTempString = sReadLine.Substring(0, iKeyLen);
                    }

                    if (sTempString.ToUpper() == sKey)
                    {
                        oStreamWriter = new StreamWriter(sTempFilePath, true);
                        oStreamWriter.WriteLine(sKey + "=" + vsValue);
                        oStreamWriter.Close();
                        iFound = 1;
                    }
                    else
                    {
                        oStreamWriter = new StreamWriter(sTempFilePath, true);
                        oStreamWriter.WriteLine(sReadLine);
                        oStreamWriter.Close();
                    }

                    sReadLine = oStreamReader.ReadLine();
                }

                // The lines after the first blank line are copied as they are.
                while (sReadLine != null)
                {
                    oStreamWriter = new StreamWriter(sTempFilePath, true);
                    oStreamWriter.WriteLine(sReadLine);
                    oStreamWriter.Close();
                    sReadLine = oStreamReader.ReadLine();
                }

                if (iFound == 0)
                {
                    rsErr = "Specified KEY not found!";
                }
                else
                {
                    vsValue = sValue.Trim();

                    iRet = 1;
                }

                oStreamReader.Close();
                oStreamWriter.Close();

                oStreamReader = File.OpenText(sTempFilePath);
                sReadLine = oStreamReader.ReadToEnd();
                oStreamReader.Close();

                oStreamWriter = new StreamWriter(sFILE_PATH);
                oStreamWriter.Write(sReadLine);
                oStreamWriter.Close();
            }


            /*-------------------------*/
            /* Close the configuration */
            /* file opened for reading */
            /*-------------------------*/
        ERR_ABORT:
            try
            {
                oStreamReader.Close();
            }
            catch (Exception e)
            {
                rsErr = rsErr + "\n\n Also failed to close configuration file (" + e.Message + ")";
            }

            return iRet;
        }
        #endregion "Configuration File Methods"

        #region "Utility Methods"
        /// <summary>
        /// Prepares text for a SQL string literal: removes every "|", doubles each single quote and
        /// trims, so " a'b|c " becomes "a''bc". A null input throws.
        /// </summary>
        public string CompileSQL(string vsInput)
        {
            return vsInput.Replace("|", "").Replace("'", "''").Trim();
        }

        /// <summary>
        /// Builds the token sent with most server calls: the three server-token fields and the
        /// current UTC time as HHmmssff, joined with "|" and encrypted by
        /// Cryptography.Encrypt_String. Returns 1 with rsToken set, else -1 with rsToken either
        /// unchanged or emptied.
        /// </summary>
        private int CreateToken(ref string rsToken, ref string rsErr)
        {
            int iRet = -1;
            string sToken = "";
            string sTokenData = "";
            string sTime = "";

            try
            {
                // The time goes to hundredths of a second, so 14:05:09.37 UTC gives "14050937" and
                // tokens made at different hundredths differ.
                sTime = DateTime.UtcNow.ToString("HHmmssff");

                if (sServerToken_MACID.Equals(""))
                {
                    rsErr = "Token is not yet received from server";
                    goto L0;
                }

                if (sServerToken_UserID.Equals(""))
                {
                    rsErr = "Token is not yet received from server";
                    goto L0;
                }

                if (sServerToken_DateTime.Equals(""))
                {
                    rsErr = "Token is not yet received from server";
                    goto L0;
                }

                rsToken = "";
                sTokenData = sServerToken_UserID + "|" + sServerToken_MACID + "|" + sServerToken_DateTime + "|" + sTime;

                iRet = Cryptography.Encrypt_String(sTokenData, ref sToken, ref rsErr);
                if (!iRet.Equals(1))
                {
                    iRet = -1;
                    rsErr = "Unable to create token \r\n" + rsErr;
                    goto L0;
                }

                rsToken = sToken;
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                goto L0;
            }

            iRet = 1;
        L0:

            return iRet;

        }
        /// <summary>
        /// Appends vsTextToSave to vsFilePath, creating the file if needed, after a "Current Date:"
        /// header when the server date can be read. GetDate returns only 1 or -1, so the header
        /// appears only on success. Any exception shows an error box and returns false.
        /// </summary>
        public bool SaveToFile(string vsTextToSave, string vsFilePath)
        {
            string sServerDate = string.Empty;
            string sTime = string.Empty;


            try
            {
                FileStream fsSaveLogFile = new FileStream(vsFilePath, System.IO.FileMode.OpenOrCreate);
                fsSaveLogFile.Close();
                StreamWriter swLogFile = new StreamWriter(vsFilePath, true);
                if (GetDate(ref sServerDate, ref sTime) > -1)
                {
                    swLogFile.WriteLine("\r\nCurrent Date: " + sServerDate + "\r\n");
                }
                swLogFile.WriteLine(vsTextToSave);
                swLogFile.Flush();
                swLogFile.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to connect to server......(Please Contact Your System Administartor) ERROR : " + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// Tries vsURL first and, if that fails or is blank, tries vsPublicURL through the
        /// five-argument overload; returns 1 if either answers GetDate with 1. Each attempt points
        /// the shared proxy and the URL property at the URL being tried and resets its web proxy,
        /// so afterwards they hold the last URL tried, whether it worked or not.
        /// </summary>
        public int TestConnection(string vsURL, string vsPublicURL, string vsProxyURL,
            string vsProxyUserName, string vsProxyPassword, ref string rsErr)
        {
            #region "Check URL & Server access"

            int iRet = -1;
            string sTempServerDate = "";
            string sErr = "";
            bool bSuccess = false;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (vsURL.Trim().Length > 0)
                {
                    oWrenchServer.Url = vsURL;

                    oWrenchServer.Proxy = null;		// Resets the proxy

                    this.msURLPath = vsURL;

                    #region "Proxy Settings"
                    /////////////////////
                    ///** Proxy Stuff **///
                    /////////////////////
                    if (vsProxyURL.Trim() != "")
                    {
                        NetworkCredential credential = new NetworkCredential(vsProxyUserName, vsProxyPassword);
                        WebProxy proxy = new WebProxy(vsProxyURL, true);
                        proxy.Credentials = credential;
                        this.oWrenchServer.Proxy = proxy;
                    }
                    #endregion
                    try
                    {
                        // Exceptions from the probe are swallowed here so the public URL still
                        // gets tried; iRet then stays -1.
                        iRet = oWrenchServer.GetDate(ref sTempServerDate, ref sErr);
                    }
                    catch (Exception)
                    {

                    }
                    Cursor.Current = Cursors.Default;
                    if (iRet == 1)
                    {
                        bSuccess = true;
                    }
                }

                if (!bSuccess)
                {
                    if (vsPublicURL.Trim().Length > 0)
                    {
                        // The public attempt writes its error into sErr, so when both attempts
                        // fail the final message reports the public URL's failure.
                        iRet = TestConnection(vsPublicURL, vsProxyURL, vsProxyUserName, vsProxyPassword, ref sErr);
                        if (iRet == 1)
                        {
                            bSuccess = true;
                        }
                    }
                }

                if (!bSuccess)
                {
                    rsErr = "Invalid URL. Connection to server failed with following error\n\n" + sErr;
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = "Invalid URL. Connection to server failed with following error\n\n" + ex.Message;
                iRet = -1;
                goto L0;
            }
            iRet = 1;

        #endregion "Check URL & Server access"
        L0:
            return iRet;
        }

        /// <summary>
        /// Points the shared proxy and the URL property at vsPublicURL, with the given web proxy if
        /// any, and probes it with GetDate; returns 1 only when that returns 1. The new settings
        /// are kept even when the probe fails.
        /// </summary>
        public int TestConnection(string vsPublicURL, string vsProxyURL,
          string vsProxyUserName, string vsProxyPassword, ref string rsErr)
        {
            #region "Check URL & Server access"

            int iRet = -1;
            string sTempServerDate = "";
            string sErr = "";
            try
            {
                this.oWrenchServer.Url = vsPublicURL;
                this.oWrenchServer.Proxy = null;		// Resets the proxy
                this.msURLPath = vsPublicURL;

                #region "Proxy Settings"
                /////////////////////
                ///** Proxy Stuff **///
                /////////////////////
                if (vsProxyURL.Trim() != "")
                {
                    NetworkCredential credential = new NetworkCredential(vsProxyUserName, vsProxyPassword);
                    WebProxy proxy = new WebProxy(vsProxyURL, true);
                    proxy.Credentials = credential;
                    this.oWrenchServer.Proxy = proxy;
                }
                #endregion

                iRet = oWrenchServer.GetDate(ref sTempServerDate, ref sErr);
                Cursor.Current = Cursors.Default;
                if (!iRet.Equals(1))
                {
                    rsErr = "Invalid URL. Connection to server failed with following error\n\n" + sErr;
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = "Invalid URL. Connection to server failed with following error\n\n" + ex.Message;
                iRet = -1;
                goto L0;
            }
            iRet = 1;

        #endregion "Check URL & Server access"
        L0:
            return iRet;
        }

        /// <summary>
        /// Checks a download by comparing the local file's length with the size the server reports
        /// for sServerPath. Returns 1 when they match, 2 with a message when they differ, the
        /// server's own result when GetFileInfo does not return 1, and -1 on any exception, such as
        /// a missing local file. A string ServerURL selects a satellite server.
        /// </summary>
        public int CompareFile(string sClientPath, string sServerPath, object ServerURL, ref string rsErr)
        {
            int iRet = -1;
            long iSizeClient;
            string sMail = string.Empty;
            string sSeconds = string.Empty;
            long iSizeServer = 0;

            wrenchserver.WrenchServer objWrenchServer = null;

            try
            {
                FileInfo oFileInfo = new FileInfo(sClientPath);
                iSizeClient = oFileInfo.Length;

                if (!ServerURL.GetType().Equals(typeof(string)))
                    objWrenchServer = this.oWrenchServer;
                else
                    objWrenchServer = GetSatelliteServer(ServerURL.ToString());

                iRet = objWrenchServer.GetFileInfo(sServerPath, ref sMail, ref sSeconds, ref iSizeServer, ref rsErr);
                if (iRet == 1)
                {
                    if (iSizeClient == iSizeServer)
                        iRet = 1;
                    else
                    {
                        rsErr = "The file '" + Path.GetFileName(sClientPath) + "' could not be fully downloaded. Only " + iSizeClient.ToString() + " bytes of " + iSizeServer.ToString() + " could be copied.";
                        iRet = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
            }
            return iRet;
        }

        /// <summary>
        /// Probes the shared proxy as currently configured, without changing its URL or web proxy;
        /// returns 1 only when GetDate returns 1.
        /// </summary>
        public int TestConnection(ref string rsErr)
        {
            int iRet = -1;
            string sTempServerDate = "";
            string sErr = "";
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                iRet = oWrenchServer.GetDate(ref sTempServerDate, ref sErr);
                Cursor.Current = Cursors.Default;
                if (!iRet.Equals(1))
                {
                    rsErr = "Invalid URL. Connection to server failed with following error\n\n" + sErr;
                    iRet = -1;
                    goto L0;
                }
            }
            catch (Exception ex)
            {
                rsErr = "Invalid URL. Connection to server failed with following error\n\n" + ex.Message;
                iRet = -1;
                goto L0;
            }
            iRet = 1;

        L0:
            return iRet;
        }

        /// <summary>
        /// Start time for PrintDiagResult; DiagStart sets it and each print resets it.
        /// </summary>
        DateTime mdtDiaStart;

        public void DiagStart()
        {
            mdtDiaStart = DateTime.Now;
        }

        /// <summary>
        /// Appends a tab-separated line of message, start time, end time and elapsed milliseconds
        /// to UpgradeDiaResult.txt in the startup folder, then restarts the clock so successive
        /// calls time consecutive intervals; a print 250 ms after DiagStart logs 250. Write
        /// failures are ignored.
        /// </summary>
        public void PrintDiagResult(string sMessage)
        {
            try
            {
                string sAppPath = Application.StartupPath;
                DateTime dtBefore = DateTime.Now;
                TimeSpan TimeDiff = dtBefore - mdtDiaStart;

                sMessage = "\r\n" + sMessage + "\t" + mdtDiaStart.ToString() + "\t" + dtBefore.ToString() + "\t" + TimeDiff.TotalMilliseconds.ToString();
                File.AppendAllText(sAppPath + "//UpgradeDiaResult.txt", sMessage);
                mdtDiaStart = DateTime.Now;
            }
            catch
            {

            }
        }
        #endregion
        #region Upgrade Angel
        /// <summary>
        /// Decides whether a local file already matches the server's version row. Returns 1 when it
        /// does, 2 when a program file is newer than the server's, and -1 when it is older,
        /// differs, is missing or a column cannot be read. Program files (FILE_TYPE 2) are compared
        /// numerically through CompareVersion, rows targeting "Videos" always count as current, and
        /// other files need identical version strings. Sets the shared sServerVersion,
        /// sClientVersion and iRet fields.
        /// </summary>
        public int CheckVersion(string vsClientPath, DataRow vDrClientVer, DataRow vDrServerVer, ref string sErr)
        {
            try
            {
                iRet = -1;
                if (vsClientPath.Length > 0 && File.Exists(vsClientPath))
                {
                    if (vDrServerVer != null)
                        sServerVersion = vDrServerVer["FILE_VERSION"].ToString().Trim();

                    // A blank FILE_TYPE falls through to the Videos check; a non-numeric one
                    // throws and yields -1.
                    if (vDrServerVer["FILE_TYPE"].ToString().Length > 0 && Convert.ToInt32(vDrServerVer["FILE_TYPE"].ToString()) == (int)Tools.FileType.WrenchDllExe)
                    {

                        sClientVersion = vDrClientVer["FILE_VERSION"].ToString().Trim();

                        if (sClientVersion.Length > 0 && sServerVersion.Length > 0)
                        {
                            iRet = CompareVersion(sClientVersion, sServerVersion);
                        }
                    }
                    else if (vDrServerVer["VI_TARGET_PATH"].ToString().Trim().Equals("Videos"))
                    {
                        iRet = 1;
                    }
                    else
                    {
                        sServerVersion = vDrServerVer["FILE_VERSION"].ToString().Trim();
                        sClientVersion = vDrClientVer["FILE_VERSION"].ToString().Trim();
                        if (vDrServerVer.Table.Columns.Contains("DOWNLOAD_ESSENTIAL"))
                        {
                            // When the row has a DOWNLOAD_ESSENTIAL column set to "1", the result
                            // stays -1 whatever the versions; when the column holds anything else
                            // or is absent, equal strings give 1.
                            if (vDrServerVer["DOWNLOAD_ESSENTIAL"].ToString().Trim() != "1")
                            {
                                if (sServerVersion == sClientVersion)
                                    iRet = 1;
                            }
                        }
                        else
                            if (sServerVersion == sClientVersion)
                                iRet = 1;
                    }
                }
                return iRet;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int CompareVersion(string vsClientVersion, string vsServerVersion)
        {
            try
            {
                string[] sAssemblyClientVersion = vsClientVersion.Split('.');
                string[] sAssemblyServerVersion = vsServerVersion.Split('.');

                int iDllNumServer = 0, iDllNumClient = 0;

                if (sAssemblyClientVersion.Length != sAssemblyServerVersion.Length)
                    return -1;

                for (int i = 0; i < 4; i++)
                {
                    iDllNumServer = Convert.ToInt32(sAssemblyServerVersion[i].Trim());
                    iDllNumClient = Convert.ToInt32(sAssemblyClientVersion[i].Trim());

                    if (iDllNumClient < iDllNumServer)
                        return -1;

                    if (iDllNumClient > iDllNumServer)
                        return 2;
                }

                // A fifth server part that starts with "A" and is longer than one character is
                // compared numerically after the A, and the client must have such a part too.
                // Server 1.0.0.0.A12 with client 1.0.0.0.A9 gives -1, and with client A15 gives 2.
                // A fifth part not matching that pattern is ignored.
                if (sAssemblyServerVersion.Length > 4 && sAssemblyServerVersion[4].Length > 1 && sAssemblyServerVersion[4].Substring(0, 1) == "A")
                {
                    if (sAssemblyClientVersion[4].Length == 1 || sAssemblyClientVersion[4].Substring(0, 1) != "A")
                        return -1;

                    iDllNumServer = Convert.ToInt32(sAssemblyServerVersion[4].Substring(1));
                    iDllNumClient = Convert.ToInt32(sAssemblyClientVersion[4].Substring(1));
                    if (iDllNumClient < iDllNumServer)
                        return -1;
                    if (iDllNumClient > iDllNumServer)
                        return 2;
                }

                return 1;
            }

            catch (Exception)
            {
                return -1;
            }
        }



        /// <summary>
        /// Reads the FileVersion string of the file at vsClientPath. Returns true with it in
        /// sFileVersion, or false with a fixed message in sErr when the path is empty or missing or
        /// the file has no version string; in that case sFileVersion is empty or null.
        /// </summary>
        public bool CollectVersion(string vsClientPath, ref string sFileVersion, ref string sErr)
        {
            try
            {
                sFileVersion = string.Empty;

                if (vsClientPath.Length > 0 && File.Exists(vsClientPath))
                {
                    myFileVersion = FileVersionInfo.GetVersionInfo(vsClientPath);
                    sFileVersion = myFileVersion.FileVersion;
                }
                else 
                    throw new Exception("Path is not valid.");

                if (sFileVersion == null || !(sFileVersion.Length > 0))
                    throw new Exception("");

                return true;


            }
            catch (Exception)
            {
                sErr = "File " + vsClientPath + " is corrupted or version is not valid.";
                return false;
            }
        }

        public int CheckVersionWithServer(string vsClientPath, DataRow vDrServerVer, ref string sErr)
        {
            try
            {
                iRet = -1;
                if (vsClientPath.Length > 0 && File.Exists(vsClientPath) && vDrServerVer != null)
                {
                    if (vDrServerVer["FILE_TYPE"].ToString().Length > 0 && Convert.ToInt32(vDrServerVer["FILE_TYPE"].ToString()) == (int)Tools.FileType.WrenchDllExe)
                    {
                        sServerVersion = vDrServerVer["FILE_VERSION"].ToString().Trim();
                        if (CollectVersion(vsClientPath, ref sClientVersion, ref sErr))
                        {
                            if (sClientVersion.Length > 0 && sServerVersion.Length > 0)
                            {
                                if (!sClientVersion.Trim().Equals(sServerVersion))
                                {
                                    iRet = -1;
                                    sErr = "Latest version not exists in the vault path.";
                                }
                                else
                                    iRet = 1;
                            }
                            else
                                sErr = "Server version not specified.";
                        }
                    }
                    else
                        iRet = 1;
                }
                else
                    sErr = "Specified file path is not a valid / Data is not valid.";
                return iRet;

            }
            catch (Exception)
            {
                return -1;
            }
        }
        #endregion

    }

}

// Stand-in for the document server's SOAP web service: the web methods that the wizard's jobs
// reach, working on a SQLite database (wrench.db, built from seed.sql) and on the vault folder
// beside this file. Tokens are taken as they come: there is no sign-in here.
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Services;
using Mono.Data.Sqlite;

[WebService(Namespace = "http://tempuri.org/")]
public class WrenchServer : WebService
{
    private static string Site
    {
        get { return HttpRuntime.AppDomainAppPath; }
    }

    // A relative vault path is taken from the site's folder.
    private static string VaultFile(string sPath)
    {
        return Path.Combine(Site, sPath.Replace('\\', '/'));
    }

    // Temporary copies live in TEMP/ (server.sh makes it), which nginx serves as plain files.
    private static string TempFile(string sPath)
    {
        return Path.Combine(Site, "TEMP", Path.GetFileName(sPath.Replace('\\', '/')));
    }

    [WebMethod]
    public int GetDate(ref string rsDate, ref string rsErr)
    {
        rsDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        return 1;
    }

    [WebMethod]
    public int GetData(string vsToken, string[] vsSQL, int iUseTransaction, ref DataSet roDs, ref string rsErr, ref int iRecordCount)
    {
        try
        {
            roDs = new DataSet();
            iRecordCount = 0;
            using (SqliteConnection oCon = new SqliteConnection("Data Source=" + Path.Combine(Site, "wrench.db")))
            {
                oCon.Open();
                foreach (string sStatement in vsSQL)
                {
                    string sSQL = sStatement.Trim();
                    if (sSQL.StartsWith("*,"))
                        sSQL = sSQL.Substring(2);
                    DataTable oTable = new DataTable("Table" + (roDs.Tables.Count == 0 ? "" : roDs.Tables.Count.ToString()));
                    new SqliteDataAdapter(sSQL, oCon).Fill(oTable);
                    roDs.Tables.Add(oTable);
                    iRecordCount += oTable.Rows.Count;
                }
            }
            return 1;
        }
        catch (Exception oEx)
        {
            rsErr = oEx.Message;
            return -1;
        }
    }

    [WebMethod]
    public int GetFileInfo(string vsPath, ref string rsMail, ref string rsSeconds, ref long riSize, ref string rsErr)
    {
        FileInfo oFile = new FileInfo(VaultFile(vsPath));
        if (!oFile.Exists)
        {
            rsErr = "File not found in the vault: " + vsPath;
            return -1;
        }
        riSize = oFile.Length;
        return 1;
    }

    // riEof carries the offset of the next chunk from one call to the next.
    [WebMethod]
    public int GetFileNew(string vsToken, string vsPath, ref byte[] rbFile, ref int riEof, int iChunkSize, ref string rsErr)
    {
        try
        {
            using (FileStream oStream = File.OpenRead(VaultFile(vsPath)))
            {
                oStream.Position = riEof;
                rbFile = new byte[Math.Min((long)iChunkSize, oStream.Length - riEof)];
                oStream.Read(rbFile, 0, rbFile.Length);
                riEof += rbFile.Length;
                return riEof < oStream.Length ? 2 : 1;
            }
        }
        catch (Exception oEx)
        {
            rsErr = oEx.Message;
            return -1;
        }
    }

    [WebMethod]
    public int GetTempFilePath(string vsToken, int iMode, string vsExtension, ref string rsTempFileName, ref string rsErr)
    {
        rsTempFileName = TempFile(Guid.NewGuid().ToString("N") + ".tmp");
        return 1;
    }

    [WebMethod]
    public int CloneFile(string vsToken, string vsSourcePath, string vsTargetPath, ref string rsErr)
    {
        try
        {
            File.Copy(VaultFile(vsSourcePath), TempFile(vsTargetPath), true);
            return 1;
        }
        catch (Exception oEx)
        {
            rsErr = oEx.Message;
            return -1;
        }
    }

    [WebMethod]
    public int KillFile(string vsToken, string vsPath, ref string rsErr)
    {
        File.Delete(TempFile(vsPath));
        return 1;
    }
}

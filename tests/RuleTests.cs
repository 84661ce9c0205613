using System.Data;
using System.IO;
using DataBaseManager.Dataset;
using DeploymentWizard;
using Xunit;

namespace UpgradeAngel.Tests
{
    /// <summary>
    /// The rules the jobs rest on: version comparison, the config file and its cipher.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("1.0.0.0", "1.0.0.0", 1)]
        [InlineData("1.0.0.9", "1.0.1.0", -1)]
        [InlineData("1.2.0.0", "1.1.9.9", 2)]
        [InlineData("1.0.0.0.A2", "1.0.0.0.A3", -1)]
        [InlineData("1.0.0.0.A3", "1.0.0.0.A3", 1)]
        [InlineData("1.0.0.0", "1.0.0.0.A1", -1)]
        public void CompareVersion_OrdersPartsAndTheAPart(string vsClient, string vsServer, int iExpected)
        {
            Assert.Equal(iExpected, new Tools().CompareVersion(vsClient, vsServer));
        }

        [Theory]
        [InlineData("2", "", "1.0.0.0", "1.0.0.0", 1)]
        [InlineData("2", "", "1.0.0.0", "1.0.0.1", -1)]
        [InlineData("3", "Videos", "1", "2", 1)]
        [InlineData("3", "", "1", "1", 1)]
        [InlineData("3", "", "1", "2", -1)]
        public void CheckVersion_ComparesByFileType(string vsFileType, string vsTargetPath, string vsClient, string vsServer, int iExpected)
        {
            DataTable oTable = new DataTable("VERSION_INDEX");
            oTable.Columns.Add("FILE_TYPE");
            oTable.Columns.Add("VI_TARGET_PATH");
            oTable.Columns.Add("FILE_VERSION");
            string sErr = "", sFile = Path.GetTempFileName();
            Assert.Equal(iExpected, new Tools().CheckVersion(sFile, oTable.Rows.Add(vsFileType, vsTargetPath, vsClient), oTable.Rows.Add(vsFileType, vsTargetPath, vsServer), ref sErr));
            File.Delete(sFile);
            Assert.Equal(-1, new Tools().CheckVersion(sFile, oTable.Rows[0], oTable.Rows[1], ref sErr));
        }

        [Fact]
        public void Manager_WriteKeepsOtherKeys_ReadOfMissingKeyOrFileLeavesValue()
        {
            string sPath = Path.Combine(StandIn.NewFolder(), CConstants.IDS_CONFIG_XML), sErr = "", sValue = "";
            Assert.Equal(1, Manager.WriteData("SERVER", "SERVER_URL", "a", sPath, ref sErr));
            Assert.Equal(1, Manager.WriteData("AUTHENTICATION", "SERVER_ID", "", sPath, ref sErr));
            Assert.Equal(1, Manager.WriteData("SERVER", "SERVER_URL", "b", sPath, ref sErr));
            Assert.Equal(1, Manager.ReadData("SERVER", "SERVER_URL", ref sValue, sPath, ref sErr));
            Assert.Equal("b", sValue);
            Assert.Equal(1, Manager.ReadData("AUTHENTICATION", "SERVER_ID", ref sValue, sPath, ref sErr));
            Assert.Equal("", sValue);
            sValue = "kept";
            Assert.Equal(-1, Manager.ReadData("SERVER", "PROXY_URL", ref sValue, sPath, ref sErr));
            Assert.Equal(-1, Manager.ReadData("SERVER", "SERVER_URL", ref sValue, sPath + ".missing", ref sErr));
            Assert.Equal("kept", sValue);
        }

        [Fact]
        public void SetPrivateProfileString_ChangesTheKeyAndKeepsTheSectionsAfterABlankLine()
        {
            string sPath = Path.Combine(StandIn.NewFolder(), "Wrench.ini"), sErr = "";
            File.WriteAllText(sPath, "[INSTALLATION]\nTARGET=/a\n\n[SERVER]\nURL=old\n\n[PROXY]\nPROXYURL=\n");
            Assert.Equal(1, new Tools().SetPrivateProfileString("SERVER", "URL", "new", sPath, ref sErr));
            Assert.Equal("[INSTALLATION]\nTARGET=/a\n\n[SERVER]\nURL=new\n\n[PROXY]\nPROXYURL=\n", File.ReadAllText(sPath));
        }

        [Fact]
        public void GetServerList_ServerNotAnswering_Fails()
        {
            Tools oTools = new Tools();
            oTools.ServerURL = "http://127.0.0.1:9/WrenchServer.asmx";
            oTools.Initilise();
            DataSet oServers = null;
            string sErr = "";
            Assert.Equal(-1, oTools.GetServerList(ref oServers, ref sErr));
            Assert.NotEqual("", sErr);
        }

        [Fact]
        public void Cryptography_RoundTripsText_KeepsEmpty_RefusesPlainText()
        {
            string sCipher = "", sPlain = "", sErr = "";
            Assert.Equal(1, Cryptography.Encrypt_String("http://server/WrenchServer.asmx", ref sCipher, ref sErr));
            Assert.NotEqual("http://server/WrenchServer.asmx", sCipher);
            Assert.Equal(1, Cryptography.Decrypt_String(sCipher, ref sPlain, ref sErr));
            Assert.Equal("http://server/WrenchServer.asmx", sPlain.Replace("\0", ""));
            Assert.Equal(1, Cryptography.Encrypt_String("", ref sCipher, ref sErr));
            Assert.Equal(1, Cryptography.Decrypt_String(sCipher, ref sPlain, ref sErr));
            Assert.Equal("", sPlain);
            sPlain = "unchanged";
            Assert.Equal(-1, Cryptography.Decrypt_String("2", ref sPlain, ref sErr));
            Assert.Equal("unchanged", sPlain);
        }
    }
}

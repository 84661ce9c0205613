using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using DataBaseManager.Dataset;
using DeploymentWizard;
using Xunit;

namespace UpgradeAngel.Tests
{
    /// <summary>
    /// The program's jobs, each started as a user starts it, against the server stand-in.
    /// </summary>
    public class JobTests
    {
        private const string NET_FRAMEWORK_4 = "/etc/mono/registry/LocalMachine/software/microsoft/net framework setup/ndp/v4";
        private const string REGISTRY_ENTRY = "/etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/upgrade angel - wrench ent.net";

        /// <summary>
        /// The values of the program's registry entry as the registry keeps them on disk (this
        /// process's own registry would answer from its cache), or null without the entry.
        /// </summary>
        private static string RegistryEntry()
        {
            string sValues = Path.Combine(REGISTRY_ENTRY, "values.xml");
            return File.Exists(sValues) ? File.ReadAllText(sValues) : null;
        }

        private static string Log(string vsTarget)
        {
            return File.ReadAllText(Path.Combine(vsTarget, CConstants.IDS_INSTALL_UPDATE_LOG));
        }

        [Fact]
        public void FirstInstall_FromConnectionWindow_InstallsAndNextRunReadsItsConfig()
        {
            // A machine without an earlier install: no program shortcuts and no registry entry.
            string sPrograms = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "applications", "WrenchENT.NET");
            if (Directory.Exists(sPrograms))
                Directory.Delete(sPrograms, true);
            if (Directory.Exists(REGISTRY_ENTRY))
                Directory.Delete(REGISTRY_ENTRY, true);
            string sTarget = StandIn.NewFolder();
            Process oProcess = StandIn.Start(StandIn.NewFolder(), "");
            StandIn.FocusWindow();
            StandIn.Xdo("type " + StandIn.Url);
            StandIn.Xdo("key Tab Tab Tab Tab space");
            System.Threading.Thread.Sleep(3000);
            StandIn.Xdo("key Tab Tab ctrl+a");
            StandIn.Xdo("type " + sTarget);
            StandIn.Xdo("key Tab Tab space");
            StandIn.Finish(oProcess, 120);

            foreach (string sFile in new[] { "WrenchENT.exe", "Readme.txt", "Help/Guide.txt", "ErpLink.dll", "UpgradeAngel.exe", "WrenchENT.started" })
                Assert.True(File.Exists(Path.Combine(sTarget, sFile)), sFile);
            Assert.False(File.Exists(Path.Combine(sTarget, "CadLink.dll")));
            Assert.Contains("Downloading... WrenchENT.exe", Log(sTarget));
            Assert.Contains(">" + sTarget + "<", RegistryEntry());
            Assert.Contains(sTarget, File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "WrenchENT.lnk")));

            // The next run from the installed folder reads the config that the window wrote,
            // finds everything up to date and starts the client program again.
            string sLog = Log(sTarget);
            StandIn.Finish(StandIn.Start(sTarget, ""), 60);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(sTarget, "WrenchENT.started")).Length);
            Assert.Equal(sLog, Log(sTarget));
        }

        [Fact]
        public void InstallFromIni_InstallsIntoItsTargetAndStartsTheClient()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            Assert.True(File.Exists(Path.Combine(sTarget, "WrenchENT.started")));
            Assert.True(File.Exists(Path.Combine(sTarget, "Help", "Guide.txt")));
            string sValue = "", sPlain = "", sErr = "";
            Assert.Equal(1, Manager.ReadData("AUTHENTICATION", "SERVER_ID", ref sValue, Path.Combine(sTarget, CConstants.IDS_CONFIG_XML), ref sErr));
            Assert.Equal(1, Cryptography.Decrypt_String(sValue, ref sPlain, ref sErr));
            Assert.Equal("2", sPlain.Replace("\0", ""));
        }

        [Fact]
        public void UpdateCheck_FetchesChangedComponentOverWebRequestAndRemovesObsoleteFile()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            File.WriteAllText(Path.Combine(sTarget, "Obsolete.dll"), "old");
            StandIn.Sql("UPDATE VERSION_INDEX SET FILE_VERSION='2' WHERE VI_COMPONENT='Readme.txt'; UPDATE CONFIG_TRANSPORT SET FILE_TRANSPORT=2;");
            try
            {
                StandIn.Finish(StandIn.Start(sTarget, ""), 60);
            }
            finally
            {
                StandIn.Sql("UPDATE VERSION_INDEX SET FILE_VERSION='1' WHERE VI_COMPONENT='Readme.txt'; UPDATE CONFIG_TRANSPORT SET FILE_TRANSPORT=1;");
            }
            string sUpdate = Log(sTarget).Substring(Log(sTarget).LastIndexOf("Checking for new updates"));
            Assert.Contains("Downloading... Readme.txt", sUpdate);
            Assert.DoesNotContain("Downloading... WrenchENT.exe", sUpdate);
            Assert.Contains("Updates are successfully downloaded", sUpdate);
            Assert.False(File.Exists(Path.Combine(sTarget, "Obsolete.dll")));
            DataSet oLocal = new DataSet();
            oLocal.ReadXml(Path.Combine(sTarget, CConstants.IDS_VERSION_XML));
            Assert.Equal("2", oLocal.Tables["VERSION_INDEX"].Select("VI_COMPONENT='Readme.txt'")[0]["FILE_VERSION"]);
        }

        [Fact]
        public void StoredUrlNotAnswering_OpensConnectionWindowFilledWithStoredValues()
        {
            string sFolder = StandIn.NewFolder(), sDeadUrl = "http://127.0.0.1:9/WrenchServer.asmx", sCipher = "", sErr = "";
            Cryptography.Encrypt_String(sDeadUrl, ref sCipher, ref sErr);
            Manager.WriteData("SERVER", "SERVER_URL", sCipher, Path.Combine(sFolder, CConstants.IDS_CONFIG_XML), ref sErr);
            Process oProcess = StandIn.Start(sFolder, "");
            try
            {
                StandIn.FocusWindow();
                StandIn.Xdo("key ctrl+a ctrl+c");
                Assert.Equal(sDeadUrl, StandIn.Tool("xclip", "-o -selection clipboard"));
            }
            finally
            {
                oProcess.Kill();
            }
        }

        [Fact]
        public void StartedFromReadOnlyFolder_HandsOverToItsCopyInTheTempFolder()
        {
            string sMedia = StandIn.NewFolder(), sTemp = StandIn.NewFolder(), sCipher = "", sErr = "";
            Cryptography.Encrypt_String(StandIn.Url, ref sCipher, ref sErr);
            Manager.WriteData("SERVER", "SERVER_URL", sCipher, Path.Combine(sMedia, CConstants.IDS_CONFIG_XML), ref sErr);
            File.Copy(Path.Combine(StandIn.Root, "src", "bin", "UpgradeAngel.exe"), Path.Combine(sMedia, "UpgradeAngel.exe"));
            StandIn.Tool("mount", "--bind " + sMedia + " " + sMedia);
            string sTmpDir = Environment.GetEnvironmentVariable("TMPDIR");
            Environment.SetEnvironmentVariable("TMPDIR", sTemp);
            try
            {
                StandIn.Tool("mount", "-o remount,bind,ro " + sMedia);
                StandIn.Finish(StandIn.Start(sMedia, ""), 30);
                StandIn.WaitFor(() => File.Exists(Path.Combine(sTemp, "WrenchENT.started")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMPDIR", sTmpDir);
                StandIn.Tool("umount", "-l " + sMedia);
            }
        }

        [Fact]
        public void Uninstall_RemovesComponentsConfigVersionFileAndRegistryEntry()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            Process oProcess = StandIn.Start(sTarget, "-U");
            try
            {
                StandIn.WaitFor(() => !File.Exists(Path.Combine(sTarget, CConstants.IDS_VERSION_XML)) && RegistryEntry() == null);
                System.Threading.Thread.Sleep(1000);
            }
            finally
            {
                oProcess.Kill();
            }
            foreach (string sFile in new[] { "WrenchENT.exe", "Readme.txt", "Help/Guide.txt", "ErpLink.dll", CConstants.IDS_CONFIG_XML })
                Assert.False(File.Exists(Path.Combine(sTarget, sFile)), sFile);
        }

        [Fact]
        public void ProcessIdArgument_EndsThatProcessBeforeTheUpdate()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            Process oClient = Process.Start("sleep", "600");
            StandIn.Finish(StandIn.Start(sTarget, oClient.Id.ToString()), 60);
            Assert.True(oClient.WaitForExit(5000));
        }

        [Fact]
        public void NetFramework4Missing_UpdateCheckRunsItsInstallerThroughCmdThenStartsTheClient_OrFailsWithoutIt()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            string sPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(StandIn.Root, "stubs", "Windows") + ":" + sPath);
            Directory.Delete(NET_FRAMEWORK_4, true);
            Process oProcess = null;
            try
            {
                // Started from another folder, as a shortcut may start it.
                StandIn.Finish(StandIn.Start(sTarget, "", StandIn.NewFolder()), 60);
                Assert.True(Directory.Exists(NET_FRAMEWORK_4));
                Assert.Equal(2, File.ReadAllLines(Path.Combine(sTarget, "WrenchENT.started")).Length);

                // A server that does not serve the installer: the update check fails and says so.
                Directory.Delete(NET_FRAMEWORK_4, true);
                File.Delete(Path.Combine(sTarget, "en_.net_framework_4_full_x86_x64_508940.exe"));
                StandIn.Sql("UPDATE VERSION_INDEX SET VI_IS_ESSENTIAL=-1 WHERE VI_ID=9;");
                oProcess = StandIn.Start(sTarget, "");
                StandIn.WaitFor(() => Log(sTarget).Contains("en_.net_framework_4_full_x86_x64_508940.exe is missing"));
                Assert.False(oProcess.HasExited);
            }
            finally
            {
                if (oProcess != null)
                    oProcess.Kill();
                StandIn.Sql("UPDATE VERSION_INDEX SET VI_IS_ESSENTIAL=1 WHERE VI_ID=9;");
                Environment.SetEnvironmentVariable("PATH", sPath);
                Directory.CreateDirectory(NET_FRAMEWORK_4);
            }
        }

        [Fact]
        public void ComponentMissingFromVault_FailsAndLogsTheError()
        {
            string sTarget = StandIn.NewFolder();
            StandIn.InstallFromIni(sTarget);
            StandIn.Sql("INSERT INTO VERSION_INDEX VALUES (99, 'Missing.dll', '', '\\CLIENT_FILES\\Missing.dll', 1, '1', 5, 0, 1, 0);");
            Process oProcess = StandIn.Start(sTarget, "");
            try
            {
                StandIn.WaitFor(() => Log(sTarget).Contains("Error downloading... Missing.dll"));
                Assert.False(oProcess.HasExited);
            }
            finally
            {
                oProcess.Kill();
                StandIn.Sql("DELETE FROM VERSION_INDEX WHERE VI_ID=99;");
            }
        }
    }
}

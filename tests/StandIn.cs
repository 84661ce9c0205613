using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeAngel.Tests
{
    /// <summary>
    /// Reaches the server stand-in that stubs/WrenchServer/server.sh started, and runs the program.
    /// </summary>
    static class StandIn
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("WRENCH_URL") ?? "http://127.0.0.1:18085/WrenchServer.asmx";

        public static string Root
        {
            get
            {
                string sDir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(sDir, "stubs")))
                    sDir = Path.GetDirectoryName(sDir);
                return sDir;
            }
        }

        /// <summary>Runs SQL on the stand-in's database.</summary>
        public static void Sql(string sSql)
        {
            Tool("sqlite3", Path.Combine(Root, "stubs", "WrenchServer", "wrench.db") + " \"" + sSql + "\"");
        }

        public static string NewFolder()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "ua-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        /// <summary>
        /// Starts the built program (a copy of it in vsFolder) under mono, from vsWorkingFolder or
        /// else vsFolder.
        /// </summary>
        public static Process Start(string vsFolder, string vsArgs, string vsWorkingFolder = null)
        {
            string sExe = Path.Combine(vsFolder, "UpgradeAngel.exe");
            if (!File.Exists(sExe))
                File.Copy(Path.Combine(Root, "src", "bin", "UpgradeAngel.exe"), sExe);
            ProcessStartInfo oInfo = new ProcessStartInfo("mono", "\"" + sExe + "\" " + vsArgs);
            oInfo.UseShellExecute = false;
            oInfo.WorkingDirectory = vsWorkingFolder ?? vsFolder;
            oInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(oInfo);
        }

        public static void Finish(Process oProcess, int iSeconds)
        {
            Assert.True(oProcess.WaitForExit(iSeconds * 1000), "the program did not end");
        }

        /// <summary>Installs into vsTarget from a Wrench.ini beside the program, as a user would.</summary>
        public static void InstallFromIni(string vsTarget)
        {
            string sMedia = NewFolder();
            File.WriteAllText(Path.Combine(sMedia, "Wrench.ini"), "[INSTALLATION]\nSERVERNAME=Site Server\nTARGET=" + vsTarget +
                "\n[SERVER]\nURL=" + Url + "\nPUBLIC_URL=\n[PROXY]\nPROXYURL=\nPROXY_LOGIN=\nPROXY_PWD=\n");
            Finish(Start(sMedia, ""), 120);
        }

        /// <summary>Runs a command-line tool to its successful end and returns what it printed.</summary>
        public static string Tool(string vsProgram, string vsArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo(vsProgram, vsArgs);
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardOutput = true;
            Process oProcess = Process.Start(oInfo);
            string sOut = oProcess.StandardOutput.ReadToEnd();
            Assert.True(oProcess.WaitForExit(60000), vsProgram + " " + vsArgs);
            Assert.Equal(0, oProcess.ExitCode);
            return sOut;
        }

        /// <summary>Runs xdotool on the X display and returns what it printed.</summary>
        public static string Xdo(string vsArgs)
        {
            return Tool("xdotool", vsArgs).Trim();
        }

        /// <summary>Waits for the program's window and gives it the keyboard.</summary>
        public static void FocusWindow()
        {
            Xdo("windowfocus --sync " + Xdo("search --sync --onlyvisible --name \"^Upgrade Angel$\"").Split('\n')[0]);
        }

        public static void WaitFor(Func<bool> vfCondition)
        {
            for (int i = 0; i < 600 && !vfCondition(); i++)
                Thread.Sleep(100);
            Assert.True(vfCondition());
        }
    }
}

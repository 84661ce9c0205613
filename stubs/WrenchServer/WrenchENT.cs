// Stand-in for the client program that the wizard installs and starts (a host program outside
// this project): it notes that it was started in WrenchENT.started beside itself.
using System;
using System.IO;
using System.Reflection;

[assembly: AssemblyFileVersion("1.0.0.0")]

static class WrenchENT
{
    static void Main(string[] vsArgs)
    {
        string sFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        File.AppendAllText(Path.Combine(sFolder, "WrenchENT.started"), DateTime.Now.ToString("s") + Environment.NewLine);
    }
}

// Stand-in for the .NET Framework 4 installer (en_.net_framework_4_full_x86_x64_508940.exe), a
// host program outside this project: it creates the .NET 4 key in the registry and exits 0, or
// exits 1603 (a fatal error during installation) where it cannot create the key.
using System;
using Microsoft.Win32;

static class NetFramework4Setup
{
    static int Main(string[] vsArgs)
    {
        try
        {
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4").Close();
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1603;
        }
    }
}

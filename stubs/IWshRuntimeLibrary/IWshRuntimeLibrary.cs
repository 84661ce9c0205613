// Stand-in for Windows Script Host's COM library (Interop.IWshRuntimeLibrary.dll), which does
// not exist off Windows: only the members that CShortCutManager calls. Special folders are
// folders of this machine's user; a shortcut is a text file that names its target.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshCollection
    {
        object Item(ref object Index);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public interface WshShell
    {
        IWshCollection SpecialFolders { get; }
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public IWshCollection SpecialFolders
        {
            get { return new SpecialFolderCollection(); }
        }

        public object CreateShortcut(string PathLink)
        {
            return new Shortcut(PathLink);
        }

        private class SpecialFolderCollection : IWshCollection
        {
            public object Item(ref object Index)
            {
                string sPath;
                switch (Convert.ToString(Index))
                {
                    case "AllUsersDesktop":
                        sPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        break;
                    case "AllUsersPrograms":
                        sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "applications");
                        break;
                    default:
                        return "";
                }
                Directory.CreateDirectory(sPath);
                return sPath;
            }
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string sPathLink;

            public Shortcut(string PathLink)
            {
                sPathLink = PathLink;
            }

            public string TargetPath { get; set; }

            public void Save()
            {
                File.WriteAllText(sPathLink, "[Shortcut]\nTarget=" + TargetPath + "\n");
            }
        }
    }
}

/*
 * Stand-in for COM's Windows Script Host object model (IWshRuntimeLibrary, the wshom.ocx interop),
 * with only the members the setup helper and the admin tool call. Save writes the link file at the
 * path given to CreateShortcut as plain text instead of a binary .lnk:
 *   [Shortcut]
 *   TargetPath=<target>
 *   Description=<description>
 * Like the real Save, it fails when the link's folder does not exist.
 */
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string Description { get; set; }

        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string PathLink)
        {
            fullName = PathLink;
        }

        public string TargetPath { get; set; }

        public string Description { get; set; }

        public void Save()
        {
            File.WriteAllText(fullName, "[Shortcut]\r\nTargetPath=" + TargetPath + "\r\nDescription=" + Description + "\r\n");
        }
    }
}

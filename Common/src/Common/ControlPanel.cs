/*
 * The admin tool's way into the setup helper's and the uninstaller's own registry
 * and uninstall code, whose files this library compiles too (see LORVEBEX.CommonLibrary.csproj).
 * Each call sets what that program's Main sets before it runs.
 */
using System;
using System.IO;

namespace Common
{
    public static class ControlPanel
    {
        /// <summary>
        /// The product key under the vendor key whose TARGETDIR_PRO folder exists, as the setup
        /// helper finds it to record Version.
        /// </summary>
        public static string FusionParentRegKey()
        {
            ServerConfigurationManager.Program.FusionParentRegKey_CheckBit = Environment.Is64BitOperatingSystem ? @"SOFTWARE\\WOW6432Node\\LORVEBEX\\" : @"SOFTWARE\\LORVEBEX\\";
            return ServerConfigurationManager.Program.FusionParentRegKey();
        }

        /// <summary>
        /// Runs the uninstaller's job: shortcuts, the Control Panel item and the tool's files in bin.
        /// </summary>
        public static void RemoveApplication()
        {
            if (GET_EXE_PATH.Program.winDrive == null)
            {
                GET_EXE_PATH.Program.winDrive = Path.GetPathRoot(Environment.SystemDirectory);
            }
            GET_EXE_PATH.Program.ControlPanel_RemoveApplication_ExtTool();
        }
    }
}

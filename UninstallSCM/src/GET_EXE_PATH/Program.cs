/*
 * Uninstalls the Server Configuration Manager tool. Main finds the system drive root, then
 * ControlPanel_RemoveApplication_ExtTool runs the cleanup steps in order, and WriteLog records
 * failures to a daily file. The cleanup kills running DatabaseAdministrator processes and deletes
 * Start Menu and desktop shortcuts. It then picks the 32- or 64-bit LORVEBEX registry base and
 * uses FusionParentRegKey to find the product subkey whose Control Panel CLSID it reads, blanks
 * and unregisters. GetValue then scans the product subkeys for TARGETDIR_PRO and stores the
 * install root in static state, which the file deletions depend on. Most steps have their own try,
 * so one failure does not stop the rest.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using RegToolPath;
using Microsoft.Win32;

namespace GET_EXE_PATH
{
    static class Program
    {

        /// <summary>
        /// Set by GetValue to the install directory plus "LTM\" or "FDM\"; the file deletions build
        /// every bin\ path under it.
        /// </summary>
        static string lorvebexRootPath;
        static string productIconConfig_Value;
        /// <summary>
        /// Set by GetValue to the registry path, with a trailing backslash, of the subkey that
        /// supplied lorvebexRootPath.
        /// </summary>
        static string fusionParentRegKey_x;
        /// <summary>
        /// The local processName in ControlPanel_RemoveApplication_ExtTool shadows this field, so
        /// the cleanup does not touch it.
        /// </summary>
        static string processName;
        static string fusionParentRegKey_CheckBit;
        static string isFusionEMM;
        static string tARGETDIR_PRO;
        /// <summary>
        /// Root of the system drive with a trailing backslash, set in Main before any other work;
        /// the paths built in this class append to it with no separator of their own.
        /// </summary>
        static string win_Drive;

        public static string LorvebexRootPath
        {
            get { return lorvebexRootPath; }
            set { lorvebexRootPath = value; }
        }

        public static string ProductIconConfig_Value
        {
            get { return productIconConfig_Value; }
            set { productIconConfig_Value = value; }
        }

        public static string FusionParentRegKey_x
        {
            get { return fusionParentRegKey_x; }
            set { fusionParentRegKey_x = value; }
        }

        public static string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }

        public static string FusionParentRegKey_CheckBit
        {
            get { return fusionParentRegKey_CheckBit; }
            set { fusionParentRegKey_CheckBit = value; }
        }

        public static string IsFusionEMM
        {
            get { return isFusionEMM; }
            set { isFusionEMM = value; }
        }
        public static string TARGETDIR_PRO
        {
            get { return tARGETDIR_PRO; }
            set { tARGETDIR_PRO = value; }
        }
        public static string winDrive
        {
            get { return win_Drive; }
            set { win_Drive = value; }
        }

        [STAThread]
        static void Main()
        {
            // A failure of the WriteLog call in the catch below is not caught anywhere.
            try
            {
                // For example, a system directory of C:\Windows\system32 gives "C:\"; the trailing
                // backslash matters because later code appends "ProgramData\..." or "Users"
                // directly.
                winDrive = Path.GetPathRoot(Environment.SystemDirectory);
                ControlPanel_RemoveApplication_ExtTool();
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "Server Configuration Manager Unregistration Failed..."); 
            }
        }

        public static void ControlPanel_RemoveApplication_ExtTool()
        {
            string controlPanelKey = "";
            string hklm_REG_KEY = "";
            try
            {
                string processName = "DatabaseAdministrator";
                {
                    Process[] processes = null;
                    try
                    {
                        // A failure to list or kill a process is logged, and the cleanup carries
                        // on with the shortcuts.
                        processes = Process.GetProcessesByName(processName);
                        foreach (Process p in processes)
                        {
                            p.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "Stoping EXE " + processName);
                    }
                }

                try
                {
                    try
                    {
                        // The LTM and VMS Start Menu folders are each tried in their own try, so a
                        // failure in one does not skip the other.
                        if (File.Exists(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\LTM\\Server Configuration Manager.lnk"))
                            File.Delete(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\LTM\\Server Configuration Manager.lnk");
                    }
                    catch
                    { }
                    try
                    {
                        if (File.Exists(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\VMS\\Server Configuration Manager.lnk"))
                            File.Delete(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\VMS\\Server Configuration Manager.lnk");
                    }
                    catch
                    { }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "Desktop:Delete start Menu");
                }
                try
                {
                    // Removes the shortcut from the All Users desktop path; per-profile and Public
                    // desktops are handled by the next call.
                    if (File.Exists(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk"))
                        File.Delete(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk");
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "Desktop:Delete Shortcut Menu to all user");
                }
                try
                {
                    // DeleteDesktopShortcutForAllUsers does not read its three arguments, so
                    // LorvebexRootPath, which GetValue has not yet set at this point, has no
                    // effect here.
                    DeleteDesktopShortcutForAllUsers("Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe", LorvebexRootPath + "bin\\Tool.ico");
                }
                catch(Exception ex)
                {
                    WriteLog(ex.ToString(), "Desktop:Delete Shortcut Menu to all user---2");
                }
                // The presence of Program Files (x86) selects the WOW6432Node branch, where
                // HKLM\SOFTWARE entries of 32-bit programs are redirected on 64-bit Windows.
                if (Is64BitOperatingSystem())
                    hklm_REG_KEY = @"SOFTWARE\\WOW6432Node\\LORVEBEX\\";
                else
                    hklm_REG_KEY = @"SOFTWARE\\LORVEBEX\\";

                // Yields the base plus the first product subkey that has a TARGETDIR_PRO value, or
                // the base itself if there is none. Key opens are not guarded here, so a registry
                // error jumps to the outermost catch and skips the rest of the cleanup.
                string parentRegKey = FusionParentRegKey(hklm_REG_KEY, hklm_REG_KEY);

                using (RegistryKey Reg_ProductKey = Registry.LocalMachine.OpenSubKey(parentRegKey, true))
                {
                    if (Reg_ProductKey != null)
                    {
                        try
                        {
                            // A missing value makes ToString throw on null; the empty catch leaves
                            // controlPanelKey as "", which later skips the Control Panel key
                            // removal.
                            controlPanelKey = Reg_ProductKey.GetValue("CONFIGURATION_TOOL_REGISTER_KEY").ToString();
                        }
                        catch
                        { }
                        // Blanked only after the read, so the CLSID is captured first; the empty
                        // value is written even when none existed before.
                        Reg_ProductKey.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", "", RegistryValueKind.String);
                    }
                }
                try
                {
                    // With no CLSID recorded, only the registry removal is skipped; the log entry
                    // and file deletions below still run.
                    if (!string.IsNullOrEmpty(controlPanelKey))
                    {
                        if (Is64BitOperatingSystem())
                        {
                            // DeleteSubKey throws if the NameSpace entry has subkeys of its own;
                            // that exception lands in the catch that logs only the message, and
                            // the file deletions are then skipped.
                            RegistryKey nameSpaceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Explorer\ControlPanel\NameSpace\", true);
                            nameSpaceKey.DeleteSubKey(controlPanelKey, false);
                            // Both branches remove the whole CLSID tree, and neither throws when
                            // a key is already absent.
                            RegistryKey DelKey = Registry.ClassesRoot.OpenSubKey(@"WOW6432Node\CLSID\", true);
                            DelKey.DeleteSubKeyTree(controlPanelKey, false);
                        }
                        else
                        {
                            RegistryKey nameSpaceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ControlPanel\NameSpace\", true);
                            nameSpaceKey.DeleteSubKey(controlPanelKey, false);
                            RegistryKey DelKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\", true);
                            DelKey.DeleteSubKeyTree(controlPanelKey, false);
                        }
                    }
                    // Logged even when controlPanelKey is empty, in which case the message ends
                    // with the bare dash.
                    WriteLog("Application Un-Registered from Control Panel.-" + controlPanelKey, "Application Un-Registered from Control Panel");
                    try
                    {
                        DirectoryInfo di2 = new DirectoryInfo(LorvebexRootPath + @"bin\");

                        // This call must come before the file deletes, because it is the only
                        // place LorvebexRootPath is set. Its return value is discarded; only that
                        // side effect is used.
                        GetValue("TARGETDIR_PRO", hklm_REG_KEY, hklm_REG_KEY);

                        // Each delete has its own empty catch, so a locked or protected file does
                        // not stop the rest, and File.Delete does not throw for a file that is
                        // already gone. If GetValue found no matching subkey, LorvebexRootPath is
                        // null and each path becomes relative, such as "bin\Tool.ico", resolved
                        // against the current directory.
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\DatabaseAdministrator.exe.config");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServerConfigurationManager_Temp.exe.config");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServerConfigurationManagerScript.exe.config");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServerConfigurationManager.exe.config");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\printPreview.xps");
                        }
                        catch
                        { }
                        try
                        {
                            // Windows keeps the file of a running executable locked, so killing
                            // DatabaseAdministrator at the start of this method is what lets this
                            // delete go through.
                            File.Delete(LorvebexRootPath + @"bin\DatabaseAdministrator.exe");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServerConfigurationManager.exe");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServerConfigurationManagerScript.exe");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\FlashControlV71.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Microsoft.Deployment.WindowsInstaller.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\SAPBusinessObjects.WPF.Viewer.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\SAPBusinessObjects.WPF.ViewerShared.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Spire.License.dll");
                        }
                        catch
                        {}
                       
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Spire.Pdf.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\System.Windows.Controls.DataVisualization.Toolkit.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\LORVEBEX.CommonLibrary.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\LORVEBEX.DataLibrary.dll");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\WPFToolkit.dll"); 
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\IISComponents.xml");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\notification.wav");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Template_SSLClientAuthClient.inf");
                        }
                        catch
                        {}
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Tool.ico");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\UpgradeSQLScript.sql");
                        }
                        catch
                        { } 
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\BouncyCastle.Cryptography.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\iTextSharp.LGPLv2.Core.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\IWshRuntimeLibrary.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Microsoft.Office.Interop.Excel.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\Microsoft.Web.Administration.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\ServiceControlManager.StandIn.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\SkiaSharp.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\System.Buffers.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\System.Memory.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\System.Numerics.Vectors.dll");
                        }
                        catch
                        { }
                        try
                        {
                            File.Delete(LorvebexRootPath + @"bin\System.Runtime.CompilerServices.Unsafe.dll");
                        }
                        catch
                        { }
                       
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "delete all");
                    }
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged here, without the stack trace that the other
                    // handlers record.
                    WriteLog(ex.Message, "Application Un-Registered from Control Panel. from SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace");;
                }
            }
            catch (Exception ex)
            {
                // Reached when FusionParentRegKey or the writable OpenSubKey above throws, for
                // example without write access to HKLM; every step after the failing one is
                // skipped.
                WriteLog(ex.ToString(), "Failed to Application Un-Registered in Control Panel");
            }
        }

        /// <summary>
        /// Deletes Server Configuration Manager.lnk from each profile folder under the drive's
        /// Users folder; the shortcut name is fixed in the body, so AppName, AppExe and icoFilePath
        /// are not read.
        /// </summary>
        public static void DeleteDesktopShortcutForAllUsers(string AppName, string AppExe, string icoFilePath)
        {
            StringBuilder sbLog = new StringBuilder();
            try
            {
                string[] DIRList;
                // GetDirectories returns full paths, such as "C:\Users\Public", which the Public
                // comparison below relies on.
                DIRList = System.IO.Directory.GetDirectories(winDrive + @"Users");
                for (int i = 0; i < DIRList.Length; i++)
                {
                    string DirForDesktopDirList = DIRList[i];
                    // A failure in one profile, such as a denied folder, is swallowed so the loop
                    // moves on to the next directory.
                    try
                    {
                        // For "C:\Users\Public" the upper-cased path "C:\USERS\PUBLIC" equals
                        // winDrive + "USERS\PUBLIC", so its Public Desktop folder is used; if that
                        // folder is missing, the else branch tries Public\Desktop instead.
                        if (DirForDesktopDirList.ToUpper() == winDrive + "USERS\\PUBLIC" && System.IO.Directory.Exists(DirForDesktopDirList + "\\Public Desktop"))
                        {
                            if (File.Exists(DirForDesktopDirList + "\\Public Desktop\\Server Configuration Manager.lnk"))
                                File.Delete(DirForDesktopDirList + "\\Public Desktop\\Server Configuration Manager.lnk");
                        }
                        else if (System.IO.Directory.Exists(DirForDesktopDirList + "\\Desktop"))
                        {
                            if (File.Exists(DirForDesktopDirList + "\\Desktop\\Server Configuration Manager.lnk"))
                                File.Delete(DirForDesktopDirList + "\\Desktop\\Server Configuration Manager.lnk");
                        }
                    }
                    catch (Exception ex)
                    { }
                }
            }
            catch (Exception ex)
            {
                // Only a failure to list the Users folder itself reaches here, since per-profile
                // errors are caught inside the loop.
                WriteLog(ex.ToString(), "Create Desktop Shortcut-For All User");
            }
            finally
            {
                // Nothing in this method appends to sbLog, so every call writes an entry with an
                // empty body under this label.
                WriteLog(sbLog.ToString(), "Create Desktop Shortcut-For All User");
            }
        }

        /// <summary>
        /// Treats a Program Files (x86) folder on the system drive as the sign of 64-bit Windows;
        /// no OS or process API is consulted.
        /// </summary>
        static bool Is64BitOperatingSystem()
        {
            if ((Directory.Exists(winDrive + "Program Files (x86)")))
                return true;
            else return false;
        }

        /// <summary>
        /// Appends one framed entry per call and opens and closes the file each time. There is no
        /// try here, so an IO or permission error propagates to the caller, including callers that
        /// are already inside a catch.
        /// </summary>
        public static void WriteLog(string strLog, string Operation)
        {
            StreamWriter sw;
            FileStream fs = null;
            DirectoryInfo di = null;

            string Path = Environment.SystemDirectory + "\\Logs\\";

            // The file name carries only the day, Log-MM-dd-yyyy.txt, so all entries from one day
            // share a file under the system directory's Logs folder.
            Path = Path + "Log-" + System.DateTime.Today.ToString("MM-dd-yyyy") + ".txt";
            FileInfo fileInfo = new FileInfo(Path);
            di = new DirectoryInfo(fileInfo.DirectoryName);
            if (!di.Exists)
                di.Create();

            if (!fileInfo.Exists)
            {
                fs = fileInfo.Create();
            }
            else
            {
                // FileMode.Append opens the existing file with its position at the end, so earlier
                // entries are kept.
                fs = new FileStream(Path, FileMode.Append);
            }

            sw = new StreamWriter(fs);
            sw.WriteLine("================================================================================================");
            // The header line frames the operation label and a millisecond timestamp with runs of
            // equals signs, separating entries in the shared daily file.
            sw.WriteLine("=====" + Operation + "=====" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:fff") + "=====");
            sw.WriteLine(strLog);
            sw.WriteLine("================================================================================================");
            // Closing the writer flushes it and also closes fs.
            sw.Close();
        }

        /// <summary>
        /// Returns the base key plus the name of the first subkey whose TARGETDIR_PRO is non-empty,
        /// with no trailing backslash. For example, base "SOFTWARE\LORVEBEX\" and subkey "P1" give
        /// "SOFTWARE\LORVEBEX\P1". If no subkey qualifies, the base is returned unchanged. The second
        /// parameter is not read.
        /// </summary>
        public static string FusionParentRegKey(string FusionParentRegKey, string FusionParentRegKey_CheckBit)
        {
            string strKeyPath = "";
            // Opening with writable set to true means a caller without write rights gets an
            // exception, which is not caught in this method.
            using (RegistryKey Reg_VendorKey = Registry.LocalMachine.OpenSubKey(FusionParentRegKey, true))
            {
                if (Reg_VendorKey != null)
                {
                    for (int i = 0; i < Reg_VendorKey.SubKeyCount; i++)
                    {
                        // GetSubKeyNames is fetched again on every pass and indexed by i, so
                        // subkeys are tried in the registry's enumeration order.
                        strKeyPath = FusionParentRegKey + Reg_VendorKey.GetSubKeyNames()[i] + "\\";
                        using (RegistryKey Reg_ProductKey = Registry.LocalMachine.OpenSubKey(strKeyPath, true))
                        {
                            if (Reg_ProductKey != null)
                            {
                                try
                                {
                                    // A missing TARGETDIR_PRO makes ToString throw; the catch
                                    // leaves FusionParentRegKey as it was, and the loop moves on
                                    // to the next subkey.
                                    string strPath = Reg_ProductKey.GetValue("TARGETDIR_PRO").ToString();
                                    if (!string.IsNullOrEmpty(strPath))
                                    {
                                        // Appends the bare subkey name with no trailing backslash,
                                        // and break keeps the first match.
                                        FusionParentRegKey += Reg_VendorKey.GetSubKeyNames()[i];
                                        break;
                                    }
                                    strPath = "";

                                }
                                catch
                                {
                                    FusionParentRegKey = string.IsNullOrEmpty(FusionParentRegKey) ? "" : FusionParentRegKey;
                                }
                            }
                        }
                    }
                }
            }
            return FusionParentRegKey;
        }


        /// <summary>
        /// Unlike FusionParentRegKey there is no break, so the last subkey with a non-empty value
        /// decides LorvebexRootPath and fusionParentRegKey_x. The return value is whatever the final
        /// subkey produced, so it can be "" even when an earlier subkey matched.
        /// </summary>
        public static string GetValue(string strKey, string FusionParentRegKey, string FusionParentRegKey_CheckBit)
        {
            try
            {
                string strPath = "";
                string strKeyPath = "";

                // The caller passes the LORVEBEX base rather than the result of
                // FusionParentRegKey, so every product subkey under the base is scanned here.
                using (RegistryKey Reg_VendorKey = Registry.LocalMachine.OpenSubKey(FusionParentRegKey, true))
                {
                    if (Reg_VendorKey != null)
                    {
                        for (int i = 0; i < Reg_VendorKey.SubKeyCount; i++)
                        {
                            strKeyPath = FusionParentRegKey + Reg_VendorKey.GetSubKeyNames()[i] + "\\";
                            using (RegistryKey Reg_ProductKey = Registry.LocalMachine.OpenSubKey(strKeyPath, true))
                            {
                                try
                                {
                                    // A null subkey or missing value throws inside this try and
                                    // resets strPath to "", so that subkey leaves the static
                                    // fields untouched.
                                    strPath = Reg_ProductKey.GetValue(strKey).ToString();
                                    if (!string.IsNullOrEmpty(strPath))
                                    {
                                        // "LTM" is matched case-sensitively and "EVRITRA"
                                        // case-insensitively. For example, "D:\App\" becomes
                                        // "D:\App\FDM\", and "D:\LTM\" becomes "D:\LTM\LTM\". The
                                        // value is assumed to end in a backslash.
                                        lorvebexRootPath = (strPath.Contains(@"LTM")) || (strPath.ToUpper().Contains(@"EVRITRA")) ? strPath + "LTM\\" : strPath + "FDM\\";
                                        // Keeps the trailing backslash, unlike the path that
                                        // FusionParentRegKey returns.
                                        fusionParentRegKey_x = strKeyPath;
                                    }
                                    else
                                        strPath = "";
                                }
                                catch
                                {
                                    strPath = "";
                                }
                            }
                        }
                    }
                }
                return strPath;
            }
            catch (Exception ex)
            {
                // Reached when opening the base key, listing its subkeys or opening a product
                // subkey fails; fields set by earlier subkeys are kept, and "" is returned.
                WriteLog(ex.ToString(), "REGEDIT GET DIR PATH");
                return "";
            }
        }

    }
}

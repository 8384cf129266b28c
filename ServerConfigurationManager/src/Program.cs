/*
 * Finds the product's install folder through the vendor registry key, extracts the files embedded
 * in this executable into that folder's bin directory, and then configures the tool. Main picks
 * the 32-bit or 64-bit registry path, calls GetValue to fill LorvebexRootPath and
 * FusionParentRegKey_x, and goes on to RunUpgradeSCript only when that root and its bin folder
 * exist. RunUpgradeSCript decrypts the product web.config with aspnet_regiis to read three
 * appSettings values, then starts re-encryption. It fills placeholders in a template config for
 * this tool, runs the extracted script executable, stores the product DLL version in the registry,
 * and creates Start menu, desktop and Control Panel entries. The helpers share the static
 * properties below, and most paths they build start from LorvebexRootPath or winDrive, so Main
 * must set those first. Progress and errors go through WriteLog, which writes under
 * LorvebexRootPath.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;


namespace ServerConfigurationManager
{
    /// <summary>
    /// Setup entry point and helpers. Most helpers read the static state that Main and GetValue
    /// set, so GetValue must run before anything that builds paths from LorvebexRootPath.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Install root with a trailing backslash and a product subfolder, such as "D:\X\LTM\".
        /// Other code appends "bin\\", "Logs" and similar parts directly, so the trailing backslash
        /// matters. GetValue sets it; Main falls back to "C:\\" when no product is found.
        /// </summary>
        public static string LorvebexRootPath { get; set; }
        /// <summary>
        /// Value of the appSettings entry keyed ProductIconConfig, read by RunUpgradeSCript and put
        /// in place of {ProductIconConfig}. It stays null when web.config has no such entry.
        /// </summary>
        public static string ProductIconConfig_Value { get; set; }
        /// <summary>
        /// Full path, with a trailing backslash, of the product subkey whose folder GetValue
        /// accepted last.
        /// </summary>
        public static string FusionParentRegKey_x { get; set; }
        /// <summary>
        /// Name of the process that RunUpgradeSCript kills before it extracts files. It is also
        /// used in that step's log title.
        /// </summary>
        public static string ProcessName { get; set; }
        /// <summary>
        /// Vendor key path under HKEY_LOCAL_MACHINE. Main sets it from the OS bitness, and GetValue
        /// and FusionParentRegKey read it.
        /// </summary>
        public static string FusionParentRegKey_CheckBit { get; set; }

        /// <summary>
        /// Copied from the IsFusionEMM appSettings entry into the {IsFusionEMM} placeholder.
        /// </summary>
        public static string IsFusionEMM { get; set; }
        /// <summary>
        /// Root of the system drive, for example "C:\" from "C:\Windows\system32". It ends in a
        /// backslash, so paths such as "Windows\\..." are appended without a separator.
        /// </summary>
        public static string winDrive { get; set; }
        /// <summary>
        /// Copied from the IsAndroidShow appSettings entry into the {IsAndroidShow} placeholder.
        /// </summary>
        public static string IsAndroidShow { get; set; }



        /// <summary>
        /// Windows Forms needs a single-threaded apartment, and the message boxes and the COM
        /// shortcut object used later run on this thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must run before the first window or message box is shown, or Windows
            // Forms refuses the rendering setting.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // On a 64-bit OS the vendor key is looked up under WOW6432Node, the area that holds
            // registrations made by 32-bit programs.
            if (Environment.Is64BitOperatingSystem)
            {
                FusionParentRegKey_CheckBit = @"SOFTWARE\\WOW6432Node\\LORVEBEX\\";
            }
            else
            {
                FusionParentRegKey_CheckBit = @"SOFTWARE\\LORVEBEX\\";
            }

            // Set before GetValue so that later helpers can build system paths such as the
            // aspnet_regiis and Start menu locations.
            winDrive = Path.GetPathRoot(Environment.SystemDirectory);

            // The return value is not used here. GetValue is called for its side effect: it sets
            // LorvebexRootPath and FusionParentRegKey_x, and the check below tests that property.
            string strPath = GetValue("TARGETDIR_PRO");
            // An empty root means no product subkey named an existing folder under TARGETDIR_PRO.
            if (!string.IsNullOrEmpty(LorvebexRootPath))
            {
                // Every extracted file lands in bin, so setup stops here with a message when that
                // folder is missing, before anything is killed or written.
                if(!System.IO.Directory.Exists(LorvebexRootPath + "bin\\"))
                {
                    MessageBox.Show(LorvebexRootPath + "bin\\" +
                   "We have detected that a valid version of Management Server is not present." +
                   "This software cannot be used without a valid Management Server software installed.");
                    return;
                }

                // Runs the whole configuration sequence; its own try/finally logs the outcome, so
                // Main ends after it.
                RunUpgradeSCript();
            }
            else
            {
                // This gives WriteLog a folder to write to, because the log path is built from
                // LorvebexRootPath.
                LorvebexRootPath = "C:\\";
                // This branch only informs the user and logs; nothing is extracted or registered.
                MessageBox.Show(  "We have detected that a valid version of Management Server is not present." +
                  "This software cannot be used without a valid Management Server software installed.");
                WriteLog("We have detected that a valid version of Management Server is not present.This software cannot be used without a valid Management Server software installed.", "Server Configuration Manager Installation");
            }
        }

       
        /// <summary>
        /// Returns the first product subkey under the vendor key whose TARGETDIR_PRO names an
        /// existing folder, joined without a trailing backslash (for example
        /// "SOFTWARE\WOW6432Node\LORVEBEX\\" plus "X"). If none matches, the parent key path itself
        /// comes back.
        /// </summary>
        public static string FusionParentRegKey()
        {
            string registryPath = FusionParentRegKey_CheckBit;
            string strKeyPath = "";
            using (RegistryKey vendorKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                if (vendorKey != null)
                {
                    // Subkeys are tried in the order GetSubKeyNames returns them, and the name
                    // array is fetched again on each pass.
                    for (int subKeyIndex = 0; subKeyIndex < (vendorKey.SubKeyCount); subKeyIndex++)
                    {
                        strKeyPath = registryPath + vendorKey.GetSubKeyNames()[subKeyIndex] + "\\";

                        using (RegistryKey productKey = Registry.LocalMachine.OpenSubKey(strKeyPath, true))
                        {
                          
                            if (productKey != null)
                            {

                                try
                                {
                                    // A subkey without TARGETDIR_PRO yields null, and ToString
                                    // throws; the catch below swallows that and the loop moves on
                                    // to the next subkey.
                                    string targetPath = productKey.GetValue("TARGETDIR_PRO").ToString();
                                    if (!string.IsNullOrEmpty(targetPath) && System.IO.Directory.Exists(targetPath))
                                    {
                                        // Appends the subkey name without a trailing backslash,
                                        // unlike strKeyPath. The break keeps the first match,
                                        // whereas GetValue lets the last match win, so the two can
                                        // name different subkeys when several are valid.
                                        registryPath += vendorKey.GetSubKeyNames()[subKeyIndex];
                                        break;

                                    }
                                    else
                                    {
                                        targetPath = "";
                                    }
                                }
                                catch
                                {

                                    // Leaves registryPath unchanged, so a failing subkey neither
                                    // ends the search nor alters the result.
                                    registryPath = (string.IsNullOrEmpty(registryPath) ? "" : registryPath);
                                }
                            }
                           
                        }
                    }
                }
            }
            // When nothing matched this is still the vendor path, and callers then read and write
            // their values on the vendor key itself.
            return registryPath;
        }
        /// <summary>
        /// Writes Value as a string under keyPath and returns true, or returns false without
        /// writing when the key does not exist. If opening or writing throws, the inner catch
        /// creates the key and writes Value as a DWord instead. Only when that also throws does the
        /// outer catch log and return false.
        /// </summary>
        public static bool SetRegisterKeyVale(string keyPath, string Key, object Value)
        {
            RegistryKey ltm = null;
            try
            {
                try
                {
                    using (var regKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                    {
                        if (regKey != null)
                        {
                            regKey.SetValue(Key, Value, Microsoft.Win32.RegistryValueKind.String);
                            regKey.Close();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                    // CreateSubKey opens the key when it already exists, so this fallback also
                    // covers a key that exists but could not be opened for writing.
                    ltm = Registry.LocalMachine.CreateSubKey(keyPath);
                    ltm.SetValue(Key, Value, Microsoft.Win32.RegistryValueKind.DWord);
                    ltm.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error Set Register key value path:" + keyPath + "-" + ex.ToString(), "SetRegisterKeyVale-ServerConfigurationManager");
                return false;
            }
        }
        /// <summary>
        /// Places a shortcut to bin\ServerConfigurationManager.exe in the public desktop folders
        /// and in each profile's Desktop under winDrive\Users. Each target is deleted before it is
        /// written. Successes are gathered in one log entry, written in finally whether or not an
        /// exception occurred.
        /// </summary>
        public static void CreateDesktopShortcutForAllUsers(string AppName,string AppExe, string icoFilePath)
        {
            StringBuilder strLogAppendLine = new StringBuilder();
            try
            {
                // Windows paths are case-insensitive, so "USERS\\PUBLIC" matches the usual
                // "Users\Public" folder.
                if (System.IO.Directory.Exists(winDrive + "USERS\\PUBLIC\\Public Desktop"))
                {
                    if (System.IO.File.Exists(winDrive + "USERS\\PUBLIC\\Public Desktop\\Server Configuration Manager.lnk"))
                    {
                        System.IO.File.Delete(winDrive + "USERS\\PUBLIC\\Public Desktop\\Server Configuration Manager.lnk");
                    }
                    CreateShortcut(winDrive + "USERS\\PUBLIC\\Public Desktop\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");

                    strLogAppendLine.AppendLine(winDrive + " shortcut created");
                }
                if (System.IO.Directory.Exists(winDrive + "USERS\\PUBLIC\\Desktop"))
                {
                    if (System.IO.File.Exists(winDrive + "USERS\\PUBLIC\\Desktop\\Server Configuration Manager.lnk"))
                    {
                        System.IO.File.Delete(winDrive + "USERS\\PUBLIC\\Desktop\\Server Configuration Manager.lnk");
                    }
                    CreateShortcut(winDrive + "USERS\\PUBLIC\\Desktop\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");

                    strLogAppendLine.AppendLine(winDrive + " shortcut created");
                }
                // This path is fixed to drive C:. CreateShortcut already catches and logs its own
                // errors, so this empty catch only covers anything that escapes it.
                try
                {
                    CreateShortcut("C:\\Users\\All Users\\Desktop\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");
                }
                catch
                {

                }
                // Each folder directly under Users is treated as a profile, including Public and
                // Default.
                string[] allUserF = System.IO.Directory.GetDirectories(winDrive + "Users");
                foreach (string Profile in allUserF)
                {
                    // The comparison is exact after ToUpper, so it matches only when winDrive is
                    // also upper case, for example "C:\USERS\PUBLIC". Public without a "Public
                    // Desktop" folder falls through to the Desktop check, so Public\Desktop can
                    // receive the same shortcut twice.
                    if ((Profile.ToUpper() == (winDrive + "USERS\\PUBLIC")) && System.IO.Directory.Exists(Profile + "\\Public Desktop"))
                    {
                        if (System.IO.File.Exists(Profile + "\\Public Desktop\\Server Configuration Manager.lnk"))
                        {
                            System.IO.File.Delete(Profile + "\\Public Desktop\\Server Configuration Manager.lnk");
                        }
                        CreateShortcut(Profile + "\\Public Desktop\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");

                        strLogAppendLine.AppendLine(Profile + " shortcut created");
                    }
                    else if (System.IO.Directory.Exists(Profile + "\\Desktop"))
                    {
                        if (System.IO.File.Exists(Profile + "\\Desktop\\Server Configuration Manager.lnk"))
                        {
                            System.IO.File.Delete(Profile + "\\Desktop\\Server Configuration Manager.lnk");
                        }
                        CreateShortcut(Profile + "\\Desktop\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");

                        strLogAppendLine.AppendLine(Profile + " shortcut created");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as an unreadable Users folder, stops the remaining profiles;
                // the shortcuts made so far stay in place.
                WriteLog( ex.ToString(), "Create Desktop Shortcut-For All User");
            }
            finally
            {
                WriteLog(strLogAppendLine.ToString(), "Create Desktop Shortcut-For All User");
            }
        }
        /// <summary>
        /// Scans every product subkey under the vendor key for the value strKey. It keeps the
        /// folder state from the last subkey whose value names an existing directory, and returns
        /// the value from the last subkey examined. Errors outside the per-subkey catch are logged
        /// and give "".
        /// </summary>
        public static string GetValue(string strKey)
        {
            try
            {
                // Depends on Main having set FusionParentRegKey_CheckBit; GetValue must not run
                // before that.
                string registryPath = FusionParentRegKey_CheckBit;
                string strKeyPath = "";
                string targetPath = ""; 
                using (RegistryKey vendorKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    if (vendorKey != null)
                    {
                        for (int subKeyIndex = 0; subKeyIndex < (vendorKey.SubKeyCount); subKeyIndex++)
                        {
                            strKeyPath = registryPath + vendorKey.GetSubKeyNames()[subKeyIndex] + "\\";

                            using (RegistryKey productKey = Registry.LocalMachine.OpenSubKey(strKeyPath, true))
                            {
                                try
                                {
                                    // A subkey that cannot be opened gives a null productKey, and
                                    // a missing value gives null. Either way a
                                    // NullReferenceException lands in the catch below, which
                                    // clears targetPath.
                                    targetPath = productKey.GetValue(strKey).ToString();
                                    if (!string.IsNullOrEmpty(targetPath) && System.IO.Directory.Exists(targetPath))
                                    {
                                        // The root is the registered install folder plus a product
                                        // subfolder. For example, "D:\Evritra\" becomes
                                        // "D:\Evritra\LTM\", and any path without LTM or EVRITRA
                                        // gets "FDM\". The "LTM" test is case-sensitive, while the
                                        // EVRITRA test is not.
                                        LorvebexRootPath = targetPath.Contains("LTM") || targetPath.ToUpper().Contains("EVRITRA") ? targetPath + "LTM\\" : targetPath + "FDM\\";
                                        // The loop does not break after a match, so when several
                                        // product subkeys hold a valid folder, the last one
                                        // enumerated decides LorvebexRootPath and
                                        // FusionParentRegKey_x.
                                        FusionParentRegKey_x = strKeyPath;
                                    }
                                    else
                                    {
                                        targetPath = "";
                                    }
                                }
                                catch
                                {
                                    targetPath = "";
                                }
                            }
                        }
                    }
                }
                // This holds the value from the last subkey examined. A later subkey with a
                // missing or invalid folder resets it to "", even though LorvebexRootPath may
                // already have been set by an earlier match.
                return targetPath;
            }
            catch (Exception ex)
            {
                // Reached when the vendor key itself cannot be opened, for example with a null
                // path or without write access.
                WriteLog(ex.ToString(), "REGEDIT GET DIR PATH");
                return "";
            }


        }

        /// <summary>
        /// Starts aspnet_regiis to encrypt one section of the web.config in the folder
        /// WebPathDestination with the named protection provider. It does not wait for the process,
        /// so RunUpgradeSCript sleeps afterwards. The tool path is fixed to the 32-bit .NET
        /// Framework v4 folder on winDrive.
        /// </summary>
        private static void EncryptWebConfig(string WebPathDestination,string section,string DataProvider )
        {
            //Start: Encrypt Web.Config for Server Credentials

            ProcessStartInfo startinfoAspnet_regiis = new ProcessStartInfo(winDrive + "Windows\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_regiis.exe");
            // With the quoted values RunUpgradeSCript passes, this becomes: -pef "appSettings"
            // "D:\X\LTM\Site" -prov "DataProtectionConfigurationProvider". -pef takes the folder
            // that holds web.config, not the file itself.
            startinfoAspnet_regiis.Arguments = "-pef " + section + " \"" + WebPathDestination + "\" -prov " + DataProvider;
            startinfoAspnet_regiis.UseShellExecute = false;
            startinfoAspnet_regiis.CreateNoWindow = true;
            Process.Start(startinfoAspnet_regiis);
            //Finish: Encrypt Web.Config for Server Credentials
        }

        /// <summary>
        /// The counterpart of EncryptWebConfig. It waits for the process to exit, so the file is
        /// decrypted when it returns.
        /// </summary>
        private static void DecryptWebConfig(string WebPathDestination, string section)
        {
            //Start: Decrypt Web.Config for Server Credentials

            ProcessStartInfo startinfoAspnet_regiis = new ProcessStartInfo(winDrive + "Windows\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_regiis.exe");
            // As with -pef, the folder is passed rather than the file. No provider is given,
            // because aspnet_regiis reads it from the encrypted section.
            startinfoAspnet_regiis.Arguments = "-pdf " + section + " \"" + WebPathDestination + "\"";
            startinfoAspnet_regiis.UseShellExecute = false;
            startinfoAspnet_regiis.CreateNoWindow = true;
            Process.Start(startinfoAspnet_regiis).WaitForExit();
            //Finish: Decrypt Web.Config for Server Credentials
        }

        /// <summary>
        /// Performs setup in a fixed order: kill the running process, extract the embedded files,
        /// read settings from the decrypted web.config and start re-encryption, write this tool's
        /// config, run the script executable, record the version, then create the shortcuts and the
        /// Control Panel entry. A failure after the kill step skips everything after it, and the
        /// log is written in finally either way.
        /// </summary>
        private static void RunUpgradeSCript()
        {
            StringBuilder strLogStringBuilder = new StringBuilder();
            

            strLogStringBuilder.AppendLine("Fusion Configuration Tool ..Extracting Files.");
            ProcessName = "DatabaseAdministrator";

            try
            {
                Process[] engProcess = null;
                    // Every process with that name is killed before bin is written to. A failure
                    // is only logged, and extraction continues.
                    engProcess = Process.GetProcessesByName(ProcessName);
                    foreach (Process p in engProcess)
                    {
                        p.Kill();
                    }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "Stoping EXE " + ProcessName);
            }
            try
            {
                Assembly executingAssembly2 = Assembly.GetExecutingAssembly();
                String[] resourceNames = executingAssembly2.GetManifestResourceNames();
                List<String> resourceName = new List<String>();
                foreach (String str in resourceNames)
                {
                    // Names ending in ".resources" are compiled resource tables rather than
                    // embedded files, so only the others are written to disk.
                    if (!str.EndsWith(".resources"))
                    {
                        resourceName.Add(str);
                    }
                }

                var curAsm = Assembly.GetExecutingAssembly();
                foreach (string strResourceName in resourceName)
                {
                    // Removes the assembly-name prefix: with assembly name A,
                    // "A.Resource.Tool.ico" becomes "Tool.ico". A name without that prefix is
                    // written under its full resource name.
                    var filename = strResourceName.Replace(curAsm.GetName().Name + ".Resource.", "");
                    ExtractSaveResource(strResourceName, LorvebexRootPath + "bin\\" + filename);
                    // Pauses half a second after each file.
                    Thread.Sleep(500);
                }

                // Quoted so the section name forms a single argument on the aspnet_regiis command
                // line.
                string strSection = "\"" + "appSettings" + "\"";
                string UPService_WebPathDestination = LorvebexRootPath + ("\\Service\\web.config");
                string SITE_WebPathDestination = LorvebexRootPath + ("\\Site\\web.config");


                // The test is case-sensitive. "D:\X\LTM\" gives "D:\X\LTM\Site", and a root such
                // as "D:\X\FDM\" gives "D:\X\FDM\FDMSite".
                string WebPathDestination = LorvebexRootPath.Contains("LTM") ? (LorvebexRootPath + "Site") : ( LorvebexRootPath + "FDMSite");
                // DecryptWebConfig waits for aspnet_regiis, so decryption ends before the file is
                // read.
                DecryptWebConfig(WebPathDestination, strSection);
                // The XDocument is turned back into text and parsed again into an XmlDocument so
                // that XPath can be used. Root.ToString omits the XML declaration.
                XDocument doc = XDocument.Load(WebPathDestination + "\\web.config");
                var _document = new XmlDocument();
                _document.LoadXml(doc.Root.ToString());

                // Matches only add elements directly under configuration/appSettings, so settings
                // elsewhere in the file are not read.
                XmlNodeList _nodes = _document.SelectNodes("//configuration/appSettings/add");
                foreach (System.Xml.XmlNode node in _nodes)
                {
                    XmlAttributeCollection attrCollection = node.Attributes;
                    // Each node either supplies the value when its key matches or keeps the
                    // current value, so a duplicate key lets the last entry win. A node without a
                    // key attribute throws, which ends the whole setup in the outer catch.
                    ProductIconConfig_Value = (attrCollection.GetNamedItem("key").Value == "ProductIconConfig") ? attrCollection.GetNamedItem("value").Value : ProductIconConfig_Value;
                    IsFusionEMM = (attrCollection.GetNamedItem("key").Value == "IsFusionEMM") ? attrCollection.GetNamedItem("value").Value : IsFusionEMM;
                    IsAndroidShow = (attrCollection.GetNamedItem("key").Value == "IsAndroidShow") ? attrCollection.GetNamedItem("value").Value : IsAndroidShow;
                }

                string strDataProvider = "\"" + "DataProtectionConfigurationProvider" + "\"";
                // Encryption starts right away, and the five-second sleep gives aspnet_regiis time
                // to finish because the process is not awaited.
                EncryptWebConfig(WebPathDestination, strSection, strDataProvider);
                Thread.Sleep(5000);

                string ProductName =  "";
                string strSITE ="";
                string strService="";
                string strServiceName="";
                // Both tests run, and FDM is checked second, so a root containing both, such as
                // "D:\LTM\FDM\", ends up with the FDM names. A root with neither leaves all four
                // strings empty.
                if (LorvebexRootPath.Contains("LTM"))
                {
                    ProductName = "LTM";
                    strSITE = "Site";
                    strService = "Service";
                    strServiceName = "LTMWindowsService";
                }
                if (LorvebexRootPath.Contains("FDM"))
                {
                    ProductName = "FDM";
                    strSITE = "FDMSite";
                    strService = "FDMService";
                    strServiceName = "VMSWindowsService";
                }
                StringBuilder strToolConfig = new StringBuilder();
                // Each placeholder in the template is replaced by the matching value.
                // String.Replace with a null new value removes the placeholder, so a setting
                // absent from web.config leaves an empty slot. AppendLine adds one newline at the
                // end.
                strToolConfig.AppendLine(File.ReadAllText(LorvebexRootPath + "bin\\ServerConfigurationManager_Temp.exe.config").Replace("{ProductIconConfig}", ProductIconConfig_Value).Replace("{Site}", ProductName).Replace("{SitePath}", strSITE).Replace("{ServicePath}", strService).Replace("{ParentWindowsServiceName}", strServiceName).Replace("{IsFusionEMM}", IsFusionEMM).Replace("{IsAndroidShow}", IsAndroidShow));
                var path = LorvebexRootPath + "bin\\ServerConfigurationManager.exe.config";
                // File.Create makes a new file or empties an existing one, so the previous
                // ServerConfigurationManager.exe.config is replaced as a whole.
                using (var sr = new StreamWriter(File.Create(path)))
                {
                    if (!File.Exists(path))
                    {
                        File.Create(path);
                    }
                    sr.Write(strToolConfig.ToString());
                }
                // Waits ten seconds after writing the config before the script is started.
                Thread.Sleep(10000);

                string upgradeScriptFullPath = LorvebexRootPath + "bin\\ServerConfigurationManagerScript.exe";

                strLogStringBuilder.AppendLine("Fusion Configuration Tool SQL Upgrade run Script.....Work In Progress");
                Process processExe = new Process();
                // The script runs from the system drive root rather than from bin.
                processExe.StartInfo.WorkingDirectory = winDrive;
                processExe.StartInfo.FileName = "cmd.exe";
                processExe.StartInfo.CreateNoWindow = true;
                processExe.StartInfo.UseShellExecute = false;
                processExe.StartInfo.RedirectStandardOutput = true;
                processExe.StartInfo.RedirectStandardError = true;

                // cmd /c strips the outer pair of quotes, which leaves the path quoted once, so a
                // path with spaces still reaches cmd as one token.
                processExe.StartInfo.Arguments = ("/c \"\"" + upgradeScriptFullPath + "\"\"");
                processExe.Start();
                // The redirected output is read and dropped, so a full pipe cannot block the
                // script. Setup blocks here until it exits; its exit code is not read.
                processExe.BeginOutputReadLine();
                processExe.BeginErrorReadLine();
                processExe.WaitForExit();

                strLogStringBuilder.AppendLine("Fusion Configuration Tool SQL Upgrade run Script.....Completed");

                strLogStringBuilder.AppendLine("LorvebexRootPath:-------" + LorvebexRootPath + strSITE+  "\\bin\\WebDeviceManager.dll");
                // LoadFile loads the DLL into this process, where it stays loaded until exit; only
                // its Location is used, to read the file version.
                Assembly webDeviceManager = Assembly.LoadFile(LorvebexRootPath + strSITE + "\\bin\\WebDeviceManager.dll");
                string dllVersion = FileVersionInfo.GetVersionInfo(webDeviceManager.Location).ProductVersion.Replace('.', '_');
                strLogStringBuilder.AppendLine("productVersion:-------" + dllVersion);
                // FusionParentRegKey keeps the first valid product subkey while GetValue kept the
                // last, so with several products the Version and Control Panel key can belong to a
                // different subkey than LorvebexRootPath.
                string strKey = FusionParentRegKey();
                strLogStringBuilder.AppendLine("strKey:-------" + strKey);
                // The bool result is not checked; a failed write is logged by SetRegisterKeyVale.
                SetRegisterKeyVale(strKey, "Version", dllVersion);
                // LTM roots use the LTM Start menu folder, and any other root uses VMS. If that
                // folder does not exist, CreateShortcut logs the failure and setup continues.
                if (LorvebexRootPath.Contains("LTM"))
                {
                    if (System.IO.File.Exists(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\LTM\\Server Configuration Manager.lnk"))
                    {
                        System.IO.File.Delete(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\LTM\\Server Configuration Manager.lnk");
                    }
                    strLogStringBuilder.AppendLine("Creating Shortcut on Start Menu ");

                    CreateShortcut(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\LTM\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");
                }
                else
                {
                    if (System.IO.File.Exists(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\VMS\\Server Configuration Manager.lnk"))
                    {
                        System.IO.File.Delete(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\VMS\\Server Configuration Manager.lnk");
                    }
                    strLogStringBuilder.AppendLine("Creating Shortcut on Start Menu ");

                    CreateShortcut(winDrive + "ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\VMS\\Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe");
                }
             
                strLogStringBuilder.AppendLine("Creating Shortcut on Desktop");
                // Removes the older All Users desktop shortcut; a failure is logged and does not
                // stop setup.
                try
                {
                    if (System.IO.File.Exists(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk"))
                    {
                        System.IO.File.Delete(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "Desktop:Delete Shortcut Menu to all user");
                }

                try
                {
                    // CreateDesktopShortcutForAllUsers catches its own errors, so this catch
                    // handles only anything that escapes it.
                    CreateDesktopShortcutForAllUsers("Server Configuration Manager.lnk", LorvebexRootPath + "bin\\ServerConfigurationManager.exe", LorvebexRootPath + "bin\\Tool.ico");
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "Desktop:Create Shortcut Menu to all user");
                }

                Thread.Sleep(2000);

                // strKey is the product key chosen above, and RegisterApplication stores the
                // Control Panel CLSID under it for later removal.
                RegisterApplication(LorvebexRootPath + "bin\\Tool.ico", "Server Configuration Manager", "Server Configuration Manager", LorvebexRootPath + "bin\\ServerConfigurationManager.exe", strKey);

                strLogStringBuilder.Append("Completed...");
            }
            catch (Exception ex)
            {
                strLogStringBuilder.AppendLine("Error Occured...");
                strLogStringBuilder.AppendLine(ex.ToString());
            }
            finally
            {
                WriteLog(strLogStringBuilder.ToString(), "Server Configuration Management.Installation");
            }
        }


        /// <summary>
        /// Despite its name, this starts the Windows service named ProcessName. It returns true
        /// once the start is requested, without waiting for the service to run. Any exception, such
        /// as an unknown or already running service, gives false.
        /// </summary>
        public static bool Exe_StartProcess(string ProcessName)
        {
            try
            {
                ServiceController sc = new ServiceController(ProcessName);
                sc.Start();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Kills every process with that name and returns true, also when none was running. An
        /// exception stops the remaining kills and gives false.
        /// </summary>
        public static bool Exe_StopProcess(string ProcessName)
        {

            try
            {
                Process[] engProcess = null;
                engProcess = Process.GetProcessesByName(ProcessName);
                foreach (Process p in engProcess)
                {
                    p.Kill();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Reports on processes, not services: "Running" when at least one process has the name,
        /// "Stopped" when none do, and "" after a logged error.
        /// </summary>
        public static string EXE_CheckServiceStatus(string processName)
        {
            try
            {
                bool isExist = true;
                Process[] pname = Process.GetProcessesByName(processName);
                if (pname.Length == 0)
                {
                    isExist = false;
                }

                return isExist ? "Running" : "Stopped";
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "Checking EXE_CheckServiceStatus " + processName);
                return "";
            }

        }

        /// <summary>
        /// Registers a Control Panel item through the registry API. Step 1 builds the CLSID entry
        /// with display name, tooltip, icon and open command in the default view of
        /// HKEY_CLASSES_ROOT. Step 2 adds the GUID under the HKEY_LOCAL_MACHINE Control Panel
        /// NameSpace key, which is what lists the item there. GuId is used as the key name exactly
        /// as given.
        /// </summary>
        public static void RegisterInControlPanel(string GuId, string IconPath, string ExePath, string AppName, string ToolTip)
        {
            // Step # 1:
            using (RegistryKey classesRoot = Registry.ClassesRoot.OpenSubKey(@"CLSID\", true))
            {
                // When CLSID cannot be opened, step 1 is skipped entirely, but step 2 still runs.
                if (classesRoot != null)
                {
                    classesRoot.CreateSubKey(GuId);
                    // The key's default value is the name Control Panel shows, and InfoTip is its
                    // tooltip.
                    classesRoot.OpenSubKey(GuId, true).SetValue("", AppName, Microsoft.Win32.RegistryValueKind.String);
                    classesRoot.OpenSubKey(GuId, true).SetValue(@"InfoTip", ToolTip, Microsoft.Win32.RegistryValueKind.String);

                    using (RegistryKey aDir = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + GuId + @"\", true))
                    {
                        aDir.CreateSubKey("DefaultIcon");
                        aDir.CreateSubKey("Shell");
                        aDir.OpenSubKey("DefaultIcon", true).SetValue("", IconPath, Microsoft.Win32.RegistryValueKind.String);
                    }

                    using (RegistryKey aDir = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + GuId + @"\Shell\", true))
                    {
                        aDir.CreateSubKey("Open");
                        using (RegistryKey nDir = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + GuId + @"\Shell\Open\", true))
                        {
                            nDir.CreateSubKey("Command");
                            // The default value of Shell\Open\Command is the program started when
                            // the item is opened.
                            nDir.OpenSubKey("Command", true).SetValue("", ExePath, Microsoft.Win32.RegistryValueKind.String);
                        }
                    }
                }
            }

            // Step # 2:
            using (RegistryKey aDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ControlPanel\NameSpace\",
            true))
            {
                if (aDir != null)
                {
                    aDir.CreateSubKey(GuId);
                }
            }
        }
        /// <summary>
        /// Registers this tool in Control Panel by writing a .reg file and importing it with
        /// regedit, then storing the new braced GUID under ParentKey as
        /// CONFIGURATION_TOOL_REGISTER_KEY. Any earlier registration named there is removed first.
        /// Returns the new GUID, or "" when ParentKey cannot be opened or no new key was made;
        /// errors are logged and also give "".
        /// </summary>
        public static string RegisterApplication(string IconFilePath, string ApplicationName, string ApplicationTooltip, string ApplicationPath, string ParentKey)
        {
            string strCPRegistrationKey = "";
            StringBuilder sbNewLog = new StringBuilder();
            try
            {
                using (RegistryKey ltm = Registry.LocalMachine.OpenSubKey(ParentKey, true))
                {
                    if (ltm != null)
                    {

                        string strKey = "";
                        try
                        {
                            // A missing value gives null, and ToString then throws; the empty
                            // catch leaves strKey as "", which means no prior registration.
                            strKey = ltm.GetValue("CONFIGURATION_TOOL_REGISTER_KEY").ToString();
                        }
                        catch
                        {

                        }



                        if (!string.IsNullOrEmpty(strKey))
                        {
                            sbNewLog.AppendLine(strKey + "-Unregistering in process");

                            // ControlPanel_RemoveApplication clears the stored value first, so the
                            // re-read below normally returns "" and a fresh GUID is registered. If
                            // clearing failed, the old key is read back, the block below is
                            // skipped and the method returns "".
                            ControlPanel_RemoveApplication(strKey, ParentKey);
                            strKey = ltm.GetValue("CONFIGURATION_TOOL_REGISTER_KEY").ToString();
                            sbNewLog.AppendLine(strKey + "-key Unregister completed");

                        }

                        if (string.IsNullOrEmpty(strKey))
                        {
                            string registryViewPath = "";
                            string strcommand = "";
                            Guid CPGuid = Guid.NewGuid();
                            string strPathresgistry = LorvebexRootPath + "bin\\";
                            string fileName = ApplicationName + ".reg";
                            // quote and backslash hold those two characters, used to build .reg syntax
                            // without escape noise.
                            string quote = (char)34 + @"";
                            string backslash = (char)92 + @"";

                            if (Environment.Is64BitOperatingSystem)
                            {
                                // On a 64-bit OS every key is written under WOW6432Node, for
                                // example [HKEY_CLASSES_ROOT\WOW6432Node\CLSID\{guid}], and the
                                // 32-bit regedit from SysWOW64 imports the file.
                                registryViewPath = (backslash + @"WOW6432Node" + backslash);

                                strcommand = (winDrive + "Windows\\SysWOW64\\regedit.exe /s " + quote + strPathresgistry + "\\" + fileName + quote);
                            }
                            else
                            {
                              

                                // On a 32-bit OS the view part is a single backslash, giving
                                // [HKEY_CLASSES_ROOT\CLSID\{guid}], and regedit is found through
                                // the search path.
                                strcommand = ("regedit.exe /s " + quote + strPathresgistry + "\\" + fileName + quote);
                                registryViewPath = backslash;
                            }

                            sbNewLog.AppendLine(strKey + "-key Registeer new in process");
                            sbNewLog.AppendLine(CPGuid + "-key Register id new created");

                            // Braces are added around the GUID because the CLSID and NameSpace key
                            // names are written in that form.
                            strCPRegistrationKey = "{" + CPGuid.ToString() + "}";
                            StringBuilder writeregfile = new StringBuilder();
                            // regedit needs this header as the first line to recognise a version 5
                            // .reg file.
                            writeregfile.AppendLine("Windows Registry Editor Version 5.00");
                            writeregfile.AppendLine();



                            writeregfile.AppendLine("[HKEY_CLASSES_ROOT" + registryViewPath + "CLSID\\" + strCPRegistrationKey + "]");
                            writeregfile.AppendLine("@=" + quote + ApplicationName + quote);
                            // Produces the line "InfoTip"="..." which sets the named value InfoTip
                            // on the CLSID key.
                            writeregfile.AppendLine(quote + "InfoTip\"=" + quote + ApplicationTooltip + quote);
                            writeregfile.AppendLine();


                            writeregfile.AppendLine("[HKEY_CLASSES_ROOT" + registryViewPath + "CLSID\\" + strCPRegistrationKey + "\\DefaultIcon]");
                            // .reg strings need doubled backslashes, so D:\X\LTM\bin\Tool.ico is
                            // written as D:\\X\\LTM\\bin\\Tool.ico.
                            writeregfile.AppendLine("@=" + quote + IconFilePath.Replace("\\", backslash + backslash) + quote);
                            writeregfile.AppendLine();


                            writeregfile.AppendLine("[HKEY_CLASSES_ROOT" + registryViewPath + "CLSID\\" + strCPRegistrationKey + "\\Shell]");
                            writeregfile.AppendLine();

                            writeregfile.AppendLine("[HKEY_CLASSES_ROOT" + registryViewPath + "CLSID\\" + strCPRegistrationKey + "\\Shell\\Open]");
                            writeregfile.AppendLine();

                            writeregfile.AppendLine("[HKEY_CLASSES_ROOT" + registryViewPath + "CLSID\\" + strCPRegistrationKey + "\\Shell\\Open\\Command]");

                            writeregfile.AppendLine("@=" + quote + ApplicationPath.Replace("\\", backslash + backslash) + quote);
                            writeregfile.AppendLine();


                            // The NameSpace entry is what links the CLSID into Control Panel, and
                            // its default value repeats the display name.
                            writeregfile.AppendLine("[HKEY_LOCAL_MACHINE\\SOFTWARE" + registryViewPath + "Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace\\"
                            + strCPRegistrationKey + "]");
                            writeregfile.AppendLine("@=" + quote + ApplicationName + quote);

                            System.IO.File.WriteAllText(strPathresgistry + "\\" + fileName, writeregfile.ToString());

                            Process processExe = new Process();
                            processExe.StartInfo.WorkingDirectory = winDrive;
                            processExe.StartInfo.FileName = "cmd.exe";
                            processExe.StartInfo.CreateNoWindow = true;
                            processExe.StartInfo.UseShellExecute = false;
                            processExe.StartInfo.RedirectStandardOutput = true;
                            processExe.StartInfo.RedirectStandardError = true;
                            // regedit /s imports without prompts, and WaitForExit makes the import
                            // finish before the GUID is stored and the file is deleted.
                            processExe.StartInfo.Arguments = ("/c " + strcommand);
                            processExe.Start();
                            processExe.WaitForExit();
                            sbNewLog.AppendLine(strcommand);

                            // The GUID is saved only after the import ran, so a later call or the
                            // uninstall path can find and remove this registration.
                            ltm.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", strCPRegistrationKey, Microsoft.Win32.RegistryValueKind.String);
                            WriteLog(sbNewLog + strCPRegistrationKey + "Path:" + strPathresgistry + "\\" + fileName + strcommand, "Application registered in Control Panel");
                            // Waits five seconds before deleting the temporary .reg file from bin.
                            Thread.Sleep(5000);

                            File.Delete(strPathresgistry + "\\" + fileName);
                        }
                    }
                }
                return strCPRegistrationKey;
            }


            catch (Exception ex)
            {
                WriteLog(sbNewLog + ex.ToString(), "Failed to Application registriation in Control Panel");
                return "";
            }

        }
        /// <summary>
        /// Undoes a Control Panel registration: it clears the stored GUID, kills the
        /// DatabaseAdministrator processes, deletes the All Users desktop shortcut, and removes the
        /// NameSpace entry and CLSID tree for key in the view matching the OS bitness. Inner
        /// failures are logged, rethrown and logged again by the outer catch, so callers never
        /// receive an exception.
        /// </summary>
        private static void ControlPanel_RemoveApplication(string key, string ParentKey)
        {
            try
            {
                using (RegistryKey ltm = Registry.LocalMachine.OpenSubKey(ParentKey, true))
                {
                    if (ltm != null)
                    {
                        // The value is cleared before anything is deleted, so
                        // RegisterApplication's re-read sees "" even when a later deletion fails.
                        ltm.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", "", Microsoft.Win32.RegistryValueKind.String);
                    }
                }

                try
                {
                    RegistryKey ltmUninstall;
                   
                      

                    string processName = "DatabaseAdministrator";

                    try
                    {
                        Process[] engProcess = null;
                            engProcess = Process.GetProcessesByName(processName);
                            foreach (Process p in engProcess)
                            {
                                p.Kill();
                            }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "Stoping EXE " + processName);
                    }


                    try
                    {
                        if (System.IO.File.Exists(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk"))
                        {
                            System.IO.File.Delete(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "Desktop:Delete Shortcut Menu to all user");
                    }


                    if (Environment.Is64BitOperatingSystem)
                    {
                        ltmUninstall = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace\\", true);
                        // The false argument means a NameSpace entry that is already gone is not
                        // an error. If the parent key cannot be opened, the null key throws here
                        // and the failure is logged.
                        ltmUninstall.DeleteSubKey(key, false);
                        ltmUninstall = Registry.ClassesRoot.OpenSubKey("WOW6432Node\\CLSID\\", true);
                        // Both branches remove the whole CLSID tree; a key already gone is
                        // skipped.
                        ltmUninstall.DeleteSubKeyTree(key, false);
                    }
                    else
                    {
                        ltmUninstall = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace\\", true);
                        ltmUninstall.DeleteSubKey(key, false);
                        ltmUninstall = Registry.ClassesRoot.OpenSubKey("CLSID\\", true);
                        ltmUninstall.DeleteSubKeyTree(key, false);
                    }
                    WriteLog("Application Un-Registered from Control Panel.-" + key, "Application Un-Registered from Control Panel");

                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message, "Application Un-Registered from Control Panel. from SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace");
                    throw;
                }


            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "Failed to Application Un-Registered in Control Panel");
            }
        }

        /// <summary>
        /// Uninstall counterpart of setup. It sets LorvebexRootPath through GetValue, then reads
        /// and clears the stored GUID under the key FusionParentRegKey returns, kills the running
        /// process and removes the All Users desktop shortcut. Control Panel entries are removed
        /// only when a GUID was stored. Finally it deletes from bin each file this executable
        /// embeds.
        /// </summary>
        private static void ControlPanel_RemoveApplication_ExtTool()
        {
            string strKey = "";
            try
            {

                // Called for its side effect of setting LorvebexRootPath, which the file deletes
                // below depend on.
                string strLorvebexRootPath = GetValue("TARGETDIR_PRO");


                string parentKey = FusionParentRegKey();
                using (RegistryKey ltm = Registry.LocalMachine.OpenSubKey(parentKey, true))
                {

                    if (ltm != null)
                    {
                        try
                        {
                            // A missing value throws in ToString and leaves strKey as "", which
                            // skips the registry removal below.
                            strKey = ltm.GetValue("CONFIGURATION_TOOL_REGISTER_KEY").ToString();
                        }
                        catch
                        {

                        }
                        // Cleared unconditionally, even when no GUID had been stored.
                        ltm.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", "", Microsoft.Win32.RegistryValueKind.String);


                    }
                }

                try
                {
                    RegistryKey ltmUninstall;
                  

                    string processName = "DatabaseAdministrator";

                    try
                    {
                        Process[] engProcess = null;
                        engProcess = Process.GetProcessesByName(processName);
                        foreach (Process p in engProcess)
                        {
                            p.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "Stoping EXE " + processName);
                    }

                    try
                    {
                        if (System.IO.File.Exists(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk"))
                        {
                            System.IO.File.Delete(winDrive + "Users\\All Users\\Desktop\\Server Configuration Manager.lnk");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString(), "Desktop:Delete Shortcut Menu to all user");
                    }

                    // Without a stored GUID there is nothing to delete, but the log line and file
                    // cleanup below still run.
                    if (!string.IsNullOrEmpty(strKey))
                    {

                        if (Environment.Is64BitOperatingSystem)
                        {
                            ltmUninstall = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace\\", true);
                            ltmUninstall.DeleteSubKey(strKey, false);
                            ltmUninstall = Registry.ClassesRoot.OpenSubKey("WOW6432Node\\CLSID\\", true);
                            ltmUninstall.DeleteSubKeyTree(strKey, false);
                        }
                        else
                        {
                            ltmUninstall = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace\\", true);
                            ltmUninstall.DeleteSubKey(strKey, false);
                            ltmUninstall = Registry.ClassesRoot.OpenSubKey("CLSID\\", true);
                            ltmUninstall.DeleteSubKeyTree(strKey, false);
                        }

                    }
                    WriteLog("Application Un-Registered from Control Panel.-" + strKey, "Application Un-Registered from Control Panel");

                    Assembly executingAssembly2 = Assembly.GetExecutingAssembly();
                    String[] resourceNames = executingAssembly2.GetManifestResourceNames();
                    List<String> resourceName = new List<String>();
                    foreach (String str in resourceNames)
                    {
                        if (!str.EndsWith(".resources"))
                        {
                            resourceName.Add(str);
                        }
                    }

                    var curAsm = Assembly.GetExecutingAssembly();
                    foreach (string strResourceName in resourceName)
                    {
                        var filename = strResourceName.Replace(curAsm.GetName().Name + ".Resource.", "");
                        // Each embedded file is written to bin and then deleted. A failed delete,
                        // for example on a file in use, is ignored and the loop continues.
                        ExtractSaveResource(strResourceName, LorvebexRootPath + "bin\\" + filename);

                        try
                        {
                            File.Delete(LorvebexRootPath + "bin\\" + filename);
                        }
                        catch
                        {

                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message, "Application Un-Registered from Control Panel. from SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ControlPanel\\NameSpace");
                    throw;
                }


            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "Failed to Application Un-Registered in Control Panel");
            }
        }
        /// <summary>
        /// Writes a .lnk at Path that points at TargetPath, through the Windows Script Host COM
        /// shell object. An existing file is deleted first, and a failed delete is ignored. Any
        /// failure, such as a missing folder at Save, is logged and not rethrown, so callers go on
        /// with their next target.
        /// </summary>
        private static void CreateShortcut(string Path, string TargetPath)
        {
            try
            {
                try
                {
                    if (System.IO.File.Exists(Path))
                    {
                        System.IO.File.Delete(Path);
                    }
                }
                catch
                { }

                var shell = new IWshRuntimeLibrary.WshShell();
                var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path);
                shortcut.TargetPath = TargetPath;
                shortcut.Description = "Server Configuration Manager";
                // Save writes the .lnk file; until then the shortcut exists only in memory.
                shortcut.Save();
                WriteLog("Shortcut Created:" + Path, "Shortcut Creation");
            }
            catch (Exception ex)
            {
                WriteLog("###Error:Shortcut Creation " + Path + ":-" + ex.Message, "Shortcut Creation");
            }
        }
        /// <summary>
        /// Appends to one file per day named Log-MM-dd-yyyy.txt under LorvebexRootPath\Logs. The
        /// folder and file are created when missing. An exception here, such as a locked file,
        /// reaches the caller.
        /// </summary>
        public static void WriteLog(string strLog, string Operation)
        {
            StreamWriter log;
            FileStream fileStream = null;
            DirectoryInfo logDirInfo = null;
            FileInfo logFileInfo;
            // With LorvebexRootPath null, this becomes "\Logs\" at the root of the current drive.
            string strFilePath = LorvebexRootPath + ("\\Logs\\");
            // The name comes from the local date, so a new file starts after midnight and entries
            // from one day share a file.
            string logFilePath = strFilePath + ("Log-") + DateTime.Today.ToString("MM-dd-yyyy") + ".txt";
            logFileInfo = new FileInfo(logFilePath);
            logDirInfo = new DirectoryInfo(logFileInfo.DirectoryName);
            if (!logDirInfo.Exists) logDirInfo.Create();
            if (!logFileInfo.Exists)
            {
                // A new file is created when missing; otherwise the stream opens in append mode,
                // so earlier entries are kept.
                fileStream = logFileInfo.Create();
            }
            else
            {
                fileStream = new FileStream(logFilePath, FileMode.Append);
            }
            log = new StreamWriter(fileStream);
            log.WriteLine("================================================================================================");
            // Each entry is framed by separator lines, with the Operation title and a day-first
            // timestamp that includes milliseconds.
            log.WriteLine("=====" + Operation + "=====" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:fff") + "=====");
            log.WriteLine(strLog);
            log.WriteLine("================================================================================================");
            // Closing the writer also closes the FileStream, which releases the file for the next
            // call.
            log.Close();
        }

        /// <summary>
        /// Writes the embedded resource named resourceName to location, replacing any existing file. An
        /// existing itextsharp file is kept as it is. A missing resource writes nothing.
        /// </summary>
        public static void ExtractSaveResource(String resourceName, String location)
        {
            try
            {
                if (System.IO.File.Exists(location))
                {
                    // The itextsharp check only applies when the target already exists; a missing
                    // itextsharp file is still written.
                    if(resourceName.Contains("itextsharp"))
                    {
                        return;
                    }
                    System.IO.File.Delete(location);
                }

                Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();

            string strAssemblyName;
            strAssemblyName = thisExe.GetName().Name;
            // Loading by the simple name resolves to this same executable, which holds the
            // manifest resources.
            var assembly = Assembly.Load(strAssemblyName);


                Stream resFilestream = assembly.GetManifestResourceStream(resourceName);
                if (resFilestream != null)
                {
                BinaryReader br = new BinaryReader(resFilestream);
                // FileMode.Create makes the file or truncates it, so the resource replaces
                // whatever was at location.
                FileStream fs = new FileStream(location, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                // The buffer is sized to the whole resource, so each file is read into memory in
                // one piece before it is written.
                byte[] ba = new byte[resFilestream.Length];
                resFilestream.Read(ba, 0, ba.Length);
                bw.Write(ba);
                br.Close();
                bw.Close();
                resFilestream.Close();
                }
            }
            catch(Exception ex) { WriteLog(ex.ToString(),"ExtractSaveResource"); }
            
        }
    }
}

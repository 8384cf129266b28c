/*
 * Calls static methods of the setup helper and the uninstaller by reflection on a product laid out
 * in a temporary folder that acts as the system drive. The product also has registry keys under
 * the 64-bit vendor path and an earlier Control Panel registration under OldGuid. Because the
 * programs' Main is not run, StartSetup and the winDrive assignments set the static state that the
 * jobs read. The Windows programs aspnet_regiis and cmd are replaced by shell scripts found
 * through PATH. The scripts append each call to calls.txt, so tests can check the order and
 * arguments. Dispose removes both the 64-bit and 32-bit keys without failing on absent ones,
 * because tests delete some keys and only one test creates the 32-bit ones.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;

// The tests share the vendor key in Mono's registry and the programs' static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    /// <summary>
    /// The setup helper and the uninstaller stop here at their first line,
    /// Path.GetPathRoot(Environment.SystemDirectory): Mono has no system directory. So each test sets
    /// what Main sets, winDrive (a temporary folder standing for the system drive) and the vendor key
    /// (Mono reports a 64-bit OS), on a product laid out in Mono's registry: TARGETDIR_PRO naming a
    /// temporary product folder and an earlier Control Panel registration.
    /// </summary>
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// The product key the programs must find from TARGETDIR_PRO; StartSetup checks that
        /// FusionParentRegKey returns it.
        /// </summary>
        private const string ProductKey = @"SOFTWARE\WOW6432Node\LORVEBEX\setuptests";
        private const string NameSpaceKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Explorer\ControlPanel\NameSpace\";
        private const string ClsidKey = @"WOW6432Node\CLSID\";
        /// <summary>
        /// The 32-bit locations; the 32-bit test lays its product and registration here after
        /// removing the "Program Files (x86)" folder.
        /// </summary>
        private const string NameSpaceKey32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ControlPanel\NameSpace\";
        private const string ProductKey32 = @"SOFTWARE\LORVEBEX\setuptests";
        /// <summary>
        /// Name of the earlier registration's keys and the value of CONFIGURATION_TOOL_REGISTER_KEY
        /// before a job runs.
        /// </summary>
        private const string OldGuid = "{0b6c1c1e-5d3a-4c2e-9a51-3f4d2b7e8a10}";

        /// <summary>
        /// throwOnError true makes a missing program assembly fail the type's static
        /// initialisation, so every test fails instead of hitting a null Type.
        /// </summary>
        private static readonly Type Setup = Type.GetType("ServerConfigurationManager.Program, ServerConfigurationManagerSetup", true);
        private static readonly Type Uninstall = Type.GetType("GET_EXE_PATH.Program, UninstallSCM", true);

        /// <summary>
        /// Ends with "/" so that paths are built by plain concatenation, e.g. drive + "Product/".
        /// </summary>
        private readonly string drive = Path.Combine(Path.GetTempPath(), "setup" + Guid.NewGuid().ToString("N")) + "/";

        private string Bin => drive + "Product/FDM/bin/";

        public SetupTests()
        {
            Directory.CreateDirectory(Bin);
            // The 32-bit test deletes this folder to make the programs take the 32-bit registry
            // paths.
            Directory.CreateDirectory(drive + "Program Files (x86)");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("TARGETDIR_PRO", drive + "Product/");
                // Removal tests expect this value to become "" and the keys below to disappear.
                key.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", OldGuid);
            }
            Registry.LocalMachine.CreateSubKey(NameSpaceKey + OldGuid).Close();
            // The CLSID key gets subkeys so that removal has to delete a whole tree.
            Registry.ClassesRoot.CreateSubKey(ClsidKey + OldGuid + @"\Shell\Open\Command").Close();
        }

        public void Dispose()
        {
            // Passing false skips keys that are already gone, since several tests delete keys
            // themselves.
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(NameSpaceKey + OldGuid, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ClsidKey + OldGuid, false);
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey32, false);
            Registry.LocalMachine.DeleteSubKeyTree(NameSpaceKey32 + OldGuid, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + OldGuid, false);
            Directory.Delete(drive, true);
        }

        [Fact]
        public void RunUpgradeSCript_InstallsTheToolAndRegistersIt()
        {
            // aspnet_regiis and cmd (which runs the SQL upgrade program and regedit) are Windows
            // programs: scripts take their names here and record how the job calls them.
            // The decryption takes six seconds and the upgrade program prints more than a pipe holds.
            LayProgram(drive + "Windows/Microsoft.NET/Framework/v4.0.30319/aspnet_regiis.exe", "aspnet_regiis",
                "[ \"$1\" = -pdf ] && sleep 6 && cp \"" + drive + "decrypted.config\" \"" + drive + "Product/FDM/FDMSite/web.config\"");
            // Prints 100000 lines when called with the upgrade program, so the job must read that
            // output while the program runs.
            LayProgram(drive + "path/cmd.exe", "cmd", "case \"$*\" in *ServerConfigurationManagerScript.exe*) seq 100000;; esac");
            Directory.CreateDirectory(drive + "ProgramData/Microsoft/Windows/Start Menu/Programs/VMS");
            Directory.CreateDirectory(drive + "Users/admin/Desktop");
            Directory.CreateDirectory(drive + "Product/FDM/FDMSite/bin");
            // The encrypted form of the site config; the -pdf script waits six seconds, then
            // copies decrypted.config over it.
            File.WriteAllText(drive + "Product/FDM/FDMSite/web.config", "<configuration><appSettings configProtectionProvider=\"DataProtectionConfigurationProvider\"><EncryptedData /></appSettings></configuration>");
            // These three keys must reappear in the tool's written config.
            File.WriteAllText(drive + "decrypted.config", "<configuration><appSettings><add key=\"ProductIconConfig\" value=\"fdm.ico\" />" +
                "<add key=\"IsFusionEMM\" value=\"true\" /><add key=\"IsAndroidShow\" value=\"false\" /></appSettings></configuration>");
            // Places an existing assembly file under the name the job expects in the site's bin;
            // the xUnit abstractions assembly serves.
            File.Copy(typeof(ITestOutputHelper).Assembly.Location, drive + "Product/FDM/FDMSite/bin/WebDeviceManager.dll");
            // No earlier registration: with one, RegisterApplication reads the key again through its
            // own handle after ControlPanel_RemoveApplication has written it through another, and
            // Mono's registry gives that first handle null there (Windows gives "").
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey, true))
            {
                key.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", "");
            }
            string path = Environment.GetEnvironmentVariable("PATH");
            // Puts the scripts' folder first on PATH (':' separates entries on Unix) so "cmd"
            // resolves to the script; finally restores PATH.
            Environment.SetEnvironmentVariable("PATH", drive + "path:" + path);
            try
            {
                StartSetup();
                // Wait returns false after three minutes, turning a stalled job into a failed
                // assertion rather than a hanging run.
                Assert.True(Task.Run(() => Run(Setup, "RunUpgradeSCript")).Wait(TimeSpan.FromMinutes(3)), "RunUpgradeSCript ended");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            foreach (string file in new[] { "DatabaseAdministrator.exe", "DatabaseAdministrator.exe.config", "LORVEBEX.CommonLibrary.dll", "LORVEBEX.DataLibrary.dll", "ServerConfigurationManager.exe" })
            {
                // FileInfo.Length throws for an absent file, so this checks that each unpacked
                // file exists and is not empty.
                Assert.True(new FileInfo(Bin + file).Length > 0, file);
            }
            // The tool's config, written from its unpacked template: every token filled, every key there.
            string config = File.ReadAllText(Bin + "ServerConfigurationManager.exe.config");
            Assert.DoesNotContain("{", config);
            // Uses the key list that ToolFilesTests keeps for the tool's code.
            Assert.All(ToolFilesTests.Settings, key => Assert.Contains("<add key=\"" + key + "\" value=", config));
            foreach (string setting in new[] { "ProductIconConfig\" value=\"fdm.ico", "IsFusionEMM\" value=\"true", "IsAndroidShow\" value=\"false", "Site\" value=\"FDM",
                "SitePath\" value=\"FDMSite\\", "ServicePath\" value=\"FDMService", "ParentWindowsServiceName\" value=\"VMSWindowsService" })
            {
                Assert.Contains("key=\"" + setting + "\"", config);
            }
            // Each script appends a line per call, so the line order is the call order: decrypt,
            // re-encrypt, the upgrade program, then the registry import.
            string[] calls = File.ReadAllLines(drive + "calls.txt");
            Assert.StartsWith("aspnet_regiis -pdf appSettings " + drive + "Product/FDM", calls[0]);
            Assert.StartsWith("aspnet_regiis -pef appSettings " + drive + "Product/FDM", calls[1]);
            // Re-encryption uses the same provider that the encrypted web.config named.
            Assert.EndsWith("-prov DataProtectionConfigurationProvider", calls[1]);
            Assert.Contains("ServerConfigurationManagerScript.exe", calls[2]);
            Assert.Contains("regedit.exe /s", calls[3]);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                Assert.Equal("2_0_0_0", key.GetValue("Version"));
                // A fresh registration key: 36 lower-case hex and dash characters in braces,
                // replacing OldGuid.
                Assert.Matches("^{[0-9a-f-]{36}}$", (string)key.GetValue("CONFIGURATION_TOOL_REGISTER_KEY"));
            }
            // The .reg file passed to regedit /s must be removed after the import.
            Assert.False(File.Exists(Bin + "Server Configuration Manager.reg"));
            foreach (string link in new[] { "ProgramData/Microsoft/Windows/Start Menu/Programs/VMS/", "Users/admin/Desktop/" })
            {
                Assert.Contains("TargetPath=" + drive + "Product/FDM\\bin\\ServerConfigurationManager.exe", File.ReadAllText(drive + link + "Server Configuration Manager.lnk"));
            }
        }

        [Fact]
        public void RunUpgradeSCript_EndsAtAspnetRegiisWhereThereIsNone()
        {
            // Nothing on PATH and no aspnet_regiis under the drive: the job unpacks the files but
            // then logs an error.
            StartSetup();
            Run(Setup, "RunUpgradeSCript");

            Assert.True(File.Exists(Bin + "DatabaseAdministrator.exe"));
            // The job stops before the config is written, and the Version and the old registration
            // are left untouched.
            Assert.False(File.Exists(Bin + "ServerConfigurationManager.exe.config"));
            string log = File.ReadAllText(drive + "Product/FDM/Logs/Log-" + DateTime.Today.ToString("MM-dd-yyyy") + ".txt");
            Assert.Contains("Error Occured...", log);
            Assert.Contains("aspnet_regiis.exe", log);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                Assert.Null(key.GetValue("Version"));
                Assert.Equal(OldGuid, key.GetValue("CONFIGURATION_TOOL_REGISTER_KEY"));
            }
        }

        [Fact]
        public void RemoveApplication_ExtTool_RemovesTheRegistrationLinksAndShippedFiles()
        {
            // Shortcuts in all four folders the removal is expected to clear.
            string[] links = { "ProgramData/Microsoft/Windows/Start Menu/Programs/LTM/", "ProgramData/Microsoft/Windows/Start Menu/Programs/VMS/", "Users/All Users/Desktop/", "Users/admin/Desktop/" };
            foreach (string folder in links)
            {
                Directory.CreateDirectory(drive + folder);
                File.WriteAllText(drive + folder + "Server Configuration Manager.lnk", "");
            }
            // What the setup job installs: it unpacks every file before it stops at aspnet_regiis.
            StartSetup();
            Run(Setup, "RunUpgradeSCript");
            Assert.Contains(Bin + "ServerConfigurationManager.exe", Directory.GetFiles(Bin));
            // A file the product does not ship must survive removal.
            File.WriteAllText(Bin + "Other.dll", "");

            // The uninstaller's winDrive is set here because its Main, which would set it, is not
            // run.
            Uninstall.GetProperty("winDrive").SetValue(null, drive);
            Run(Uninstall, "ControlPanel_RemoveApplication_ExtTool");

            // The registration value is cleared to "", not deleted.
            Assert.Equal("", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKey, "CONFIGURATION_TOOL_REGISTER_KEY", null));
            Assert.Null(Registry.LocalMachine.OpenSubKey(NameSpaceKey + OldGuid));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(ClsidKey + OldGuid));
            Assert.All(links, folder => Assert.False(File.Exists(drive + folder + "Server Configuration Manager.lnk")));
            // Only the unshipped file remains in bin.
            Assert.Equal(new[] { Bin + "Other.dll" }, Directory.GetFiles(Bin));
        }

        [Fact]
        public void ControlPanel_FindsTheProductKeyAndRemovesTheApplication()
        {
            // The uninstaller's code inside LORVEBEX.CommonLibrary keeps a winDrive already set.
            typeof(Common.ControlPanel).Assembly.GetType("GET_EXE_PATH.Program").GetProperty("winDrive").SetValue(null, drive);
            File.WriteAllText(Bin + "DatabaseAdministrator.exe", "");

            // The expected key keeps the doubled separators the program builds it with.
            Assert.Equal(@"SOFTWARE\\WOW6432Node\\LORVEBEX\\setuptests", Common.ControlPanel.FusionParentRegKey());
            Common.ControlPanel.RemoveApplication();

            Assert.Equal("", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKey, "CONFIGURATION_TOOL_REGISTER_KEY", null));
            Assert.Null(Registry.LocalMachine.OpenSubKey(NameSpaceKey + OldGuid));
            Assert.False(File.Exists(Bin + "DatabaseAdministrator.exe"));
        }

        [Fact]
        public void RegisterInControlPanel_WritesTheClsidAndNameSpaceEntries()
        {
            // Parent keys exist before the call, which writes the CLSID and NameSpace entries
            // beneath them.
            Registry.ClassesRoot.CreateSubKey("CLSID").Close();
            Registry.LocalMachine.CreateSubKey(NameSpaceKey32).Close();

            // Arguments are the key name, icon, command, display name and info tip, checked in
            // that order below.
            Run(Setup, "RegisterInControlPanel", OldGuid, "Tool.ico", "Tool.exe", "Server Configuration Manager", "Tip");

            string clsid = @"HKEY_CLASSES_ROOT\CLSID\" + OldGuid;
            Assert.Equal("Server Configuration Manager", Registry.GetValue(clsid, "", null));
            Assert.Equal("Tip", Registry.GetValue(clsid, "InfoTip", null));
            Assert.Equal("Tool.ico", Registry.GetValue(clsid + @"\DefaultIcon", "", null));
            Assert.Equal("Tool.exe", Registry.GetValue(clsid + @"\Shell\Open\Command", "", null));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(NameSpaceKey32 + OldGuid));
        }

        [Fact]
        public void RemoveApplication_ExtTool_WithTheNameSpaceKeyAlreadyGone_DeletesTheFiles()
        {
            // The NameSpace key is already absent; removal must still clear the CLSID key and
            // delete the files.
            Registry.LocalMachine.DeleteSubKeyTree(NameSpaceKey + OldGuid);
            File.WriteAllText(Bin + "DatabaseAdministrator.exe", "");

            Uninstall.GetProperty("winDrive").SetValue(null, drive);
            Run(Uninstall, "ControlPanel_RemoveApplication_ExtTool");

            Assert.Null(Registry.ClassesRoot.OpenSubKey(ClsidKey + OldGuid));
            Assert.False(File.Exists(Bin + "DatabaseAdministrator.exe"));
        }

        [Fact]
        public void RemoveApplication_ExtTool_On32BitSystem_RemovesTheClsidWithItsSubkeysAndTheFiles()
        {
            // Without "Program Files (x86)" the uninstaller works on the 32-bit keys laid out
            // next.
            Directory.Delete(drive + "Program Files (x86)");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey32))
            {
                key.SetValue("TARGETDIR_PRO", drive + "Product/");
                key.SetValue("CONFIGURATION_TOOL_REGISTER_KEY", OldGuid);
            }
            Registry.LocalMachine.CreateSubKey(NameSpaceKey32 + OldGuid).Close();
            // The CLSID key has subkeys, so it must be deleted as a tree.
            Registry.ClassesRoot.CreateSubKey(@"CLSID\" + OldGuid + @"\Shell\Open\Command").Close();
            File.WriteAllText(Bin + "DatabaseAdministrator.exe", "");

            Uninstall.GetProperty("winDrive").SetValue(null, drive);
            Run(Uninstall, "ControlPanel_RemoveApplication_ExtTool");

            Assert.Null(Registry.LocalMachine.OpenSubKey(NameSpaceKey32 + OldGuid));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + OldGuid));
            Assert.False(File.Exists(Bin + "DatabaseAdministrator.exe"));
        }

        [Fact]
        public void SetupRemoveApplication_ExtTool_WithTheNameSpaceKeyAlreadyGone_DeletesTheFiles()
        {
            Registry.LocalMachine.DeleteSubKeyTree(NameSpaceKey + OldGuid);
            StartSetup();
            File.WriteAllText(Bin + "DatabaseAdministrator.exe", "");

            Run(Setup, "ControlPanel_RemoveApplication_ExtTool");

            Assert.Null(Registry.ClassesRoot.OpenSubKey(ClsidKey + OldGuid));
            Assert.False(File.Exists(Bin + "DatabaseAdministrator.exe"));
        }

        /// <summary>
        /// What the setup helper's Main sets before its job: the vendor key, winDrive and, through
        /// GetValue, the product root; FusionParentRegKey then finds the product key from TARGETDIR_PRO.
        /// </summary>
        private void StartSetup()
        {
            // The vendor prefix with doubled separators, as Main would set it.
            Setup.GetProperty("FusionParentRegKey_CheckBit").SetValue(null, @"SOFTWARE\\WOW6432Node\\LORVEBEX\\");
            Setup.GetProperty("winDrive").SetValue(null, drive);
            // Besides returning the value, GetValue sets LorvebexRootPath, e.g. drive + "Product/"
            // becomes drive + "Product/FDM\\".
            Run(Setup, "GetValue", "TARGETDIR_PRO");
            Assert.Equal(drive + "Product/FDM\\", Setup.GetProperty("LorvebexRootPath").GetValue(null));
            Assert.Equal(@"SOFTWARE\\WOW6432Node\\LORVEBEX\\setuptests", Run(Setup, "FusionParentRegKey"));
        }

        private static object Run(Type program, string method, params object[] args)
        {
            // Finds public or non-public static methods; Invoke gets a null target, and the
            // argument count must match the method's parameters exactly.
            return program.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// A shell script under a Windows program's name that appends its call to calls.txt and then
        /// runs the given command.
        /// </summary>
        private void LayProgram(string file, string name, string then = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The script appends "name arguments" to calls.txt and then runs the given command,
            // e.g. "cmd /c x" is recorded as the line "cmd /c x".
            File.WriteAllText(file, "#!/bin/sh\necho \"" + name + " $*\" >> \"" + drive + "calls.txt\"\n" + then + "\n");
            // Waiting for chmod makes the script executable before the job can call it.
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Setup.Tests
{
    /// <summary>
    /// The WPF admin tool as the setup helper embeds it for its job to unpack into bin: the files its
    /// code reads beside it, the libraries it loads, and the images its XAML and code ask for by pack
    /// URI, built into the exe.
    /// </summary>
    public class ToolFilesTests
    {
        /// <summary>Every appSettings key the tool's code reads (SetupTests checks them in the written config).</summary>
        internal static readonly string[] Settings =
        {
            "TooName", "ProductIconConfig", "IsFusionEMM", "IsAndroidShow", "Site", "SitePath", "ServicePath",
            "ParentWindowsServiceName", "ParentService", "ChildWindowsServiceName", "DatabaseCleanUpTool", "PORTNumbers",
            "MimeList", "IISComponentNamesPath", "Custome_AuthCert_inf_Template", "UpgradeScriptFilePath", "TableForScritp",
            "ApplyCert_UPLD_FilePath", "WinCipherSuitesAll_Path", "WinCipherSuitesExists_Path", "ClientAuthClient",
            "Certificates", "CommandExecuteSleep", "CommandExecute_SPC_Sleep", "Cert_Password", "masterId", "masterIdPwd",
        };

        /// <summary>The images under Resources/ named in AppSettings, Login and DBSettings.</summary>
        private static readonly string[] Images =
        {
            "images/32x32/AppSettings_W32x32.png", "images/32x32/certificate_W32x32.png", "images/32x32/database Shrink_W32x32.png",
            "images/32x32/database_32x32.png", "images/32x32/database_W32x32.png", "images/32x32/database_report_W32x32.png",
            "images/32x32/iis_W32x32.png", "images/32x32/information.png", "images/32x32/lock_W32x32.png",
            "images/32x32/mime_W32x32.png", "images/32x32/proxy_settings_W32x32.png", "images/32x32/schannels_W32x32.png",
            "images/32x32/Status_W32x32.png", "images/32x32/settings_32x32.png",
            "notification-icon.png", "CheckUpdates.png", "PortStatus.png", "MemoryUsage.png", "System-Settings.png", "graphic.png",
            "ServerLock.png", "DatabaseSetting.png", "DBShrink1.png", "DBRestore1.png", "DBReport.png",
            "Logo/vxllogoicon_2J2_icon.ico", "Logo/lorvebexSoftware_black.png", "Logo/Evritra-LTM-Pro.png",
            "Logo/FusionUDM-premium.png", "Logo/Fusion-UEM.png", "Logo/FusionUDM-pro.png",
            "bg/Evritra-LTM-Pro.jpg", "bg/FusionUDM-premium.jpg", "bg/Fusion-UEM.jpg", "bg/BlankBG.jpg",
        };

        /// <summary>Public key tokens of the .NET Framework's own assemblies, which the tool does not ship.</summary>
        private static readonly string[] FrameworkKeys = { "b77a5c561934e089", "b03f5f7f11d50a3a", "31bf3856ad364e35" };

        [Fact]
        public void SetupEmbedsTheToolWithItsFilesLibrariesAndImages()
        {
            Assembly setup = Type.GetType("ServerConfigurationManager.Program, ServerConfigurationManagerSetup", true).Assembly;
            Func<string, Stream> embedded = name => setup.GetManifestResourceStream("ServerConfigurationManagerSetup.Resource." + name);
            foreach (string file in new[] { "ServerConfigurationManager_Temp.exe.config", "IISComponents.xml", "Template_SSLClientAuthClient.inf", "notification.wav", "Tool.ico" })
            {
                Assert.True(embedded(file) != null, file);
            }

            MemoryStream exe = new MemoryStream();
            embedded("ServerConfigurationManager.exe").CopyTo(exe);
            Assembly tool = Assembly.ReflectionOnlyLoad(exe.ToArray());
            foreach (AssemblyName library in tool.GetReferencedAssemblies())
            {
                string key = BitConverter.ToString(library.GetPublicKeyToken()).Replace("-", "").ToLowerInvariant();
                Assert.True(FrameworkKeys.Contains(key) || embedded(library.Name + ".dll") != null, library.Name);
            }
            // WPF keys a Resource item by its path from the project folder, escaped and lower-cased.
            using (ResourceReader reader = new ResourceReader(tool.GetManifestResourceStream("ServerConfigurationManager.g.resources")))
            {
                string[] keys = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
                Assert.All(Images, image => Assert.Contains(Uri.EscapeUriString("resources/" + image).ToLowerInvariant(), keys));
            }
        }
    }
}

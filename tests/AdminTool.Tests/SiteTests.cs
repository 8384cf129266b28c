using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using Common;
using LORVEBEX.CommonLibrary;
using Microsoft.Web.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminTool.Tests
{
    /// <summary>
    /// The admin tool's IIS jobs, run on the IIS stand-in's file with the site named by App.config's Site.
    /// </summary>
    public class SiteTests : IDisposable
    {
        private const string Site = "AdminToolSite";
        private const string SitePath = "Site\\";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder with a
        /// random name, which Dispose removes again.
        /// </summary>
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "admintool" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string iisFile;

        public SiteTests()
        {
            iisFile = Path.Combine(work, "applicationHost.xml");
            string physicalPath = Directory.CreateDirectory(Path.Combine(work, "Site")).FullName;
            // The physical path is the folder just created, so the site's own web.config ends up
            // under work/Site. The certificateHash here must be replaced by InstallCertificate, as
            // the first test checks.
            File.WriteAllText(iisFile, "<configuration><system.applicationHost><sites><site name=\"" + Site + "\" id=\"1\" state=\"Started\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"" + physicalPath + "\" /></application><bindings>" +
                "<binding protocol=\"http\" bindingInformation=\"*:80:\" /><binding protocol=\"https\" bindingInformation=\"*:443:\" certificateHash=\"00AA\" certificateStoreName=\"My\" />" +
                "</bindings></site><site name=\"OtherSite\" id=\"2\" state=\"Stopped\"><bindings><binding protocol=\"http\" bindingInformation=\"*:81:\" /></bindings></site></sites></system.applicationHost>" +
                "<system.webServer><staticContent><mimeMap fileExtension=\".json\" mimeType=\"application/json\" /></staticContent></system.webServer></configuration>");
            // The variable is process-wide, so a test running at the same time would switch the
            // file under this one. The assembly attribute turns parallel runs off.
            Environment.SetEnvironmentVariable("IIS_STANDIN_CONFIG", iisFile);
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        [Fact]
        public void ChangeCertificateAndScep_BindThePfxToTheSiteAndScepDisableRemovesItFromThePersonalStore()
        {
            // The web server certificate, named by the server's address as SCEP's disable looks it up.
            string address = "admintool-" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.local";
            // OpenSsl runs in the work folder, so server.key, server.crt and server.pfx are
            // written there. The random CN keeps this certificate apart from any that other runs
            // have left in the store.
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout server.key -out server.crt -days 1 -subj /CN=" + address);
            OpenSsl("pkcs12 -export -in server.crt -inkey server.key -out server.pfx -passout pass:pfx-pwd -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            string pfx = Path.Combine(work, "server.pfx");
            // Windows always has the machine's personal store; Mono makes it on a first open without OpenExistingOnly.
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                store.Open(OpenFlags.ReadWrite);

            // As both handlers go on: stop the Site, bind the pfx, start the site bound again; a site listed after it stays as it was.
            Assert.False(SiteConfig.StopSite(Site));
            Assert.Equal(ObjectState.Stopped, new ServerManager().Sites[Site].State);
            SiteConfig.InstallCertificate(Site, pfx, "pfx-pwd");
            Assert.True(SiteConfig.StartSite(Site));

            Site site = new ServerManager().Sites[Site];
            Assert.Equal(ObjectState.Started, site.State);
            Assert.True(site.ServerAutoStart);
            Assert.Equal(ObjectState.Stopped, new ServerManager().Sites["OtherSite"].State);
            Binding https = Assert.Single(site.Bindings, b => b.Protocol == "https");
            Assert.Equal("*:443:", https.BindingInformation);
            // The https binding must now carry the SHA-1 hash of the certificate in the pfx in
            // place of the constructor's hash.
            Assert.Equal(new X509Certificate2(pfx, "pfx-pwd").GetCertHash(), https.CertificateHash);
            Assert.Equal("https", site.ApplicationDefaults.EnabledProtocols);
            Assert.True(InMachinePersonalStore(address));

            MMC.MMC_RemoveCertificate(address, "", "rootMy");
            Assert.False(InMachinePersonalStore(address));
        }

        [Fact]
        public void SiteInvokeStop_StopsTheSiteOnServerManagerAndTheStatusReadsThatSiteAlone()
        {
            // OtherSite stays stopped; Mono has neither the metabase nor WMI, so the stop falls back to ServerManager.
            Assert.True(SiteConfig.IISSiteStatus(Site));
            // The status reads true before the stop and false after it, while OtherSite stays
            // stopped throughout.
            Assert.True(SiteConfig.StopSite_SiteInvoke(Site));
            Assert.Equal(ObjectState.Stopped, new ServerManager().Sites[Site].State);
            Assert.False(SiteConfig.IISSiteStatus(Site));
        }

        [Fact]
        public void MimeSettings_AddsAMimeMapToTheWebConfigTheRemoveEdits()
        {
            // LoadMimeStatus's read, then AddMime's calls, as UC_MimeType makes them on ServerManager.
            using (ServerManager iis = new ServerManager())
            {
                Assert.NotNull(iis.Sites[Site].Applications["/"].VirtualDirectories["/"]);
                // The only entry is the .json map from applicationHost.xml. IsLocallyStored being
                // false shows that it is inherited and not set for the site.
                ConfigurationElement inherited = Assert.Single(iis.GetWebConfiguration(Site).GetSection("system.webServer/staticContent").GetCollection());
                Assert.Equal(".json", inherited.Attributes[0].Value);
                Assert.Equal("application/json", inherited.Attributes[1].Value);
                Assert.False(inherited.IsLocallyStored);
            }
            using (ServerManager iis = new ServerManager())
            {
                ConfigurationElementCollection staticContent = iis.GetWebConfiguration(Site).GetSection("system.webServer/staticContent").GetCollection();
                ConfigurationElement mimeMap = staticContent.CreateElement("mimeMap");
                mimeMap["fileExtension"] = ".apk";
                mimeMap["mimeType"] = "application/vnd.android.package-archive";
                staticContent.Add(mimeMap);
                // CommitChanges stores the new map at site level, and the checks below require it
                // to appear in the site's web.config and not in applicationHost.xml.
                iis.CommitChanges();
            }

            // btnRemoveMime_Click_1 edits <root>\<SitePath>web.config, with the root the folder above bin.
            XmlDocument webConfig = new XmlDocument();
            // SitePath ends in a backslash, so this builds work\Site\web.config, the physical path
            // given to the site in the constructor.
            webConfig.Load(work + "\\" + SitePath + "web.config");
            XmlNode stored = Assert.Single(webConfig.SelectNodes("//configuration/system.webServer/staticContent/mimeMap").Cast<XmlNode>());
            Assert.Contains("fileExtension=\".apk\"", stored.OuterXml);
            Assert.DoesNotContain(".apk", File.ReadAllText(iisFile));
            ConfigurationElement[] listed = new ServerManager().GetWebConfiguration(Site).GetSection("system.webServer/staticContent").GetCollection().ToArray();
            // The listing puts inherited entries before the site's own, so it reads .json
            // (inherited) and then .apk (local).
            Assert.Equal(new[] { false, true }, listed.Select(e => e.IsLocallyStored));
            Assert.Equal(new object[] { ".json", ".apk" }, listed.Select(e => e.Attributes[0].Value));
        }

        private static bool InMachinePersonalStore(string name)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                // Matches on the certificate's simple name, which for these certificates is the CN
                // set through OpenSsl.
                return store.Certificates.Cast<X509Certificate2>().Any(c => c.GetNameInfo(X509NameType.SimpleName, false) == name);
            }
        }

        private void OpenSsl(string arguments)
        {
            using (System.Diagnostics.Process openssl = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", arguments) { WorkingDirectory = work, UseShellExecute = false }))
            {
                openssl.WaitForExit();
                // The test waits for openssl to finish and fails here on any nonzero exit, before
                // any certificate file is used.
                Assert.Equal(0, openssl.ExitCode);
            }
        }
    }
}

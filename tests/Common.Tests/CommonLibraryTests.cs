/*
 * Checks Crypto, CPU and MMC from the common library against real cryptography, running processes
 * and X509 stores. The certificate test makes a self-signed certificate and a PKCS#12 copy with
 * the openssl command. It registers them in the Root and My stores, confirms them by subject name
 * and removes them again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LORVEBEX.CommonLibrary;
using Xunit;

namespace Common.Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void Crypto_ValueSavedWithTheScepKeyReadsBackOnlyWithThatKey()
        {
            string saved = Crypto.Encrypt("ca.example.local", "<ENCRYPTION_KEY>", 256);

            Assert.NotEqual("ca.example.local", saved);
            Assert.Equal("ca.example.local", Crypto.Decrypt(saved, "<ENCRYPTION_KEY>", 256));
            string withOtherKey;
            // A wrong key may fail padding and throw CryptographicException, or it may yield other
            // text. Either way the value must not come back, so the throw is turned into null.
            try
            {
                withOtherKey = Crypto.Decrypt(saved, "other key", 256);
            }
            catch (CryptographicException)
            {
                withOtherKey = null;
            }
            Assert.NotEqual("ca.example.local", withOtherKey);
        }

        [Fact]
        public void CPU_GetMemoryUsage_ReadsARunningProcessAndZeroForAStoppedOne()
        {
            Assert.True(CPU.GetMemoryUsage(Process.GetCurrentProcess().ProcessName) > 0);
            // A process name that cannot exist, made unique with a Guid, gives 0 rather than an
            // error.
            Assert.Equal(0, CPU.GetMemoryUsage("NoSuchService" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void MMC_RegistersAndRemovesCertificatesInTheScepStores()
        {
            // A unique common name keeps the store lookups from matching any other certificate.
            string name = "CommonLibraryTests-" + Guid.NewGuid().ToString("N");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out identity.crt -days 1 -subj /CN=" + name);
            OpenSsl(dir, "pkcs12 -export -in identity.crt -inkey key.pem -out identity.p12 -passout pass:pfx-pwd -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");

            // "root" lands in the LocalMachine Root store and "my" in the CurrentUser My store, as
            // the checks below show. The PKCS#12 file needs its export password; the plain
            // certificate takes an empty one.
            MMC.MMC_RegisterCertificate(Path.Combine(dir, "identity.p12"), "pfx-pwd", "root");
            MMC.MMC_RegisterCertificate(Path.Combine(dir, "identity.crt"), "", "my");
            Assert.True(InStore(StoreName.Root, StoreLocation.LocalMachine, name));
            Assert.True(InStore(StoreName.My, StoreLocation.CurrentUser, name));

            MMC.MMC_RemoveCertificate(name, "", "root");
            MMC.MMC_RemoveCertificate(name, "", "my");
            Assert.False(InStore(StoreName.Root, StoreLocation.LocalMachine, name));
            Assert.False(InStore(StoreName.My, StoreLocation.CurrentUser, name));
            Directory.Delete(dir, true);
        }

        private static void OpenSsl(string dir, string arguments)
        {
            // The working directory makes openssl's relative file names land in the test folder,
            // and a nonzero exit fails the test.
            using (Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false }))
            {
                openssl.WaitForExit();
                Assert.Equal(0, openssl.ExitCode);
            }
        }

        private static bool InStore(StoreName storeName, StoreLocation location, string name)
        {
            using (X509Store store = new X509Store(storeName, location))
            {
                store.Open(OpenFlags.ReadOnly);
                // SimpleName gives the CN, which is matched against the name passed to -subj.
                return store.Certificates.Cast<X509Certificate2>().Any(c => c.GetNameInfo(X509NameType.SimpleName, false) == name);
            }
        }
    }
}

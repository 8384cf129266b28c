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
        public void Crypto_TwoArgumentEncryptGivesTheSameValueEachTime()
        {
            // Login compares this value with the stored master id.
            string stored = Crypto.Encrypt("admin", "CRYPTO_KEY_PLACEHOLDER");

            Assert.Equal(stored, Crypto.Encrypt("admin", "CRYPTO_KEY_PLACEHOLDER"));
            Assert.Equal("admin", Crypto.Decrypt(stored, "CRYPTO_KEY_PLACEHOLDER", 256));
        }

        [Fact]
        public void CPU_GetMemoryUsage_ReadsARunningProcessAndZeroForAStoppedOne()
        {
            Assert.True(CPU.GetMemoryUsage(Process.GetCurrentProcess().ProcessName) > 0);
            Assert.Equal(0, CPU.GetMemoryUsage("NoSuchService" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void CPU_PhysicalMemory_AvailableIsWithinTotal()
        {
            Assert.InRange(CPU.GetPhysicalAvailableMemoryInMiB(), 1, CPU.GetTotalMemoryInMiB());
        }

        [Fact]
        public void CMD_ExecuteCommand_RunsInTheFolderAndReportsSuccess()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cmdtest" + Guid.NewGuid().ToString("N"))).FullName;

            Assert.True(CMD.ExecuteCommand("echo done> out.txt", dir));
            Assert.True(File.Exists(Path.Combine(dir, "out.txt")));
            Assert.False(CMD.ExecuteCommand("exit 3", dir));
            Assert.False(CMD.ExecuteCommand("echo x", Path.Combine(dir, "missing")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MMC_RegistersAndRemovesCertificatesInTheScepStores()
        {
            string name = "CommonLibraryTests-" + Guid.NewGuid().ToString("N");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            Assert.True(CMD.ExecuteCommand("openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out identity.crt -days 1 -subj /CN=" + name, dir));
            Assert.True(CMD.ExecuteCommand("openssl pkcs12 -export -in identity.crt -inkey key.pem -out identity.p12 -passout pass:pfx-pwd -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", dir));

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

        private static bool InStore(StoreName storeName, StoreLocation location, string name)
        {
            using (X509Store store = new X509Store(storeName, location))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().Any(c => c.GetNameInfo(X509NameType.SimpleName, false) == name);
            }
        }
    }
}

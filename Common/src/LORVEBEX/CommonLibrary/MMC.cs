/*
 * Adds certificates to and removes them from the stores the SCEP set-up uses, the work otherwise
 * done by hand in the MMC certificate snap-in. Store names: "root" is the machine's Trusted Root
 * store; "rootMy" the machine's Personal store, which holds the web server certificate; "my" the
 * current user's Personal store, where the later certutil -repairstore -user and -exportPFX -user
 * steps look for the client certificate. Errors are thrown to the caller.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace LORVEBEX.CommonLibrary
{
    public class MMC
    {
        /// <summary>
        /// Imports a PFX opened with password, or a .crt/.cer (the password is then ignored).
        /// </summary>
        public static void MMC_RegisterCertificate(string filePath, string password, string storeName)
        {
            using (X509Store store = OpenStore(storeName))
            {
                store.Add(new X509Certificate2(filePath, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
            }
        }

        /// <summary>
        /// Removes every certificate whose subject common name or friendly name is name; an empty
        /// name matches none. Callers pass "" as the second argument, which is not used.
        /// </summary>
        public static void MMC_RemoveCertificate(string name, string unused, string storeName)
        {
            using (X509Store store = OpenStore(storeName))
            {
                foreach (X509Certificate2 cert in store.Certificates.Cast<X509Certificate2>().Where(c => name != "" && (c.GetNameInfo(X509NameType.SimpleName, false) == name || c.FriendlyName == name)).ToList())
                    store.Remove(cert);
            }
        }

        private static X509Store OpenStore(string storeName)
        {
            X509Store store = storeName == "my" ? new X509Store(StoreName.My, StoreLocation.CurrentUser) : new X509Store(storeName == "root" ? StoreName.Root : StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            return store;
        }
    }
}

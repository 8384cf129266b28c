using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests.Shared
{
    /// <summary>
    /// Starts the LDAP stand-in (stubs/Ldap) on a free port of 127.0.0.1 with the given account
    /// lines (name|password|userAccountControl|memberOf...) in a fresh folder; Domain is the
    /// address a domain user types as the domain. Stopped and its folder removed on Dispose.
    /// </summary>
    public sealed class DirectoryStandIn : IDisposable
    {
        public readonly string Domain;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ldapstandin" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public DirectoryStandIn(params string[] accounts)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "accounts.txt");
            File.WriteAllLines(file, accounts);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LdapStandIn.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --accounts \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine();
            Domain = "127.0.0.1:" + port;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}

using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests.Shared
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) for one test assembly on a free port of
    /// 127.0.0.1, with a fresh state folder, and writes the first child service's config beside the
    /// libraries so Common.SQLConnection reaches it. Stopped when the assembly's tests are done.
    /// </summary>
    public sealed class SqlStandIn : IDisposable
    {
        public const string Database = "LORVEBEX";
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "sqlstandin" + Guid.NewGuid().ToString("N"));
        public readonly string ConnectionString;
        private readonly Process process;

        public SqlStandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string bin = AppDomain.CurrentDomain.BaseDirectory;
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SqlServerStandIn.exe") + "\" --port " + port + " --data \"" + DataFolder + "\" --db " + Database)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine();

            ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=" + Database + ";User ID=sa;Password=x;";
            string child = ConfigurationManager.AppSettings["ChildWindowsServiceName"].Split(',')[0];
            File.WriteAllText(Path.Combine(bin, child + ".exe.config"), "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"SQLConnection\" value=\"" + ConnectionString + "\" /></appSettings></configuration>");
        }

        public string RowsFile
        {
            get { return Path.Combine(DataFolder, "rows.xml"); }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

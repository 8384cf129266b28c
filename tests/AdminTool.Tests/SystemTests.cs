/*
 * Drives the admin tool's SiteConfig, Regedit and ExcelCreator calls against live operating-system
 * facilities: processes started from a service's registry entry, TCP sockets on the local address,
 * values under HKEY_LOCAL_MACHINE, and files in a temporary folder. xUnit builds a new instance
 * for each test, so every test gets its own work folder and its own reading of whether
 * SOFTWARE\Microsoft existed beforehand. Dispose undoes what any test may have left behind:
 * processes named after the parent service, the service and test registry trees, the Microsoft key
 * when the tests created it, and the work folder. The protocol tests must call WindowsVersion
 * before Regedit reads the product name and installation type.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Common;
using LORVEBEX.AdminTool.User_Control;
using LORVEBEX.CommonLibrary;
using Microsoft.Win32;
using Xunit;

namespace AdminTool.Tests
{
    /// <summary>
    /// The admin tool's service, port, registry and report jobs, on the Service Control Manager
    /// stand-in, local sockets, Mono's registry and files.
    /// </summary>
    public class SystemTests : IDisposable
    {
        private const string Parent = "AtParentSvc";
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\" + Parent;
        private const string TestKey = @"SOFTWARE\AdminToolTests";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// A Guid in N format (32 hex digits) keeps each instance's folder apart from the others,
        /// and Dispose deletes the folder with everything inside it.
        /// </summary>
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "admintool" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// This is read at construction, before WindowsVersion can create the CurrentVersion key
        /// beneath it. True means the key was made by the tests, so Dispose removes the whole tree.
        /// </summary>
        private readonly bool windowsKeyAdded = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft") == null;

        public void Dispose()
        {
            // The service program is a copy of sleep named Parent, so its process carries that
            // name. It is found here even when a test fails before stopping it.
            foreach (Process service in Process.GetProcessesByName(Parent))
                service.Kill();
            // throwOnMissingSubKey false lets Dispose run after tests that never created these
            // keys.
            Registry.LocalMachine.DeleteSubKeyTree(ServicesKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(TestKey, false);
            if (windowsKeyAdded)
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft", false);
            Directory.Delete(work, true);
        }

        [Fact]
        public void ServicesStatus_StartsTheStoppedParentServiceAndShowsItRunning()
        {
            string program = Path.Combine(work, Parent);
            // Copying under the service name makes the started process report Parent as its name,
            // which the status checks go by. The 600 argument below keeps it running for ten
            // minutes.
            File.Copy("/bin/sleep", program);
            using (RegistryKey service = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                service.SetValue("ImagePath", program + " 600");
                service.SetValue("DisplayName", Parent);
            }

            // LoadServiceDetail: the ParentService rows (an unknown service gets none), then the program rows.
            Assert.Equal("Stopped", SiteConfig.EXE_CheckWinServiceStatus(Parent));
            // A name without a Services key reads as NA, not Stopped.
            Assert.Equal("NA", SiteConfig.EXE_CheckWinServiceStatus("AtNoSuchSvc"));
            Assert.Equal("Stopped", SiteConfig.EXE_CheckServiceStatus(Parent));
            // Start on the row: the ParentWindowsServiceName setting, then the reload.
            Assert.True(SiteConfig.Exe_StartProcess(ConfigurationManager.AppSettings["ParentWindowsServiceName"]));
            // Starting returns before the process is visible, so the status is polled up to 50
            // times at 100 ms, about five seconds, before the asserts.
            for (int i = 0; i < 50 && SiteConfig.EXE_CheckServiceStatus(Parent) != "Running"; i++)
                Thread.Sleep(100);
            Assert.Equal("Running", SiteConfig.EXE_CheckWinServiceStatus(Parent));
            Assert.Equal("Running", SiteConfig.EXE_CheckServiceStatus(Parent));
            // A second start of the service that is already running returns false.
            Assert.False(SiteConfig.Exe_StartProcess(Parent));
        }

        [Fact]
        public void PortServiceStatus_ShowsAListeningPortOpenAndAClosedOneClosed()
        {
            string address = SiteConfig.GetLocalIPAddress();
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            // Binding to the address GetLocalIPAddress returns makes IsPortOpen probe the same
            // interface.
            TcpListener listener = new TcpListener(IPAddress.Parse(address), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.Equal("Open", SiteConfig.IsPortOpen(address, port));
            }
            finally
            {
                // Stopping in finally frees the port even when the Open assert fails, and the same
                // port then reads Closed.
                listener.Stop();
            }
            Assert.Equal("Closed", SiteConfig.IsPortOpen(address, port));
        }

        [Fact]
        public void Schannels_ApplyWritesProtocolsAndCiphersThatTheLoadReadsBack()
        {
            WindowsVersion("Windows Server 2019 Standard");
            Regedit reg = new Regedit();
            string protocols = TestKey + @"\SCHANNEL\Protocols";
            string ciphers = TestKey + @"\SCHANNEL\Ciphers\";
            // The returned installation type names the subkey under each protocol that
            // GetProtocolRegisterKeyVale reads.
            string productType = reg.InstallationType();
            // Before any write, the getter reads false.
            Assert.False(reg.GetProtocolRegisterKeyVale(protocols + @"\TLS 1.2\" + productType, "DisabledByDefault"));

            string msg = "";
            Assert.True(reg.EnableDisableProtocol(true, "TLS 1.2", ref msg, protocols));
            Assert.True(reg.EnableDisableProtocol(false, "SSL 3.0", ref msg, protocols));
            // Cipher keys take the Enabled DWORD as given: -1 for a cipher to tick, 0 for one to
            // clear.
            Assert.True(reg.SetRegisterKeyVale(ciphers + "AES 128/128", "Enabled", -1));
            Assert.True(reg.SetRegisterKeyVale(ciphers + "RC4 40/128", "Enabled", 0));

            // After TLS 1.2 is enabled, the getter reads true for DisabledByDefault while the raw
            // DWORD under Client is 0, as checked below. For the disabled SSL 3.0, both
            // DisabledByDefault and Enabled read false.
            Assert.True(reg.GetProtocolRegisterKeyVale(protocols + @"\TLS 1.2\" + productType, "DisabledByDefault"));
            Assert.False(reg.GetProtocolRegisterKeyVale(protocols + @"\SSL 3.0\" + productType, "DisabledByDefault"));
            Assert.False(reg.GetProtocolRegisterKeyVale(protocols + @"\SSL 3.0\" + productType, "Enabled"));
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(protocols + @"\TLS 1.2\Client").GetValue("DisabledByDefault"));
            // The cipher boxes read Enabled themselves: only -1 ticks one.
            Assert.Equal(-1, Registry.LocalMachine.OpenSubKey(ciphers + "AES 128/128").GetValue("Enabled"));
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(ciphers + "RC4 40/128").GetValue("Enabled"));
        }

        [Fact]
        public void Schannels_OnWindows10Version1607SslIsLeftAsTheSystemHasIt()
        {
            // This product name makes EnableDisableProtocol refuse SSL: it returns false, sets msg
            // and writes no key.
            WindowsVersion("Windows 10 Version 1607");
            string msg = "";

            Assert.False(new Regedit().EnableDisableProtocol(true, "SSL 2.0", ref msg, TestKey + @"\Protocols"));
            Assert.Equal("Protocols are disabled in these operating systems by default", msg);
            Assert.Null(Registry.LocalMachine.OpenSubKey(TestKey + @"\Protocols\SSL 2.0"));
        }

        [Fact]
        public void DatabaseTableUsageReport_ExcelWritesTheHeaderAndTheTableRows()
        {
            // ToDataTableForExcel's table: text columns, the property names in upper case as the first row.
            DataTable table = new DataTable("TableList");
            foreach (string column in new[] { "Table_Name", "Records", "Reserved", "Data", "Index", "Unused" })
                table.Columns.Add(column);
            // The header text is an ordinary data row, so the workbook's first Row holds it and
            // the data comes second.
            table.Rows.Add("TABLE_NAME", "RECORDS", "RESERVED", "DATA", "INDEX", "UNUSED");
            table.Rows.Add("dbo.Devices", "120", "72", "16 KB", "8 KB", "48 KB");
            string xls = Path.Combine(work, "TableUsageDetail_0101010101.xls");

            ExcelCreator.Create(table, xls);

            // The output is XML Spreadsheet markup, so XDocument can load it, and its elements sit
            // in the spreadsheet namespace.
            XDocument book = XDocument.Load(xls);
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            Assert.Equal("progid=\"Excel.Sheet\"", book.Nodes().OfType<XProcessingInstruction>().Single(p => p.Target == "mso-application").Data);
            // The worksheet takes its name from the DataTable's TableName.
            Assert.Equal("TableList", (string)book.Root.Element(ss + "Worksheet").Attribute(ss + "Name"));
            string[][] rows = book.Descendants(ss + "Row").Select(r => r.Elements(ss + "Cell").Select(c => c.Value).ToArray()).ToArray();
            Assert.Equal(new[] { "TABLE_NAME", "RECORDS", "RESERVED", "DATA", "INDEX", "UNUSED" }, rows[0]);
            Assert.Equal(new[] { "dbo.Devices", "120", "72", "16 KB", "8 KB", "48 KB" }, rows[1]);
        }

        /// <summary>The Windows name and installation type Regedit reads, as Windows keeps them.</summary>
        private static void WindowsVersion(string productName)
        {
            // CreateSubKey opens the key when it exists and creates it otherwise. InstallationType
            // is always Server here; only ProductName varies.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CurrentVersion))
            {
                key.SetValue("ProductName", productName);
                key.SetValue("InstallationType", "Server");
            }
        }
    }
}

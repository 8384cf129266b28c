/*
 * Runs Form1's two non-public timer handlers by reflection, each on a new form, against the
 * SqlStandIn fixture that the whole collection shares. The constructor builds each test's world.
 * It creates a temporary work folder and an IIS config file that IIS_STANDIN_CONFIG points to. It
 * writes a product Version under the vendor registry key and starts two sleeping processes named
 * as the parent and child services, with a Services entry for the parent. It also deletes today's
 * log and rewrites the settings rows. The tests then inspect the backups, the log, the site's
 * state attribute and the processes. Dispose kills the processes and removes the keys and the
 * folder.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;
using Tests.Shared;
using WebDeviceManager.Common;
using Xunit;

namespace DatabaseAdministrator.Tests
{
    /// <summary>
    /// Every class marked [Collection("DatabaseAdministrator")] gets this one SqlStandIn instance,
    /// and xUnit runs the collection's tests one at a time, so they all share its rows file and
    /// data folder.
    /// </summary>
    [CollectionDefinition("DatabaseAdministrator")]
    public class DatabaseAdministratorCollection : ICollectionFixture<SqlStandIn>
    {
    }

    /// <summary>
    /// Runs Form1's two timer jobs as the timers do, against the SQL Server, IIS and Service
    /// Control Manager stand-ins, with the settings of this project's App.config.
    /// </summary>
    [Collection("DatabaseAdministrator")]
    public class Form1Tests : IDisposable
    {
        private const string Parent = "DbaTestParent";
        private const string Child = "DbaTestChild";
        /// <summary>
        /// On a 64-bit OS the vendor key is looked up under WOW6432Node, the 32-bit registry view.
        /// </summary>
        private static readonly string Vendor = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\LORVEBEX" : @"SOFTWARE\LORVEBEX";
        /// <summary>
        /// The parent's service entry describes the same sleeping program and argument as the
        /// process started in the constructor, so a restart shows up as a new process id.
        /// </summary>
        private static readonly string ServicesKey = @"SYSTEM\CurrentControlSet\Services\" + Parent;
        private readonly SqlStandIn sql;
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, which keeps the folder unique per
        /// test instance; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "dbatest" + Guid.NewGuid().ToString("N"));
        private readonly string iisFile;
        /// <summary>
        /// Trimming the trailing '/' makes GetDirectoryName return the parent of the output folder
        /// rather than the folder itself, e.g. "/app/bin/" becomes "/app/bin" and then "/app",
        /// giving "/app/Logs/Log-&lt;today as MM-dd-yyyy&gt;.txt".
        /// </summary>
        private readonly string logFile = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')), "Logs", "Log-" + DateTime.Today.ToString("MM-dd-yyyy") + ".txt");

        public Form1Tests(SqlStandIn sql)
        {
            this.sql = sql;
            Directory.CreateDirectory(work);
            iisFile = Path.Combine(work, "applicationHost.xml");
            // One site in the Started state; the tests check that it is Started again after a
            // handler runs.
            File.WriteAllText(iisFile, "<configuration><system.applicationHost><sites><site name=\"DbaTestSite\" id=\"1\" serverAutoStart=\"true\" state=\"Started\">" +
                "<bindings><binding protocol=\"http\" bindingInformation=\"*:8080:\" /></bindings></site></sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("IIS_STANDIN_CONFIG", iisFile);

            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(Vendor + @"\DbaTest"))
            {
                // The backup test reads this value back and expects it in the backup's file name.
                product.SetValue("Version", "5_1_0_2");
            }
            foreach (string name in new[] { Parent, Child })
            {
                // Copies of sleep carry the service names so GetProcessesByName finds them; the
                // argument 600 keeps them alive for ten minutes, longer than any test.
                File.Copy("/bin/sleep", Path.Combine(work, name));
                Process.Start(Path.Combine(work, name), "600");
            }
            using (RegistryKey service = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                service.SetValue("ImagePath", Path.Combine(work, Parent) + " 600");
                service.SetValue("DisplayName", Parent);
            }
            // Removing the log means the Contains and DoesNotContain checks see only lines written
            // during this test.
            File.Delete(logFile);
            // Defaults used by most tests are clean-up on, maximum size 5 and required size 0.001;
            // the theory and threshold tests overwrite them.
            Settings("1", "5", "0.001");
        }

        public void Dispose()
        {
            // Finds the processes by name, so a parent restarted by the handler is also killed.
            foreach (Process p in Process.GetProcessesByName(Parent).Concat(Process.GetProcessesByName(Child)))
            {
                p.Kill();
            }
            Registry.LocalMachine.DeleteSubKeyTree(Vendor + @"\DbaTest");
            Registry.LocalMachine.DeleteSubKeyTree(ServicesKey);
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Writes the clean-up settings rows and a daily backup schedule at 00:00 that has not run
        /// yet into the stand-in's state file, as the admin tool's settings screens store them.
        /// </summary>
        private void Settings(string clearActive, string maxSize, string reqSize, string scheduleActive = "1")
        {
            XDocument rows = XDocument.Load(sql.RowsFile);
            // The rows file belongs to the shared fixture, so earlier tests' settings are removed
            // first; this leaves exactly one schedule row and three configuration rows.
            rows.Root.Elements().Where(e => e.Name == "GlobalConfiguration" || e.Name == "BackupSchedule").Remove();
            rows.Root.Add(new XElement("BackupSchedule", new XElement("DB_BACKUP_SCH", scheduleActive), new XElement("DB_BACKUP_SCH_OCCURE", "Daily"), new XElement("DB_BACKUP_SCH_OCCURE_TIME", "00:00")));
            foreach (string[] p in new[] { new[] { "DB_TEMP_DB_LOG_FILE_MAX_SIZE", maxSize }, new[] { "DB_CLEAR_LOG_FILE_ACTIVE", clearActive }, new[] { "DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE", reqSize } })
            {
                rows.Root.Add(new XElement("GlobalConfiguration", new XElement("parameter_name", p[0]), new XElement("parameter_value", p[1])));
            }
            rows.Save(sql.RowsFile);
            // Moving the write time one second ahead makes the fixture see a change even when two
            // saves fall within the timestamp's resolution.
            File.SetLastWriteTimeUtc(sql.RowsFile, DateTime.UtcNow.AddSeconds(1));
        }

        private static void Tick(string handler)
        {
            using (Form1 form = new Form1())
            {
                // Calls the handler with a null sender and empty event args, as a timer Tick
                // would; the form is disposed afterwards.
                typeof(Form1).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
        }

        private string LogText()
        {
            // A missing log reads as empty, so "nothing logged" checks pass without it.
            return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
        }

        private string[] Backups()
        {
            string folder = Path.Combine(sql.DataFolder, "Backup");
            // A missing Backup folder counts as no backups; the refused-backup test deletes that
            // folder.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.bak") : new string[0];
        }

        private string LogFilePath()
        {
            return Path.Combine(sql.DataFolder, SqlStandIn.Database + "_log.ldf");
        }

        private string SiteState()
        {
            return XDocument.Load(iisFile).Descendants("site").Single().Attribute("state").Value;
        }

        [Fact]
        public void ScheduledBackup_WritesTheDatabaseBackupNamedWithTheVersion()
        {
            // Clears older backups so that Assert.Single counts only the file this tick writes.
            foreach (string old in Backups())
            {
                File.Delete(old);
            }

            Tick("aTimer_Tick");

            string backup = Assert.Single(Backups());
            string version = LORVEBEX.CommonLibrary.Regedit.GetValue("Version");
            Assert.NotEqual("", version);
            // The name is the database, "v", the version, an underscore and 14 digits, e.g. with
            // version 5_1_0_2 it starts with the database name followed by "v5_1_0_2_".
            Assert.Matches("^" + SqlStandIn.Database + "v" + version + "_[0-9]{14}\\.bak$", Path.GetFileName(backup));
            // The backup must be a byte-for-byte copy of the data file.
            Assert.Equal(File.ReadAllBytes(Path.Combine(sql.DataFolder, SqlStandIn.Database + ".mdf")), File.ReadAllBytes(backup));
            Assert.Contains("Auto Schedule Backup.Database:" + SqlStandIn.Database + " Backup Path:", LogText());
        }

        [Fact]
        public void ScheduledBackup_NotDue_WritesNothing()
        {
            Settings("1", "5", "0.001", scheduleActive: "0");
            int before = Backups().Length;

            Tick("aTimer_Tick");

            Assert.Equal(before, Backups().Length);
            Assert.DoesNotContain("Auto Schedule Backup run for Database", LogText());
        }

        [Fact]
        public void ScheduledBackup_RefusedByTheServer_IsLoggedAsUnsuccessful()
        {
            // Without the Backup folder the server refuses the backup; finally recreates the
            // folder for later tests that share the fixture.
            Directory.Delete(Path.Combine(sql.DataFolder, "Backup"), true);
            try
            {
                Tick("aTimer_Tick");

                Assert.Contains("Auto Schedule Backup run un-successful for Database:" + SqlStandIn.Database, LogText());
            }
            finally
            {
                Directory.CreateDirectory(Path.Combine(sql.DataFolder, "Backup"));
            }
        }

        [Fact]
        public void LogCleanUp_RebuildsAndCapsTheLog_ThenStartsSiteAndParentService()
        {
            // Grows the transaction log to 3 MiB so that it lies over the 0.001 threshold set in
            // the constructor.
            using (FileStream log = new FileStream(LogFilePath(), FileMode.Open))
            {
                log.SetLength(3 * 1024 * 1024);
            }
            int parentBefore = Process.GetProcessesByName(Parent).Single().Id;

            Tick("aTimer1_Tick");

            Assert.True(new FileInfo(LogFilePath()).Length <= 1024 * 1024);
            DataSet help = new DBHelper().ExecuteDataset(sql.ConnectionString, System.Data.CommandType.Text, "sp_helpdb [" + SqlStandIn.Database + "]");
            // The second table of sp_helpdb lists the files, and row 1 is the log (the DBHelper
            // test checks its name); 5120000 KB is 5 × 1,024,000, from the maximum size setting of
            // 5.
            Assert.Equal("5120000 KB", help.Tables[1].Rows[1]["maxsize"].ToString().Trim());
            Assert.Equal("Started", SiteState());
            // The clean-up must stop the child and restart the parent, which shows as a changed
            // process id.
            Assert.Empty(Process.GetProcessesByName(Child));
            Assert.NotEqual(parentBefore, Process.GetProcessesByName(Parent).Single().Id);
            string text = LogText();
            Assert.Contains("=====DatabaseCleanUpTool-Log file clear=====", text);
            Assert.Contains("> DbaTestParent Service Has been restarted successfully", text);
            Assert.Contains(">  Database Log file shriniking has been done successfully.", text);
        }

        [Theory]
        [InlineData("0", "5")]
        [InlineData("1", "0")]
        public void LogCleanUp_OffOrWithoutCap_DoesNothing(string clearActive, string maxSize)
        {
            // Turning clean-up off or giving it no size cap must leave the site and both processes
            // untouched.
            Settings(clearActive, maxSize, "0.001");

            Tick("aTimer1_Tick");

            Assert.DoesNotContain("DatabaseCleanUpTool-Log file clear", LogText());
            Assert.Equal("Started", SiteState());
            Assert.Single(Process.GetProcessesByName(Child));
        }

        [Fact]
        public void LogCleanUp_LogUnderThreshold_StopsNothing()
        {
            // A required size of 1 puts the log under the threshold.
            Settings("1", "5", "1");

            Tick("aTimer1_Tick");

            Assert.Contains("File Size not up to condition for run Shrink Log file", LogText());
            Assert.Equal("Started", SiteState());
            Assert.Single(Process.GetProcessesByName(Child));
        }

        [Fact]
        public void DBHelper_SendsProcedureValuesByPositionAndTextAsIs()
        {
            string path = Path.Combine(sql.DataFolder, "Backup", "positional.bak");

            // The object array is sent to the procedure by position, not by parameter name; one
            // affected row is expected.
            int rows = new DBHelper().ExecuteNonQuery(sql.ConnectionString, "[dbadb].[usp_GenerateDatabaseBackup]", new object[] { SqlStandIn.Database, path, "1", "positional.bak" });
            DataSet ds = new DBHelper().ExecuteDataset(sql.ConnectionString, System.Data.CommandType.Text, "sp_helpdb [" + SqlStandIn.Database + "]");

            Assert.Equal(1, rows);
            Assert.True(File.Exists(path));
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(SqlStandIn.Database + "_log", ds.Tables[1].Rows[1]["name"].ToString().Trim());
        }
    }
}

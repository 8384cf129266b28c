/*
 * Exercises the DBA and CommAccess calls behind backup, restore, shrink, auto-shrink settings and
 * the table usage report, against the database the SqlStandIn fixture serves. The collection
 * attribute shares one fixture across the classes in it and runs their tests one after another, so
 * rows and files that one test leaves are seen by the next. State adds rows, counts open
 * connections and reads table rows from the fixture. The data and log file paths point into the
 * fixture's data folder so tests can change the files directly.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DataAccessLayer;
using Tests.Shared;
using Xunit;

namespace DataLibrary.Tests
{
    /// <summary>
    /// Manage Database (SetupTool/uc_Databasebackup.xaml.cs), Shrink Database
    /// (Application/User_Control/UC_ShrinkDatabase.xaml.cs), the Database Table Usage Report and the
    /// Dashboard, through the DBA calls their handlers make.
    /// </summary>
    [Collection("SqlStandIn")]
    public class DatabaseTests
    {
        private const string Db = SqlStandIn.Database;
        private readonly SqlStandIn sql;

        public DatabaseTests(SqlStandIn sql)
        {
            this.sql = sql;
        }

        private string DataFile => Path.Combine(sql.DataFolder, Db + ".mdf");

        private string LogFile => Path.Combine(sql.DataFolder, Db + "_log.ldf");

        private static string LogSize()
        {
            // The second table of the space detail holds the files. Its second row is the log,
            // whose size the shrink test compares as text such as 4096 KB.
            return new DBA().GetDBSpaceDetail().Tables[1].Rows[1]["size"].ToString();
        }

        private void GrowLog()
        {
            using (FileStream f = new FileStream(LogFile, FileMode.Open))
            {
                // 4 * 1024 * 1024 bytes is 4194304, which the space detail reports as 4096 KB.
                f.SetLength(4 * 1024 * 1024);
            }
        }

        /// <summary>
        /// btnSave (backup into the default folder), LoadDatabaseBackupFiles, btnRestoreDB_Click_1
        /// (restore, then the upgrade script) and btnDeleteDB_Click_1.
        /// </summary>
        [Fact]
        public void Backup_is_listed_restored_and_deleted()
        {
            State.AddWebServer(sql);
            DBA dba = new DBA();
            string folder = dba.GetSQLBackupDefaultPath().Tables[0].Rows[0]["Data"].ToString();
            // The name is the database, the version 5.1 and the local time in ddMMyyyyhhmmss with
            // a 12-hour hour, ending in -.bak.
            string name = Db + "-5.1_" + DateTime.Now.ToString("ddMMyyyyhhmmss-.bak");
            // Backslash joining matches how GetSQLBackupDetail records BackupPath, which the
            // Single lookup below compares exactly.
            string path = folder + "\\" + name;

            Assert.True(dba.GenerateDatabaseBackUp(Db, name, path, "5.1") > 0);
            DataRow listed = dba.GetSQLBackupDetail().Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["BackupPath"] == path);
            Assert.Equal(new object[] { Db, "5.1", "True" }, new[] { listed["DatabaseName"], listed["f_version"], listed["isExists"].ToString() });

            // Changing the data file after the backup makes the restore visible: afterwards the
            // data file matches the backup file byte for byte.
            File.AppendAllText(DataFile, "changed after the backup");
            string script = Path.Combine(sql.DataFolder, "UpgradeSQLScript.sql");
            // GO separates batches, and the script sets the certificate name on every web server
            // row.
            File.WriteAllText(script, "UPDATE dbo.Web_Server_Details SET IdentityCertFileName = N'upgraded.pfx'\nGO\n");
            Assert.Equal(-1, dba.RestoreDatabaseBackup(path, Db));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, name)), File.ReadAllBytes(DataFile));
            // Counting connections before and after shows that ExecuteScriptFile closes every
            // connection it opens.
            int open = State.Connections(sql);
            Assert.True(dba.ExecuteScriptFile("127.0.0.1", Db, script));
            Assert.Equal(open, State.Connections(sql));
            Assert.All(State.Rows(sql, "Web_Server_Details"), r => Assert.Equal("upgraded.pfx", (string)r.Element("IdentityCertFileName")));

            dba.SP_Configure_DB();
            // The first delete reports 1 and removes both the file and its listing. A second
            // delete of the same path reports 0.
            Assert.Equal(1, dba.DeleteDatabaseBackUp(path));
            Assert.False(File.Exists(Path.Combine(folder, name)));
            Assert.DoesNotContain(dba.GetSQLBackupDetail().Tables[0].Rows.Cast<DataRow>(), r => (string)r["BackupPath"] == path);
            Assert.Equal(0, dba.DeleteDatabaseBackUp(path));
        }

        /// <summary>
        /// btnSchedule_Click_1 and LoadScheduleDetail; the saved schedule is what the auto backup
        /// check (DatabaseAdministrator's timer) goes by.
        /// </summary>
        [Fact]
        public void Saved_schedule_is_read_back_and_drives_the_auto_backup()
        {
            DBA dba = new DBA();
            // The invariant culture keeps the slashes whatever the machine culture is, matching
            // the text the schedule table returns.
            string today = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            // The arguments enable a daily schedule from today at 00:00 with the data folder as
            // target, so GenerateDatabaseBackup then finds a backup due.
            Assert.True(dba.UpdateDatabaseScheduleInfo("1", "Daily", today, "", "--Select--", "00:00", "", sql.DataFolder));
            DataRow r = dba.GetDBScheduleDetail().Tables[0].Rows[0];
            Assert.Equal(new object[] { "1", "Daily", today, "00:00" }, new[] { r["DB_BACKUP_SCH"], r["DB_BACKUP_SCH_OCCURE"], r["DB_BACKUP_SCH_OCCURE_START_DATE"], r["DB_BACKUP_SCH_OCCURE_TIME"] });
            Assert.True(DBA.GenerateDatabaseBackup());
        }

        /// <summary>
        /// LoadDBDetail (space, log size) and btnDBShrink_Click_1 (DBCC SHRINKDATABASE).
        /// </summary>
        [Fact]
        public void Shrink_database_shrinks_the_log()
        {
            GrowLog();
            Assert.Equal("4096 KB", LogSize());

            // The first shrink reports a positive count and brings the log down to 512 KB. A
            // second shrink on the already shrunk log reports 0.
            Assert.True(new DBA().ExecuteScript(new StringBuilder(" DBCC SHRINKDATABASE(N'" + Db + "' ) ")) > 0);
            Assert.Equal("512 KB", LogSize());
            Assert.Equal(0, new DBA().ExecuteScript(new StringBuilder(" DBCC SHRINKDATABASE(N'" + Db + "' ) ")));
        }

        /// <summary>
        /// btnUatoShrinkOn_Click_1, read back as LoadDBDetail reads it.
        /// </summary>
        [Fact]
        public void Auto_shrink_is_switched_on_and_off()
        {
            DBA dba = new DBA();
            StringBuilder query = new StringBuilder("SELECT is_auto_shrink_on  FROM  sys.databases  WHERE name='" + Db + "'");
            foreach (string mode in new[] { "ON", "OFF" })
            {
                dba.SP_Configure_DB();
                Assert.True(dba.SetShrinkDatabase_AutoMode(mode, Db));
                // The bit comes back as the text True or False, so ON must read true and OFF
                // false.
                Assert.Equal(mode == "ON", Convert.ToBoolean(dba.ExecuteDatasetScript(query).Tables[0].Rows[0]["is_auto_shrink_on"].ToString()));
            }
        }

        /// <summary>
        /// btnSave_Click_1 (auto mode settings) and LoadAutoShrinkDetail; DatabaseAdministrator
        /// reads the same settings through usp_Get_DB_Shrink_ConfigDetail.
        /// </summary>
        [Fact]
        public void Auto_mode_settings_are_saved_and_read()
        {
            CommAccess.SetGlobal_Configuration_Details("60", "DB_TEMP_DB_LOG_FILE_MAX_SIZE");
            CommAccess.SetGlobal_Configuration_Details("1", "DB_CLEAR_LOG_FILE_ACTIVE");
            CommAccess.SetGlobal_Configuration_Details("7", "DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE");

            Assert.Equal("60", Convert.ToString(CommAccess.GetGlobal_Configuration_Details("DB_TEMP_DB_LOG_FILE_MAX_SIZE", "parameter_value", "parameter_name")));
            Assert.Equal("7", Convert.ToString(CommAccess.GetGlobal_Configuration_Details("DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE", "parameter_value", "parameter_name")));
            // The procedure returns one row with the three values in this order: max log size,
            // clear-log flag, required shrink size.
            Assert.Equal(new object[] { "60", "1", "7" }, CommAccess.usp_Get_DB_Shrink_ConfigDetail().Rows[0].ItemArray);
        }

        /// <summary>
        /// btnSave_Click_1 when the database cannot be opened: the failed save reaches the screen.
        /// </summary>
        [Fact]
        public void Auto_mode_setting_that_is_not_saved_is_reported()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ChildWindowsServiceName"].Split(',')[0] + ".exe.config");
            string kept = File.ReadAllText(config);
            // Pointing the catalog at a missing database with a one-second timeout makes the open
            // fail quickly, and the exception reaches the caller.
            File.WriteAllText(config, kept.Replace("Catalog=" + Db, "Catalog=Missing;Connect Timeout=1"));
            try
            {
                Assert.ThrowsAny<Exception>(() => CommAccess.SetGlobal_Configuration_Details("60", "DB_TEMP_DB_LOG_FILE_MAX_SIZE"));
            }
            finally
            {
                // Restoring the file in finally lets later tests in the collection connect again.
                File.WriteAllText(config, kept);
            }
        }

        /// <summary>
        /// UC_DBUsageReport (Top 2, columns as the grid reads them) and uc_dashboard (All, "Data"
        /// as "n KB" for the chart): the stand-in's tables with their rows and sizes.
        /// </summary>
        [Fact]
        public void Usage_report_lists_the_largest_tables()
        {
            DataTable top = new DBA().GET_DISK_USAGE_BY_TOP_TABLES(2).Tables[0];
            // A count of 0 returns every table; a count of 2 returns only the first two.
            DataTable all = new DBA().GET_DISK_USAGE_BY_TOP_TABLES(0).Tables[0];

            Assert.Equal(2, top.Rows.Count);
            Assert.Equal(all.Rows[0]["Table_Name"], top.Rows[0]["Table_Name"]);
            int[] reserved = all.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Reserved"].ToString())).ToArray();
            // The rows come sorted by Reserved from largest down, and the top list starts with the
            // same table.
            Assert.Equal(reserved.OrderByDescending(x => x), reserved);
            foreach (DataRow r in all.Rows)
            {
                Assert.Equal(State.Rows(sql, (string)r["Table_Name"]).Count, Convert.ToInt32(r["Records"].ToString()));
                // Data is the Data (in KB) figure with a trailing KB, the form the dashboard chart
                // reads.
                Assert.Equal(float.Parse(r["Data (in KB)"].ToString()), float.Parse(r["Data"].ToString().Replace(" KB", "")));
            }
        }
    }
}

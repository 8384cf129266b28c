/*
 * Runs two one-minute Windows Forms timers on a hidden form. One writes a SQL Server backup file
 * into the server's default backup folder. The other compares the database log size with values
 * from a configuration table. When the log is too large, it stops the web site and services,
 * rebuilds and caps the log, shrinks tempdb and starts everything again. Both Tick handlers run on
 * the UI thread, so they never overlap, and each restarts its own timer in a finally block.
 * Progress goes to Common.Log; the cleanup path gathers its lines in a StringBuilder and writes
 * them as one entry.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace DatabaseAdministrator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Drives the backup job in aTimer_Tick.
        /// </summary>
        private Timer aTimer;
        /// <summary>
        /// Drives the log-size check and cleanup in aTimer1_Tick.
        /// </summary>
        private Timer aTimer1;

        public Form1()
        {
            InitializeComponent();
            this.aTimer = new Timer();
            // 60000 ms is one minute; the first tick comes only after Form1_Load has started the
            // timer.
            this.aTimer.Interval = 60000;
            this.aTimer.Tick += aTimer_Tick;

            this.aTimer1 = new Timer();
            this.aTimer1.Interval = 60000;
            this.aTimer1.Tick += aTimer1_Tick;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // Keeps the form and tray icon out of sight so the utility runs with no visible
                // window; any exception here is swallowed, and if it is thrown before the Start
                // calls below, neither timer ever runs.
                notifyIcon.Icon = this.Icon;
                notifyIcon.Text = "";
                notifyIcon.Visible = false;


                this.ShowInTaskbar = false;
                this.notifyIcon.Visible = false;
                this.Hide();

                this.aTimer1.Start();
                this.aTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When DBA.GenerateDatabaseBackup allows it, builds a backup file name and path and asks
        /// DBA.GenerateDatabaseBackUp to write the backup; any exception is logged under
        /// AutoDatabaseBackup and the timer is restarted.
        /// </summary>
        private void aTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();

                // The numbered entries 1 to 10 mark progress, so the last number in the log shows
                // how far a failing run got.
                Common.Log.WriteLog("1", "Auto Schedule Backup");

                // The static check gates the whole run; when it returns false, nothing is logged
                // after marker 1.
                if (DataAccessLayer.DBA.GenerateDatabaseBackup())
                {
                    Common.Log.WriteLog("2", "Auto Schedule Backup");

                    string BackUpDBName = Common.SQLConnection.GetDatabaseName();

                    Common.Log.WriteLog("3", "Auto Schedule Backup");
                    // The version comes from the registry value Version and becomes part of the
                    // file name.
                    string BackupDBversion = LORVEBEX.CommonLibrary.Regedit.GetValue("Version");

                    Common.Log.WriteLog("4", "Auto Schedule Backup");

                    Common.Log.WriteLog("Auto Schedule Backup run for Database:" + BackUpDBName + ",Version:" + BackupDBversion, "Auto Schedule Backup");

                    Common.Log.WriteLog("5", "Auto Schedule Backup");

                    string BAckUpFileName;

                    DataAccessLayer.DBA objDBA1 = new DataAccessLayer.DBA();
                    Common.Log.WriteLog("6", "Auto Schedule Backup");

                    // The folder is taken from the Data column of the first row of the first
                    // table; an empty table makes the row lookup throw, which lands in the catch
                    // below.
                    DataTable dt = objDBA1.GetSQLBackupDefaultPath().Tables[0];


                    Common.Log.WriteLog("7", "Auto Schedule Backup");
                    string backupFolder = dt.Rows[0]["Data"].ToString();

                    string backupFilePath;
                    // Example: database Shop and version 3 give Shopv3_ followed by a 14-digit
                    // day, month, year, hour, minute, second stamp and .bak; hh is the 12-hour
                    // clock with no AM/PM marker.
                    BAckUpFileName = BackUpDBName + "v" + BackupDBversion + "_" + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".bak";
                    // The full path is the folder, a backslash, then the file name; both the
                    // bare name and the full path are passed to the backup call.
                    backupFilePath = backupFolder + @"\" + BAckUpFileName;
                    Common.Log.WriteLog("8", "Auto Schedule Backup");

                    Common.Log.WriteLog("9", "Auto Schedule Backup");
                    int Result = objDBA1.GenerateDatabaseBackUp(BackUpDBName, BAckUpFileName, backupFilePath, BackupDBversion);

                    Common.Log.WriteLog("10", "Auto Schedule Backup");

                    // A positive return counts as success; zero or a negative value is logged as a
                    // failed run.
                    if (Result > 0)
                    {
                        Common.Log.WriteLog("Auto Schedule Backup.Database:" + BackUpDBName + " Backup Path:" + backupFilePath, "Auto Schedule Backup");
                    }
                    else
                    {
                        Common.Log.WriteLog("Auto Schedule Backup run un-successful for Database:" + BackUpDBName, "Auto Schedule Backup");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "AutoDatabaseBackup");
            }
            finally
            {
                // Restarting in finally keeps the schedule running after both success and failure.
                this.aTimer.Start();
            }
        }


        /// <summary>
        /// Shared static state, reset at the start of every aTimer1_Tick and then filled from the
        /// configuration table.
        /// </summary>
        public static bool IsAutoDatabaseLogClear { get; set; }
        public static string LogFile_MaxSize { get; set; }
        public static string DB_CLEAR_LOG_FILE { get; set; }
        
        /// <summary>
        /// Reads the cleanup settings and measures the database log file. If cleanup is enabled and
        /// the log is past the threshold, it runs the stop, rebuild, cap and restart sequence.
        /// Every step goes into sb, which is written once at the end. Exceptions that escape the
        /// inner handlers are logged under DatabaseCleanUpTool.
        /// </summary>
        private void aTimer1_Tick(object sender, EventArgs e)
        {
            try
            {
                Common.Log.WriteLog("2", "Auto Schedule Backup");
                DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();

                IsAutoDatabaseLogClear = false;
                string dbname = "";
                string FileName = "";
                string LogFileFullPath = "";
                string DataFileFullPath = "";
                string DB_SHRINK_REQ_FILE_SIZE = "";

                // Defaults of 0 leave cleanup disabled when the configuration table returns no
                // row.
                LogFile_MaxSize = "0";
                DB_CLEAR_LOG_FILE = "0";
                DB_SHRINK_REQ_FILE_SIZE = "0";

                // Only the three columns of the first row are used.
                DataTable dataTable = DataAccessLayer.CommAccess.usp_Get_DB_Shrink_ConfigDetail();

                if(dataTable!=null && dataTable.Rows.Count >0)
                {
                    LogFile_MaxSize = Convert.ToString(dataTable.Rows[0]["DB_TEMP_DB_LOG_FILE_MAX_SIZE"]).Trim();
                    DB_CLEAR_LOG_FILE = Convert.ToString(dataTable.Rows[0]["DB_CLEAR_LOG_FILE_ACTIVE"]).Trim();
                    DB_SHRINK_REQ_FILE_SIZE = Convert.ToString(dataTable.Rows[0]["DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE"]).Trim();
                }

                // Any value other than the exact string 0 turns cleanup on.
                IsAutoDatabaseLogClear = (DB_CLEAR_LOG_FILE == "0" ? false : true);


                // The configured value is multiplied by 1000 and later used as a size in MB, so 5
                // becomes 5000; a non-numeric value makes Convert.ToInt32 throw, which the outer
                // catch logs.
                int tempdblog_MaxFileSizeMG= Convert.ToInt32(string.IsNullOrEmpty(LogFile_MaxSize)?"0": LogFile_MaxSize.Trim()) *1000;
                string dbFileSize = "";
                // Both switches must hold; with either one off, nothing is measured and nothing is
                // logged for this tick.
                if (IsAutoDatabaseLogClear && tempdblog_MaxFileSizeMG > 0)
                {
                    bool IsSucessive = false;
                    // The same parent service name is used for both the stop and the restart
                    // below.
                    string WindowsServiceNameParent = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("ParentWindowsServiceName");

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    DataAccessLayer.DBA oDBA = new DataAccessLayer.DBA();
                    DataSet ds = oDBA.GetDBSpaceDetail();
                    if(ds ==null)
                    {
                        return;
                    }

                    if(ds.Tables.Count == 0)
                    {
                        return;
                    }
                    // In the second table, row 1 is treated as the log file (its path is deleted
                    // and its name shrunk) and row 0 as the data file that is reattached.
                    LogFileFullPath = ds.Tables[1].Rows[1]["filename"].ToString().Trim();
                    DataFileFullPath = ds.Tables[1].Rows[0]["filename"].ToString().Trim();
                    FileName = ds.Tables[1].Rows[1]["name"].ToString().Trim();


                    // The connection is built only to read the database name from its connection
                    // string; it is never opened.
                    System.Data.SqlClient.SqlConnection _conn = new System.Data.SqlClient.SqlConnection(DataAccessLayer.DBA.Connection);
                    dbname = _conn.Database;


                    if (ds.Tables[1].Rows.Count > 0)
                    {
                        // Sizes arrive as text ending in KB: 2048000 KB becomes 2048000 / 1024 =
                        // 2000 MB.
                        dbFileSize = (Convert.ToDouble((ds.Tables[1].Rows[1]["size"].ToString().Trim().Replace(" KB", ""))) / 1024).ToString();
                    }

                    sb.AppendLine(dbFileSize + " MB Log file size. Database:" + dbname+" DB_LOG_FILE_REQ_SIZE GB:"+DB_SHRINK_REQ_FILE_SIZE);


                    // The threshold is the configured value times 1000, compared in MB: a setting
                    // of 1 gives 1000, so a 2000 MB log triggers cleanup and a 900 MB log does
                    // not.
                    if (Convert.ToDouble(dbFileSize) > Convert.ToDouble(DB_SHRINK_REQ_FILE_SIZE)*1000)
                    {
                        sb.AppendLine("# DatabaseCleanUpTool-Log file clear");
                        sb.AppendLine("-----------------------------------------------");
                        sb.AppendLine("");
                        sb.AppendLine("> Connection Established");

                        string IISSiteName = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("Site");

                        bool IsOccuredError = false;

                        // The cleanup sequence runs only when StopSite returns false; a true
                        // return goes straight to the single log line in the else branch.
                        if (!Common.SiteConfig.StopSite(IISSiteName))
                        {
                            sb.AppendLine("> IIS Stoped ");

                            // When stopping the parent service returns false, the child services
                            // are left alone and IsOccuredError is set, so the SQL steps below
                            // are skipped.
                            if (Common.SiteConfig.Exe_StopProcess(WindowsServiceNameParent))
                            {

                                sb.AppendLine("> " + WindowsServiceNameParent + " Windows Service Stoped ");

                                //chilld service stopped
                                string WindowsServiceNameChild = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("ChildWindowsServiceName");

                                // Child service names come as one comma-separated setting; each is
                                // stopped in its own try, so one failure does not prevent the
                                // rest.
                                string[] childServiceNames = WindowsServiceNameChild.Split(',');

                                try
                                {
                                    for (int i = 0; i < childServiceNames.Length; i++)
                                    {
                                        try
                                        {
                                            if (Common.SiteConfig.Exe_StopProcess(childServiceNames[i]))
                                            {
                                                sb.AppendLine("    Child service Stopped:" + childServiceNames[i]);
                                            }
                                            else
                                            {
                                                IsOccuredError = true;
                                                sb.AppendLine("#Error: Child service not stopped:" + childServiceNames[i]);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A child failure blocks the SQL steps below but not
                                            // the restarts.
                                            IsOccuredError = true;
                                            sb.AppendLine("#Error:" + ex.ToString());
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    IsOccuredError = true;
                                    sb.AppendLine("#Error:" + ex.ToString());
                                }
                            }
                            else
                            {
                                IsOccuredError = true;
                                sb.AppendLine("#Error: " + WindowsServiceNameParent + " Windows Service not stopped");
                            }

                            // The database is taken offline only when every stop step succeeded.
                            if (!IsOccuredError)
                            {

                                try
                                {
                                   // The first batch kills every session on the database so it can
                                   // be detached; errors there are caught and only print 1. The
                                   // EXECUTE string then sets EMERGENCY and multi-user mode,
                                   // detaches the database, and deletes the log file at
                                   // LogFileFullPath through an OLE Automation
                                   // Scripting.FileSystemObject. It then attaches only the data
                                   // file at DataFileFullPath with FOR ATTACH_FORCE_REBUILD_LOG, so
                                   // SQL Server creates a fresh log. Quotes are doubled because
                                   // all of this sits inside the EXECUTE string.
                                   string Query = " begin try DECLARE @sqlCmd VARCHAR(MAX) ;SET @sqlCmd = '';SELECT   @sqlCmd = @sqlCmd + 'KILL ' + CAST(session_id AS VARCHAR) + CHAR(13) FROM  sys.dm_exec_sessions WHERE DB_NAME(database_id) = '" + dbname + "' ;EXEC (@sqlCmd);  end try begin catch print '1' end catch " +
                                            " Execute (' ALTER DATABASE  " + dbname + "  SET EMERGENCY; ALTER DATABASE " + dbname + " set multi_user; EXEC sp_detach_db " + dbname +
                                          " DECLARE @Filehandle int  EXEC sp_OACreate ''Scripting.FileSystemObject'', @Filehandle OUTPUT ; EXEC sp_OAMethod @Filehandle, ''DeleteFile'', NULL,N'' " + LogFileFullPath + @"''; EXEC sp_OADestroy @Filehandle '+'"
                                            + @" CREATE DATABASE " + dbname + @" ON (FILENAME = N''" + DataFileFullPath + @"'') FOR ATTACH_FORCE_REBUILD_LOG');";

                                    // Runs after the rebuild. Simple recovery plus CHECKPOINT lets
                                    // DBCC SHRINKFILE empty the log. The file is then set to 1 MB
                                    // with 1 MB growth and a cap of tempdblog_MaxFileSizeMG MB,
                                    // and full recovery is switched back on.
                                    string QueryEmergence = " ALTER DATABASE [" + dbname + "] SET RECOVERY SIMPLE; CHECKPOINT; DBCC SHRINKFILE (" + FileName + @",0);" +
                                        " ALTER DATABASE [" + dbname + "] MODIFY FILE (name="+ FileName + ",SIZE= 1MB,MAXSIZE= "+ tempdblog_MaxFileSizeMG + "MB,FILEGROWTH=1MB); ALTER DATABASE [" + dbname + "] SET RECOVERY FULL;";


                                    DataAccessLayer.DBA oDBA1 = new DataAccessLayer.DBA();
                                    // This result decides whether the log cap, the reconnect
                                    // check, the tempdb shrink and the final success message
                                    // happen.
                                    IsSucessive = oDBA1.ShrinkDatabaseLogFile(dbname, Query);

                                    if (IsSucessive)
                                    {
                                        sb.AppendLine("> [" + dbname + "] Database Log file shriniking has been done successfully.");

                                        try
                                        {
                                            if (oDBA1.ShrinkDatabaseLogFile("SHRINK_Q_DBA", QueryEmergence))
                                            {
                                                sb.AppendLine("> [" + dbname + " Database and Log file max size has been set successfully.");
                                            }
                                            else {
                                                sb.AppendLine("###Error### [" + dbname + " Database and Log file max size not able to set,Please do it manualy or conatct with administrator.");
                                            }
                                        }
                                        catch(Exception ex )
                                        {
                                            // On an exception, the log entry includes an ALTER
                                            // DATABASE statement with the cap values, to be run by
                                            // hand.
                                            sb.AppendLine(" ALTER DATABASE [" + dbname + "] MODIFY FILE ( NAME = N'" + FileName + "', FILEGROWTH = 1, MAXSIZE  = "+ tempdblog_MaxFileSizeMG + " ) ;###Error### [" + dbname + " Database and Log file max size not able to set,Please do it manualy or conatct with administrator." + ex.ToString());
                                        }

                                        try
                                        {
                                            //reconstructing the path to file
                                            // Reading the space details again checks that the
                                            // reattached database answers and refreshes the file
                                            // paths and name; no answer is reported as a failed
                                            // test, and the restarts and the log write still run.
                                            ds = oDBA.GetDBSpaceDetail();
                                            if (ds == null)
                                            {
                                                throw new Exception("No space details returned.");
                                            }

                                            if (ds.Tables.Count == 0)
                                            {
                                                throw new Exception("No space details returned.");
                                            }
                                            LogFileFullPath = ds.Tables[1].Rows[1]["filename"].ToString().Trim();
                                            DataFileFullPath = ds.Tables[1].Rows[0]["filename"].ToString().Trim();
                                            FileName = ds.Tables[1].Rows[1]["name"].ToString().Trim();

                                            sb.AppendLine("> [" + dbname + "] Database Re-Connect testing successful.Log File Path:" + LogFileFullPath);
                                        }
                                        catch(Exception ex)
                                        {
                                            sb.AppendLine("###Error###  [" + dbname + "] Database Re-Connect testing Error." + ex.ToString());
                                        }

                                    }

                                    if (IsSucessive)
                                    {
                                        try
                                        {
                                            System.Text.StringBuilder sbTempdb = new System.Text.StringBuilder();
                                            // Same pattern for tempdb: its sessions are killed, it
                                            // is shrunk, and templog and tempdev get a growth of 1
                                            // and a cap of tempdblog_MaxFileSizeMG, both read as
                                            // MB since no unit is given.
                                            sbTempdb.Append(" BEGIN try  DECLARE @sqlCmd VARCHAR(MAX) ;SET @sqlCmd = '';SELECT   @sqlCmd = @sqlCmd + 'KILL ' + CAST(session_id AS VARCHAR) + CHAR(13) FROM  sys.dm_exec_sessions WHERE DB_NAME(database_id) = 'tempdb' ;EXEC (@sqlCmd);  end try begin catch print '1' end catch ");
                                            sbTempdb.Append(" DBCC SHRINKDATABASE(N'tempdb' ) ; ");
                                            sbTempdb.Append(" ALTER DATABASE [tempdb] MODIFY FILE ( NAME = N'templog', FILEGROWTH = 1, MAXSIZE  = " + tempdblog_MaxFileSizeMG + " ) ; ");
                                            sbTempdb.Append(" ALTER DATABASE [tempdb] MODIFY FILE ( NAME = N'tempdev', FILEGROWTH = 1, MAXSIZE  = " + tempdblog_MaxFileSizeMG + " ) ; ");

                                            objDBA = new DataAccessLayer.DBA();
                                            // The tempdb batch is sent through the same call as
                                            // the log shrink, with dbname as its first argument.
                                            if (objDBA.ShrinkDatabaseLogFile(dbname, sbTempdb.ToString()))
                                            {
                                                sb.AppendLine("> [tempdb] Database and Log file shriniking has been done successfully.");
                                            }
                                            else
                                            {
                                                sb.AppendLine("###Error### [tempdb] Database and Log file shriniking Error.");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            sb.AppendLine("###Error###[tempdb] database shrinking:> " + ex.ToString());
                                        }
                                    }
                                    else
                                    {
                                        sb.AppendLine("> ###Error###1 Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sb.AppendLine("> ###Error###3 Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator." + ex.ToString());
                                }
                            }

                            //Online IIS site
                            try
                            {
                                // The site is started whether or not the SQL steps ran or
                                // succeeded; failures are only recorded in sb and IsOccuredError.
                                if (Common.SiteConfig.StartSite(IISSiteName))
                                {
                                    sb.AppendLine("> IIS Has been restarted successfully");
                                }
                                else
                                {
                                    IsOccuredError = true;
                                    sb.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                            }

                            // An exception from starting the parent service is not caught here; it
                            // goes to the outer catch, which skips the summary and the log write.
                            if (Common.SiteConfig.Exe_StartProcess(WindowsServiceNameParent))
                            {

                                sb.AppendLine("> " + WindowsServiceNameParent + " Service Has been restarted successfully");
                            }
                            else
                            {
                                IsOccuredError = true;
                                sb.AppendLine(">  " + WindowsServiceNameParent + " Service Has been not Started after stop for setup,Please contact with administator");
                            }

                            // The summary repeats the outcome of the log rebuild, so the entry
                            // ends with either the success line or error 2.
                            if (IsSucessive)
                            {
                                sb.AppendLine(">  Database Log file shriniking has been done successfully.");
                            }
                            else
                            {
                                sb.AppendLine(">  ###Error###2 Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator.");

                            }
                        }
                        else
                        {
                            Common.Log.WriteLog("Unable to stop IIS Site,DatabaseCleanUpTool process interrupted.", "DatabaseCleanUpTool-Log file clear");
                        }
                    }
                    else
                    {
                        sb.AppendLine(">  File Size not up to condition for run Shrink Log file");
                    }

                    // One entry per enabled tick, written also when the log is under the
                    // threshold.
                    Common.Log.WriteLog(sb.ToString(), "DatabaseCleanUpTool-Log file clear");
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "DatabaseCleanUpTool");
            }
            finally
            {
                // Restarted in finally, so a failed tick or an early return still schedules the
                // next check.
                this.aTimer1.Start();
            }
        }


    }
}

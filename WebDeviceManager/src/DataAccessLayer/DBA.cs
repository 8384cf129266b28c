/*
 * Runs database upkeep for the configured database: backups, restores, index rebuilds,
 * auto-shrink, log shrinking, schedule reads and updates, and space reports. All methods share a
 * static connection string that the constructor loads, so an instance must be created before any
 * call, including a call to the static GenerateDatabaseBackup. Restore and shrink work connect to
 * master by rewriting that string. Most methods log and swallow exceptions and return 0, false,
 * null or an empty string, so callers must check the return value instead of catching.
 * Long-running commands set CommandTimeout to 0, which means no client timeout.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WebDeviceManager.Common;

namespace DataAccessLayer
{
    /// <summary>
    /// Class to handle database backup process
    /// </summary>
    public class DBA
    {
        /// <summary>
        /// Static and overwritten by every constructor call, so all instances and the static method
        /// use the most recently loaded value.
        /// </summary>
        public static string Connection = "";

        #region Constructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        public DBA()
        {
            Connection = Common.SQLConnection.GetConnectionString();
        }
        #endregion

        #region "Generate Database Backup"
        /// <summary>
        /// Generate database backup
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int GenerateDatabaseBackUp(string DBName, string DBFileName, string FilePath, string Version)
        {
            try
            {
                // SP_Configure_DB logs and swallows its own errors, so the backup goes ahead even
                // if configuration fails.
                SP_Configure_DB();
                int i;
                SqlConnection Conn = new SqlConnection(Connection);//connection object to make a connection with sql
                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                // A value of 0 lets large backups run as long as they need without a client-side
                // timeout.
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandText = "[dbadb].[usp_GenerateDatabaseBackup]";
                objCmd.Parameters.AddWithValue("@DBName", DBName);
                objCmd.Parameters.AddWithValue("@FilePath", FilePath);
                objCmd.Parameters.AddWithValue("@Version", Version);
                objCmd.Parameters.AddWithValue("@DBFileName", DBFileName);
                i = objCmd.ExecuteNonQuery();
                Conn.Close();
                return i;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GenerateDatabaseBackUp");
                // 0 is returned for any failure, the same value a backup reporting no affected
                // rows would give.
                return 0;
            }
        }
        #endregion

        #region "Delete Database Backup"
        /// <summary>
        /// Delete the file from the folder path where it is stored
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int DeleteDatabaseBackUp(string FilePath)
        {
            try
            {
                object[] Param_Val = new object[1] { FilePath };

                DBHelper objDB = new DBHelper();
                // The file path is the only argument the delete procedure gets.
                int i = objDB.ExecuteNonQuery(Connection, "[dbadb].[usp_DeleteDatabaseBackup]", Param_Val);

                return i;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "DeleteDatabaseBackUp");
                return 0;
            }
        }
        #endregion

        #region "Database_Rebuild_All_Index"

        /// <summary>
        /// Rebuild all indexes of the database
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int Database_Rebuild_All_Index(string DBName)
        {
            try
            {
                int i;
                SqlConnection Conn = new SqlConnection(Connection);//connection object to make a connection with sql
                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandText = "[dbadb].[USP_REBUILD_ALL_INDEX]";
                objCmd.Parameters.AddWithValue("@DBName", DBName);              
                i = objCmd.ExecuteNonQuery();
                Conn.Close();
                return i;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database_Rebuild_All_Index");
                return 0;
            }
        }

        #endregion
        #region "Update_Web_Server_DB_Adress"
        /// <summary>
        /// Update Web Server Datbase address
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int Update_Web_Server_DB_Adress(string ConnectionString)
        {
            try
            {
                string Sqlcmd = "update dbo.Web_Server_Details set DatabaseServerAddress=@DatabaseServerAddress";

                SqlConnection Conn = new SqlConnection(Connection);
                Conn.Open();
                SqlCommand objCmd = new SqlCommand(Sqlcmd, Conn);
                // A null argument is stored as an empty string, not as NULL.
                objCmd.Parameters.AddWithValue("@DatabaseServerAddress", ConnectionString ?? "");
                int i = objCmd.ExecuteNonQuery();
                Conn.Close();
                return i;

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database_Rebuild_All_Index");
                return 0;
            }


        }
        #endregion
        #region "GetSQLBacupDefaultPath"
        /// <summary>
        /// Get the default backup directory of the SQL Server instance
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet GetSQLBackupDefaultPath()
        {
            try
            {


                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.Text, "EXEC  master.dbo.xp_instance_regread  N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer',N'BackupDirectory'");
                return ds;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GetSQLBackupDefaultPath");
                return null;
            }
        }
        #endregion
        #region "GetSQLBacupDetails"
        /// <summary>
        /// Get Backup Details
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet GetSQLBackupDetail()
        {
            try
            {


                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.StoredProcedure, "[dbadb].[usp_GetDatabaseBackupDtl]");
                return ds;

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GetSQLBackupDetail");
                return null;
            }
        }
        #endregion
        #region "GetDBSpaceDetails"
        /// <summary>
        /// Get the space details of the database
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet GetDBSpaceDetail()
        {
            try
            {
                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.Text, "sp_helpdb [" + Common.SQLConnection.GetDatabaseName() + "]");
                return ds;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GetDBSpaceDetail");
                return null;
            }
        }
        #endregion
        #region "GetDBScheduleDetail"
        /// <summary>
        /// Get the database backup schedule details
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet GetDBScheduleDetail()
        {
            try
            {
                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.StoredProcedure, "[dbadb].[usp_GetRunAutoScheduleBackup_Dtl]");
                return ds;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GetDBScheduleDetail");
                return null;
            }
        }
        #endregion

        #region "UpdateDatabaseScheduleInfo"

        /// <summary>
        /// Update Database Schedule
        /// </summary>
        /// <param name="DB_BACKUP_SCH">Specifies the Database Schedule flag</param>
        /// <param name="DB_BACKUP_SCH_OCCURE">Specifies the Database Schedule Occurence</param>
        /// <param name="DB_BACKUP_SCH_OCCURE_START_DATE">Specifies the Database Schedule Occurence Start Date</param>
        /// <param name="DB_BACKUP_SCH_OCCURE_MONTHLY_DATE">Specifies the Database Schedule Occurence Monthly Date</param>
        /// <param name="DB_BACKUP_SCH_OCCURE_WEEK_DAY">Specifies the Database Schedule Occurence Weekday</param>
        /// <param name="DB_BACKUP_SCH_OCCURE_TIME">Specifies the Database Backup Schedule Occurence Time</param>
        /// <param name="DB_BACKUP_SCH_OCCURE_END_DATE">Specifies the Database Schedule Occurence End Date</param>
        /// <param name="DB_BACKUP_SCH_BACKUP_FILE_PATH">Specifies the Database Schedule Backup File Path</param>
        public bool UpdateDatabaseScheduleInfo(string DB_BACKUP_SCH,
                                                   string DB_BACKUP_SCH_OCCURE,
                                                   string DB_BACKUP_SCH_OCCURE_START_DATE,
                                                   string DB_BACKUP_SCH_OCCURE_MONTHLY_DATE,
                                                   string DB_BACKUP_SCH_OCCURE_WEEK_DAY,
                                                   string DB_BACKUP_SCH_OCCURE_TIME,
                                                   string DB_BACKUP_SCH_OCCURE_END_DATE,
                                                   string DB_BACKUP_SCH_BACKUP_FILE_PATH
                                                   )
        {

            try
            {
                object[] Param_Val = new object[8] 
                
                                                        { 
                                                            DB_BACKUP_SCH, 
                                                            DB_BACKUP_SCH_OCCURE,
                                                            DB_BACKUP_SCH_OCCURE_START_DATE,
                                                            DB_BACKUP_SCH_OCCURE_MONTHLY_DATE,
                                                            DB_BACKUP_SCH_OCCURE_WEEK_DAY,
                                                            DB_BACKUP_SCH_OCCURE_TIME,
                                                            DB_BACKUP_SCH_OCCURE_END_DATE,
                                                            DB_BACKUP_SCH_BACKUP_FILE_PATH
                                                           
                                                            
                                                        };

                DBHelper objDB = new DBHelper();
                // The procedure must return a scalar; a null result throws on ToString and is
                // reported as false.
                int i = Convert.ToInt32(objDB.ExecuteScalar(Connection, "[dbadb].[usp_UpdateDB_BackupSchedule]", Param_Val).ToString());
                // True only when the returned number is above 0; a non-numeric result fails
                // Convert and gives false.
                return (i > 0) ? true : false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "UpdateDatabaseScheduleInfo");
                return false;
            }
        }
        #endregion

        #region "GenerateDatabaseBackup"

        /// <summary>
        /// Generate database Backup
        /// </summary>        
        public static bool GenerateDatabaseBackup()
        {
            try
            {
                DBHelper objDB = new DBHelper();
                string s = Convert.ToString(objDB.ExecuteScalar(Connection, CommandType.StoredProcedure, "[dbadb].[usp_IsRunAutoScheduleBackup]"));
                // Null, an empty result or the text "False" maps to 0; anything else, including
                // "True" or "0", maps to 1 and so returns true.
                int i = Convert.ToInt32((s == "False" || string.IsNullOrEmpty(s)) ? "0" : "1");
                return (i > 0) ? true : false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Auto Schedular Generate Database Backup");
                return false;
            }
        }
        #endregion
        #region "Restore Backupfile"
        /// <summary>
        /// Restore the database from the backup file
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int RestoreDatabaseBackup(string FilePath, string DatabaseName)
        {
            try
            {
                // Every occurrence of the database name in the connection string is replaced, so
                // "Initial Catalog=Inv" with DatabaseName "Inv" becomes "Initial Catalog=master";
                // a database cannot be restored while this connection is using it.
                string connectionMaster = Connection.Replace(DatabaseName, "master");

                object[] Param_Val = new object[1] { FilePath };
                DBHelper objDB = new DBHelper();
                int i;
                SqlConnection Conn = new SqlConnection(connectionMaster);//connection object to make a connection with sql
                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.Text;
                // Closing brackets are doubled for bracket quoting: "a]b" becomes "[a]]b]".
                string quotedDatabaseName = "[" + DatabaseName.Replace("]", "]]") + "]";
                // Setting single-user mode with ROLLBACK IMMEDIATE drops other sessions so the
                // restore can get exclusive access; both statements run as one batch.
                objCmd.CommandText = "ALTER DATABASE " + quotedDatabaseName + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE"
                             + " RESTORE DATABASE " + quotedDatabaseName + " FROM DISK = @FilePath";
                objCmd.Parameters.AddWithValue("@FilePath", FilePath ?? "");
                i = objCmd.ExecuteNonQuery();
                Conn.Close();

                // Runs on the original connection string after the restored database is reachable
                // again; its result does not change the return value.
                objDB.ExecuteNonQuery(Connection, "[dbadb].[usp_RestoreDatabaseBackup]", Param_Val);




                // Returns the count from the restore batch, and 0 if any step throws.
                return i;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "RestoreDatabaseBackup");
                return 0;
            }
        }
        #endregion
        #region "SetShrinkDatabase ON/OFF"
        /// <summary>
        /// Turns the database's AUTO_SHRINK option on or off through a connection to master.
        /// </summary>
        public bool SetShrinkDatabase_AutoMode(string val, string database)
        {
            try
            {
                string connectionMaster = Connection.Replace(database, "master");

                // Only "ON" in any case, with surrounding spaces ignored, turns it on; null, "off"
                // or any other text gives OFF.
                string shrinkMode = string.Equals((val ?? "").Trim(), "ON", StringComparison.OrdinalIgnoreCase) ? "ON" : "OFF";
                DBHelper objDB = new DBHelper();
                objDB.ExecuteNonQuery(connectionMaster, CommandType.Text, " ALTER DATABASE [" + database.Replace("]", "]]") + "] SET AUTO_SHRINK " + shrinkMode + " WITH NO_WAIT  ");
                return true;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "SetShrinkDatabase_AutoMode");
                return false;
            }
        }
        #endregion

        #region "Shrink Database Log File"
        /// <summary>
        /// Runs the caller's Query text as-is on a master connection with no timeout.
        /// </summary>
        public bool ShrinkDatabaseLogFile(string database, string Query)
        {
            try
            {
                string connectionMaster = Connection.Replace(database, "master");

                int i;
                SqlConnection Conn = new SqlConnection(connectionMaster);//connection object to make a connection with sql
                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.Text;

                objCmd.CommandText = Query;


                i = objCmd.ExecuteNonQuery();
                Conn.Close();
                // Returns true whenever the command completes, whatever its row count.
                return true;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "ShrinkDatabaseLogFile");
                return false;
            }
        }
        #endregion

        #region  "Is Exists Script"
        /// <summary>
        /// Checks for the dbadb.t_DatabaseBackupLog table and, if it is missing, runs "DB Backup
        /// Script.sql" from this assembly's folder as a single batch.
        /// </summary>
        public bool IsScriptExists()
        {
            int i = 0;
            try
            {
                DBHelper objDB = new DBHelper();

                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.Text, "select * from sys.tables b join sys.schemas a on b.schema_id=a.schema_id where b.name='t_DatabaseBackupLog' and a.name='dbadb'");
                // When the table already exists nothing is run and i stays 0, so the method
                // returns false.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    SqlConnection dbconn = new SqlConnection(Connection);
                    dbconn.Open();
                    string TableFilePath;
                    string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    StringBuilder sb = new StringBuilder();
                    TableFilePath = path + "\\DB Backup Script.sql";

                    // If the script file is absent, nothing runs and the result is false.
                    if (System.IO.File.Exists(TableFilePath))
                    {

                        sb = new StringBuilder(System.IO.File.ReadAllText(TableFilePath));
                        SqlCommand sqlcmd = new SqlCommand(sb.ToString(), dbconn);
                        i = sqlcmd.ExecuteNonQuery();
                    }
                    dbconn.Close();
                }
                // True only when the script ran and reported affected rows above 0.
                return (i > 0) ? true : false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Script Run");
                return false;
            }
        }

        #endregion

        #region "ExecuteDatasetScript"

        /// <summary>
        /// Execute Dataset Script
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet ExecuteDatasetScript(StringBuilder str)
        {
            try
            {
                DBHelper objDB = new DBHelper();
                return objDB.ExecuteDataset(Connection, CommandType.Text, str.ToString());
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "ExecuteDatasetScript");
                return null;
            }
        }
        #endregion

        #region "ExecuteScript"
        /// <summary>
        /// Execute Script
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int ExecuteScript(StringBuilder str)
        {
            try
            {
                SqlConnection Conn = new SqlConnection(Connection);

                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.Text;
                objCmd.CommandText = str.ToString();

                int i = objCmd.ExecuteNonQuery();

                Conn.Close();

                return i;
            }

            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GenerateScript");
                return 0;
            }
        }
        #endregion
        /// <summary>
        /// Returns the first column of the first row as a string; a null or DBNull result gives "",
        /// the same as a failure.
        /// </summary>
        public string ExecuteScript(string str)
        {
            try
            {
                SqlConnection Conn = new SqlConnection(Connection);

                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.Text;
                objCmd.CommandText = str.ToString();

               string result = Convert.ToString(objCmd.ExecuteScalar());

                Conn.Close();

                return result;
            }

            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GenerateScript");
                return ""; 
            }
        }
        #region "SP_Configure_DB"

        /// <summary>
        /// Execute dbo.usp_configure_dba
        /// </summary>
        /// <returns>number of rows affected</returns>
        public int SP_Configure_DB()
        {
            try
            {
                DBHelper objDB = new DBHelper();
                return objDB.ExecuteNonQuery(Connection, CommandType.StoredProcedure, "dbo.usp_configure_dba");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "SP_Configure_DB");
                return 0;
            }
        }
        #endregion


        #region "ExecuteScriptFile"
        /// <summary>
        /// Execute Script File
        /// </summary>
        /// <returns>true if any rows were affected</returns>
        public bool ExecuteScriptFile(string dbserver, string db, string FilePath)
        {
            try
            {
                int i;
                using SqlConnection Conn = new SqlConnection(Connection);//connection object to make a connection with sql
                Conn.Open();
                SqlCommand objCmd = new SqlCommand();
                objCmd.Connection = Conn;
                objCmd.CommandTimeout = 0;
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandText = "[dbadb].[usp_ExecuteScriptFile]";
                objCmd.Parameters.AddWithValue("@dbserver", dbserver);
                objCmd.Parameters.AddWithValue("@db", db);
                objCmd.Parameters.AddWithValue("@FilePath", FilePath);
                i = objCmd.ExecuteNonQuery();
                return (i > 0) ? true : false;
            }

            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "ExecuteScriptFile");
                return false;
            }
        }
        #endregion
        #region "GET_DISK_USAGE_BY_TOP_TABLES"
        /// <summary>
        /// rows is the single procedure argument, the number of largest tables to report.
        /// </summary>
        public DataSet GET_DISK_USAGE_BY_TOP_TABLES(int rows)
        {

            try
            {

                object[] Param_Val = new object[1] { rows };

                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, "[dbadb].[usp_get_disk_usage_byTop_tables]", Param_Val);

                return ds;

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "GET_DISK_USAGE_BY_TOP_TABLES");
                return null;
            }
        }
        #endregion
        #region "Get Web Server Details"
        /// <summary>
        /// Get Web Server Details
        /// </summary>
        /// <returns>dataset</returns>
        public DataSet GetWeb_Server_Details()
        {
            try
            {


                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(Connection, CommandType.StoredProcedure, "[dbo].[prcGetWeb_Server_Details]");
                return ds;

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Get Web Server Detail");
                return null;
            }
        }
        #endregion
    }
}

/*
 * Stand-in for SQL Server: its state and the statements and stored procedures it answers.
 * State is a folder: each database is <name>.mdf and <name>_log.ldf (real files whose sizes are
 * reported), and rows.xml, a DataSet with the tables Databases, Files, BackupSchedule, BackupLog,
 * GlobalConfiguration, Users, Web_Server_Details, AuditLog, Agent_Auto_Upgrade and
 * SCAPE_Enrolment_Detail; these are also the tables the usage report lists and a plain UPDATE
 * changes. rows.xml is re-read when it changes on disk, so a test may edit it;
 * at start, master, tempdb and the named database are added when missing, and files rows.xml
 * names but the folder lacks are created small.
 * Procedures are declared in one place (Procs: name, parameters in order, handler); a text batch
 * is split into statements by the patterns in Rules, and any other statement is an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class Engine
    {
        public static readonly object Lock = new object();
        public static string Folder;
        public static string BackupFolder;
        private static string rowsPath;
        private static DateTime stamp;
        public static DataSet Set;
        public static bool Dirty;
        private const long MinLogKB = 512;

        public static void Open(string folder, string db, string backup)
        {
            Folder = Path.GetFullPath(folder);
            BackupFolder = Path.GetFullPath(backup);
            rowsPath = Path.Combine(Folder, "rows.xml");
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(BackupFolder);
            if (!File.Exists(rowsPath))
            {
                Set = Schema();
            }
            else
            {
                Refresh();
            }
            // master, tempdb and the named database exist from the first start on; files that
            // rows.xml names but the folder lacks are created small.
            foreach (string[] d in new[] { new[] { "master", "master", "mastlog", "SIMPLE" }, new[] { "tempdb", "tempdev", "templog", "SIMPLE" }, new[] { db, db, db + "_log", "FULL" } })
            {
                // Only master and tempdb are made as system databases here. Model and msdb, which
                // every SQL Server instance has, do not exist, so sp_helpdb or ALTER DATABASE
                // naming them gets the does-not-exist error.
                if (FindDb(d[0]) == null)
                {
                    AddDb(d[0], d[1], d[2], d[0] == "tempdb" ? "tempdb.mdf" : d[1] + ".mdf", d[2] + ".ldf", d[3]);
                }
            }
            foreach (DataRow f in Set.Tables["Files"].Rows)
            {
                if (!File.Exists(Abs(f)))
                {
                    File.WriteAllText(Abs(f), (int)f["FileId"] == 1 ? "Data file of database " + f["Database"] + " (SQL Server stand-in)\n" : "");
                    SetLength(Abs(f), (int)f["FileId"] == 1 ? 1024 * 1024 : MinLogKB * 1024);
                }
            }
            Dirty = true;
            Save();
        }

        private static DataSet Schema()
        {
            DataSet s = new DataSet("StandIn");
            void T(string name, params object[] cols)
            {
                DataTable t = s.Tables.Add(name);
                for (int i = 0; i < cols.Length; i += 2)
                {
                    t.Columns.Add((string)cols[i], (Type)cols[i + 1]);
                }
            }
            Type str = typeof(string);
            T("Databases", "Name", str, "DbId", typeof(int), "Created", typeof(DateTime), "State", str, "UserAccess", str, "Recovery", str, "AutoShrink", typeof(bool), "Owner", str, "CompatibilityLevel", typeof(int));
            T("Files", "Database", str, "FileId", typeof(int), "Name", str, "FileName", str, "MaxSizeKB", typeof(long), "Growth", str);
            T("BackupSchedule", "DB_BACKUP_SCH", str, "DB_BACKUP_SCH_OCCURE", str, "DB_BACKUP_SCH_OCCURE_START_DATE", str, "DB_BACKUP_SCH_OCCURE_MONTHLY_DATE", str,
                "DB_BACKUP_SCH_OCCURE_WEEK_DAY", str, "DB_BACKUP_SCH_OCCURE_TIME", str, "DB_BACKUP_SCH_OCCURE_END_DATE", str, "DB_BACKUP_SCH_BACKUP_FILE_PATH", str, "LastRun", typeof(DateTime));
            T("BackupLog", "DBName", str, "DBFileName", str, "FilePath", str, "Version", str, "BackupDate", typeof(DateTime), "BackupSizeKB", typeof(long));
            T("GlobalConfiguration", "parameter_name", str, "parameter_value", str, "modified_by", str, "modified_on", typeof(DateTime));
            T("Users", "Id", typeof(int), "UserName", str, "Password", str, "Domain_Name", str, "Is_In_Domain", typeof(bool), "Full_Access", typeof(bool), "Status", str);
            T("Web_Server_Details", "WebServerAddress", str, "DatabaseServerAddress", str, "IdentityCertFileName", str);
            T("AuditLog", "SiteId", typeof(int), "ModuleType", str, "UserId", typeof(int), "Description", str, "ComputerIp", str, "LoggedOn", typeof(DateTime));
            T("Agent_Auto_Upgrade", "Text1", str, "Upgrade_Version", str);
            T("SCAPE_Enrolment_Detail", "Uid", typeof(int), "IS_SCEP", typeof(bool), "SCEP_DLL_URL", str, "SCEP_Challenge_URL", str, "TrustedHostName", str, "DomainName", str, "UserName", str,
                "Password", str, "CertificateName", str, "CertificateFingerprint", str, "CreatedBy", str, "CreatedIP", str, "CertificatePassword", str, "Client_Auth_Cert_Register", typeof(bool));
            return s;
        }

        /// <summary>
        /// Registers a database with its data and log files (names in the state folder).
        /// </summary>
        private static void AddDb(string name, string dataName, string logName, string mdf, string ldf, string recovery)
        {
            DataTable dbs = Set.Tables["Databases"];
            int id = dbs.Rows.Count == 0 ? 1 : dbs.Rows.Cast<DataRow>().Max(r => (int)r["DbId"]) + 1;
            dbs.Rows.Add(name, id, DateTime.Now, "ONLINE", "MULTI_USER", recovery, false, "sa", 130);
            Set.Tables["Files"].Rows.Add(name, 1, dataName, mdf, -1L, "65536 KB");
            Set.Tables["Files"].Rows.Add(name, 2, logName, ldf, 2147483648L, "10%");
            Dirty = true;
        }

        /// <summary>
        /// Gives a database a fresh small log file (FOR ATTACH_FORCE_REBUILD_LOG).
        /// </summary>
        private static void NewLog(string db, string logName, string ldf)
        {
            File.WriteAllText(ldf, "");
            SetLength(ldf, MinLogKB * 1024);
            Set.Tables["Files"].Rows.Add(db, 2, logName, Rel(ldf), 2147483648L, "10%");
        }

        /// <summary>
        /// rows.xml keeps the names of files in the state folder without the folder, so the
        /// folder may be copied elsewhere; answers carry full paths.
        /// </summary>
        private static string Rel(string path)
        {
            return string.Equals(Path.GetDirectoryName(path), Folder) ? Path.GetFileName(path) : path;
        }

        private static string Abs(DataRow file)
        {
            return Path.Combine(Folder, (string)file["FileName"]);
        }

        private static void SetLength(string path, long length)
        {
            using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Write))
            {
                f.SetLength(length);
            }
        }

        public static void Refresh()
        {
            DateTime t = File.GetLastWriteTimeUtc(rowsPath);
            if (Set != null && t == stamp)
            {
                return;
            }
            DataSet s = Schema();
            s.ReadXml(rowsPath, XmlReadMode.IgnoreSchema);
            Set = s;
            stamp = t;
        }

        public static void Save()
        {
            if (Dirty)
            {
                Set.WriteXml(rowsPath);
                stamp = File.GetLastWriteTimeUtc(rowsPath);
                Dirty = false;
            }
        }

        public static DataRow FindDb(string name)
        {
            return Set.Tables["Databases"].Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals((string)r["Name"], name, StringComparison.OrdinalIgnoreCase));
        }

        private static DataRow Db(string name, int error = 15010)
        {
            DataRow r = FindDb(name);
            if (r == null)
            {
                throw error == 15010
                    ? new SqlFail(15010, "The database '" + name + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.")
                    : new SqlFail(error, "User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.");
            }
            return r;
        }

        private static DataRow[] Files(string db)
        {
            return Set.Tables["Files"].Rows.Cast<DataRow>().Where(r => string.Equals((string)r["Database"], db, StringComparison.OrdinalIgnoreCase)).OrderBy(r => (int)r["FileId"]).ToArray();
        }

        private static long SizeKB(DataRow file)
        {
            FileInfo f = new FileInfo(Abs(file));
            return f.Exists ? f.Length / 1024 : 0;
        }

        /// <summary>
        /// A path from a Windows client: used as given when that file exists, otherwise with
        /// backslashes turned into slashes.
        /// </summary>
        private static string MapPath(string p)
        {
            p = (p ?? "").Trim();
            return File.Exists(p) ? p : p.Replace('\\', '/');
        }

        private static string Unquote(string s)
        {
            s = s.Trim();
            if (s.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(1);
            }
            if (s.Length >= 2 && (s[0] == '\'' || s[0] == '['))
            {
                s = s.Substring(1, s.Length - 2).Replace("''", "'");
            }
            return s;
        }

        private static DataTable NewTable(params object[] cols)
        {
            DataTable t = new DataTable();
            for (int i = 0; i < cols.Length; i += 2)
            {
                t.Columns.Add((string)cols[i], (Type)cols[i + 1]);
            }
            return t;
        }

        private static bool Same(object value, string text)
        {
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), text ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rows of a state table whose column equals the text (case-insensitive, as the default
        /// collation compares; NULL as '').
        /// </summary>
        private static IEnumerable<DataRow> Match(string table, string column, string text)
        {
            return Set.Tables[table].Rows.Cast<DataRow>().Where(r => Same(r[column], text));
        }

        /// <summary>
        /// A result set of the given rows of a state table (all rows when null) with the named
        /// columns (all when none), each "Alias=Column" or "Column".
        /// </summary>
        private static DataTable Select(string table, IEnumerable<DataRow> rows, params string[] cols)
        {
            DataTable source = Set.Tables[table];
            string[][] map = (cols.Length == 0 ? source.Columns.Cast<DataColumn>().Select(x => x.ColumnName) : cols).Select(x => (x.Contains("=") ? x : x + "=" + x).Split('=')).ToArray();
            DataTable t = new DataTable();
            foreach (string[] m in map)
            {
                t.Columns.Add(m[0], source.Columns[m[1]].DataType);
            }
            foreach (DataRow r in rows ?? source.Rows.Cast<DataRow>())
            {
                t.Rows.Add(map.Select(m => r[m[1]]).ToArray());
            }
            return t;
        }

        /// <summary>
        /// Sets columns (name, value pairs) of the row whose key column equals key, adding the row
        /// when there is none.
        /// </summary>
        private static void Upsert(string table, string keyColumn, string key, params object[] values)
        {
            DataRow r = Match(table, keyColumn, key).FirstOrDefault();
            if (r == null)
            {
                r = Set.Tables[table].NewRow();
                r[keyColumn] = key;
                Set.Tables[table].Rows.Add(r);
            }
            for (int i = 0; i < values.Length; i += 2)
            {
                r[(string)values[i]] = values[i + 1] ?? DBNull.Value;
            }
            Dirty = true;
        }

        /// <summary>
        /// The INSERT_UPDATE_SSL_* procedures keep their value as the global configuration
        /// parameter named after them.
        /// </summary>
        private static Proc Ssl(string parameter)
        {
            return P("@parameter_value", (c, a) => Upsert("GlobalConfiguration", "parameter_name", parameter, "parameter_value", a.S("@parameter_value"), "modified_by", "SSL", "modified_on", DateTime.Now));
        }

        /// <summary>
        /// A table's size as the usage report shows it: its rows as rows.xml holds them, in 8 KB
        /// pages.
        /// </summary>
        private static long TableKB(DataTable t)
        {
            using (StringWriter w = new StringWriter())
            {
                t.WriteXml(w);
                return t.Rows.Count == 0 ? 0 : 8 * ((w.ToString().Length + 8191) / 8192);
            }
        }

        public sealed class Arg
        {
            public string Name;
            public object Value;
            public string OutVar;
        }

        private sealed class Proc
        {
            public string[] Params;
            public Action<Ctx, Dictionary<string, object>> Run;
        }

        private static Proc P(string parameters, Action<Ctx, Dictionary<string, object>> run)
        {
            return new Proc { Params = parameters == "" ? new string[0] : parameters.Split(','), Run = run };
        }

        private static string S(this Dictionary<string, object> a, string name)
        {
            object v;
            return a.TryGetValue(name, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// The stored procedures: name (schema and brackets dropped), declared parameters in
        /// order (a trailing '=' marks one that may be left out), handler.
        /// </summary>
        private static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase)
        {
            ["usp_IsRunAutoScheduleBackup"] = P("", (c, a) =>
            {
                DateTime now = DateTime.Now;
                bool due = false;
                foreach (DataRow r in Set.Tables["BackupSchedule"].Rows)
                {
                    if (Due(r, now))
                    {
                        r["LastRun"] = now;
                        Dirty = due = true;
                    }
                }
                DataTable t = NewTable("", typeof(bool));
                t.Rows.Add(due);
                c.Table(t);
            }),
            ["xp_instance_regread"] = P("@rootkey,@key,@value_name", (c, a) =>
            {
                string name = a.S("@value_name") ?? "";
                string data = string.Equals(a.S("@key"), @"Software\Microsoft\MSSQLServer\MSSQLServer", StringComparison.OrdinalIgnoreCase)
                    && name.Equals("BackupDirectory", StringComparison.OrdinalIgnoreCase) ? BackupFolder : null;
                DataTable t = NewTable("Value", typeof(string), "Data", typeof(string));
                if (data != null)
                {
                    t.Rows.Add(name, data);
                }
                c.Table(t);
            }),
            ["usp_configure_dba"] = P("", (c, a) => { }),
            ["usp_GenerateDatabaseBackup"] = P("@DBName,@FilePath,@Version,@DBFileName", (c, a) =>
            {
                string db = a.S("@DBName") ?? "";
                if (FindDb(db) == null)
                {
                    throw new SqlFail(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
                }
                string path = MapPath(a.S("@FilePath"));
                if (!Directory.Exists(Path.GetDirectoryName(path) ?? ""))
                {
                    throw new SqlFail(3201, "Cannot open backup device '" + a.S("@FilePath") + "'. Operating system error 3(The system cannot find the path specified.).");
                }
                File.Copy(Abs(Files(db)[0]), path, true);
                Set.Tables["BackupLog"].Rows.Add(db, a.S("@DBFileName"), a.S("@FilePath"), a.S("@Version"), DateTime.Now, new FileInfo(path).Length / 1024);
                Dirty = true;
                c.Count(1, 0xC3);
            }),
            ["usp_Get_DB_Shrink_ConfigDetail"] = P("", (c, a) =>
            {
                string[] names = { "DB_TEMP_DB_LOG_FILE_MAX_SIZE", "DB_CLEAR_LOG_FILE_ACTIVE", "DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE" };
                DataTable t = NewTable(names[0], typeof(string), names[1], typeof(string), names[2], typeof(string));
                t.Rows.Add(names.Select(n => Set.Tables["GlobalConfiguration"].Rows.Cast<DataRow>()
                    .Where(r => string.Equals((string)r["parameter_name"], n, StringComparison.OrdinalIgnoreCase))
                    .Select(r => r["parameter_value"]).FirstOrDefault() ?? DBNull.Value).ToArray());
                c.Table(t);
            }),
            ["sp_helpdb"] = P("@dbname", (c, a) =>
            {
                // @dbname is declared as required, so sp_helpdb without it fails with error 201,
                // where SQL Server lists every database. The status text below holds only state,
                // user access, recovery and auto-shrink, fewer properties than SQL Server's.
                DataRow d = Db(a.S("@dbname") ?? "");
                string n = (string)d["Name"];
                DataTable t = NewTable("name", typeof(string), "db_size", typeof(string), "owner", typeof(string), "dbid", typeof(short), "created", typeof(string), "status", typeof(string), "compatibility_level", typeof(byte));
                t.Rows.Add(n, string.Format(CultureInfo.InvariantCulture, "{0,14:F2} MB", Files(n).Sum(f => SizeKB(f)) / 1024.0), d["Owner"], (short)(int)d["DbId"],
                    ((DateTime)d["Created"]).ToString("MMM dd yyyy", CultureInfo.InvariantCulture),
                    "Status=" + d["State"] + ", UserAccess=" + d["UserAccess"] + ", Recovery=" + d["Recovery"] + ((bool)d["AutoShrink"] ? ", IsAutoShrink" : ""),
                    (byte)(int)d["CompatibilityLevel"]);
                c.Table(t);
                DataTable f = NewTable("name", typeof(string), "fileid", typeof(short), "filename", typeof(string), "filegroup", typeof(string), "size", typeof(string), "maxsize", typeof(string), "growth", typeof(string), "usage", typeof(string));
                foreach (DataRow r in Files(n))
                {
                    bool log = (int)r["FileId"] == 2;
                    long maxKB = (long)r["MaxSizeKB"];
                    f.Rows.Add(r["Name"], (short)(int)r["FileId"], Abs(r), log ? null : "PRIMARY", SizeKB(r) + " KB", maxKB < 0 ? "Unlimited" : maxKB + " KB", r["Growth"], log ? "log only" : "data only");
                }
                c.Table(f);
            }),
            ["sp_detach_db"] = P("@dbname,@skipchecks=,@keepfulltextindexfile=", (c, a) =>
            {
                DataRow d = Db(a.S("@dbname") ?? "");
                // Only ids 1 and 2 are refused, which Open gives master and tempdb when it starts
                // on an empty state. SQL Server refuses master, model, msdb and tempdb by name. As
                // in SQL Server, the files stay on disk.
                if ((int)d["DbId"] <= 2)
                {
                    throw new SqlFail(7940, "System databases master, model, msdb, and tempdb cannot be detached.");
                }
                foreach (DataRow f in Files((string)d["Name"]))
                {
                    Set.Tables["Files"].Rows.Remove(f);
                }
                Set.Tables["Databases"].Rows.Remove(d);
                Dirty = true;
            }),
            ["sp_OACreate"] = P("@progid,@objecttoken=,@context=", (c, a) =>
            {
                if (!string.Equals(a.S("@progid"), "Scripting.FileSystemObject", StringComparison.OrdinalIgnoreCase))
                {
                    c.Status = unchecked((int)0x800401F3);
                    return;
                }
                // Every created object gets this same token, and only Scripting.FileSystemObject
                // can be created. sp_OAMethod ignores the token and sp_OADestroy does nothing,
                // unlike OLE Automation in SQL Server, where each token names its own live object.
                a["@objecttoken"] = 16711422;
            }),
            ["sp_OAMethod"] = P("@objecttoken,@methodname,@returnvalue=,@p1=,@p2=,@p3=", (c, a) =>
            {
                string path = MapPath(a.S("@p1"));
                // Only DeleteFile is carried out. Any other method, which a real FileSystemObject
                // would run, only sets a failing return status.
                if (!string.Equals(a.S("@methodname"), "DeleteFile", StringComparison.OrdinalIgnoreCase))
                {
                    c.Status = unchecked((int)0x80020006);
                }
                else if (!File.Exists(path))
                {
                    c.Status = unchecked((int)0x800A0035);
                }
                else
                {
                    File.Delete(path);
                }
            }),
            ["sp_OADestroy"] = P("@objecttoken", (c, a) => { }),
            ["usp_GetDatabaseBackupDtl"] = P("", (c, a) =>
            {
                DataTable t = NewTable("DatabaseName", typeof(string), "BackupDate", typeof(DateTime), "BackupPath", typeof(string), "f_version", typeof(string), "isExists", typeof(bool));
                foreach (DataRow r in Set.Tables["BackupLog"].Select("", "BackupDate DESC"))
                {
                    t.Rows.Add(r["DBName"], r["BackupDate"], r["FilePath"], r["Version"], File.Exists(MapPath(Convert.ToString(r["FilePath"]))));
                }
                c.Table(t);
            }),
            ["usp_DeleteDatabaseBackup"] = P("@FilePath", (c, a) =>
            {
                DataRow[] logged = Match("BackupLog", "FilePath", a.S("@FilePath")).ToArray();
                string path = MapPath(a.S("@FilePath"));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                foreach (DataRow r in logged)
                {
                    Set.Tables["BackupLog"].Rows.Remove(r);
                }
                Dirty = true;
                c.Count(logged.Length, 0xC4);
            }),
            // The restore itself is the RESTORE DATABASE statement; the server keeps nothing more.
            ["usp_RestoreDatabaseBackup"] = P("@FilePath", (c, a) => { }),
            // Runs the file's batches (split at GO lines) in the given database.
            ["usp_ExecuteScriptFile"] = P("@dbserver,@db,@FilePath", (c, a) =>
            {
                string path = MapPath(a.S("@FilePath"));
                if (!File.Exists(path))
                {
                    throw new SqlFail(50000, "Script file '" + a.S("@FilePath") + "' not found.");
                }
                string was = c.Session.Db;
                c.Session.Db = (string)Db(a.S("@db") ?? "")["Name"];
                try
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        c.Batch(batch);
                    }
                }
                finally
                {
                    c.Session.Db = was;
                }
            }),
            ["usp_GetRunAutoScheduleBackup_Dtl"] = P("", (c, a) =>
                c.Table(Select("BackupSchedule", null, Set.Tables["BackupSchedule"].Columns.Cast<DataColumn>().Select(x => x.ColumnName).Where(x => x != "LastRun").ToArray()))),
            // The parameters are the schedule columns; the first schedule row takes them and the
            // number of rows saved comes back.
            ["usp_UpdateDB_BackupSchedule"] = P("@DB_BACKUP_SCH,@DB_BACKUP_SCH_OCCURE,@DB_BACKUP_SCH_OCCURE_START_DATE,@DB_BACKUP_SCH_OCCURE_MONTHLY_DATE,"
                + "@DB_BACKUP_SCH_OCCURE_WEEK_DAY,@DB_BACKUP_SCH_OCCURE_TIME,@DB_BACKUP_SCH_OCCURE_END_DATE,@DB_BACKUP_SCH_BACKUP_FILE_PATH", (c, a) =>
            {
                DataTable s = Set.Tables["BackupSchedule"];
                DataRow r = s.Rows.Count > 0 ? s.Rows[0] : s.Rows.Add();
                foreach (KeyValuePair<string, object> v in a)
                {
                    r[v.Key.Substring(1)] = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                }
                Dirty = true;
                DataTable t = NewTable("", typeof(int));
                t.Rows.Add(1);
                c.Table(t);
            }),
            // The state tables by size, largest first; 0 lists all. Data is given both as text
            // ("16 KB") and as a number of KB.
            ["usp_get_disk_usage_byTop_tables"] = P("@TopRows", (c, a) =>
            {
                int top = Convert.ToInt32(a["@TopRows"] ?? 0);
                DataTable t = NewTable("Table_Name", typeof(string), "Records", typeof(long), "Reserved", typeof(long), "Data", typeof(string), "Data (in KB)", typeof(long), "Index", typeof(string), "Unused", typeof(string));
                IEnumerable<DataTable> tables = Set.Tables.Cast<DataTable>().OrderByDescending(TableKB).ThenByDescending(x => x.Rows.Count).ThenBy(x => x.TableName);
                foreach (DataTable x in top > 0 ? tables.Take(top) : tables)
                {
                    long kb = TableKB(x);
                    t.Rows.Add(x.TableName, (long)x.Rows.Count, kb, kb + " KB", kb, "0 KB", "0 KB");
                }
                c.Table(t);
            }),
            // The value and key columns are named by the caller, as in the dynamic SQL of the
            // real procedure.
            ["sp_GetGlobalConfigurations"] = P("@parameter_name,@value_column,@where_column", (c, a) =>
            {
                string value = a.S("@value_column") ?? "", where = a.S("@where_column") ?? "";
                foreach (string col in new[] { value, where }.Where(x => !Set.Tables["GlobalConfiguration"].Columns.Contains(x)))
                {
                    throw new SqlFail(207, "Invalid column name '" + col + "'.");
                }
                DataTable t = NewTable(value, typeof(string));
                foreach (DataRow r in Match("GlobalConfiguration", where, a.S("@parameter_name")))
                {
                    t.Rows.Add(Convert.ToString(r[value], CultureInfo.InvariantCulture));
                }
                c.Table(t);
            }),
            // A parameter not stored yet is added.
            ["sp_EditGlobalConfigurations"] = P("@parameter_value,@parameter_name,@modified_by", (c, a) =>
            {
                Upsert("GlobalConfiguration", "parameter_name", a.S("@parameter_name"), "parameter_value", a.S("@parameter_value"), "modified_by", a.S("@modified_by"), "modified_on", DateTime.Now);
                c.Count(1, 0xC5);
            }),
            ["WebRAM_prcValidateUser"] = P("@UserName,@Password", (c, a) =>
                c.Table(Select("Users", Match("Users", "UserName", a.S("@UserName")).Where(r => Convert.ToString(r["Password"]) == (a.S("@Password") ?? "")), "id=Id", "UserName", "Domain_Name"))),
            ["usp_GetUtilityAccessInfo"] = P("@UserName", (c, a) => c.Table(Select("Users", Match("Users", "UserName", a.S("@UserName")), "UserName", "Full_Access"))),
            ["PRC_Validate_Domain_Users"] = P("@UserName,@Domain_Name", (c, a) =>
                c.Table(Select("Users", Match("Users", "UserName", a.S("@UserName")).Where(r => Same(r["Domain_Name"], a.S("@Domain_Name")) && Equals(r["Is_In_Domain"], true)),
                    "id=Id", "UserName", "Domain_Name", "Text5=Status"))),
            ["prcGetWeb_Server_Details"] = P("", (c, a) =>
            {
                c.Table(Select("Web_Server_Details", null));
                c.Table(Select("Agent_Auto_Upgrade", null));
            }),
            ["prcAuditLogging"] = P("@SiteId,@ModuleType,@UserId,@Description,@ComputerIp", (c, a) =>
            {
                Set.Tables["AuditLog"].Rows.Add(Convert.ToInt32(a["@SiteId"]), a.S("@ModuleType"), Convert.ToInt32(a["@UserId"]), a.S("@Description"), a.S("@ComputerIp"), DateTime.Now);
                Dirty = true;
            }),
            // The save procedures run with NOCOUNT on: no row count comes back.
            ["usp_Save_Agent_Auto_Upgrade_Version"] = P("@AgentType,@Version", (c, a) => Upsert("Agent_Auto_Upgrade", "Text1", a.S("@AgentType"), "Upgrade_Version", a.S("@Version"))),
            ["uspGet_Agent_Auto_Upgrade_Details"] = P("@AgentType", (c, a) => c.Table(Select("Agent_Auto_Upgrade", Match("Agent_Auto_Upgrade", "Text1", a.S("@AgentType"))))),
            // One enrolment record (Uid 1): a save fills it, creating it the first time.
            ["usp_Insert_SCAPE_Enrolment_Detail"] = P("@Uid,@IS_SCEP,@SCEP_DLL_URL,@SCEP_Challenge_URL,@TrustedHostName,@DomainName,@UserName,@Password,@CertificateName,"
                + "@CertificateFingerprint,@CreatedBy,@CreatedIP,@CertificatePassword", (c, a) =>
            {
                DataTable t = Set.Tables["SCAPE_Enrolment_Detail"];
                DataRow r = t.Rows.Count > 0 ? t.Rows[0] : t.Rows.Add(1);
                foreach (KeyValuePair<string, object> v in a.Where(x => x.Key != "@Uid"))
                {
                    r[v.Key.Substring(1)] = v.Value ?? DBNull.Value;
                }
                Dirty = true;
            }),
            ["usp_Update_Client_Auth_Certificate"] = P("@Uid,@IS_SCEP", (c, a) =>
            {
                int uid = Convert.ToInt32(a["@Uid"]);
                foreach (DataRow r in Set.Tables["SCAPE_Enrolment_Detail"].Rows.Cast<DataRow>().Where(r => uid == 0 || Equals(r["Uid"], uid)))
                {
                    r["Client_Auth_Cert_Register"] = a["@IS_SCEP"] ?? DBNull.Value;
                }
                Dirty = true;
            }),
            ["usp_Get_SCAPE_Enrolment_Detail"] = P("", (c, a) =>
            {
                c.Table(Select("SCAPE_Enrolment_Detail", null));
                c.Table(Select("Web_Server_Details", null));
            }),
            ["INSERT_UPDATE_SSL_FOR_VNC"] = Ssl("SSL_FOR_VNC"),
            ["INSERT_UPDATE_SSL_KEY_FOR_VNC"] = Ssl("SSL_KEY_FOR_VNC"),
            ["INSERT_UPDATE_SSL_FOR_IsSecureConnection"] = Ssl("SSL_FOR_IsSecureConnection"),
        };

        /// <summary>
        /// A schedule row is due when it is active ("1"), today lies between its start and end
        /// dates (dd/MM/yyyy, either may be empty), today matches Daily, Weekly (the week day's
        /// name) or Monthly (the day number), the time HH:MI has passed, and it has not run since.
        /// </summary>
        private static bool Due(DataRow r, DateTime now)
        {
            string F(string col) => Convert.ToString(r[col]).Trim();
            string[] formats = { "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "yyyy-MM-dd" };
            DateTime start, end;
            TimeSpan time;
            int day;
            string occurs = F("DB_BACKUP_SCH_OCCURE");
            bool today = occurs.Equals("Daily", StringComparison.OrdinalIgnoreCase)
                || (occurs.Equals("Weekly", StringComparison.OrdinalIgnoreCase) && F("DB_BACKUP_SCH_OCCURE_WEEK_DAY").Equals(now.DayOfWeek.ToString(), StringComparison.OrdinalIgnoreCase))
                || (occurs.Equals("Monthly", StringComparison.OrdinalIgnoreCase) && int.TryParse(F("DB_BACKUP_SCH_OCCURE_MONTHLY_DATE"), out day) && day == now.Day);
            if (F("DB_BACKUP_SCH") != "1" || !today || !TimeSpan.TryParse(F("DB_BACKUP_SCH_OCCURE_TIME"), CultureInfo.InvariantCulture, out time)
                || (DateTime.TryParseExact(F("DB_BACKUP_SCH_OCCURE_START_DATE"), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out start) && now.Date < start)
                || (DateTime.TryParseExact(F("DB_BACKUP_SCH_OCCURE_END_DATE"), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out end) && now.Date > end))
            {
                return false;
            }
            DateTime slot = now.Date + time;
            return now >= slot && (r["LastRun"] == DBNull.Value || (DateTime)r["LastRun"] < slot);
        }

        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private const string Name = @"(?:\[[^\]]+\]|[\w#]+)";
        private const string Literal = @"N?'(?:[^']|'')*'";

        /// <summary>
        /// Statement patterns of a text batch, tried in order at the start of each statement.
        /// </summary>
        private static readonly List<KeyValuePair<Regex, Action<Ctx, Match>>> Rules = new List<KeyValuePair<Regex, Action<Ctx, Match>>>
        {
            // The KILL loop over sys.dm_exec_sessions: the stand-in leaves other sessions open.
            R(@"(?:BEGIN\s+TRY\s+)?DECLARE\s+@\w+\s+VARCHAR\s*\(\s*MAX\s*\)\s*;.*?FROM\s+sys\.dm_exec_sessions\s+WHERE\s+DB_NAME\s*\(\s*database_id\s*\)\s*=\s*'(?<db>[^']*)'\s*;?\s*EXEC\s*\(\s*@\w+\s*\)\s*;?(?:\s*END\s+TRY\s+BEGIN\s+CATCH\b.*?END\s+CATCH\b)?",
                (c, m) => c.Done()),
            R(@"EXEC(?:UTE)?\s*\(\s*(?<s>" + Literal + @")(?:\s*\+\s*(?<s>" + Literal + @"))*\s*\)",
                (c, m) => c.Batch(string.Concat(m.Groups["s"].Captures.Cast<Capture>().Select(x => Unquote(x.Value))))),
            R(@"DECLARE\s+(?<v>@\w+)\s+(?:AS\s+)?\w+(?:\s*\(\s*(?:\d+|MAX)\s*(?:,\s*\d+)?\s*\))?",
                (c, m) => c.Vars[m.Groups["v"].Value] = null),
            R(@"CHECKPOINT\b", (c, m) => c.Done()),
            R(@"SELECT\s+is_auto_shrink_on\s+FROM\s+(?:master\s*\.\s*)?sys\.databases\s+WHERE\s+name\s*=\s*(?<n>" + Literal + ")",
                (c, m) =>
                {
                    DataTable t = NewTable("is_auto_shrink_on", typeof(bool));
                    DataRow d = FindDb(Unquote(m.Groups["n"].Value));
                    if (d != null)
                    {
                        t.Rows.Add(d["AutoShrink"]);
                    }
                    c.Table(t);
                }),
            // Whether a user signs in through the domain: Is_In_Domain as text ('1', '0').
            R(@"SELECT\s+CONVERT\s*\(\s*VARCHAR\s*\(\s*10\s*\)\s*,\s*ISNULL\s*\(\s*Is_In_Domain\s*,\s*'False'\s*\)\s*\)\s+FROM\s+(?:dbo\.)?WebRAM_User\s+"
                + @"WHERE\s+UserName\s*=\s*(?<u>" + Literal + @")\s+AND\s+ISNULL\s*\(\s*Domain_name\s*,\s*''\s*\)\s*=\s*(?<d>" + Literal + ")",
                (c, m) =>
                {
                    DataTable t = NewTable("", typeof(string));
                    foreach (DataRow r in Match("Users", "UserName", Unquote(m.Groups["u"].Value)).Where(r => Same(r["Domain_Name"], Unquote(m.Groups["d"].Value))))
                    {
                        t.Rows.Add(Equals(r["Is_In_Domain"], true) ? "1" : "0");
                    }
                    c.Table(t);
                }),
            // The backup is a copy of the data file, so restoring copies it back; the database
            // comes back as it was backed up, open to all users.
            R(@"RESTORE\s+DATABASE\s+(?<db>" + Name + @")\s+FROM\s+DISK\s*=\s*(?<f>" + Literal + @"|@\w+)(?:\s+WITH\s+REPLACE)?",
                (c, m) =>
                {
                    DataRow d = Db(Unquote(m.Groups["db"].Value));
                    string bak = Convert.ToString(c.Value(m.Groups["f"].Value));
                    if (!File.Exists(MapPath(bak)))
                    {
                        throw new SqlFail(3201, "Cannot open backup device '" + bak + "'. Operating system error 2(The system cannot find the file specified.).");
                    }
                    // The backup file is copied over the data file alone. SQL Server's RESTORE
                    // reads a backup set and restores the log too, but here the log file and the
                    // database's file rows stay as they were.
                    File.Copy(MapPath(bak), Abs(Files((string)d["Name"])[0]), true);
                    d["UserAccess"] = "MULTI_USER";
                    Dirty = true;
                    c.Done();
                }),
            // UPDATE of one column of every row of a state table (no WHERE clause).
            R(@"UPDATE\s+(?:" + Name + @"\s*\.\s*)?(?<t>" + Name + @")\s+SET\s+(?<c>" + Name + @")\s*=\s*(?<v>" + Literal + @"|@\w+)(?!\s*(?:WHERE\b|,))",
                (c, m) =>
                {
                    DataTable t = Set.Tables[Unquote(m.Groups["t"].Value)];
                    string col = Unquote(m.Groups["c"].Value);
                    if (t == null || !t.Columns.Contains(col))
                    {
                        throw t == null ? new SqlFail(208, "Invalid object name '" + m.Groups["t"].Value + "'.") : new SqlFail(207, "Invalid column name '" + col + "'.");
                    }
                    foreach (DataRow r in t.Rows)
                    {
                        r[col] = c.Value(m.Groups["v"].Value) ?? DBNull.Value;
                    }
                    Dirty = true;
                    c.Count(t.Rows.Count, 0xC5);
                }),
            R(@"ALTER\s+DATABASE\s+(?<db>" + Name + @")\s+SET\s+(?<o>RECOVERY\s+(?:FULL|SIMPLE|BULK_LOGGED)|AUTO_SHRINK\s+(?:ON|OFF)|EMERGENCY|ONLINE|OFFLINE|MULTI_USER|SINGLE_USER|RESTRICTED_USER)\b(?:\s+WITH\s+(?:NO_WAIT|ROLLBACK\s+IMMEDIATE))?",
                (c, m) =>
                {
                    DataRow d = Db(Unquote(m.Groups["db"].Value), 5011);
                    // A trailing WITH ROLLBACK IMMEDIATE or NO_WAIT is matched but has no effect,
                    // since no other session is touched. A changed State, such as OFFLINE or
                    // EMERGENCY, only changes the column: unlike in SQL Server, every other
                    // statement still uses the database.
                    string[] o = Regex.Split(m.Groups["o"].Value.ToUpperInvariant(), @"\s+");
                    string col = o[0] == "RECOVERY" ? "Recovery" : o[0] == "AUTO_SHRINK" ? "AutoShrink" : o[0].EndsWith("_USER") ? "UserAccess" : "State";
                    d[col] = o[0] == "AUTO_SHRINK" ? (object)(o[1] == "ON") : o[o.Length - 1];
                    Dirty = true;
                    c.Done();
                }),
            R(@"ALTER\s+DATABASE\s+(?<db>" + Name + @")\s+MODIFY\s+FILE\s*\((?<spec>[^)]*)\)",
                (c, m) =>
                {
                    string db = Unquote(m.Groups["db"].Value);
                    Db(db, 5011);
                    Dictionary<string, string> spec = Spec(m.Groups["spec"].Value);
                    string name = spec.ContainsKey("NAME") ? spec["NAME"] : "";
                    DataRow f = Files(db).FirstOrDefault(r => string.Equals((string)r["Name"], name, StringComparison.OrdinalIgnoreCase));
                    if (f == null)
                    {
                        throw new SqlFail(5041, "MODIFY FILE failed. File '" + name + "' does not exist.");
                    }
                    if (spec.ContainsKey("SIZE"))
                    {
                        long kb = KB(spec["SIZE"]);
                        if (kb <= SizeKB(f))
                        {
                            throw new SqlFail(5039, "MODIFY FILE failed. Specified size is less than or equal to current size.");
                        }
                        SetLength(Abs(f), kb * 1024);
                    }
                    if (spec.ContainsKey("MAXSIZE"))
                    {
                        f["MaxSizeKB"] = spec["MAXSIZE"].Equals("UNLIMITED", StringComparison.OrdinalIgnoreCase) ? -1 : KB(spec["MAXSIZE"]);
                    }
                    if (spec.ContainsKey("FILEGROWTH"))
                    {
                        f["Growth"] = spec["FILEGROWTH"].EndsWith("%") ? spec["FILEGROWTH"] : KB(spec["FILEGROWTH"]) + " KB";
                    }
                    Dirty = true;
                    c.Done();
                }),
            R(@"DBCC\s+SHRINKFILE\s*\(\s*(?<f>" + Literal + "|" + Name + @")\s*(?:,\s*(?<t>\d+)\s*)?\)(?:\s+WITH\s+NO_INFOMSGS)?",
                (c, m) =>
                {
                    string name = Unquote(m.Groups["f"].Value);
                    DataRow f = Files(c.Session.Db).FirstOrDefault(r => string.Equals((string)r["Name"], name, StringComparison.OrdinalIgnoreCase) || r["FileId"].ToString() == name);
                    if (f == null)
                    {
                        throw new SqlFail(8985, "Could not locate file '" + name + "' for database '" + c.Session.Db + "' in sys.database_files. The file either does not exist, or was dropped.");
                    }
                    Shrink(f, m.Groups["t"].Success ? long.Parse(m.Groups["t"].Value) * 1024 : 0);
                    // No result set comes back. SQL Server answers DBCC SHRINKFILE with a row of
                    // DbId, FileId and page counts, as SHRINKDATABASE does below.
                    c.Done();
                }),
            R(@"DBCC\s+SHRINKDATABASE\s*\(\s*(?<db>" + Literal + "|" + Name + @")\s*(?:,\s*\d+\s*)?\)(?:\s+WITH\s+NO_INFOMSGS)?",
                (c, m) =>
                {
                    string db = Unquote(m.Groups["db"].Value);
                    DataRow d = Db(db);
                    // One row per file that shrank (sizes in 8 KB pages); files that could not
                    // shrink are skipped, as SQL Server does.
                    DataTable t = NewTable("DbId", typeof(short), "FileId", typeof(int), "CurrentSize", typeof(int), "MinimumSize", typeof(int), "UsedPages", typeof(int), "EstimatedPages", typeof(int));
                    foreach (DataRow f in Files(db))
                    {
                        long before = SizeKB(f);
                        // The target percent of SHRINKDATABASE is not captured. Each log file goes
                        // to the 512 KB floor, whatever free space SQL Server would leave in it.
                        Shrink(f, 0);
                        int pages = (int)(SizeKB(f) / 8);
                        if (SizeKB(f) < before)
                        {
                            t.Rows.Add((short)(int)d["DbId"], f["FileId"], pages, (int)(MinLogKB / 8), pages, pages);
                        }
                    }
                    c.Table(t, 0xE6);
                }),
            R(@"CREATE\s+DATABASE\s+(?<db>" + Name + @")\s+ON\s*(?:\((?<spec>[^)]*)\)\s*,?\s*)+\s*FOR\s+ATTACH_FORCE_REBUILD_LOG\b",
                (c, m) =>
                {
                    string db = Unquote(m.Groups["db"].Value);
                    if (FindDb(db) != null)
                    {
                        throw new SqlFail(1801, "Database '" + db + "' already exists. Choose a different database name.");
                    }
                    List<string> paths = m.Groups["spec"].Captures.Cast<Capture>()
                        .Select(x => Spec(x.Value)).Where(s => s.ContainsKey("FILENAME")).Select(s => MapPath(s["FILENAME"])).ToList();
                    string missing = paths.FirstOrDefault(p => !File.Exists(p));
                    if (paths.Count == 0 || missing != null)
                    {
                        throw new SqlFail(5120, "Unable to open the physical file \"" + (missing ?? db + "_log.ldf") + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                    }
                    DataTable dbs = Set.Tables["Databases"];
                    dbs.Rows.Add(db, dbs.Rows.Cast<DataRow>().Max(r => (int)r["DbId"]) + 1, DateTime.Now, "ONLINE", "MULTI_USER", "FULL", false, "sa", 130);
                    // Only the first FILENAME becomes the data file. Further files in the ON
                    // clause, an old log among them, must exist but are not registered, whereas
                    // SQL Server attaches every listed data file. The new log always goes beside
                    // the data file as <db>_log.ldf.
                    Set.Tables["Files"].Rows.Add(db, 1, db, Rel(paths[0]), -1L, "65536 KB");
                    NewLog(db, db + "_log", Path.Combine(Path.GetDirectoryName(paths[0]), db + "_log.ldf"));
                    Dirty = true;
                    c.Done();
                }),
        };

        private static KeyValuePair<Regex, Action<Ctx, Match>> R(string pattern, Action<Ctx, Match> act)
        {
            return new KeyValuePair<Regex, Action<Ctx, Match>>(new Regex(@"\G" + pattern, Opt), act);
        }

        private static Dictionary<string, string> Spec(string spec)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(spec, @"(?<k>\w+)\s*=\s*(?<v>" + Literal + @"|[\w%.]+)", Opt))
            {
                d[m.Groups["k"].Value] = Unquote(m.Groups["v"].Value);
            }
            return d;
        }

        /// <summary>
        /// A size such as 1MB, 512 KB or 5000 (MB when no unit is given), in KB.
        /// </summary>
        private static long KB(string size)
        {
            Match m = Regex.Match(size, @"^(\d+)\s*(KB|MB|GB|TB)?$", Opt);
            if (!m.Success)
            {
                throw new SqlFail(102, "Incorrect syntax near '" + size + "'.", 15);
            }
            string unit = m.Groups[2].Value.ToUpperInvariant();
            return long.Parse(m.Groups[1].Value) * (unit == "KB" ? 1 : unit == "GB" ? 1024 * 1024 : unit == "TB" ? 1024L * 1024 * 1024 : 1024);
        }

        /// <summary>
        /// Log files shrink to the target (never below 512 KB); data files are taken as full and
        /// keep their size.
        /// </summary>
        private static void Shrink(DataRow f, long targetKB)
        {
            long kb = Math.Max(targetKB, MinLogKB);
            if ((int)f["FileId"] == 2 && SizeKB(f) > kb)
            {
                SetLength(Abs(f), kb * 1024);
            }
        }

        private static readonly Regex ExecRx = new Regex(@"\G(?<exec>EXEC(?:UTE)?\s+)?(?:@\w+\s*=\s*)?(?<p>" + Name + @"(?:\s*\.\s*(?:" + Name + @")?)*)", Opt);
        private static readonly Regex ArgRx = new Regex(@"\G\s*(?:(?<n>@\w+)\s*=\s*)?(?:(?<s>" + Literal + @")|(?<v>@\w+)|(?<num>-?\d+(?:\.\d+)?)\b|(?<null>NULL)\b|\[(?<id>[^\]]*)\]|"
            + @"(?!(?:DECLARE|EXEC|EXECUTE|CREATE|ALTER|DBCC|SELECT|SET|BEGIN|END|CHECKPOINT|PRINT|USE|KILL|IF|RESTORE|BACKUP|INSERT|UPDATE|DELETE|WITH)\b)(?<id>[A-Za-z_]\w*))(?<out>\s+OUT(?:PUT)?\b)?", Opt);
        private static readonly Regex CommaRx = new Regex(@"\G\s*,", Opt);
        private static readonly Regex SkipRx = new Regex(@"\G(?:\s|;|--[^\n]*)*", Opt);

        /// <summary>
        /// Runs one request for a session and writes its tokens.
        /// </summary>
        public sealed class Ctx
        {
            public readonly Session Session;
            private readonly Out o;
            /// <summary>
            /// Variables live as long as this Ctx, so they carry over across the GO-separated
            /// batches of usp_ExecuteScriptFile and into EXEC('...') text. In SQL Server a variable
            /// belongs to one batch, and dynamic SQL cannot see the caller's variables.
            /// </summary>
            public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            private bool inProc;
            public int Status;

            public Ctx(Session session, Out o)
            {
                this.Session = session;
                this.o = o;
            }

            public void Done()
            {
                o.Done(inProc ? 0xFF : 0xFD, 1, 0, 0);
            }

            public void Count(long rows, int curCmd)
            {
                o.Done(inProc ? 0xFF : 0xFD, 0x11, curCmd, rows);
            }

            /// <summary>
            /// A result set; its row count is a row count for the client only when the statement
            /// is not a SELECT (curCmd 0xC1), e.g. DBCC (0xE6).
            /// </summary>
            public void Table(DataTable t, int curCmd = 0xC1)
            {
                o.Table(t);
                Count(t.Rows.Count, curCmd);
            }

            /// <summary>
            /// A text batch: statements one after another, each matched by a rule or a procedure
            /// call; the first one may name a procedure without EXEC.
            /// </summary>
            public void Batch(string sql)
            {
                int pos = 0;
                for (bool first = true; ; first = false)
                {
                    pos += SkipRx.Match(sql, pos).Length;
                    if (pos >= sql.Length)
                    {
                        return;
                    }
                    KeyValuePair<Regex, Action<Ctx, Match>> rule = Rules.FirstOrDefault(r => r.Key.Match(sql, pos).Success);
                    if (rule.Key != null)
                    {
                        Match m = rule.Key.Match(sql, pos);
                        pos = m.Index + m.Length;
                        rule.Value(this, m);
                        continue;
                    }
                    Match e = ExecRx.Match(sql, pos);
                    // Database and schema parts are dropped, so x.dbo.p and p reach the same
                    // handler whatever the session's database. SQL Server resolves the name in the
                    // named or current database.
                    string proc = e.Success ? Unquote(Regex.Split(e.Groups["p"].Value, @"\s*\.\s*").Last()) : "";
                    if (e.Success && (e.Groups["exec"].Success || (first && Procs.ContainsKey(proc))))
                    {
                        pos = e.Index + e.Length;
                        List<Arg> args = new List<Arg>();
                        for (Match a; (a = ArgRx.Match(sql, pos)).Success;)
                        {
                            pos = a.Index + a.Length;
                            args.Add(new Arg
                            {
                                Name = a.Groups["n"].Success ? a.Groups["n"].Value : "",
                                Value = a.Groups["s"].Success ? Unquote(a.Groups["s"].Value) : a.Groups["num"].Success ? (object)decimal.Parse(a.Groups["num"].Value, CultureInfo.InvariantCulture)
                                    : a.Groups["v"].Success ? Var(a.Groups["v"].Value) : a.Groups["id"].Success ? a.Groups["id"].Value : null,
                                OutVar = a.Groups["out"].Success && a.Groups["v"].Success ? a.Groups["v"].Value : null,
                            });
                            Match comma = CommaRx.Match(sql, pos);
                            if (!comma.Success)
                            {
                                break;
                            }
                            pos = comma.Index + comma.Length;
                        }
                        Call(proc, args);
                        o.Done(0xFE, 1, 0xE0, 0);
                        continue;
                    }
                    string start = sql.Substring(pos, Math.Min(60, sql.Length - pos));
                    // Statements SQL Server accepts but no rule covers end the batch here with
                    // this error. Examples are USE, SET options, or the "= value" of a DECLARE
                    // with an initial value. Statements earlier in the batch have already run, and
                    // their changes to Set stay.
                    throw new SqlFail(50000, "stand-in does not support: " + start.Split(';')[0].Trim());
                }
            }

            /// <summary>
            /// The value of a literal or a variable in a statement.
            /// </summary>
            public object Value(string token)
            {
                return token.StartsWith("@") ? Var(token) : Unquote(token);
            }

            private object Var(string name)
            {
                object v;
                if (!Vars.TryGetValue(name, out v))
                {
                    throw new SqlFail(137, "Must declare the scalar variable \"" + name + "\".", 15);
                }
                return v;
            }

            /// <summary>
            /// An RPC request: sp_executesql runs its statement with the other parameters as
            /// variables; any other name is a procedure from Procs.
            /// </summary>
            public void Rpc(string proc, List<Arg> args)
            {
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // The second argument, the parameter declarations, is skipped, so values keep
                    // the types the client sent. Unlike SQL Server's sp_executesql, no OUTPUT
                    // parameter value is written back from this path.
                    foreach (Arg a in args.Skip(2))
                    {
                        Vars[a.Name] = a.Value;
                    }
                    inProc = true;
                    Batch(args.Count > 0 ? Convert.ToString(args[0].Value) : "");
                    o.ReturnStatus(0);
                }
                else
                {
                    Call(Unquote(Regex.Split(proc, @"\s*\.\s*").Last()), args);
                }
                o.Done(0xFE, 0, 0, 0);
            }

            /// <summary>
            /// Binds named arguments by name and unnamed ones by position to the declared
            /// parameters, runs the handler, copies OUTPUT values back into variables and sends
            /// the return status.
            /// </summary>
            private void Call(string name, List<Arg> args)
            {
                Proc p;
                if (!Procs.TryGetValue(name, out p))
                {
                    throw new SqlFail(2812, "Could not find stored procedure '" + name + "'.");
                }
                Dictionary<string, object> bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string[] declared = p.Params.Select(x => x.TrimEnd('=')).ToArray();
                for (int i = 0; i < args.Count; i++)
                {
                    // An unnamed argument takes the parameter at its own position even after named
                    // ones, and a parameter named twice keeps the later value. SQL Server rejects
                    // both.
                    string pn = args[i].Name == "" ? (i < declared.Length ? declared[i] : null) : declared.FirstOrDefault(d => d.Equals(args[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (pn == null)
                    {
                        throw args[i].Name == ""
                            ? new SqlFail(8144, "Procedure or function " + name + " has too many arguments specified.")
                            : new SqlFail(8145, args[i].Name + " is not a parameter for procedure " + name + ".");
                    }
                    bound[pn] = args[i].Value;
                    args[i].Name = pn;
                }
                string missing = p.Params.FirstOrDefault(x => !x.EndsWith("=") && !bound.ContainsKey(x));
                if (missing != null)
                {
                    throw new SqlFail(201, "Procedure or function '" + name + "' expects parameter '" + missing + "', which was not supplied.");
                }
                bool wasInProc = inProc;
                inProc = true;
                Status = 0;
                p.Run(this, bound);
                inProc = wasInProc;
                foreach (Arg a in args.Where(x => x.OutVar != null))
                {
                    Vars[a.OutVar] = bound[a.Name];
                }
                o.ReturnStatus(Status);
            }
        }
    }
}

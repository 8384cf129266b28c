/*
 * Reads the SQL connection string from the config file of the first child service named in the
 * application settings and gets the database name from it. GetDatabaseName parses that string
 * without connecting; both methods return "" on failure.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace Common
{
    public class SQLConnection
    {
        public static string GetConnectionString()
        {

            string connectionstring = "";
            // ChildWindowsServiceName is a comma-separated list, for example "SvcA,SvcB".
            string[] strChild = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("ChildWindowsServiceName").Split(',');

            string strBinPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The bounds run the body once, for index 0, so only the first listed service is read.
            for (int d = 0; d <= 0; d++)
            {
                string strconfigchildfilename = strChild[d] + ".exe.config";

                try
                {
                    // With "SvcA" this becomes "<assembly folder>\SvcA.exe.config", beside the
                    // running assembly.
                    strconfigchildfilename = strBinPath + "\\" + strconfigchildfilename;

                    ExeConfigurationFileMap configMapWS = new ExeConfigurationFileMap();
                    configMapWS.ExeConfigFilename = strconfigchildfilename;

                    Configuration childConfig = ConfigurationManager.OpenMappedExeConfiguration(configMapWS, ConfigurationUserLevel.None);
                    // A missing SQLConnection key makes the indexer return null and .Value throw,
                    // which the catch turns into "".
                    connectionstring = childConfig.AppSettings.Settings["SQLConnection"].Value;
                }
                catch (Exception ex)
                {

                    Log.WriteLog(ex.ToString(), "6");
                    connectionstring = "";
                }
            }

            return connectionstring;
        }

        public static string GetDatabaseName()
        {
            string dbname = "";
            try
            {
                string strconstring = GetConnectionString();

                // The constructor only parses the string; Database returns its initial catalog
                // without opening a connection, and a malformed string throws into the catch.
                SqlConnection conn = new SqlConnection(strconstring);

                dbname = conn.Database;
                return dbname;
            }
            catch { return dbname; }
        }
        // this function has been written for sql based upgrade , so call after sql upgrade execution and before dot net upgrade execution      
        public static void RunDefaultSQLScript()
        {
        }
    }
}

/*
 * Saves and reads the agent auto-upgrade version for each agent type through two stored
 * procedures. The constructor loads the connection string into a static field that both instance
 * methods use. Failures are logged and turned into false or null.
 */
using System;
using System.Data;
using WebDeviceManager.Common;
namespace LORVEBEX.DataLibrary
{
    public class AgentAutoUpgrade
    {
        /// <summary>
        /// Static, so it is shared by every instance and overwritten each time the constructor
        /// runs.
        /// </summary>
        public static string connectionString = "";
        public AgentAutoUpgrade()
        {
            connectionString = Common.SQLConnection.GetConnectionString();
        }
        /// <summary>
        /// Sends AgentType and Version, in that order, as the procedure's two parameters.
        /// </summary>
        public bool Save_Agent_Auto_Upgrade_Version(string AgentType, string Version)
        {
            try
            {
                string StoreProName = "[dbo].[usp_Save_Agent_Auto_Upgrade_Version]";
                object[] ParamValue = new object[2] { AgentType, Version };
                DBHelper objDB = new DBHelper();
                int If_Exists = objDB.ExecuteNonQuery(connectionString, StoreProName, ParamValue);
                // True only when the helper returns exactly -1; any other count, including a
                // positive row count, gives false.
                return (If_Exists == -1) ? true : false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "AgentAutoUpgrade-Save_Agent_Auto_Upgrade_Version");
                return false;
            }
        }
        public DataSet Get_Agent_Auto_Upgrade_Details(string AgentType)
        {
            try
            {
                string StoreProName = "[dbo].[uspGet_Agent_Auto_Upgrade_Details]";
                object[] ParamValue = new object[] {AgentType};
                DBHelper objDB = new DBHelper();
                DataSet ds = objDB.ExecuteDataset(connectionString, StoreProName, ParamValue);
                return ds;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "AgentAutoUpgrade-Get_Agent_Auto_Upgrade_Details");
                // Callers must handle null, which means the query failed and the error was logged.
                return null;
            }
        }
    }
}

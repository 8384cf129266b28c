/*
 * Writes audit entries through a stored procedure and tags each one with the local machine's
 * address and host name. InsertLog is static and reloads the connection string itself, so it works
 * without creating an instance first. All failures, including name-resolution errors, are logged
 * and swallowed.
 */
using System.Net;
using WebDeviceManager.Common;

namespace LORVEBEX.DataLibrary
{
    /// <summary>
    /// Class for Audit Logging
    /// </summary>
    public class AuditLogging
    {
        /// <summary>
        /// Static connection string that the constructor and InsertLog both set.
        /// </summary>
        public static string Connection = "";
        /// <summary>
        /// Constructor
        /// </summary>
        public AuditLogging()
        {
            Connection = Common.SQLConnection.GetConnectionString();
        }

        #region "Audit Logging"

        /// <summary>
        /// Insert Audit Logging
        /// </summary>
        /// <param name="ModuleType">Specifies Module Name/Type</param>
        /// <param name="UserID">Specifies User ID</param>
        /// <param name="Description">Specifies Description Details</param>
        public static void InsertLog(string ModuleType, int UserID, string Description)
        {
            try
            {
                string computerIp;
                // Site ID is always sent as 0 from this method.
                int SiteID = 0;
                //Get Computer IP
                string strhostname = Dns.GetHostName();
                // Takes the first address the host name resolves to; an empty address list throws
                // and lands in the catch.
                string ipAddress = Dns.GetHostByName(strhostname).AddressList[0].ToString();
                //Get Computer  Domain Name:
                string strMachineName = System.Environment.MachineName;
                string fullHostName = System.Net.Dns.GetHostEntry(strMachineName).HostName;
                // Formatted as "<first address>/<fully qualified host name>".
                computerIp = ipAddress + "/" + fullHostName;
                // Reloaded here because this static method may run before any constructor has set
                // Connection.
                Connection = Common.SQLConnection.GetConnectionString();
                DBHelper objDB = new DBHelper();
                // Module names get a fixed prefix, so "Users" is stored as "SCM>>Users".
                object[] objValue = new object[5] { SiteID, "SCM>>" + ModuleType, UserID, Description, computerIp };
                objDB.ExecuteReader(Connection, "[dbo].[prcAuditLogging]", objValue).Close();

            }
            catch (System.Exception ex)
            {
                // The module type is added to the log tag so a failed audit write can be traced,
                // and the caller never sees the exception.
                Common.Log.WriteLog(ex.ToString(), "AuditLogging>>InsertLog:" + ModuleType);
            }
        }
        #endregion

    }
}

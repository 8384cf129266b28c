/*
 * Reads and writes global configuration values and fetches the database-shrink settings through
 * stored procedures. Each static method builds its own helper and connection string per call.
 * Read failures are caught and turned into an empty string or null instead of an exception; a
 * failed write is passed on to the caller.
 */
using System;
using System.Data;
using WebDeviceManager.Common;
namespace DataAccessLayer
{
    public class CommAccess
    {
        #region Static Methods
        #region Get Configuration Details
        /// <summary>
        /// The three arguments go to the procedure in this order: parameter name, value column
        /// name, where column.
        /// </summary>
        public static object GetGlobal_Configuration_Details(string paramname, string ValueColName, string strWhereCol)
        {
            object[] objValue = new object[3] { paramname, ValueColName, strWhereCol };
            DBHelper objDB = new DBHelper();
            try
            {
                string strConn = Common.SQLConnection.GetConnectionString();
                string sp = "sp_GetGlobalConfigurations";
                return objDB.ExecuteScalar(strConn, sp, objValue);
            }
            catch (Exception)
            {
                // Any failure returns an empty string, which callers cannot tell apart from a
                // stored empty value.
                return "";
            }
            finally
            {
                // Clearing the locals releases nothing extra; both objects go out of scope anyway.
                objValue = null;
                objDB = null;
            }


        }

        #endregion

        #region Set Configuration Details
        /// <summary>
        /// Note the argument order: value first, then parameter name, and the third procedure
        /// argument is always the fixed text "ADMIN EXE".
        /// </summary>
        public static object SetGlobal_Configuration_Details(string Value, string paramname)
        {
            object[] objValue = new object[3] { Value, paramname, "ADMIN EXE" };
            DBHelper objDB = new DBHelper();
            try
            {
                string strConn = Common.SQLConnection.GetConnectionString();
                string sp = "sp_EditGlobalConfigurations";
                return objDB.ExecuteScalar(strConn, sp, objValue);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                objValue = null;
                objDB = null;
            }

        }
        #endregion
        #region Get DB_Shrink_ConfigDetail
        /// <summary>
        /// Returns the first result table of the shrink-config procedure, or null when there is
        /// none or the call fails.
        /// </summary>
        public static DataTable usp_Get_DB_Shrink_ConfigDetail()
        {

            DBHelper objDB = new DBHelper();
            try
            {
                string strConn = Common.SQLConnection.GetConnectionString();
                string sp = "usp_Get_DB_Shrink_ConfigDetail";
                DataSet ds = objDB.ExecuteDataset(strConn, sp);
                // A procedure that returns no result set gives null rather than an empty table.
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                objDB = null;
            }
        }


        #endregion

        #endregion
    }
}

/*
 * Checks login credentials and looks up utility access rights for a user, each through one stored
 * procedure via DBHelper with a freshly fetched connection string. Both methods return the first
 * result table, or null when the call fails or yields no table or rows, so null covers both "not
 * found" and "error".
 */
using System;
using System.Data;
using Common;
using WebDeviceManager.Common;
namespace LORVEBEX.DataLibrary
{
    public class User
    {

        /// <summary>
        /// UserId and Password are sent positionally in that order; a non-null result means the
        /// procedure returned at least one row.
        /// </summary>
        public DataTable ValidateUser(string UserId, string Password)

        {

            try
            {
                Object[] objParam;

                objParam = new Object[] { UserId, Password};

                DBHelper dbHelper = new DBHelper();

                DataSet dsUser = dbHelper.ExecuteDataset(SQLConnection.GetConnectionString(), "[dbo].[WebRAM_prcValidateUser]", objParam);


                // If the dataset has no tables at all, Tables[0] throws and the catch below
                // returns null after logging.
                if (dsUser == null)
                {
                    return null;
                }
                else if (dsUser.Tables[0] == null)
                {
                    return null;
                }
                else if (dsUser.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                else
                {
                    return dsUser.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Validate User");
                return null;
            }
        }

        /// <summary>
        /// Uses the same null rules as ValidateUser, so an empty access list and a failed call look
        /// the same to the caller.
        /// </summary>
        public DataTable GetUserAccess(string UserId)
        {

            try
            {
                Object[] objParam;

                objParam = new Object[] { UserId };

                DBHelper dbHelper = new DBHelper();

                DataSet dsList = dbHelper.ExecuteDataset(SQLConnection.GetConnectionString(), "[dbo].[usp_GetUtilityAccessInfo]", objParam);


                if (dsList == null)
                {
                    return null;
                }
                else if (dsList.Tables[0] == null)
                {
                    return null;
                }
                else if (dsList.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                else
                {
                    return dsList.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "GetUserAccess");
                return null;
            }
        }





    }
}

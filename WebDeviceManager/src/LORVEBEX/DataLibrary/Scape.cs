/*
 * Saves and reads SCEP enrolment settings, and reads web server details, through stored
 * procedures. The connection string is fetched once per instance, in the constructor. Callers fill
 * a ScapeBO and pass it to Save or UpdateClient_Auth_Certificate, which put chosen properties into
 * a positional parameter array for DBHelper. The two read methods pass no parameters and return
 * the procedure's DataSet. Every method catches all exceptions, logs them with a short context
 * label, and reports failure as false or null instead of throwing, so callers must check the
 * return value.
 */
using System;
using System.Data;

using Common;
namespace LORVEBEX.DataLibrary
{
     public class Scape
    {
        /// <summary>
        /// Every method reads this field. It is public and writable, so it can be replaced after
        /// construction to target another database.
        /// </summary>
        public string  ConnectionString;


        public Scape()
        {
            ConnectionString   = SQLConnection.GetConnectionString();
        }

        /// <summary>
        /// Sends all thirteen ScapeBO values in one insert call. A false result can mean either a
        /// logged exception or a count other than -1.
        /// </summary>
        public bool Save(ScapeBO objBO) 
        {
              

            try
            {

                Object[] objParam;  
                    
                // The array is positional: the order here, from F_Uid through
                // F_CertificatePassword, is the order the helper receives, so adding or moving a
                // property means keeping this list in step with the procedure's parameters.
                objParam = new Object[] {objBO.F_Uid,
				objBO.F_IS_SCEP,
                objBO.F_SCEP_DLL_URL,
                objBO.F_SCEP_Challenge_URL,
                objBO.F_TrustedHostName,
                objBO.F_DomainName,
                objBO.F_UserName,
                objBO.F_Password,
                objBO.F_CertificateName,
                objBO.F_CertificateFingerprint,
                objBO.F_CreatedBy,
                objBO.F_CreatedIP,
                objBO.F_CertificatePassword
					};  
                    
					WebDeviceManager.Common.DBHelper dbHelper =   new WebDeviceManager.Common.DBHelper();
					int  insertFlag  = dbHelper.ExecuteNonQuery(ConnectionString, "[dbo].[usp_Insert_SCAPE_Enrolment_Detail]", objParam);

                // Returns true only when the helper returns exactly -1; a positive affected-row
                // count, such as 1, yields false.
                return (insertFlag == -1) ? true : false;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Save SCEP Detail");
                return false;
            }
        }

        /// <summary>
        /// Sends only F_Uid and F_IS_SCEP, so the other ScapeBO fields may be left unset for this
        /// call.
        /// </summary>
        public bool UpdateClient_Auth_Certificate(ScapeBO objBO)
        {


            try
            {

                Object[] objParam;

                objParam = new Object[] {objBO.F_Uid,
				objBO.F_IS_SCEP
					};

                WebDeviceManager.Common.DBHelper dbHelper = new WebDeviceManager.Common.DBHelper();
                int insertFlag = dbHelper.ExecuteNonQuery(ConnectionString, "[dbo].[usp_Update_Client_Auth_Certificate]", objParam);

                // Uses the same success rule as Save: only -1 counts as success.
                return (insertFlag == -1) ? true : false;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "SCEP Update_Client_Auth_Certificate/Register in MMC");
                return false;
            }
        }
        /// <summary>
        /// Returns the whole DataSet as the helper gives it. Null means the call threw and was
        /// logged, not that no settings exist.
        /// </summary>
        public DataSet GetSCAPEDetail()
        {
            try
            {
                WebDeviceManager.Common.DBHelper dbHelper = new WebDeviceManager.Common.DBHelper();
                return dbHelper.ExecuteDataset(ConnectionString, CommandType.StoredProcedure, "[dbo].[usp_Get_SCAPE_Enrolment_Detail]");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Get SCEP Detail");
                return null;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetSCAPEDetail but calls the web server procedure; callers
        /// must handle a null result.
        /// </summary>
        public DataSet GetWeb_Server_Details()
        {
            try
            {
                WebDeviceManager.Common.DBHelper dbHelper = new WebDeviceManager.Common.DBHelper();
                return dbHelper.ExecuteDataset(ConnectionString, CommandType.StoredProcedure, "[dbo].[prcGetWeb_Server_Details]");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Get Web Server Detail");
                return null;
            }
        }

    }

    /// <summary>
    /// Plain data holder with no validation and only the type defaults (0, false, null). Save reads
    /// every property; UpdateClient_Auth_Certificate reads only the first two.
    /// </summary>
    public class ScapeBO
    {
        private int f_Uid;
        public int F_Uid
        {
            get { return f_Uid; }
            set { f_Uid = value; }
        }

        private bool f_IS_SCEP;
        public bool F_IS_SCEP
        {
            get { return f_IS_SCEP; }
            set { f_IS_SCEP = value; }
        }

        private string f_SCEP_DLL_URL;
        public string F_SCEP_DLL_URL
        {
            get { return f_SCEP_DLL_URL; }
            set { f_SCEP_DLL_URL = value; }
        }

        private string f_SCEP_Challenge_URL;
        public string F_SCEP_Challenge_URL
        {
            get { return f_SCEP_Challenge_URL; }
            set { f_SCEP_Challenge_URL = value; }
        }

        private string f_TrustedHostName;
        public string F_TrustedHostName
        {
            get { return f_TrustedHostName; }
            set { f_TrustedHostName = value; }
        }

        private string f_DomainName;
        public string F_DomainName
        {
            get { return f_DomainName; }
            set { f_DomainName = value; }
        }

        private string f_UserName;
        public string F_UserName
        {
            get { return f_UserName; }
            set { f_UserName = value; }
        }

        private string f_Password;
        public string F_Password
        {
            get { return f_Password; }
            set { f_Password = value; }
        }

        private string f_CertificateName;
        public string F_CertificateName
        {
            get { return f_CertificateName; }
            set { f_CertificateName = value; }
        }

        private string f_CertificateFingerprint;
        public string F_CertificateFingerprint
        {
            get { return f_CertificateFingerprint; }
            set { f_CertificateFingerprint = value; }
        }

        private string f_CreatedBy;
        public string F_CreatedBy
        {
            get { return f_CreatedBy; }
            set { f_CreatedBy = value; }
        }

        private string f_CreatedIP;
        public string F_CreatedIP
        {
            get { return f_CreatedIP; }
            set { f_CreatedIP = value; }
        }

        private string f_CertificatePassword;
        public string F_CertificatePassword
        {
            get { return f_CertificatePassword; }
            set { f_CertificatePassword = value; }
        }
    }
}

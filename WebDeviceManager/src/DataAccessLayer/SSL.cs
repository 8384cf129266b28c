/*
 * Records an SSL file name in the database during installation by calling a named stored procedure
 * with one string parameter. UpdateForSSLTABLE gets an already opened connection from getSqlCon,
 * makes sure it is open again, and runs the procedure. It always closes and disposes the
 * connection in its finally block. Both methods are static and share the static debug flag and
 * message fields, so concurrent calls write to the same Msg.
 */
using System;


using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32;


using Microsoft.Deployment.WindowsInstaller;

using System.Xml.Xsl;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;




namespace DataAccessLayer
{
    public class SSL
    {
        #region Variable Declaration

        /// <summary>
        /// Acts as a switch: the diagnostic messages below are built only when it equals "1".
        /// </summary>
        static string strDebuggInstallation = string.Empty;
        /// <summary>
        /// Holds the latest diagnostic or error text, and also supplies the message of the
        /// exception thrown by UpdateForSSLTABLE.
        /// </summary>
        static string Msg = "";
        #endregion

        private static Session ses = null;

        /// <summary>
        /// Creates a connection from the given string and returns it already open; the caller owns
        /// it and must close and dispose it.
        /// </summary>
        public static SqlConnection getSqlCon(string SqlConnectionstring)
        {
            #region try
            try
            {
                SqlConnection oSqlCon = new SqlConnection(SqlConnectionstring);

                if (strDebuggInstallation == "1")
                {
                    Msg = "getSqlCon called : " + SqlConnectionstring;
                }

                if (oSqlCon != null)
                {
                    if (oSqlCon.State == ConnectionState.Closed)
                    {
                        oSqlCon.Open();
                    }

                    else if (oSqlCon != null)
                    {
                        oSqlCon.Close();

                        if (strDebuggInstallation == "1")
                        {
                            Msg = "getSqlCon called : " + oSqlCon.ConnectionString;
                        }

                        oSqlCon.Open();
                    }
                }

                return oSqlCon;


            }

            #endregion

            #region catch
            catch (SqlException e)
            {
                // Only SqlException is caught here. Others, such as an ArgumentException from a
                // malformed connection string, propagate unchanged.
                throw e;
            }
            #endregion

        }



        public static void UpdateForSSLTABLE(string spName, string FileName, string SqlConnectionString)
        {
            #region Variables
            SqlConnection objSqlConnection = new SqlConnection();
            #endregion



            #region try

            try
            {

                objSqlConnection = getSqlCon(SqlConnectionString);


                #region try
                try
                {

                    // Reopening an open connection resets it before the command runs. Failures
                    // here are swallowed, so an error surfaces only when ExecuteNonQuery fails.
                    if (objSqlConnection.State == ConnectionState.Closed)
                    {
                        objSqlConnection.Open();
                    }
                    else if (objSqlConnection.State == ConnectionState.Open)
                    {
                        objSqlConnection.Close();
                        objSqlConnection.Open();
                    }

                }
                catch (Exception E)
                {
                    if (strDebuggInstallation.Trim() == "1")
                    {
                        Msg = "UpdateForSSLTABLE called error  " + E.Message;
                    }
                }
                #endregion


                #region Variables
                SqlCommand objSqlCommand = new SqlCommand(spName, objSqlConnection);

                objSqlCommand.CommandType = CommandType.StoredProcedure;
                #endregion

                #region Parameters

                // The procedure must declare @parameter_value; the file name is sent as varchar
                // with a declared size of 255.
                objSqlCommand.Parameters.Add("@parameter_value", SqlDbType.VarChar, 255);

                objSqlCommand.Parameters["@parameter_value"].Value = FileName;

                #endregion

                objSqlCommand.ExecuteNonQuery();

                // Closes the connection on success. The finally block closes and disposes it
                // again, and Close does nothing on an already closed connection.
                if (objSqlConnection.State == ConnectionState.Open)
                {
                    objSqlConnection.Close();
                }

                if (objSqlCommand != null)
                {
                    objSqlCommand.Dispose();
                }

            }

            #endregion

            #region catch

            catch (Exception objException)
            {
                // Any failure, SQL or otherwise, is rethrown as a plain Exception with this
                // prefix. The original type and stack trace are not kept as an inner exception.
                Msg = "Error Occured:Updating SSL Table." + objException.Message;
                throw new Exception(Msg);

            }
            #endregion

            #region finally
            finally
            {

                if (objSqlConnection != null)
                {
                    objSqlConnection.Close();
                    objSqlConnection.Dispose();
                }
            }
            #endregion

        }
    }
}

/*
 * Runs stored procedures and SQL text on SQL Server for the data classes. Each call opens its own
 * connection from the given connection string and closes it when done (ExecuteReader closes it
 * with the reader). Procedure values are positional: they go to the procedure's parameters in
 * the order given, as unnamed parameters, and a null array sends none.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WebDeviceManager.Common
{
    public class DBHelper
    {
        /// <summary>
        /// The Management Server's connection string, as Common.SQLConnection reads it.
        /// </summary>
        public string Get_SqlConnstring()
        {
            return global::Common.SQLConnection.GetConnectionString();
        }

        public int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteNonQuery(connectionString, CommandType.StoredProcedure, spName, parameterValues);
        }

        public int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(connectionString, commandType, commandText, null);
        }

        public object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteScalar(connectionString, CommandType.StoredProcedure, spName, parameterValues);
        }

        public object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteScalar(connectionString, commandType, commandText, null);
        }

        public DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteDataset(connectionString, CommandType.StoredProcedure, spName, parameterValues);
        }

        public DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            return ExecuteDataset(connectionString, commandType, commandText, null);
        }

        public SqlDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                return CreateCommand(connection, CommandType.StoredProcedure, spName, parameterValues).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        private int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, commandType, commandText, parameterValues).ExecuteNonQuery();
            }
        }

        private object ExecuteScalar(string connectionString, CommandType commandType, string commandText, object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, commandType, commandText, parameterValues).ExecuteScalar();
            }
        }

        private DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                DataSet ds = new DataSet();
                new SqlDataAdapter(CreateCommand(connection, commandType, commandText, parameterValues)).Fill(ds);
                return ds;
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, object[] parameterValues)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            command.CommandTimeout = 0;
            if (parameterValues != null)
            {
                foreach (object value in parameterValues)
                {
                    // The collection names an unnamed parameter ParameterN when it is added;
                    // clearing the name again sends it by position.
                    command.Parameters.Add(new SqlParameter { Value = value ?? DBNull.Value }).ParameterName = "";
                }
            }
            return command;
        }
    }
}

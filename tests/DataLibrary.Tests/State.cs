using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Tests.Shared;
using Xunit;

namespace DataLibrary.Tests
{
    /// <summary>
    /// One SQL Server stand-in for the whole assembly; the classes of the collection run one after
    /// another against it.
    /// </summary>
    [CollectionDefinition("SqlStandIn")]
    public class SqlStandInCollection : ICollectionFixture<SqlStandIn>
    {
    }

    /// <summary>
    /// Reads and adds rows in the stand-in's rows.xml, which it reloads when the file changes.
    /// </summary>
    internal static class State
    {
        public const string WebServer = "mdm.example.test";

        public static List<XElement> Rows(SqlStandIn sql, string table)
        {
            return XDocument.Load(sql.RowsFile).Root.Elements(table).ToList();
        }

        /// <summary>
        /// values: column name, value, column name, value...
        /// </summary>
        public static void Add(SqlStandIn sql, string table, params object[] values)
        {
            XDocument d = XDocument.Load(sql.RowsFile);
            XElement row = new XElement(table);
            for (int i = 0; i < values.Length; i += 2)
            {
                row.Add(new XElement((string)values[i], values[i + 1]));
            }
            d.Root.Add(row);
            d.Save(sql.RowsFile);
        }

        /// <summary>
        /// Connections to the stand-in still held once the pools have let theirs go.
        /// </summary>
        public static int Connections(SqlStandIn sql)
        {
            SqlConnection.ClearAllPools();
            int port = int.Parse(new SqlConnectionStringBuilder(sql.ConnectionString).DataSource.Split(',')[1]);
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }

        /// <summary>
        /// The Management Server's web server record, which its installation writes.
        /// </summary>
        public static void AddWebServer(SqlStandIn sql)
        {
            if (Rows(sql, "Web_Server_Details").Count == 0)
            {
                Add(sql, "Web_Server_Details", "WebServerAddress", WebServer, "IdentityCertFileName", "identity.pfx");
            }
        }
    }
}

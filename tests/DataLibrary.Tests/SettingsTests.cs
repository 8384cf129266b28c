using System;
using System.Data;
using System.Linq;
using Common;
using DataAccessLayer;
using LORVEBEX.DataLibrary;
using Tests.Shared;
using Xunit;

namespace DataLibrary.Tests
{
    /// <summary>
    /// Information, Application Settings, Agent Auto Upgrade, SCEP, Change Certificate and the
    /// Database Connection Settings window, through the calls their handlers make.
    /// </summary>
    [Collection("SqlStandIn")]
    public class SettingsTests
    {
        private readonly SqlStandIn sql;

        public SettingsTests(SqlStandIn sql)
        {
            this.sql = sql;
        }

        private static string Setting(string name)
        {
            return Convert.ToString(CommAccess.GetGlobal_Configuration_Details(name, "parameter_value", "parameter_name"));
        }

        /// <summary>
        /// UC_AgentUpgradeVersion: Save for Linux, then the version shown when Linux is picked.
        /// </summary>
        [Fact]
        public void Agent_version_is_saved_and_read_back()
        {
            AgentAutoUpgrade agent = new AgentAutoUpgrade();
            Assert.True(agent.Save_Agent_Auto_Upgrade_Version("LX", "1.4.9"));
            Assert.True(agent.Save_Agent_Auto_Upgrade_Version("LX", "1.5.0"));

            DataTable t = agent.Get_Agent_Auto_Upgrade_Details("LX").Tables[0];
            Assert.Equal("1.5.0", Assert.Single(t.Rows.Cast<DataRow>())["Upgrade_version"]);
        }

        /// <summary>
        /// UC_Scape: Save (values encrypted as the screen does), Register Certificate
        /// (UpdateClient_Auth_Certificate) and LoadScapeDetail.
        /// </summary>
        [Fact]
        public void Scep_details_are_saved_registered_and_loaded()
        {
            const string Key = "<ENCRYPTION_KEY>";
            State.AddWebServer(sql);
            Scape scape = new Scape();
            ScapeBO bo = new ScapeBO
            {
                F_IS_SCEP = true,
                F_DomainName = Crypto.Encrypt("corp.example", Key, 256),
                F_SCEP_DLL_URL = Crypto.Encrypt("https://ca.corp.example/certsrv/mscep/mscep.dll", Key, 256),
                F_CreatedBy = "host1",
            };

            Assert.True(scape.Save(bo));
            Assert.True(scape.UpdateClient_Auth_Certificate(new ScapeBO { F_IS_SCEP = true }));
            DataSet ds = scape.GetSCAPEDetail();
            DataRow r = ds.Tables[0].Rows[0];
            Assert.Equal("corp.example", Crypto.Decrypt(r["DomainName"].ToString(), Key, 256));
            Assert.True(Convert.ToBoolean(r["IS_SCEP"].ToString()));
            Assert.Equal(true, r["Client_Auth_Cert_Register"]);
            Assert.Equal(State.WebServer, ds.Tables[1].Rows[0]["WebServerAddress"]);
        }

        /// <summary>
        /// UC_ChangeCertificate / UC_Scape: the certificate's name from the web server record, then
        /// the three SSL records.
        /// </summary>
        [Fact]
        public void Certificate_files_are_recorded()
        {
            State.AddWebServer(sql);
            string conn = SQLConnection.GetConnectionString();

            Assert.Equal(State.WebServer, new Scape().GetWeb_Server_Details().Tables[0].Rows[0]["WebServerAddress"]);
            SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_VNC", "server.pfx", conn);
            SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_KEY_FOR_VNC", "server.pfx", conn);
            SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_IsSecureConnection", "True", conn);
            Assert.Equal(new[] { "server.pfx", "server.pfx", "True" }, new[] { Setting("SSL_FOR_VNC"), Setting("SSL_KEY_FOR_VNC"), Setting("SSL_FOR_IsSecureConnection") });
            Exception ex = Assert.ThrowsAny<Exception>(() => SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_NOTHING", "x", conn));
            Assert.StartsWith("Error Occured:Updating SSL Table.Could not find stored procedure", ex.Message);
        }

        /// <summary>
        /// SqlTunner: the new connection string stored in the web server record.
        /// </summary>
        [Fact]
        public void Connection_string_is_stored_for_the_web_server()
        {
            State.AddWebServer(sql);

            Assert.Equal(1, new DBA().Update_Web_Server_DB_Adress(sql.ConnectionString));
            Assert.Equal(sql.ConnectionString, new DBA().GetWeb_Server_Details().Tables[0].Rows[0]["DatabaseServerAddress"]);
        }
    }
}

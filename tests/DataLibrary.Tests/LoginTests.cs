/*
 * Follows the sign-in path for a local user: the domain flag query, password check, access flags,
 * web server read and audit log. It then follows the directory login for a domain user. Users rows
 * are added through State with passwords encrypted under Key, and ValidateUser compares against
 * the same encryption of the typed password, so a match needs Encrypt to give equal text for equal
 * input. DirectoryStandIn serves accounts given as name, password, userAccountControl and optional
 * groups, separated by bars.
 */
using System;
using System.Data;
using Common;
using DataAccessLayer;
using LORVEBEX.DataLibrary;
using Tests.Shared;
using WebDeviceManager;
using WebDeviceManager.Factory;
using WebDeviceManager.Interface;
using Xunit;

namespace DataLibrary.Tests
{
    /// <summary>
    /// The sign-in screen (SetupTool/Login.xaml.cs, ValidateLogin) through the calls it makes.
    /// </summary>
    [Collection("SqlStandIn")]
    public class LoginTests
    {
        private const string Key = "CRYPTO_KEY_PLACEHOLDER";
        private readonly SqlStandIn sql;

        public LoginTests(SqlStandIn sql)
        {
            this.sql = sql;
        }

        /// <summary>
        /// CheckDomainuser: the ChkDomainUser query for the name as typed.
        /// </summary>
        private static string DomainFlag(string userName, string domain)
        {
            // ChkDomainUser runs as a plain query. Its single value comes back as text: 0 for a
            // local user and 1 for a domain user.
            IUser user = FactoryUser.getUser();
            user.Operation_Name = "ChkDomainUser";
            user.Is_Procedure = "QUERY";
            user.UserName = userName;
            user.Domain_Name = domain;
            return Convert.ToString(user.ReadSingleValueFromDatabase());
        }

        [Fact]
        public void Local_user_signs_in()
        {
            State.Add(sql, "Users", "Id", 7, "UserName", "operator", "Password", Crypto.Encrypt("Secret#1", Key), "Full_Access", true);
            State.AddWebServer(sql);

            Assert.Equal("0", DomainFlag("operator", ""));
            DataTable dt = new User().ValidateUser("operator", Crypto.Encrypt("Secret#1", Key));
            Assert.Equal(7, Convert.ToInt32(dt.Rows[0]["id"]));
            Assert.Equal("True", Convert.ToString(new User().GetUserAccess("operator").Rows[0]["Full_Access"]));
            Assert.Equal(State.WebServer, new DBA().GetWeb_Server_Details().Tables[0].Rows[0]["WebServerAddress"]);
            // Equal counts around InsertLog show that it closes the connection it opens.
            int open = State.Connections(sql);
            AuditLogging.InsertLog("Login", 7, "Login Successfull");
            Assert.Equal(open, State.Connections(sql));
            // The module is stored with the SCM>> prefix, and the user id is stored as text.
            Assert.Contains(State.Rows(sql, "AuditLog"), r => (string)r.Element("ModuleType") == "SCM>>Login" && (string)r.Element("UserId") == "7");
        }

        [Fact]
        public void Wrong_password_and_unknown_user_are_refused()
        {
            State.Add(sql, "Users", "Id", 9, "UserName", "viewer", "Password", Crypto.Encrypt("Right#1", Key), "Full_Access", false);

            // A wrong password yields null rather than an empty table, as does the access read for
            // an unknown user.
            Assert.Null(new User().ValidateUser("viewer", Crypto.Encrypt("Wrong#1", Key)));
            Assert.Equal("False", Convert.ToString(new User().GetUserAccess("viewer").Rows[0]["Full_Access"]));
            Assert.Null(new User().GetUserAccess("nobody"));
        }

        /// <summary>
        /// 127.0.0.1:PORT\alice: the domain flag, ValidateAdsUser's Validate_Domain_Users row (which
        /// ValidateLogin keeps for the user's id), the directory, then the access read.
        /// </summary>
        [Fact]
        public void Domain_user_signs_in()
        {
            using (DirectoryStandIn ldap = new DirectoryStandIn("alice|Secret#1|512|CN=Admins,CN=Users"))
            {
                // The row marks alice as a domain user of the directory's domain with ACTIVE
                // status, which the procedure below returns.
                State.Add(sql, "Users", "Id", 8, "UserName", "alice", "Domain_Name", ldap.Domain, "Is_In_Domain", true, "Full_Access", true, "Status", "ACTIVE");

                Assert.Equal("1", DomainFlag("alice", ldap.Domain));
                IUser user = FactoryUser.getUser();
                user.Operation_Name = "Validate_Domain_Users";
                // Validate_Domain_Users runs as a stored procedure, and merging copies its rows
                // into a table the test owns.
                user.Is_Procedure = "PROCEDURE";
                user.UserName = "alice";
                user.Domain_Name = ldap.Domain;
                DataTable dt = new DataTable();
                dt.Merge((DataTable)user.ReadFromDatabase());
                // The account status comes back in the Text5 column.
                Assert.Equal("ACTIVE", dt.Rows[0]["Text5"]);
                Assert.True(ActiveDirectoryConnector.IsUserLoggedIn("alice", "Secret#1", ldap.Domain));
                Assert.Equal(8, Convert.ToInt32(dt.Rows[0]["id"]));
                Assert.Equal("True", Convert.ToString(new User().GetUserAccess("alice").Rows[0]["Full_Access"]));
            }
        }

        /// <summary>
        /// Both refusals land in the last catch: Mono's client throws its own LdapException for
        /// invalidCredentials (49), and the disabled account (userAccountControl 0x2) the inactive one.
        /// </summary>
        [Fact]
        public void Directory_refuses_a_wrong_password_and_a_disabled_account()
        {
            // 512 is a normal account; 514 adds the 0x2 disabled bit.
            using (DirectoryStandIn ldap = new DirectoryStandIn("alice|Secret#1|512", "bob|Secret#2|514"))
            {
                // ThrowsAny accepts the wrapper whatever its type. The outer message is the same
                // for both failures, and only the inner message tells them apart.
                Exception wrong = Assert.ThrowsAny<Exception>(() => ActiveDirectoryConnector.IsUserLoggedIn("alice", "Wrong#1", ldap.Domain));
                Exception disabled = Assert.ThrowsAny<Exception>(() => ActiveDirectoryConnector.IsUserLoggedIn("bob", "Secret#2", ldap.Domain));
                Assert.All(new[] { wrong, disabled }, ex => Assert.Equal("Unhandeled exception occured while authenticating user using active directory.", ex.Message));
                Assert.Equal("Invalid Credentials", wrong.InnerException.Message);
                Assert.Equal("User [bob] is inactive.", disabled.InnerException.Message);
            }
        }
    }
}

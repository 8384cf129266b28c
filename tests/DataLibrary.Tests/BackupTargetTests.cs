using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WebDeviceManager;
using Xunit;

namespace DataLibrary.Tests
{
    /// <summary>
    /// Connection_Validate's checks of a backup target, against a plain listener on 127.0.0.1.
    /// </summary>
    public class BackupTargetTests
    {
        /// <summary>
        /// The FTPS check asks the server for TLS before it sends the login.
        /// </summary>
        [Fact]
        public void Ftps_check_starts_tls_before_the_login()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string url = "ftp://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/backup.bak";
            Task<string> check = Task.Run(() => Connection_Validate.Check_FTPS_Connection(url, "backup", "Secret#1", "backup.bak", "backup.bak"));
            using (TcpClient client = server.AcceptTcpClient())
            {
                new StreamWriter(client.GetStream()) { AutoFlush = true }.Write("220 ready\r\n");
                Assert.Equal("AUTH TLS", new StreamReader(client.GetStream()).ReadLine());
            }
            Assert.NotEqual("Success", check.Result);
            server.Stop();
        }
    }
}

/*
 * Fills the general-information panel when it is built and handles its edits. The constructor
 * reads the proxy from the current user's Internet Settings registry key, the web server address
 * and agent versions from a DBA query, the database server and name from the connection string,
 * the HTTPS certificate of the IIS site, the FIPS policy value, and the session timeout from the
 * global configuration table. SAVE writes the FIPS checkbox back to the same registry value it was
 * read from. Session timeout editing goes EDIT, then UPDATE or CANCEL: UPDATE decrypts the site's
 * sessionState section with aspnet_regiis, rewrites its timeout and encrypts it again. Navigation
 * buttons set the static MenuId on the hosting AppSettings window and call SwitchMenu.
 */
using Common;
using DataAccessLayer;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Configuration;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using LORVEBEX.DataLibrary;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Windows.Threading;


namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_GeneralInfoAndSettings.xaml
    /// </summary>
    public partial class UC_GeneralInfoAndSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// SitePath is set in the constructor from the root folder and the SitePath app setting.
        /// SoftwareRootPath is the parent of the folder that holds the running assembly, and the
        /// session update builds its web.config paths from it.
        /// </summary>
        public string SitePath, ServicePath;
        private string SoftwareRootPath;

        public UC_GeneralInfoAndSettings()
        {
            // All loaders share one try, so the first one that throws (for example a missing Site
            // app setting or registry key) skips every later step. The rest of the labels keep
            // their "---" text and SoftwareRootPath stays null.
            try
            {
                InitializeComponent();
                LoadProxyDetail();
                LoadServerDetail();
                LoadDBServerDetail();
                LoadSiteCertificateDetail();
                LoadFIPSInfo();
                // The first GetDirectoryName gives the assembly's folder and the second gives that
                // folder's parent. For example, C:\App\Bin\Tool.exe gives C:\App.
                SoftwareRootPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                SitePath = SoftwareRootPath + "\\" + ConfigurationManager.AppSettings["SitePath"].ToString();
                LoadWebConfigInfo();
                // The audit insert has its own try, so a logging failure does not stop the
                // constructor.
                try { AuditLogging.InsertLog("Information", SetupTool.AppSettings.LoginUserId, "Information/Home Page Loaded"); }
                catch(Exception error) { Common.Log.WriteLog(error.ToString(), "Audit Logging"); }
               
                lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
            }
            catch (Exception ex){ Common.Log.WriteLog("Information:" + ex.Message, "Audit Logging"); }
        }

        /// <summary>
        /// Shows the timeout stored in the global configuration table, not the value in web.config.
        /// It hides the EDIT button, which only the CANCEL handler or a successful update makes
        /// visible again.
        /// </summary>
        private void LoadWebConfigInfo()
        {
            this.txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
            this.lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
            this.lblWebSite.Content = ConfigurationManager.AppSettings["Site"].ToString();
            btnSetSessionTimeout.Visibility = Visibility.Hidden;
            // Convert.ToString turns a null lookup result into an empty string rather than
            // throwing.
            this.lblWebSite_SessionTimeOut.Content = Convert.ToString(CommAccess.GetGlobal_Configuration_Details("WEB_APP_SESSION_TIME_OUT", "parameter_value", "parameter_name"));
        }
        private void LoadFIPSInfo()
        {
            // The key is opened with write access. A missing key or a missing Enabled value throws
            // here, and that exception reaches the constructor's catch.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Lsa\FIPSAlgorithmPolicy", true))
            {
                if (key.GetValue("Enabled").ToString() == "1")
                { this.chkFIPS.IsChecked = true; }
                else
                { this.chkFIPS.IsChecked = false; }
            }
            // The checkbox caption shows the current state: "Enable" when checked and "Disable"
            // otherwise.
            this.chkFIPS.Content = this.chkFIPS.IsChecked == true ? "Enable" : "Disable";
        }
        /// <summary>
        /// Looks up the IIS site named by the Site app setting and shows the certificate of its
        /// HTTPS binding from the local machine's personal store.
        /// </summary>
        private void LoadSiteCertificateDetail()
        {
            this.lblSiteName.Content= ConfigurationManager.AppSettings["Site"].ToString(); 
            var siteName = this.lblSiteName.Content.ToString();
            var serverManager = new ServerManager();
            var site = serverManager.Sites[siteName];
            // Enumerate Site bindings
            var bindings = site.Bindings;
            X509Certificate2 certificate = null;
            foreach (var binding in bindings)
            {
                // Only a binding for all addresses on port 443 with no host name is used. A site
                // bound on another port or with a host header shows no certificate.
                if (binding.Protocol != "https" || binding.BindingInformation != "*:443:")
                    continue;
                // Open the `My` (`Personal`) Windows certificate store of the local machine.
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                // Read-only access is enough, because the store is only searched.
                store.Open(OpenFlags.ReadOnly);

                // Find the certificate matching the `thumbPrint`,
                // which we acquired from the Binding.
                var hex = ToHex(binding.CertificateHash);

                var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, hex, false);
                // Zero or several thumbprint matches end the loop and leave the placeholders.
                // Because of the break, only the first qualifying binding is ever examined.
                if (certificates.Count != 1)
                    break;

                certificate = certificates[0];
                lblIssureName.Text = certificate.IssuerName.Name;
                lblValidTo.Content = certificate.NotAfter.ToString();
                lblValidFrom.Content = certificate.NotBefore.ToString();
                lblSrNo.Content = certificate.SerialNumber;
                lblSgnAlg.Content = certificate.SignatureAlgorithm.FriendlyName;
                break;
            }
        }
        /// <summary>
        /// Writes each byte as two lowercase hex digits so the result can be used as a thumbprint
        /// search value. For example, {0x0A, 0xFF} gives "0aff". A null array throws.
        /// </summary>
        public static string ToHex(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Setting ConnectionString only parses it; no connection is opened. DataSource and
        /// Database come straight from the parsed keywords.
        /// </summary>
        private void LoadDBServerDetail()
        {
            SqlConnection _mySQLConnection = new SqlConnection();
            string m_strProviderString = Common.SQLConnection.GetConnectionString();
            _mySQLConnection.ConnectionString = m_strProviderString;
            lblDBServer.Content = _mySQLConnection.DataSource;
            lblDBName.Content = _mySQLConnection.Database;

            // As a side effect, this also hides both session-timeout buttons.
            btnSetSessionTimeout_Update.Visibility = Visibility.Hidden;
            btnSetSessionTimeout.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Reads the proxy address and its on/off flag from the current user's Internet Settings.
        /// </summary>
        private void LoadProxyDetail()
        {
            try
            {
                RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                // If ProxyServer is absent, GetValue returns null and ToString throws. The catch
                // then shows "0" and "Disabled".
                this.lblProxy.Content = registry.GetValue("ProxyServer").ToString();
                lblProxyED.Content = registry.GetValue("ProxyEnable").ToString() == "1" ? "Enabled" : "Disabled";
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Proxy Not Found:" + ex.ToString(), "General Settingse");
                lblProxy.Content = "0";
                lblProxyED.Content = "Disabled";
            }
        }
        /// <summary>
        /// Table 0 supplies the web server address. Table 1 holds one row per agent type, keyed by
        /// Text1.
        /// </summary>
        private void LoadServerDetail()
        {
            try
            {
                DBA ddb = new DBA();
                DataSet ds = ddb.GetWeb_Server_Details();
                this.lblFQDN.Content = Convert.ToString(ds.Tables[0].Rows[0]["WebServerAddress"]);
                // The inner try lets the FQDN remain shown even when the agent rows are missing.
                try
                {
                    DataRow[] wxRows = ds.Tables[1].Select("Text1='WX'");
                    DataRow[] lxRows = ds.Tables[1].Select("Text1='LX'");
                    // If no 'WX' row exists, wxRows[0] throws before the LX label is set, so both
                    // versions keep "---".
                    lblWXVersion.Content = Convert.ToString(wxRows[0]["Upgrade_Version"]);
                    lblLXVersion.Content = Convert.ToString(lxRows[0]["Upgrade_Version"]);
                }
                catch (Exception ex1) { Common.Log.WriteLog("Agent Auto Upgrade Detail not found:" + ex1.ToString(), "General Settingse"); }
            }
            catch (Exception ex)
            {
                this.lblFQDN.Content="---";
                Common.Log.WriteLog("FQDM Name Not Found:" + ex.ToString(), "General Settingse");
            }
        }

        //Save DB Settings
        private void btnDBSettings_Click_1(object sender, RoutedEventArgs e)
        {
            // The cast requires the host window to be SetupTool.AppSettings. MenuId is static and
            // must be set before SwitchMenu is called. Both database EDIT buttons use this
            // handler.
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 1;
            f.SwitchMenu();
        }
        private void btnChangeCertificate_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            // The certificate CHANGE and EDIT buttons both lead here.
            SetupTool.AppSettings.MenuId = 0;
            f.SwitchMenu();
        }
        private void btnProxySettings_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 7;
            f.SwitchMenu();
            // Refreshes the proxy labels from the registry after the switch.
            LoadProxyDetail();
        }
        /// <summary>
        /// Saves the checkbox state as the FIPS Enabled DWORD.
        /// </summary>
        private void btnFIPS_Click_1(object sender, RoutedEventArgs e)
        {

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Lsa\FIPSAlgorithmPolicy", true))
                {
                    // IsChecked is a bool?, so it goes through Convert.ToInt32(object): true gives
                    // 1 and false gives 0.
                    key.SetValue("Enabled", Convert.ToInt32(this.chkFIPS.IsChecked), RegistryValueKind.DWord);
                    // Reads the value back and reports only what the registry now holds. A write
                    // failure, such as missing rights on HKLM, goes to the catch instead.
                    if (key.GetValue("Enabled").ToString() == "1")
                    {
                        MessageBox.Show("FIPS Enabled Successfully.", "FIPS Settings", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Common.Log.WriteLog("FIPS Enabled Successfully.", "FIPS Settingse");
                    
                    }
                    if (key.GetValue("Enabled").ToString() == "0")
                    {
                        MessageBox.Show("FIPS Disabled Successfully.", "FIPS Settings", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Common.Log.WriteLog("FIPS Disabled Successfully.", "FIPS Settingse");


                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("FIPS Settings Error." + ex.ToString(), "FIPS Settingse");
                MessageBox.Show("FIPS Settings Error.", "FIPS Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Accepts only digits and keeps the resulting number at 240 or below.
        /// </summary>
        private void NumberValidationTextBox_txtWebConfigSessionTimeout(object sender, TextCompositionEventArgs e)
        {
            // Any character that is not a digit makes the whole input chunk rejected.
            Regex regex = new Regex("[^0-9]+");

            if (!regex.IsMatch(e.Text))
            {
                if (!string.IsNullOrEmpty(e.Text.Trim()))
                {
                    // Builds the candidate by appending the new digits to the current text. For
                    // example, "24" plus "5" gives 245, which is rejected, while "24" plus "0"
                    // gives 240, which is allowed. MaxLength 3 keeps the value well within Int32.
                    int _CurrentVal = Convert.ToInt32(txtWebConfigSessionTimeout.Text + e.Text.Trim());
                    if (_CurrentVal > 240)
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }

                else { e.Handled = true; }
            }
            else
            {
                e.Handled = true;
            }
        }
      
        /// <summary>
        /// Only updates the caption and warns on enabling; nothing is stored until SAVE.
        /// </summary>
        private void chkFIPS_Click_1(object sender, RoutedEventArgs e)
        {
            this.chkFIPS.Content = this.chkFIPS.IsChecked == true ? "Enable" : "Disable";
            if (this.chkFIPS.IsChecked == true)
            {
                MessageBox.Show("Some application functionality may not work after FIPS enabled.", "FIPS Settings", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Enters edit mode by copying the label's value into the text box and swapping EDIT for
        /// UPDATE.
        /// </summary>
        private void btnSetSessionTimeout_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.txtWebConfigSessionTimeout.Visibility = Visibility.Visible;
                this.lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
                txtWebConfigSessionTimeout.Text = lblWebSite_SessionTimeOut.Content.ToString();
                txtWebConfigSessionTimeout.IsEnabled = true;
                // The starting value is remembered so the update can tell whether anything
                // changed.
                PrvTimeOutVal = this.txtWebConfigSessionTimeout.Text;
                btnSetSessionTimeout_Update.Visibility = Visibility.Visible;
                btnSetSessionTimeout.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString() ?? "", "General Settings-Web Site Seesion Timeout");
                MessageBox.Show("Error:" + ex.ToString(), "General Settings-Web Site Seesion Timeout", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets the value attribute of the first element whose key attribute matches, then saves
        /// the file. The search covers child elements under any descendant named childElements
        /// within a root named parentElements.
        /// </summary>
        private void ChangeXMLNodeValue(string FilePath, string parentElements, string childElements, string key, string value)
        {
            XDocument doc = XDocument.Load(FilePath);
            var xmlAppSettings = doc.Elements(parentElements);
            // An element without a key attribute throws here.
            var targetAppSetting = xmlAppSettings.Descendants(childElements).Elements().Where(appNode => appNode.Attribute("key").Value == key);
            var targetApp = targetAppSetting.FirstOrDefault();
            // If nothing matched, FirstOrDefault returns null and this line throws.
            targetApp.Attribute("value").SetValue(value);
            doc.Save(FilePath);
        }

        /// <summary>
        /// Runs aspnet_regiis with -pef to encrypt the named section of the web.config in the given
        /// physical folder, using the given provider. Callers pass the path and section already
        /// quoted.
        /// </summary>
        private void EncryptWebConfig(string WebPathDestination,string section, string DataProvider)
        {
            var encryptionNetInstallationDirectory = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\";
            var registerCommand = "aspnet_regiis.exe";
            String Arug;
            Arug = "-pef " + section + " " + WebPathDestination + " -prov " + DataProvider;

            ProcessStartInfo proc = new ProcessStartInfo(encryptionNetInstallationDirectory + registerCommand);
            proc.Arguments = Arug;
            proc.UseShellExecute = false;
            proc.CreateNoWindow = true;
            // Process.Start returns without waiting for the tool to finish.
            Process.Start(proc);
        }
        /// <summary>
        /// Runs aspnet_regiis with -pdf to decrypt the section in place and waits for the tool to
        /// exit, so the file can be read right after.
        /// </summary>
        private void DecryptWebConfig(string WebPathDestination,string section)
        {

            var encryptionNetInstallationDirectory = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\";
            var registerCommand = "aspnet_regiis.exe";
            String Arug;
            Arug = "-pdf " + section + " " + WebPathDestination;

            ProcessStartInfo proc = new ProcessStartInfo(encryptionNetInstallationDirectory + registerCommand);
            proc.Arguments = Arug;
            proc.UseShellExecute = false;
            proc.CreateNoWindow = true;
            Process.Start(proc).WaitForExit();

        }
        /// <summary>
        /// Leaves edit mode without saving. The text box keeps its text, but the next EDIT
        /// overwrites it from the label.
        /// </summary>
        private void btnSessionEditCancel_Click_1(object sender, RoutedEventArgs e)
        {
            txtWebConfigSessionTimeout.IsEnabled = false;

            this.btnSetSessionTimeout.Content = "EDIT";
            this.txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
            this.lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
            this.btnSetSessionTimeout_Update.Visibility = Visibility.Hidden;
            this.btnSetSessionTimeout.Visibility = Visibility.Visible;
            txtWebConfigSessionTimeout.IsEnabled = false;
        }
        /// <summary>
        /// Holds the text box value from when EDIT was pressed.
        /// </summary>
        public string PrvTimeOutVal { get; set; }

        private void btnSetSessionTimeout_Update_Click_1(object sender, RoutedEventArgs e)
        {
            // Set once the section is decrypted, so that the catch below encrypts it again.
            string decryptedPath = null;
            try
            {
                // An empty box counts as unchanged, so no empty timeout is written.
                if (PrvTimeOutVal == this.txtWebConfigSessionTimeout.Text || string.IsNullOrEmpty(this.txtWebConfigSessionTimeout.Text))
                {
                    MessageBox.Show("You have not changed Session Time Out Value..", "General Settings-Web Site Seesion Timeout", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                MessageBoxResult result = MessageBox.Show("While Update Web config session timeout value web site will restart,Are you sure to process the same.", "General Settings-Web Site Seesion Timeout", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                // Answering No returns before the file is decrypted, so the file is not touched.
                if (result == MessageBoxResult.No)
                {
                    return;
                }
                string DataProvider = "\"DataProtectionConfigurationProvider\"";
                var servicePath = ConfigurationManager.AppSettings["ServicePath"].ToString();
                var siteName = ConfigurationManager.AppSettings["SitePath"].ToString();
                // The quoted folder path is built by two replacements. With root C:\App and
                // SitePath "Web\", the first gives "C:\App\Site" and the second gives
                // "C:\App\Web". The second replaces only the closing "\Site", so a root path
                // holding the word Site stays as it is.
                string WebPathDestination = "\"SitePath\\Site\"";
                WebPathDestination = WebPathDestination.Replace("SitePath", SoftwareRootPath);
                WebPathDestination = WebPathDestination.Replace("\\Site\"", "\\" + siteName.Replace("\\", "") + "\"");
                var section = "\"system.web/sessionState\"";

                // The section has to be decrypted first, or the timeout attribute would not be
                // readable.
                DecryptWebConfig(WebPathDestination, section);
                decryptedPath = WebPathDestination;

                // The SitePath setting must end in a backslash, since "web.config" is appended
                // directly. For example, "Web\" gives C:\App\Web\web.config.
                String FilePath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + ConfigurationManager.AppSettings["SitePath"].ToString() + "web.config";
                XDocument xdoc = XDocument.Load(FilePath);
                var xmlDocument = new XmlDocument();
                // The root is re-parsed into an XmlDocument so that the XPath query can be used.
                xmlDocument.LoadXml(xdoc.Root.ToString());
                var matchingNodes = xmlDocument.SelectNodes("//configuration/system.web/sessionState");

                foreach (var node in matchingNodes)
                {
                    XmlNode chkNode = (XmlNode)node;
                    // Only sessionState nodes whose markup contains "Connect Timeout" are changed.
                    // If none match, no message appears, but the section is still re-encrypted.
                    if (chkNode.OuterXml.Contains("Connect Timeout"))
                    {
                        // A node without a timeout attribute throws here. The outer catch then
                        // handles it and encrypts the section again.
                        var msgStr = "Web Site Session timeout has been updating from " + chkNode.Attributes.GetNamedItem("timeout").Value + " to " + this.txtWebConfigSessionTimeout.Text;
                        try
                        {
                            chkNode.Attributes.GetNamedItem("timeout").Value = this.txtWebConfigSessionTimeout.Text;
                            xmlDocument.Save(FilePath);
                            Common.Log.WriteLog(msgStr + ".Updated Successfully.", "General Settings-Web Site Seesion Timeout");
                            MessageBox.Show("Session timeout has been updated successfully.", "General Settings-Web Site Seesion Timeout", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            this.txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
                            this.lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
                            this.btnSetSessionTimeout_Update.Visibility = Visibility.Hidden;
                            this.btnSetSessionTimeout.Visibility = Visibility.Visible;
                            txtWebConfigSessionTimeout.IsEnabled = false;
                        }
                        catch (Exception exp)
                        {
                            Common.Log.WriteLog("Error Occure:" + msgStr + "." + exp.ToString(), "General Settings-Web Site Seesion Timeout");
                            MessageBox.Show("Error Occure:"+msgStr + "." + exp.Message, "General Settings-Web Site Seesion Timeout", MessageBoxButton.OK, MessageBoxImage.Error);
                        }                       
                    }
                }
                System.Threading.Thread.Sleep(1000);
                // Re-encrypts the sessionState section with the
                // DataProtectionConfigurationProvider.
                EncryptWebConfig(WebPathDestination, section, DataProvider);
            }
            catch (Exception ecp){
                if (decryptedPath != null)
                    EncryptWebConfig(decryptedPath, "\"system.web/sessionState\"", "\"DataProtectionConfigurationProvider\"");
                Common.Log.WriteLog("General Settings-Web Site Seesion Timeout"+ecp.ToString(), "General Settings-Web Site Seesion Timeout");
                MessageBox.Show("Error:" + ecp.ToString(), "General Settings-Web Site Seesion Timeout", MessageBoxButton.OK, MessageBoxImage.Error);
            
            }


        }

        /// <summary>
        /// Switches the host window to menu 23.
        /// </summary>
        private void btnEditWebSessionState_Click_1(object sender, RoutedEventArgs e)
        {

            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 23;
            f.SwitchMenu();
        }

        /// <summary>
        /// Switches the host window to menu 24.
        /// </summary>
        private void btnEditAgentUpgradeV_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 24;
            f.SwitchMenu();
        }
    }
}

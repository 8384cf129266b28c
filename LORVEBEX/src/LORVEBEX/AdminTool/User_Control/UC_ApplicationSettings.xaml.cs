/*
 * Lets an administrator view and change the hosted site's session timeout, and turn the elmah
 * errorLog and glimpse logging entries of the site's web.config on or off. The constructor derives
 * the site folder from the running assembly's location and the SitePath app setting.
 * LoadWebConfigInfo then fills the label and checkboxes from the global configuration table and
 * keeps the loaded flags in two properties. Edit, Cancel and Update swap a read-only label for a
 * digits-only text box. Update decrypts the sessionState section with aspnet_regiis, rewrites its
 * timeout, stores it in the table and encrypts it again. Save compares the checkboxes with the
 * kept flags and edits only what changed.
 */
using DataAccessLayer;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Common;
using Microsoft.Web.Administration;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_ApplicationSettings.xaml
    /// </summary>
    public partial class UC_ApplicationSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by the constructor to the software root joined with the SitePath app setting.
        /// </summary>
        public string SitePath = "";
        public string ServicePath = "";
        /// <summary>
        /// Parent of the folder that holds the running assembly; the sessionState path in the
        /// Update handler is built from it.
        /// </summary>
        private string SoftwareRootPath;
        /// <summary>
        /// Timeout captured when Edit is clicked; Update compares the text box against it to detect
        /// an unchanged value.
        /// </summary>
        public string PrvTimeOutVal { get; set; }
        public UC_ApplicationSettings()
        {
            InitializeComponent();
            // GetDirectoryName is applied twice: once to drop the file name and once to climb one
            // folder. For example, C:\Tool\bin\Admin.exe gives C:\Tool.
            SoftwareRootPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // A missing SitePath setting makes ToString throw here, so the control is not created.
            // The later web.config paths append the file name straight after this setting, so it
            // needs a trailing backslash: Web\ gives C:\Tool\Web\web.config.
            SitePath = SoftwareRootPath + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();

            // The screen is filled before the audit entry is written, so an audit failure cannot
            // leave it empty.
            LoadWebConfigInfo();

            //Audit Logging
            try
            {
                // A failed audit insert is only written to the local log and does not stop
                // construction.
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings", SetupTool.AppSettings.LoginUserId, "Application Settings");
            }
            catch (Exception ex)
            { Common.Log.WriteLog(ex.ToString(), "Application Settings"); }

            lblLogSettings_msg.Content = "";
            }

        /// <summary>
        /// Reads the shown values from the global configuration table, where parameter_value is
        /// looked up by parameter_name. It does not read them from web.config itself.
        /// </summary>
        private void LoadWebConfigInfo()
            {
            // Starts in read mode: the timeout is shown in the label and the text box stays hidden
            // until Edit is clicked.
            txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
            lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
            // AddHttpModules later reads this label back as the IIS site name, so it must hold the
            // site's name as IIS knows it.
            lblWebSite.Content = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
            lblWebSite_SessionTimeOut.Content = Convert.ToString(CommAccess.GetGlobal_Configuration_Details("WEB_APP_SESSION_TIME_OUT", "parameter_value", "parameter_name"));
            // A flag counts as on only when the stored value is exactly "1"; any other value
            // leaves it off.
            chkLogSettings_ElmahIsChecked = Convert.ToString(CommAccess.GetGlobal_Configuration_Details("WEB_APP_LOG_SETTING_ELMAH", "parameter_value", "parameter_name")) == "1" ? true : false;
            chkLogSettings_GlimpseIsChecked = Convert.ToString(CommAccess.GetGlobal_Configuration_Details("WEB_APP_LOG_SETTING_GLIMPSE", "parameter_value", "parameter_name")) == "1" ? true : false;
            // The kept flags and the checkboxes start equal. The Save handler treats any later
            // difference between them as a change to apply.
            chkLogSettings_Elmah.IsChecked = chkLogSettings_ElmahIsChecked;
            chkLogSettings_Glimpse.IsChecked = chkLogSettings_GlimpseIsChecked;
            }

        /// <summary>
        /// Enters edit mode. It seeds the text box from the label, records that value in
        /// PrvTimeOutVal for the unchanged check, and swaps the Edit button for Update.
        /// </summary>
        private void btnSetSessionTimeout_Click_1(object sender, RoutedEventArgs e)
            {
            try
                {
                txtWebConfigSessionTimeout.Visibility = Visibility.Visible;
                lblWebSite_SessionTimeOut.Visibility = Visibility.Hidden;
                txtWebConfigSessionTimeout.Text = lblWebSite_SessionTimeOut.Content.ToString();
                txtWebConfigSessionTimeout.IsEnabled = true;
                PrvTimeOutVal = txtWebConfigSessionTimeout.Text;
                btnSetSessionTimeout_Update.Visibility = Visibility.Visible;
                btnSetSessionTimeout.Visibility = Visibility.Hidden;

                //Audit Logging
                try
                    {
                    // Audit failures here are ignored so that they cannot block editing.
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings", SetupTool.AppSettings.LoginUserId, "Application Settings Edit.");
                    }
                catch { }

                }
            catch (Exception ex)
                {
                Log.WriteLog(ex.ToString() ?? "", "Application Settings-Web Site Session Timeout");
                System.Windows.MessageBox.Show("Error:" + ex.ToString(), "Application Settings-Web Site Session Timeout", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

        /// <summary>
        /// Change value of XML node
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="parentElements"></param>
        /// <param name="childElements"></param>
        private void ChangeXMLNodeValue(string FilePath, string parentElements, string childElements, string key, string value)
            {
            // Searches the direct children of every childElements descendant under a root named
            // parentElements for the first one whose key attribute equals key, then sets its value
            // attribute. If nothing matches, node is null and SetValue throws before Save, so the
            // file is left as it was. A child without a key attribute also throws while searching.
            XDocument xDoc = XDocument.Load(FilePath);
            IEnumerable<XElement> roots = xDoc.Elements(parentElements);

            IEnumerable<XElement> matches = roots.Descendants(childElements)
            .Elements().Where(appNode => appNode.Attribute("key").Value == key);

            XElement node = matches.FirstOrDefault();
            node.Attribute("value").SetValue(value);
            xDoc.Save(FilePath);
            }

        //Encryption Process
        private void EncryptWebConfig(string WebPathDestination, string section, string DataProvider)
            {
            // Starts aspnet_regiis with -pef, which encrypts the named section of the web.config
            // in the given physical folder with the given provider. Callers pass the section,
            // folder and provider already wrapped in quotes, because all three are joined into one
            // argument string. Process.Start returns as soon as the tool is launched, without
            // waiting for it to finish.
            ProcessStartInfo psi = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe")
                {
                Arguments = "-pef " + section + " " + WebPathDestination + " -prov " + DataProvider,
                UseShellExecute = false,
                CreateNoWindow = true
                };
            Process.Start(psi);
            }

        //Descryption Process
        private void DecryptWebConfig(string WebPathDestination, string section)
            {
            // Same pattern with -pdf, which decrypts the named section in place. No provider is
            // passed, and the call waits for the tool to exit, so the file can be read right after.
            ProcessStartInfo psi = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe")
                {
                Arguments = "-pdf " + section + " " + WebPathDestination,
                UseShellExecute = false,
                CreateNoWindow = true
                };
            Process.Start(psi).WaitForExit();
            }
        /// <summary>
        /// Returns to read mode without saving. The label still holds the last saved value, and the
        /// next Edit copies it back into the box, so the typed text is dropped.
        /// </summary>
        private void btnSessionEditCancel_Click_1(object sender, RoutedEventArgs e)
            {
            txtWebConfigSessionTimeout.IsEnabled = false;
            txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
            lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
            btnSetSessionTimeout_Update.Visibility = Visibility.Hidden;
            btnSetSessionTimeout.Visibility = Visibility.Visible;
            txtWebConfigSessionTimeout.IsEnabled = false;

            //Audit Logging
            try
                {
                // Audit failures are ignored, as in the other button handlers.
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings", SetupTool.AppSettings.LoginUserId, "Application Settings Edit Canceled.");
                }
            catch { }
            }
        /// <summary>
        /// Filters each keystroke so the box holds only digits and stays at or below 240 minutes.
        /// Setting Handled to true rejects the typed text.
        /// </summary>
        private void NumberValidationTextBox_txtWebConfigSessionTimeout(object sender, TextCompositionEventArgs e)
            {
            Regex regex = new Regex("[^0-9]+");
            // The pattern matches any non-digit, so letters, signs and spaces fall to the final
            // rejection.
            if (!regex.IsMatch(e.Text))
                {
                // Whitespace-only or empty input is rejected as well.
                if (!string.IsNullOrEmpty(e.Text.Trim()))
                    {
                    // The candidate value is the current text with the new digit appended. For
                    // example, "24" plus "0" gives 240, which is accepted, while "24" plus "1"
                    // gives 241, which is rejected.
                    Int32 enteredValue = Convert.ToInt32(txtWebConfigSessionTimeout.Text + e.Text.Trim());
                    // With a selection the typed digit replaces selected text, so it is accepted
                    // without the range check.
                    if (((TextBox)sender).SelectedText.Length > 0)
                        {
                        e.Handled = false;
                        return;
                        }

                    if (enteredValue > 240)
                        {
                        e.Handled = true;
                        }
                    else
                        {
                        e.Handled = false;
                        }
                    return;
                    }
                e.Handled = true;
                return;
                }
            e.Handled = true;
            }

        /// <summary>
        /// Main Session Timeout updation funciton.This include encryption and descryption of web.config file.
        /// </summary>
        private void btnSetSessionTimeout_Update_Click_1(object sender, RoutedEventArgs e)
            {
            // Set once the section is decrypted, so that the catch below encrypts it again.
            string decryptedPath = null;
            try
                {

                // A value equal to the one captured at Edit stops here, and so does an empty box,
                // so no empty timeout is written.
                if (PrvTimeOutVal == txtWebConfigSessionTimeout.Text || string.IsNullOrEmpty(txtWebConfigSessionTimeout.Text))
                    {
                    System.Windows.MessageBox.Show("You have not changed Session Time Out Value.", "</> Session Timeout", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                    }

                // The Update handler asks before touching the file, because the change restarts
                // the website; answering No leaves everything as it was.
                MessageBoxResult result = System.Windows.MessageBox.Show("Updation of Web Config Session timeout value," +
                        "Website will restart.Are you sure you want to continue?", "Application Settings-Web Site Session Timeout", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                    { return; }

                // The provider name carries its own quotes, ready to be joined into the
                // aspnet_regiis argument string.
                string DataProvider = "\"DataProtectionConfigurationProvider\"";
                string ServicePath = System.Configuration.ConfigurationManager.AppSettings["ServicePath"].ToString();
                string SiteName = System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();
                // The placeholders are replaced in this order because "Site" is also part of
                // "SitePath", and only the closing "\Site" is replaced, so a root path holding
                // that word stays as it is. For example, root C:\Tool and setting Web\ give
                // "C:\Tool\Site" and then "C:\Tool\Web".
                string WebPathDestination = "\"SitePath\\Site\"";
                WebPathDestination = WebPathDestination.Replace("SitePath", SoftwareRootPath);
                WebPathDestination = WebPathDestination.Replace("\\Site\"", "\\" + SiteName.Replace("\\", "") + "\"");
                string section = "\"system.web/sessionState\"";
                // The section must be decrypted first, otherwise the sessionState element and its
                // attributes cannot be read.
                DecryptWebConfig(WebPathDestination, section);
                decryptedPath = WebPathDestination;

                // Same value as SitePath plus web.config, for example C:\Tool\Web\web.config.
                string FilePath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString() + "web.config";
                XDocument xDoc = XDocument.Load(FilePath);
                XmlDocument doc = new XmlDocument();
                // The root is reloaded into an XmlDocument so that the sessionState element can be
                // found by XPath. The later doc.Save writes from this document.
                doc.LoadXml(xDoc.Root.ToString());
                XmlNodeList sessionTimeouts = doc.SelectNodes("//configuration/system.web/sessionState");
                foreach (XmlNode sessionTimeout in sessionTimeouts)
                    {
                    // Only a sessionState element whose markup contains the text Connect Timeout
                    // is updated. If none matches, nothing is saved and no message appears, but
                    // the section is still encrypted again below.
                    if (sessionTimeout.OuterXml.Contains("Connect Timeout"))
                        {
                        // The message is built before the attribute is overwritten, so it records
                        // both the old and the new timeout.
                        string msg = "Web Site Session timeout has been updating from " + sessionTimeout.Attributes.GetNamedItem("timeout").Value + " to " + txtWebConfigSessionTimeout.Text;
                        try
                            {
                            sessionTimeout.Attributes.GetNamedItem("timeout").Value = txtWebConfigSessionTimeout.Text;
                            // The file is written before the table row. The label at the end shows
                            // the same text that went into both.
                            doc.Save(FilePath);
                            CommAccess.SetGlobal_Configuration_Details(txtWebConfigSessionTimeout.Text, "WEB_APP_SESSION_TIME_OUT");

                            //Audit Logging
                            try
                                {
                                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings", SetupTool.AppSettings.LoginUserId, "Session Timeout Updated to " + txtWebConfigSessionTimeout.Text + " minutes.");
                                }
                            catch { }

                            Log.WriteLog(msg + ".Updated Successfully.", "Application Settings-Web Site Session Timeout");
                            System.Windows.MessageBox.Show("Session timeout has been updated successfully.", "Application Settings-Web Site Session Timeout", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtWebConfigSessionTimeout.Visibility = Visibility.Hidden;
                            lblWebSite_SessionTimeOut.Visibility = Visibility.Visible;
                            btnSetSessionTimeout_Update.Visibility = Visibility.Hidden;
                            btnSetSessionTimeout.Visibility = Visibility.Visible;
                            txtWebConfigSessionTimeout.IsEnabled = false;
                            // The label takes the new value, so the next Edit starts from it.
                            lblWebSite_SessionTimeOut.Content = txtWebConfigSessionTimeout.Text;
                            }
                        catch (Exception ex)
                            {
                            // A failure inside the update is reported but not rethrown. The loop
                            // goes on and the section is still encrypted again below.
                            Log.WriteLog("Error Occure:" + msg + "." + ex.ToString(), "Application Settings-Web Site Session Timeout");
                            System.Windows.MessageBox.Show("Error Occure:" + msg + "." + ex.Message, "Application Settings-Web Site Session Timeout", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }
                // The pause lets the saved file settle before aspnet_regiis encrypts the section
                // again with DataProtectionConfigurationProvider.
                Thread.Sleep(1000);
                EncryptWebConfig(WebPathDestination, section, DataProvider);

                }
            catch (Exception ex)
                {
                // Any other failure, including a missing app setting or an unreadable file, is
                // logged and shown to the user, after a decrypted section is encrypted again.
                if (decryptedPath != null)
                    EncryptWebConfig(decryptedPath, "\"system.web/sessionState\"", "\"DataProtectionConfigurationProvider\"");
                Log.WriteLog("Application Settings-Web Site Session Timeout" + ex.ToString(), "Application Settings-Web Site Session Timeout");
                System.Windows.MessageBox.Show("Error:" + ex.ToString(), "Application Settings-Web Site Session Timeout", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

        /// <summary>
        /// Flags as last loaded or saved; the Save handler compares the checkboxes against them and
        /// updates them after each change it writes.
        /// </summary>
        public bool chkLogSettings_ElmahIsChecked { get; set; }
        public bool chkLogSettings_GlimpseIsChecked { get; set; }
        private void btnSaveLogSettings_Click_1(object sender, RoutedEventArgs e)
            {
            try
                {
                bool isLogSettingsChanged_Elmah = false;
                bool isLogSettingsChanged_Glimpse = false;
                // IsChecked is nullable, so a checkbox in its indeterminate state also counts as
                // changed.
                if (chkLogSettings_ElmahIsChecked != chkLogSettings_Elmah.IsChecked || chkLogSettings_Elmah.IsChecked == null)
                    isLogSettingsChanged_Elmah = true;
                if (chkLogSettings_GlimpseIsChecked != chkLogSettings_Glimpse.IsChecked || chkLogSettings_Glimpse.IsChecked == null)
                    isLogSettingsChanged_Glimpse = true;

                // With nothing changed the handler stops before the restart prompt.
                if (!isLogSettingsChanged_Elmah && !isLogSettingsChanged_Glimpse)
                    {
                    System.Windows.MessageBox.Show("Atleast one changes required.", "</> Log Settings");
                    return;
                    }

                MessageBoxResult result = System.Windows.MessageBox.Show("Log Settings Updation will restart your Website.Are you sure you want to continue?", "Log Settings", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                    { return; }

                // Always true at this point, because the no-change case has already returned.
                if (isLogSettingsChanged_Elmah || isLogSettingsChanged_Glimpse)
                    {
                    string FilePath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString() + "web.config";
                    XDocument xDoc = XDocument.Load(FilePath);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xDoc.Root.ToString());

                    if (isLogSettingsChanged_Glimpse)
                        {
                        // For each glimpse element, unchecking removes its logging child, turns
                        // defaultRuntimePolicy Off and clears the table flag. Checking with no
                        // logging child sets the policy On and appends logging with level Trace; a
                        // glimpse element with no children is passed once as itself. A missing
                        // defaultRuntimePolicy attribute throws into the outer catch.
                        foreach (XmlNode glimpseNode in doc.SelectNodes("//configuration/glimpse"))
                            {
                            foreach (XmlNode child in glimpseNode.HasChildNodes ? glimpseNode.ChildNodes : glimpseNode.SelectNodes("."))
                                {
                                XmlNode loggingNode = glimpseNode.SelectSingleNode("logging");
                                if (loggingNode != null && chkLogSettings_Glimpse.IsChecked == false)
                                    {
                                    //remove glimpse log settings
                                    glimpseNode.Attributes.GetNamedItem("defaultRuntimePolicy").Value = "Off";
                                    child.ParentNode.RemoveChild(loggingNode);
                                    doc.Save(FilePath);
                                    // Updating the kept flag means a second Save with the same
                                    // checkbox state reports no change.
                                    chkLogSettings_GlimpseIsChecked = false;
                                    CommAccess.SetGlobal_Configuration_Details("0", "WEB_APP_LOG_SETTING_GLIMPSE");
                                    //Audit Logging
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings-Log Settings:Glimpse Removed", SetupTool.AppSettings.LoginUserId, "Application Settings-Log Settings:Glimpse Removed.");
                                    try
                                        { 
                                        // Glimpse.log is looked for in the site folder. Failing to
                                        // delete it, including when it is absent, is ignored.
                                        string glimpseLogPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString() + "Glimpse.log";
                                        File.Delete(glimpseLogPath);
                                        }
                                    catch { }
                                    continue;
                                    }
                                else if (loggingNode == null && chkLogSettings_Glimpse.IsChecked == true)
                                    {
                                    //Add glimpse log settings
                                    glimpseNode.Attributes.GetNamedItem("defaultRuntimePolicy").Value = "On";
                                    var Node = doc.CreateElement("logging");
                                    Node.SetAttribute("level", "Trace");
                                    glimpseNode.AppendChild(Node);
                                    doc.Save(FilePath);
                                    chkLogSettings_GlimpseIsChecked = true;
                                    CommAccess.SetGlobal_Configuration_Details("1", "WEB_APP_LOG_SETTING_GLIMPSE");
                                    //Audit Logging
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings-Log Settings:Glimpse Added", SetupTool.AppSettings.LoginUserId, "Application Settings-Log Settings:Glimpse Added.");
                                    }
                                }
                            }
                        }
                    // Glimpse is handled first. Both branches save the same XmlDocument, so the
                    // last save holds both changes.
                    if (isLogSettingsChanged_Elmah)
                        {
                        foreach (XmlNode elmahNode in doc.SelectNodes("//configuration/elmah"))
                            {
                            foreach (XmlNode child in elmahNode.HasChildNodes ? elmahNode.ChildNodes : elmahNode.SelectNodes("."))
                                {
                                // Unchecking removes the errorLog child and stores 0. Checking
                                // when no errorLog exists inserts one with an XML file log under
                                // ~/app_data/elmah and stores 1; an elmah element with no children
                                // is passed once as itself.
                                XmlNode errorLogNode = elmahNode.SelectSingleNode("errorLog");
                                if (errorLogNode != null && chkLogSettings_Elmah.IsChecked == false)
                                    {
                                    //remove elmah log settings
                                    child.ParentNode.RemoveChild(errorLogNode);
                                    doc.Save(FilePath);
                                    chkLogSettings_ElmahIsChecked = false;
                                    CommAccess.SetGlobal_Configuration_Details("0", "WEB_APP_LOG_SETTING_ELMAH");
                                    //Audit Logging
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings-Log Settings:Elmah Removed", SetupTool.AppSettings.LoginUserId, "Application Settings-Log Settings:Elmah Removed.");
                                    continue;
                                    }
                                else if (errorLogNode == null && chkLogSettings_Elmah.IsChecked == true)
                                    {
                                    //Add elmah log settings
                                    var Node = doc.CreateElement("errorLog");
                                    Node.SetAttribute("type", "Elmah.XmlFileErrorLog, Elmah");
                                    Node.SetAttribute("logPath", "~/app_data/elmah");
                                    // The new errorLog goes right after the security child. If
                                    // there is no security child the reference is null, and
                                    // InsertAfter then puts it first.
                                    elmahNode.InsertAfter(Node, elmahNode.SelectSingleNode("security"));
                                    doc.Save(FilePath);
                                    chkLogSettings_ElmahIsChecked = true;
                                    CommAccess.SetGlobal_Configuration_Details("1", "WEB_APP_LOG_SETTING_ELMAH");
                                    //Audit Logging
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings-Log Settings:Elmah Added", SetupTool.AppSettings.LoginUserId, "Application Settings-Log Settings:Elmah Added.");
                                    }
                                }
                            }
                        }

                    // Shown after both blocks even when no matching element was found, so it does
                    // not prove that the file changed.
                    System.Windows.MessageBox.Show("Saved Successfully.", "</> Log Settings");

                    }
                }
            catch (Exception ex)
                {
                // Errors in the Save handler are only written to the log; the user sees no message
                // box.
                Log.WriteLog("Application Settings-Log Settings" + ex.ToString(), "Application Settings-Log Settings");
                }
            }

        /// <summary>
        /// Adds an add element with the given name and type to the collection of the given
        /// configuration section. It works on the root web configuration of the IIS site named in
        /// lblWebSite, through ServerManager.
        /// </summary>
        private void AddHttpModules(string name, string type, string section)
            {
            try
                {


                using (ServerManager serverManager = new ServerManager())
                    {
                    var rootDirectory = serverManager.Sites[lblWebSite.Content.ToString().Trim()].Applications["/"].VirtualDirectories["/"];
                    // The site name is taken from the label filled by LoadWebConfigInfo, trimmed
                    // of surrounding spaces.
                    Configuration config = serverManager.GetWebConfiguration(lblWebSite.Content.ToString().Trim());
                    ConfigurationSection syswebserversection = config.GetSection(section);
                    ConfigurationElementCollection httpModulesCollection = syswebserversection.GetCollection();
                    ConfigurationElement addElement = httpModulesCollection.CreateElement("add");
                    addElement["name"] = name;
                    addElement["type"] = type;
                    httpModulesCollection.Add(addElement);
                    // Nothing reaches the server's configuration until CommitChanges runs. Any
                    // failure before this line leaves it unchanged.
                    serverManager.CommitChanges();

                    //Audit Logging
                    try
                        {
                        // The audit entry records the module's name and type; a failure to write
                        // it is ignored.
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Application Settings-Log Settings:httpModules added name=" + name + ",type=" + type, SetupTool.AppSettings.LoginUserId, "Application Settings-Log Settings:httpModules added.");
                        }
                    catch { }
                    }
                }
            catch (Exception ex)
                {
                // Failures, including an unknown site name or section, are logged and not shown to
                // the user.
                Log.WriteLog("Application Settings-Log Settings" + ex.ToString(), "Application Settings-Log Settings");
                }
            }

    }
}

/*
 * Switches the installation to a new SQL Server login from a WPF window. On load it reads the
 * current connection string, shows its server read-only and tests it. On Connect, ValidateInput
 * splices the typed login and password into the strConnection field and opens a test connection.
 * The click handler then stops the site and services, writes strConnection into the service
 * configs and both web.config files, clears cache folders, stores encrypted credentials in the
 * registry, restarts everything and relaunches the tool. Every step appends to one StringBuilder
 * that is logged at the end, and each UpdateProgress call blocks the handler behind a short modal
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using LORVEBEX.CommonLibrary;
using LORVEBEX.Application;
using System.Xml;
using System.DirectoryServices;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.Reflection;
using System.Threading;
using System.Windows.Media.Animation;
using System.Security.Principal;
namespace LORVEBEX.AdminTool
{
    /// <summary>
    /// Interaction logic for SqlTunner.xaml
    /// </summary>
    public partial class SqlTunner : Window
    {
        /// <summary>
        /// The progress dialog shown most recently; OnWorkerMethodStart replaces it on every call,
        /// and OnWorkerMethodComplete closes whichever instance this field holds at that moment.
        /// </summary>
        ShowProgress pbw = new ShowProgress();
        public string SitePath { get; set; }
        public string ServicePath { get; set; }
        /// <summary>
        /// Holds the installed connection string after loading, is rewritten by ValidateInput with
        /// the new login and password, and is then the value written into every config file, the
        /// session state and the database.
        /// </summary>
        public string strConnection { get; set; }
        /// <summary>
        /// Parent of the folder holding the running executable, e.g. an exe in D:\App\bin gives
        /// D:\App; child service configs are looked up in its bin folder and both web.config paths
        /// are built from it.
        /// </summary>
        private string SoftwareRootPath;
        /// <summary>
        /// Status text shared between UpdateProgress, which sets it, and the queued
        /// UpdateMyDelegateLabel callback, which reads it whenever that callback actually runs.
        /// </summary>
        public string Msg;
        public SqlTunner()
        {
            // The controls must exist before LoadServerDetail fills them; Closing is hooked
            // afterwards, so closing the window by any means goes through CloseApplication and
            // relaunches the tool.
            InitializeComponent();
            LoadServerDetail();
            Closing += OnWindowClosing;

            try
            {
                // Shows the product version of the running assembly; LoadFile on its own location
                // yields the same file, and any failure leaves the title set in the markup.
                Title = "SQL Tunner " + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.LoadFile(System.Reflection.Assembly.GetExecutingAssembly().Location).Location).ProductVersion.ToString();
            }
            catch
            {
            }
        }
        private void LoadServerDetail()
        {
            // This instance is only used to parse out the data source; the box is then disabled,
            // so only the login and password can be changed while the server stays the same.
            SqlConnection con = new SqlConnection(Common.SQLConnection.GetConnectionString());
            txtServerName.Text = con.DataSource;
            txtServerName.IsEnabled = false;
            BrushConverter bc = new BrushConverter();
            // Only a SqlException is caught, and it is taken to mean the stored credentials no
            // longer work; other exceptions from opening leave the constructor.
            try
            {
                strConnection = Common.SQLConnection.GetConnectionString();
                SqlConnection conn = new SqlConnection(strConnection);
                conn.Open();
                txtMsg.Text = "Database connection established successfully.";
                txtMsg.Foreground = (Brush)bc.ConvertFromString("Green");
                conn.Close();
            }
            catch (SqlException ex)
            {
                Common.Log.WriteLog(ex.ToString(), "SQL Tunner");
                txtMsg.Text = "Database username or password was changed.";
                txtMsg.Foreground = (Brush)bc.ConvertFromString("Red");
            }
            // Computed after the connection test, so it is set whether or not the stored
            // credentials still work.
            SoftwareRootPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            // SitePath is appended to the root as is, so the setting must carry its own trailing
            // separator; the click handler reads these settings again rather than using these
            // properties.
            SitePath = SoftwareRootPath + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();
            ServicePath = System.Configuration.ConfigurationManager.AppSettings["ServicePath"].ToString();
            try
            {
                // An audit logging failure is only written to the log, so a database problem does
                // not stop the window from opening.
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Database Connection Settings", 0, "Database Connection Settings Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database Connection Settings");
            }
        }
        /// <summary>
        /// After confirmation each step has its own try/catch that appends an error line and
        /// carries on, so one failed config file does not block the restart steps; only an
        /// exception outside those blocks, including the rethrow after the database update, reaches
        /// the final catch and skips the log write and relaunch.
        /// </summary>
        private async void btnServerLogin_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string Site = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                StringBuilder lines = new StringBuilder();
                lines.AppendLine("# Change Database Connection Path");
                lines.AppendLine("-----------------------------------------------");
                lines.AppendLine("");
                // By the time this returns true, strConnection already holds the new credentials
                // and has opened a connection, so nothing is stopped for a login the server
                // rejects.
                if (ValidateInput())
                {

                    MessageBoxResult Mr = MessageBox.Show("After completion of process,Application will restart as per new database connection and access rights.Do you want to continue?", "Database Setup confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (Mr == MessageBoxResult.Yes)
                    {
                        // Each UpdateProgress call shows a modal dialog and returns only once it
                        // is closed, so the handler moves forward one step at a time on the UI
                        // thread.
                        UpdateProgress("Initiating...", 1);
                        txtMsg.Text = "Connecting.";
                        // Both buttons are disabled and hidden so a second run or a cancel cannot
                        // start while the steps below are running.
                        btnServerLogin.IsEnabled = false;
                        btnServerCancel.IsEnabled = false;
                        btnServerCancel.Visibility = Visibility.Hidden;
                        btnServerLogin.Visibility = Visibility.Hidden;
                        MessageBoxResult Mr1 = MessageBox.Show("Do not close application or shut down the machine while the task being accomplished.", "Application Database", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        if (Mr1 == MessageBoxResult.OK)
                        {
                            string parentService = System.Configuration.ConfigurationManager.AppSettings["ParentWindowsServiceName"].ToString(); ;
                            lines.AppendLine("> Connection Established");
                            // The window grows to make room for the progress bar and status labels
                            // that UpdateProgress makes visible.
                            this.Height = 410;

                            // All change and restart steps sit in the branch taken when StopSite
                            // returns false; a true result goes to the branch that appends "# IIS
                            // not stopped successfully" and then straight to the log write and
                            // relaunch.
                            if (!Common.SiteConfig.StopSite(Site))
                            {

                                UpdateProgress("", 2);
                                lines.AppendLine("> IIS Stoped ");


                                // Config, cache and registry changes run only when the parent
                                // service reports as stopped; the restart section further down
                                // runs either way.
                                if (Common.SiteConfig.Exe_StopProcess(parentService))
                                {
                                    UpdateProgress("", 3);
                                    lines.AppendLine("> " + parentService + " Windows Service Stoped ");

                                    // A comma-separated list of service names without extension;
                                    // each maps to "<name>.exe.config" in the root's bin folder,
                                    // and the entry that maps to Distributer.exe.config is skipped
                                    // entirely.
                                    string[] ChildProcessNames = System.Configuration.ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString().Split(',');
                                    try
                                    {
                                        for (int i = 0; i < ChildProcessNames.Length; i++)
                                        {
                                            string strConfigPath = ChildProcessNames[i] + ".exe.config";
                                            try
                                            {
                                                // App exe connection change
                                                if (strConfigPath.Trim().ToUpper() != "Distributer.exe.config".ToUpper())
                                                {
                                                    // Each child service is stopped before its config
                                                    // file is opened by path; a missing SQLConnection
                                                    // key makes the settings indexer return null, so the
                                                    // assignment throws and the inner catch records it
                                                    // before the next name is tried.
                                                    Common.SiteConfig.Exe_StopProcess(ChildProcessNames[i]);
                                                    strConfigPath = SoftwareRootPath + "\\bin\\" + strConfigPath;
                                                    ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                                                    configFile.ExeConfigFilename = strConfigPath;
                                                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                                                    config.AppSettings.Settings["SQLConnection"].Value = strConnection;
                                                    config.Save();
                                                    lines.AppendLine("> " + ChildProcessNames[i] + " Windows Service app.config file connection ");
                                                    lines.AppendLine("   changed Successfully");
                                                    // Progress is 4 plus the index, so with three child
                                                    // services the bar shows 4, 5 and 6 before the jump
                                                    // to 12; a skipped name leaves a gap.
                                                    UpdateProgress("Changing connection " + strConfigPath, 4 + i);


                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                lines.AppendLine("###Error:" + strConfigPath + ":" + ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("App.exe Config connection change Error:" + ex.Message, "Database Setup", MessageBoxButton.OK, MessageBoxImage.Error);
                                        lines.AppendLine("###App.exe Config connection change Error: Change Service web.config connection " + ex.Message + ":");
                                    }

                                    UpdateProgress("", 12);
                                    //Service
                                    string WebPath = "", Websource = "", wsProvider = "\"DataProtectionConfigurationProvider\""
                                            , SectionPath = "\"appSettings\"", xmlElements = "configuration", childElements = "appSettings", key = "SQLConnection", value = strConnection;
                                    // Service appSettings use the key "SQLConnection"; the same
                                    // value strConnection is written to the site under a different
                                    // key further down.
                                    string _path = System.Configuration.ConfigurationManager.AppSettings["ServicePath"].ToString();
                                    string Site_path = System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();
                                    WebPath = "\"SitePath\\Service\"";
                                    Websource = SoftwareRootPath + "\\Service\\web.config";
                                    try
                                    {
                                        UpdateProgress(Site + " Web Service Config file alter in process...", 15);
                                        System.Threading.Thread.Sleep(3000);
                                        // Example: root D:\App and ServicePath Svc turn the
                                        // template into the quoted folder "D:\App\Svc" for
                                        // aspnet_regiis and the file D:\App\Svc\web.config for the
                                        // XML edit.
                                        WebPath = WebPath.Replace("SitePath", SoftwareRootPath);
                                        WebPath = WebPath.Replace("Service", _path);
                                        Websource = Websource.Replace("Service", _path);
                                        lines.AppendLine(Websource);
                                        UpdateProgress(Site + " Web Service Config file alter in process...", 17);
                                        System.Threading.Thread.Sleep(3000);
                                        // Turns the encrypted appSettings section of that folder's
                                        // web.config back into plain XML so ChangeXMLNodeValue can
                                        // find the entry by its key attribute.
                                        DecryptWebConfig(WebPath, SectionPath);
                                        UpdateProgress(Site + " Web Service Config file alter in process...", 20);
                                        // The decrypt has finished here: DecryptWebConfig waits
                                        // for aspnet_regiis to exit before the file is edited.
                                        System.Threading.Thread.Sleep(3000);
                                        ChangeXMLNodeValue(Websource, xmlElements, childElements, key, value);
                                        UpdateProgress(Site + " Web Service Config file alter in process...", 22);
                                        System.Threading.Thread.Sleep(3000);
                                        // Re-protects appSettings with the DPAPI-based
                                        // DataProtectionConfigurationProvider once the new value
                                        // is saved.
                                        EncryptWebConfig(WebPath, SectionPath, wsProvider);
                                        UpdateProgress(Site + " Web Service Config file alter in process...", 24);
                                        lines.AppendLine("> : Change Service web.config connection: " + Websource + ":");
                                        lines.AppendLine("   changed Successfully");
                                    }
                                    catch (Exception ex)
                                    {

                                        // A failure here is shown and logged, and the site
                                        // web.config is still attempted next.
                                        MessageBox.Show("Error: Change Service web.config connection,Due to some network issue process has been interupted.Please try again.", "Database Connection", MessageBoxButton.OK, MessageBoxImage.Error);
                                        lines.AppendLine("###Error: Change Service web.config connection " + Websource + ":");
                                        lines.AppendLine("  " + ex.Message);

                                    }

                                    //Site
                                    WebPath = "\"SitePath\\Site\"";
                                    Websource = SoftwareRootPath + "\\Site\\web.config";
                                    try
                                    {
                                        UpdateProgress(Site + " Web site Config file alter in process...", 25);
                                        // Example: root D:\App and SitePath "Web\" give the quoted
                                        // folder "D:\App\Web" and the file D:\App\Web\web.config;
                                        // "SitePath" is replaced before "Site" because it contains
                                        // that word, and backslashes are stripped from the setting
                                        // only for the folder argument.
                                        WebPath = WebPath.Replace("SitePath", SoftwareRootPath);
                                        WebPath = WebPath.Replace("\\Site\"", "\\" + Site_path.Replace("\\", "") + "\"");
                                        Websource = Websource.Replace("Site\\web.config", Site_path + "web.config");
                                        lines.AppendLine(Websource);
                                        UpdateProgress(Site + " Web site Config file alter in process...", 27);
                                        // Both appSettings and system.web/sessionState are
                                        // decrypted, each call waiting for its command to finish
                                        // before the file is read.
                                        LORVEBEX.CommonLibrary.CMD.DecryptWebConfig(WebPath, SectionPath);
                                        System.Threading.Thread.Sleep(3000);
                                        LORVEBEX.CommonLibrary.CMD.DecryptWebConfig(WebPath, "\"system.web/sessionState\"");
                                        System.Threading.Thread.Sleep(5000);
                                        // Site appSettings keep the connection under
                                        // "ConnectionString", while the value written is still
                                        // strConnection.
                                        key = "ConnectionString";
                                        UpdateProgress(Site + " Web site Config file alter in process...", 35);
                                        System.Threading.Thread.Sleep(3000);
                                        ChangeXMLNodeValue(Websource, xmlElements, childElements, key, value);
                                        // Rewrites sqlConnectionString on a SQLServer-mode
                                        // sessionState element, whose attributes are only readable
                                        // because that section was decrypted above.
                                        ChangeSessionStateConnection(Websource, ref lines);
                                        System.Threading.Thread.Sleep(3000);

                                        UpdateProgress(Site + " Web site Config file alter in process...", 40);
                                        System.Threading.Thread.Sleep(3000);
                                        // Each section is encrypted by its own aspnet_regiis run,
                                        // started two seconds apart.
                                        EncryptWebConfig(WebPath, SectionPath, wsProvider);
                                        System.Threading.Thread.Sleep(2000);
                                        EncryptWebConfig(WebPath, "\"system.web/sessionState\"", wsProvider);


                                        lines.AppendLine("> : Change Site web.config connection: " + Websource + ":");
                                        lines.AppendLine("   changed Successfully");

                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Error: Change Site web.config connection,Due to some network issue process has been interupted.Please try again.", "Database Connection", MessageBoxButton.OK, MessageBoxImage.Error);
                                        lines.AppendLine("###Error: Change Service web.config connection " + Websource + ":");
                                        lines.AppendLine("  " + ex.Message);
                                    }
                                    //Clear Cache Folder
                                    try
                                    {
                                        UpdateProgress("Clear Cache Folder in process...", 55);
                                        string rootFolder = SoftwareRootPath;
                                        string pattern = "*Cache*";//folder pattern
                                        // Only direct subfolders of the root whose names contain
                                        // "Cache" match, and only files directly inside them are
                                        // deleted; nested folders and the folders themselves
                                        // remain, and the success line is appended before any file
                                        // is removed.
                                        string[] subfolders = System.IO.Directory.GetDirectories(rootFolder, pattern);
                                        foreach (string folder in subfolders)
                                        {
                                            lines.AppendLine("> " + folder + " folder Cache Cleared successfully");
                                            string[] files = System.IO.Directory.GetFiles(folder);
                                            foreach (string file in files)
                                            {
                                                File.Delete(file);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        lines.AppendLine("###Cache Folder clear Error:" + ex.Message + ":");
                                        MessageBox.Show("Cache Folder clear Error:" + ex.Message, "Database Setup", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }

                                    //Change register key
                                    try
                                    {
                                        UpdateProgress("Change parent register Key Values in process...", 60);
                                        // The login and password are each stored twice, under the
                                        // SQL and WEBR value names, encrypted with Common.Crypto
                                        // using this pass phrase and a key size of 256.
                                        int keySize = 256;
                                        String passPhrase = "<PASS_PHRASE>";
                                        string RK = Common.ControlPanel.FusionParentRegKey();
                                        // The key is opened for writing; a missing key returns
                                        // null, which is reported rather than created, and the
                                        // using block releases the handle either way.
                                        using (RegistryKey keyUDM = Registry.LocalMachine.OpenSubKey(RK, true))
                                        {
                                            if (keyUDM != null)
                                            {
                                                UpdateProgress("Change parent register Key Values in process...", 62);
                                                keyUDM.SetValue("SQLADMINUSERNAME_PRO", Common.Crypto.Encrypt(txtLoginName.Text.Trim(), passPhrase, keySize), RegistryValueKind.String);
                                                lines.AppendLine(">  Register Key SQLADMINUSERNAME_PRO changed");
                                                keyUDM.SetValue("SQLADMINPASSWORD_PRO", Common.Crypto.Encrypt(txtPwd.Password, passPhrase, keySize), RegistryValueKind.String);
                                                lines.AppendLine(">  Register Key SQLADMINPASSWORD_PRO changed");
                                                keyUDM.SetValue("WEBRSQLADMINUSERNAME_PRO", Common.Crypto.Encrypt(txtLoginName.Text.Trim(), passPhrase, keySize), RegistryValueKind.String);
                                                lines.AppendLine(">  Register Key WEBRSQLADMINUSERNAME_PRO changed");
                                                keyUDM.SetValue("WEBRSQLADMINPASSWORD_PRO", Common.Crypto.Encrypt(txtPwd.Password, passPhrase, keySize), RegistryValueKind.String);
                                                lines.AppendLine(">  Register Key WEBRSQLADMINPASSWORD_PRO changed");
                                            }
                                            else
                                            {
                                                lines.AppendLine("##Register key not found:" + RK + " Here keyUDM is null");
                                                MessageBox.Show(RK + " Here keyUDM is null");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        lines.AppendLine("###Register Key change Error:" + ex.Message);
                                        MessageBox.Show("Register Key change Error:" + ex.Message, "Database Setup", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }

                                // Restart runs whether or not the parent service was stopped or
                                // the config steps succeeded, so the site is started again after
                                // any partial run.
                                UpdateProgress("Site restarting...", 88);
                                string stSite = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                                try
                                {
                                    if (Common.SiteConfig.StartSite(stSite))
                                    {
                                        lines.AppendLine("> IIS Has been restarted successfully");
                                    }
                                    else
                                    {
                                        lines.AppendLine(Site + " ###Error: IIS Has been not Started after stop for setup,Please contact with administator");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // If StartSite throws, Start_IISSite retries through
                                    // ServerManager; whatever it returns, the same warning is
                                    // shown and only the log tag differs.
                                    try
                                    {
                                        if (Start_IISSite(stSite))
                                        {
                                            Common.Log.WriteLog(ex.ToString(), "Database Connection Change-IIS Site Restart-1");
                                            MessageBox.Show(Site + " Error: IIS accessibility denied.Web Site not Started after stop,Please contact with administator.", "Application Database", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                        else
                                        {
                                            Common.Log.WriteLog(ex.ToString(), "Database Connection Change-IIS Site Restart-2");
                                            MessageBox.Show(Site + " Error: IIS accessibility denied.Web Site not Started after stop,Please contact with administator.", "Application Database", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                    catch
                                    {
                                        Common.Log.WriteLog(ex.ToString(), "Database Connection Change-IIS Site Restart-3");
                                        MessageBox.Show(Site + " Error: IIS accessibility denied.Web Site not Started after stop,Please contact with administator.", "Application Database", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }

                                }

                                System.Threading.Thread.Sleep(1000);
                                UpdateProgress("Servicess restarting...", 91);
                                // A failure to start the parent service only adds an error line;
                                // the run still continues to the database update.
                                if (Common.SiteConfig.Exe_StartProcess(parentService))
                                {
                                    UpdateProgress("Servicess restarting...", 93);
                                }
                                else
                                {
                                    lines.AppendLine("###Error: " + parentService + " Service Has been not Started after stop for setup,Please contact with administator");
                                }


                                UpdateProgress("", 94);
                                UpdateProgress("...", 95);
                                BrushConverter bc = new BrushConverter();
                                txtMsg.Text = "Database connection established successfully.";
                                txtMsg.Foreground = (Brush)bc.ConvertFromString("Green");
                                try
                                {
                                    UpdateProgress("Completed.", 100);
                                    // Buttons are restored here even though CloseApplication below
                                    // ends this process.
                                    btnServerLogin.IsEnabled = true;
                                    btnServerCancel.IsEnabled = true;
                                    btnServerCancel.Visibility = Visibility.Visible;
                                    btnServerLogin.Visibility = Visibility.Visible;

                                    DataAccessLayer.DBA objDB = new DataAccessLayer.DBA();
                                    // Stores strConnection in the database; an exception is added
                                    // to lines and rethrown to the outer catch, which skips the
                                    // final log write and relaunch.
                                    int Updated = objDB.Update_Web_Server_DB_Adress(strConnection);
                                    if (Updated == (-1))
                                    {
                                        lines.AppendLine("> Database Connection updated in Database successfully.");
                                    }
                                    else
                                    {
                                        lines.AppendLine("> Database Connection updated in Database successfully.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    lines.AppendLine("#Error:Connection update in database:" + ex.Message);
                                    throw;
                                }

                                try
                                {

                                    // An audit failure is ignored so the run still ends with the
                                    // log write and relaunch.
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Database Connection Settings", 0, "Database Connection Settings>>Changing Database Connection Process Completed");
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                lines.AppendLine("# IIS not stopped successfully");
                            }

                            // The collected step log is written once, covering every success and
                            // error line, before the confirmation and the relaunch through
                            // CloseApplication.
                            Common.Log.WriteLog(lines.ToString(), "Database Connection Change");
                            MessageBox.Show("Completed.", "Sql Tunner", MessageBoxButton.OK, MessageBoxImage.Information);
                            this.Height = 325;
                            CloseApplication();
                        }
                        else
                        {
                            // Cancelling the second warning restores the buttons and hides the
                            // progress shown by the first UpdateProgress call; no service, file or
                            // registry value has been touched yet.
                            btnServerLogin.IsEnabled = true;
                            btnServerCancel.IsEnabled = true;
                            btnServerCancel.Visibility = Visibility.Visible;
                            btnServerLogin.Visibility = Visibility.Visible;
                            this.Height = 352;
                            HideProgress();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text and logs it; the window stays open in whatever
                // state the steps left it.
                MessageBox.Show(ex.ToString());
                Common.Log.WriteLog(ex.ToString(), "Database Connection Change-Error");
            }

        }
        private void CloseApplication()
        {
            try
            {
                Common.Log.WriteLog("Restart application:" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ServerConfigurationManager.exe", "Restart application");
                // Starts a new ServerConfigurationManager.exe from the same folder and then kills
                // this process, so nothing after this call runs; if starting fails, Kill is
                // skipped, the error is logged and this process keeps running.
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ServerConfigurationManager.exe");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.Message, "Log-out application");
            }
        }
        private delegate void UpdateMyDelegatedelegate(int i);
        /// <summary>
        /// Recreated on every UpdateProgress call and passed to BeginInvoke with the progress value
        /// as its argument.
        /// </summary>
        UpdateMyDelegatedelegate UpdateMyDelegate;

        /// <summary>
        /// Runs on the dispatcher, sets the percentage text and bar value, and copies Msg as it
        /// stands when this callback runs, not when it was queued.
        /// </summary>
        void UpdateMyDelegateLabel(int i)
        {
            lblss.Content = i.ToString() + "%";
            PbStatus.Value = i;
            PbStatus.Visibility = Visibility.Visible;
            lblsts.Content = Msg;
        }
        /// <summary>
        /// Msg is set before the dialog and the label update is queued after it; the handler then
        /// sleeps without pumping, so the callback runs inside the next dialog or after the handler
        /// returns, by which time Msg may already hold the next step's text. An empty message
        /// becomes "Please Wait...".
        /// </summary>
        private void UpdateProgress(string message, int progress)
        {
            Msg = (String.IsNullOrEmpty(message) ? "Please Wait..." : message);
            OnWorkerMethodStart(progress);

            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateMyDelegate, progress);
        }
        void OnWorkerMethodStart(int val)
        {
            // The worker thread is started before the dialog is created; its completion event is
            // what closes the dialog and lets this method return.
            MyClass workerObject = new MyClass();
            workerObject.OnWorkerComplete += new MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);
            ThreadStart workerMethodThreadStart = new ThreadStart(workerObject.WorkerMethod);
            Thread workerThread = new Thread(workerMethodThreadStart);
            workerThread.Start();
            pbw = new ShowProgress();
            pbw.StatusShow(val.ToString());
            // The dialog is fully transparent, and AllowsTransparency has to be set before the
            // window is shown; ShowDialog keeps the dispatcher pumping but blocks this method
            // until the window is closed.
            pbw.Opacity = 0;
            pbw.AllowsTransparency = true;
            pbw.ShowDialog();


            // The status labels and bar become visible only after the dialog has closed.
            lblsts.Visibility = Visibility.Visible;
            lblss.Visibility = Visibility.Visible;
            PbStatus.Visibility = Visibility.Visible;
            Status.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The event may be raised off the UI thread, so the close is marshalled through the
        /// dialog's dispatcher; Invoke waits until it has run.
        /// </summary>
        void OnWorkerMethodComplete(String message)
        {
            pbw.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                pbw.Close();
            }));
        }
        /// <summary>
        /// Undoes the visibility set by OnWorkerMethodStart when the user backs out at the second
        /// warning.
        /// </summary>
        private void HideProgress()
        {
            lblsts.Visibility = Visibility.Hidden;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Looks for a site whose trimmed name matches case-insensitively and whose state is
        /// Stopped, Stopping or Unknown, marks it to start automatically, starts it and returns
        /// true; a running or unmatched site gives false, and any error is logged and also gives
        /// false.
        /// </summary>
        private bool Start_IISSite(string VMS_SITE)
        {
            try
            {
                using (ServerManager serverMgr = new ServerManager())
                {
                    SiteCollection sites = serverMgr.Sites;
                    if (sites != null)
                    {
                        foreach (Site site in sites)
                        {
                            //Start site

                            if ((site.State == Microsoft.Web.Administration.ObjectState.Stopped || site.State == Microsoft.Web.Administration.ObjectState.Unknown || site.State == Microsoft.Web.Administration.ObjectState.Stopping))
                            {
                                if (site.Name.Trim().ToUpper() == VMS_SITE.Trim().ToUpper())
                                {
                                    site.ServerAutoStart = true;
                                    site.Start();
                                    serverMgr.CommitChanges();
                                    return true;
                                }
                            }

                        }
                    }
                    serverMgr.CommitChanges();

                    return false;
                }

            }
            catch (Exception ex)
            {

                Common.Log.WriteLog(ex.ToString(), "Start IIS Site");
                return false;
            }
        }
        /// <summary>
        /// Builds the site folder and web.config path the same way as the click handler, decrypts
        /// only sessionState, rewrites the SQLServer-mode sqlConnectionString in the file at root
        /// plus SitePath plus "web.config", then re-encrypts; errors are appended and rethrown to
        /// the caller.
        /// </summary>
        private void ChangeWebConfigSessionState(ref StringBuilder str)
        {
            try
            {

                string Websource = "", wsProvider = "\"DataProtectionConfigurationProvider\""
                                            , xmlElements = "configuration";
                string sitePath = System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();
                string WebPath, SectionPath;

                WebPath = "\"SitePath\\Site\"";
                WebPath = WebPath.Replace("SitePath", SoftwareRootPath);
                WebPath = WebPath.Replace("\\Site\"", "\\" + sitePath.Replace("\\", "") + "\"");
                SectionPath = "\"system.web/sessionState\"";
                Websource = SoftwareRootPath + "\\Site\\web.config";
                Websource = Websource.Replace("Site\\web.config", sitePath + "web.config");
                UpdateProgress(" Web site Config Session State in process.Please wait for system respond.", 73);
                str.AppendLine(">Decrypting Session State Web Config... ");
                LORVEBEX.CommonLibrary.CMD.DecryptWebConfig(WebPath, SectionPath);

                // Together with the later pauses this waits 60 + 90 + 50 + 3 + 1 = 204 seconds in
                // total on the calling thread.
                System.Threading.Thread.Sleep(60000);
                UpdateProgress(" Web site Config Session State in process.Please wait for system respond", 78);
                System.Threading.Thread.Sleep(90000);
                UpdateProgress(" Web site Config Session State in process...", 80);


                XDocument xDoc = XDocument.Load(Websource);
                System.Threading.Thread.Sleep(50000);

                UpdateProgress(" Web site Config Session State in process...", 81);
                IEnumerable<XElement> appElements = xDoc.Elements(xmlElements);

                string root = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                // Example: root D:\App and SitePath "Web\" give D:\App\Web\web.config, the same
                // file as Websource above.
                string XMLFilePath = root + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString() + "web.config";

                XDocument xdocs = XDocument.Load(XMLFilePath);
                XmlDocument doc = new XmlDocument();
                // Going through Root.ToString drops the XML declaration, so the saved file starts
                // at the root element.
                doc.LoadXml(xdocs.Root.ToString());
                System.Threading.Thread.Sleep(3000);
                UpdateProgress(" Web site Config Session State in process...", 82);
                XmlNodeList xList;
                xList = doc.SelectNodes("//configuration/system.web/sessionState");
                foreach (var node in xList)
                {
                    // GetNamedItem returns null when mode is absent, so such an element throws and
                    // ends in the outer catch without re-encrypting.
                    if (((XmlElement)node).Attributes.GetNamedItem("mode").Value == "SQLServer")
                    {
                        ((XmlElement)node).Attributes.GetNamedItem("sqlConnectionString").Value = strConnection;
                        str.AppendLine(">Web Site Session State Connection string changing... ");
                        try
                        {
                            doc.Save(XMLFilePath);
                            str.AppendLine("     Changed successfully.");
                        }
                        catch (Exception ex)
                        {
                            str.AppendLine("     ###Error Occure:Web Site Session State Connection string changing." + ex.ToString());
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
                LORVEBEX.CommonLibrary.CMD.EncryptWebConfig(WebPath, SectionPath, wsProvider);
            }
            catch (Exception ex)
            {

                // The error line is appended before rethrowing so it reaches the log even though
                // the caller handles the exception.
                str.AppendLine("      ###Error Occure:Web Site Session State Connection string changing." + ex.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// Sets sqlConnectionString to strConnection on every sessionState element in SQLServer
        /// mode and saves after each match; any load or attribute error is appended and shown but
        /// not rethrown, so the caller still goes on to re-encrypt.
        /// </summary>
        private void ChangeSessionStateConnection(string xmlInput, ref StringBuilder str)
        {

            try
            {
                XDocument xDoc = XDocument.Load(xmlInput);
                XmlDocument doc = new XmlDocument();
                // Loading through XDocument and reparsing only the root drops the XML declaration
                // from the saved file.
                doc.LoadXml(xDoc.Root.ToString());
                System.Threading.Thread.Sleep(2000);
                UpdateProgress(" Web site Config Session State in process...", 37);
                XmlNodeList xList;
                xList = doc.SelectNodes("//configuration/system.web/sessionState");
                foreach (var node in xList)
                {
                    if (((XmlElement)node).Attributes.GetNamedItem("mode").Value == "SQLServer")
                    {
                        ((XmlElement)node).Attributes.GetNamedItem("sqlConnectionString").Value = strConnection;
                        str.AppendLine(">Web Site Session State Connection string changing... ");
                        try
                        {
                            doc.Save(xmlInput);
                            str.AppendLine("     Changed successfully.");
                        }
                        catch (Exception ex)
                        {
                            str.AppendLine("     ###Error Occure:Web Site Session State Connection string changing." + ex.ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                str.AppendLine("      ###Error Occure:Web Site Session State Connection string changing." + ex.ToString());
                MessageBox.Show("Error Occure:Web Site Session State Connection string changing.Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// Takes the root element only if it is named parentElements, collects every child of each
        /// childElements element beneath it and picks the first whose key attribute equals key
        /// exactly; e.g. ("configuration", "appSettings", "SQLConnection", cs) updates the add
        /// element with that key. A child without a key attribute throws in the filter.
        /// </summary>
        private void ChangeXMLNodeValue(string FilePath, string parentElements, string childElements, string key, string value)
        {
            //Load xml
            XDocument xDoc = XDocument.Load(FilePath);

            //Get configuration node
            IEnumerable<XElement> appElements = xDoc.Elements(parentElements);

            //Get all appSettings
            IEnumerable<XElement> appChildElements = appElements.Descendants(childElements).Elements();

            //Get node having key attribute = key
            IEnumerable<XElement> appNodes = from appNode in appChildElements
                                             where appNode.Attribute("key").Value == key
                                             select appNode;


            //Update values
            XElement availableNode = appNodes.FirstOrDefault();
            // With no matching key availableNode is null and this line throws, as does a match
            // without a value attribute; the exception reaches the caller's catch and the file is
            // not saved.
            availableNode.Attribute("value").SetValue(value);
            xDoc.Save(FilePath); //Save xml with changes
        }
        /// <summary>
        /// Runs aspnet_regiis -pef with the quoted section, quoted physical folder and provider in
        /// a hidden window; Process.Start returns at once and nothing about the tool's success
        /// comes back.
        /// </summary>
        private void EncryptWebConfig(string WebPathDestination, string section, string DataProvider)
        {
            ProcessStartInfo encrypt = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe");
            encrypt.Arguments = "-pef " + section + " " + WebPathDestination + " -prov " + DataProvider;
            encrypt.UseShellExecute = false;
            encrypt.CreateNoWindow = true;
            Process.Start(encrypt);
        }
        /// <summary>
        /// The -pdf run needs no provider, since the encrypted section records the provider that
        /// protected it; the call waits for the tool to exit, so the file can be edited right after.
        /// </summary>
        private void DecryptWebConfig(string WebPathDestination, string section)
        {
            ProcessStartInfo decrypt = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe");
            decrypt.Arguments = "-pdf " + section + " " + WebPathDestination;
            decrypt.UseShellExecute = false;
            decrypt.CreateNoWindow = true;
            Process.Start(decrypt).WaitForExit();
        }
        /// <summary>
        /// OpenExeConfiguration takes the executable path and opens its .config; appSettings is
        /// protected with the given provider and saved, and any exception is swallowed so the
        /// caller cannot tell whether it worked.
        /// </summary>
        private static void EncryptEXEConfigFiles(string pathName, string provider)
        {
            System.Configuration.Configuration exeConfiguration = null;

            try
            {
                // Takes the executable file name without the .config extension. 
                exeConfiguration = System.Configuration.ConfigurationManager.OpenExeConfiguration(pathName);
                if (exeConfiguration != null)
                {
                    System.Configuration.ConfigurationSection section = exeConfiguration.GetSection("appSettings");
                    if (section != null)
                    {
                        // Encrypt the section.
                        section.SectionInformation.ProtectSection(provider);
                    }
                    // Save the current configuration.
                    exeConfiguration.Save();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Replaces, in place, the first segment containing "PASSWORD" and then the first
        /// containing "USER ID", and adds a trailing semicolon; e.g. "Data Source=S;Initial
        /// Catalog=D;User ID=old;Password=x" with login new and password p becomes "Data
        /// Source=S;Initial Catalog=D;User ID=new;Password=p;". strConnection keeps the new value
        /// even if the test fails. A string without either segment cannot take the login and
        /// gives false.
        /// </summary>
        private bool ValidateInput()
        {
            try
            {
                string[] constrings = strConnection.Split(';');
                constrings[Array.FindIndex(constrings, row => (row.ToUpper().Contains("PASSWORD")))] = "Password=" + txtPwd.Password;
                constrings[Array.FindIndex(constrings, row => (row.ToUpper().Contains("USER ID")))] = "User ID=" + txtLoginName.Text;
                strConnection = string.Join(";", constrings) + ";";
                try
                {
                    SqlConnection cn = new SqlConnection();
                    cn.ConnectionString = strConnection;

                    if (cn.State == System.Data.ConnectionState.Open)
                    {
                        cn.Close();
                    }
                    // One open and close proves the server accepts the new login; on failure the
                    // message turns red, the error is logged and shown, and false stops the
                    // handler before anything is stopped.
                    cn.Open();
                    cn.Close();
                }
                catch (Exception ex)
                {
                    txtMsg.Text = "Can not connect to " + txtServerName.Text + ".Login failed for " + txtLoginName.Text;
                    BrushConverter bc = new BrushConverter();
                    txtMsg.Foreground = (Brush)bc.ConvertFromString("Red");
                    Common.Log.WriteLog(ex.ToString(), "Authenticate SQL User");
                    MessageBox.Show(ex.Message, "Database Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Database Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }
        #region Code
        private void btnServerCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Relaunches ServerConfigurationManager.exe from the same folder and kills this
            // process, like CloseApplication but without logging or catching a failed start.
            System.Diagnostics.Process.Start(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ServerConfigurationManager.exe");
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Any exception is ignored so a failed relaunch does not block closing.
                CloseApplication();
            }
            catch
            {
            }
        }
        private void Exit_Click_1(object sender, RoutedEventArgs e)
        {
            // Even after confirmation the tool is relaunched rather than simply exited, since
            // CloseApplication starts a new instance before killing this one.
            MessageBoxResult Mr = MessageBox.Show("Do you want to exit the application?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Mr == MessageBoxResult.Yes)
            {
                CloseApplication();
            }
        }
        #endregion
    }
}

/*
 * Turns SCEP enrollment on or off for the web server, driven by the checkbox, the form and two
 * buttons on this control. Turning it on copies the chosen CA certificate and key into a temporary
 * folder on the site's drive and runs OpenSSL to issue new server and identity certificates. It
 * backs up the live certificate files, asks the enterprise CA for a client-authentication
 * certificate through certreq, and saves the encrypted settings. A one-second timer enables
 * Register Certificate once the .cer appears. Registering copies the generated files into place,
 * rebinds IIS and exports the client certificate. Turning it off restores the backup and rebuilds
 * the certificates from the old CA.
 */
using Common;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using LORVEBEX.CommonLibrary;
using LORVEBEX.DataLibrary;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using SetupTool;
using Microsoft.Win32;
using System.Net.Sockets;

namespace LORVEBEX.Application.User_Control
{
    /// <summary>
    /// Interaction logic for UC_SCAPE.xaml
    /// </summary>
    public partial class UC_Scape : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Polls once a second for the client-auth .cer file. DispatcherTimer ticks run on the UI
        /// thread, so timer_Tick can change the button directly.
        /// </summary>
        DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// When this is not null, InstallCertificate adds this binding back to the site instead of
        /// importing the pfx and creating a new https binding.
        /// </summary>
        private static Binding httpsBinding = null;
        /// <summary>
        /// Signalled by GetHostEntryCallback. GenerateSCAPE_Files and Restore_Generate_Files reset
        /// it, start the DNS lookup and then block on WaitOne until the callback has stored the
        /// result.
        /// </summary>
        public static ManualResetEvent GetHostEntryFinished = new ManualResetEvent(false);

        /// <summary>
        /// True when the loaded record has IS_SCEP set, or after a successful enable run.
        /// txtChkActive_Click_1 reads it to keep Save disabled when the box is checked again for a
        /// setup that already exists.
        /// </summary>
        public static bool ScapeExists = false;
        /// <summary>
        /// Decrypted from the Cert_Password setting in the constructor. It is passed to OpenSSL as
        /// -passin/-passout, to the certutil export, and to the store registration that follows a
        /// restore.
        /// </summary>
        private string CertificatePwd = string.Empty;
        /// <summary>
        /// Replaced with a new dialog on every UpdateProgress call; OnWorkerMethodComplete closes
        /// whichever instance is current.
        /// </summary>
        ShowProgress pbw = new ShowProgress();
        /// <summary>
        /// Base file name, from the ClientAuthClient setting, shared by the .inf, .req, .cer and
        /// .pfx files of the client-auth request. Static, so every instance uses the last value
        /// loaded.
        /// </summary>
        public static string ClientAuthClientCer_Name = string.Empty;
        /// <summary>
        /// Milliseconds to wait after starting each OpenSSL step. ExecuteCommand does not wait for
        /// the process, so these pauses are all that separates one step from the next.
        /// </summary>
        private int CommandExecuteSleep;
        private int CommandExecute_SPC_Sleep;
        /// <summary>
        /// Site root folder. Later code appends paths such as HTMLVNC\websockify directly, so the
        /// SitePath setting must end with a backslash.
        /// </summary>
        public string SitePath;
        public static object sdr;
        private RoutedEventArgs evt;
        /// <summary>
        /// Collects a step-by-step trace. btnSave_Click_1 replaces it at the start of each save,
        /// and it is written to the log when a save succeeds or fails.
        /// </summary>
        StringBuilder strMsgLog = new StringBuilder();
        /// <summary>
        /// Text shown next to the progress bar. UpdateProgress sets it and UpdateMyDelegateLabel
        /// reads it later on the dispatcher.
        /// </summary>
        public string Msg = string.Empty;
        UpdateMyDelegatedelegate UpdateMyDelegate;
        private delegate void UpdateMyDelegatedelegate(int i);
        /// <summary>
        /// Confirmation text for Save. btnSave_Click_1 sets the default, and IsFormValidate
        /// replaces it with a disable warning when the checkbox is off.
        /// </summary>
        public string scepMsg = string.Empty;
        #region constructor

        /// <summary>
        /// Setting order matters: ClientAuthClientCer_Name and SitePath must be set before
        /// LoadScapeDetail, which builds the .cer path from both. The timer starts last, after the
        /// layout is fixed.
        /// </summary>
        public UC_Scape()
        {
            this.InitializeComponent();

            // A missing ClientAuthClient key makes ToString throw a NullReferenceException here,
            // outside any try, so construction fails.
            ClientAuthClientCer_Name = ConfigurationManager.AppSettings["ClientAuthClient"].ToString().Trim();

            // Takes the parent of the assembly's folder. Example: an assembly at C:\App\bin\x.dll
            // gives C:\App\bin, then C:\App, then C:\App\ plus the SitePath setting.
            SitePath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + ConfigurationManager.AppSettings["SitePath"].ToString();

            // Fills the form from the database and may set txtChkActive, so the label text below
            // is computed only after this call.
            LoadScapeDetail();

            txtChkActive.Content = ((bool)txtChkActive.IsChecked == true ? "On" : "Off");
            try
            {
                int keySize = 256;
                string Key = "<ENCRYPTION_KEY>";
                // Uses the same key and keySize as every Encrypt and Decrypt call in this class, so
                // stored values are only readable with this pair. If decryption throws, the nested
                // block never runs and both sleep values stay 0.
                CertificatePwd = Crypto.Decrypt(ConfigurationManager.AppSettings["Cert_Password"].ToString().Trim(), Key, keySize);

                try
                {

                    // A missing key (NullReferenceException on ToString) or a non-numeric value
                    // (FormatException) falls through to the catch, which sets both defaults.
                    CommandExecuteSleep = Convert.ToInt32(ConfigurationManager.AppSettings["CommandExecuteSleep"].ToString());
                    CommandExecute_SPC_Sleep = Convert.ToInt32(ConfigurationManager.AppSettings["CommandExecute_SPC_Sleep"].ToString());
                }
                catch
                {
                    // Fallback values: 2 s between normal OpenSSL steps and 6 s around the slower
                    // ones.
                    CommandExecuteSleep = 2000;
                    CommandExecute_SPC_Sleep = 6000;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Register Certificate sits at the bottom of the full form when SCEP is on and next to
            // btnSave_Copy in the compact layout when it is off. txtChkActive_Click_1 repeats this
            // placement.
            if ((bool)txtChkActive.IsChecked)
            {
                btnRegisterCertificate.Margin = new Thickness(136, 1016, 0, 0);
            }
            else
            {
                btnRegisterCertificate.Margin = new Thickness(136, 156, 0, 0);
            }
            // Starts the polling that enables Register Certificate once the .cer file exists.
            DispatcherTimerSample();
        }
        /// <summary>
        /// Sets a 1000 ms interval and subscribes timer_Tick. Every call adds another subscription
        /// to the same timer, and the constructor, LoadScapeDetail and btnSave_Click_1 each call
        /// it.
        /// </summary>
        public void DispatcherTimerSample()
        {
            this.InitializeComponent();

            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(timer_Tick);

            timer.Start();

        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                string MMCClientCer = "";
                // Example: SitePath D:\App\Site\ with name Client gives
                // D:\App\Site\HTMLVNC\websockify\CLIENT_AUTH_CERTIFICATE\Client.cer.
                // RegisterCertificate deletes that folder when it finishes, so the button then
                // stays off.
                MMCClientCer = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE\\" + ClientAuthClientCer_Name + ".cer";
                if (File.Exists(MMCClientCer))
                {
                    btnRegisterCertificate.IsEnabled = true;

                }
                else
                {
                    btnRegisterCertificate.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.Message, "SCEP-1");
                MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion
        #region Load SCEP detail
        /// <summary>
        /// Reads the saved SCEP settings and web server details into the form and sets Save and the
        /// layout from them. Every failure is logged and shown in a message box rather than thrown.
        /// </summary>
        private void LoadScapeDetail()
        {
            try
            {

                // Same existence check as timer_Tick, run once so the button state is right before
                // the first tick.
                if (File.Exists(SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE\\" + ClientAuthClientCer_Name + ".cer"))
                {
                    btnRegisterCertificate.IsEnabled = true;

                }
                else
                {
                    btnRegisterCertificate.IsEnabled = false;
                }

                // Resets the flag and hides the form first, so a missing or empty result leaves
                // the control in the off state.
                ScapeExists = false;
                SetControlIsEnabled(Visibility.Hidden);

                Scape obj = new Scape();
                // Table 0 holds the saved SCEP row and table 1 the web server details. Both are
                // indexed directly, so the result needs both tables.
                DataSet ds = obj.GetSCAPEDetail();

                if (ds == null)
                {
                    return;
                }
                if (ds.Tables.Count == 0)
                    return;
                // Table 1 is read before table 0 is checked, so the server address fills in even
                // when no SCEP record has been saved yet.
                if (ds.Tables[1].Rows.Count > 0)
                {
                    // This hidden label supplies the CN of the generated server certificate and
                    // one of the store entry names that RestoreFiles removes.
                    lblWebServerAddress.Content = ds.Tables[1].Rows[0]["WebServerAddress"].ToString();
                    lblIdentityCertFileName.Content = ds.Tables[1].Rows[0]["IdentityCertFileName"].ToString();

                    txtTrustHostName.Text = ds.Tables[1].Rows[0]["WebServerAddress"].ToString();
                }
                if (ds.Tables[0].Rows.Count == 0)
                    return;

                int keySize = 256;
                string Key = "<ENCRYPTION_KEY>";
                // Each text field is decrypted with the same key and keySize used when saving.
                // IS_SCEP is stored in plain form and parsed by Convert.ToBoolean, for example
                // "True".
                txtCertificateFingerPrint.Text = Crypto.Decrypt(ds.Tables[0].Rows[0]["CertificateFingerprint"].ToString(), Key, keySize);
                txtCertificateName.Text = Crypto.Decrypt(ds.Tables[0].Rows[0]["CertificateName"].ToString(), Key, keySize);
                txtDomainName.Text = Crypto.Decrypt(ds.Tables[0].Rows[0]["DomainName"].ToString(), Key, keySize);
                txtChkActive.IsChecked = Convert.ToBoolean(ds.Tables[0].Rows[0]["IS_SCEP"].ToString());
                txtChallURL.Text = Crypto.Decrypt(ds.Tables[0].Rows[0]["SCEP_Challenge_URL"].ToString(), Key, keySize);
                txtDllUrl.Text = Crypto.Decrypt(ds.Tables[0].Rows[0]["SCEP_DLL_URL"].ToString(), Key, keySize);

                ScapeExists = Convert.ToBoolean(ds.Tables[0].Rows[0]["IS_SCEP"].ToString());
                // The button was enabled above only if the .cer file exists. That means settings
                // were saved but RegisterCertificate has not yet completed, so the user is
                // prompted to finish.
                if (btnRegisterCertificate.IsEnabled == true)
                {
                    DispatcherTimerSample();
                    MessageBox.Show("Youe have submitted SCEP detail and process is pending for Client Auth Client Certificate registriation.Kindly Register Client Auth Client Certificate to make it complete SCEP process.", "SCEP", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    btnRegisterCertificate.Focus();
                }

                // Save stays disabled whenever a saved record exists. txtChkActive_Click_1
                // re-enables it when the user unchecks the box, or when no SCEP setup exists.
                btnSave.IsEnabled = false;

                SetControlIsEnabled((bool)txtChkActive.IsChecked ? Visibility.Visible : Visibility.Hidden);
                txtChkActive.Content = ((bool)txtChkActive.IsChecked == true ? "On" : "Off");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.Message, "SCEP");
                MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion
        #region control visibility
        /// <summary>
        /// Shows or hides the SCEP form rather than enabling it. The fingerprint box and both
        /// certificate password boxes are hidden in either state, and chkPwdSame is cleared on
        /// every call.
        /// </summary>
        private void SetControlIsEnabled(Visibility state)
        {
            txtCertificateFingerPrint.Visibility = Visibility.Hidden;
            txtDomainName.Visibility = state;
            txtChallURL.Visibility = state;
            txtDllUrl.Visibility = state;
            txtTrustHostName.Visibility = state;
            btnSelectFile.Visibility = state;
            txtUserName.Visibility = state;
            txtPwd.Visibility = state;

            txtPWDCert.Visibility = Visibility.Hidden;
            txtCertPWD.Visibility = Visibility.Hidden;
            txtClientAuthTemplate.Visibility = state;
            chkPwdSame.IsChecked = false;
            btnSelectCAKEYFile.Visibility = state;
            
            txtCertificateName.Visibility = state;
            txtSelCertificate.Visibility = state;
            txtKeyFile.Visibility = state;
            btnSave.Visibility = state;
            lblCAKey.Visibility = state;
            lblCertFile.Visibility = state;
            lblcertFileName.Visibility = state;
            lblChallengeURL.Visibility = state;
            lblDllUrl.Visibility = state;
            lblDMNName.Visibility = state;
            lblEntPwd.Visibility = state;
            lblEntUserName.Visibility = state;
            lblTempName.Visibility = state;
            lblTrHost.Visibility = state;

            // btnSave's visibility, just set from state, decides between the compact layout and
            // the full layout.
            if (btnSave.Visibility == Visibility.Hidden)
            {
                // Compact layout: the progress controls move up near the top and the grid shrinks
                // from 1057 to 200 so the hidden form takes no space.
                PbStatus.Margin = new Thickness(35, 110, 0, 0);
                Status.Margin = new Thickness(31, 86, 0, 0);
                lblsts.Margin = new Thickness(73, 86, 0, 0);
                lblss.Margin = new Thickness(182, 109, 0, 0);
                grdView.Height = 200;
                
                // btnSave_Copy shares btnSave_Click_1, so Save stays reachable when the form is
                // hidden, and unchecking the box can still submit a disable.
                btnSave_Copy.Visibility = Visibility.Visible;
            }
            else
            {
                PbStatus.Margin = new Thickness(35, 984, 0, 0);
                Status.Margin = new Thickness(31, 960, 0, 0);
                lblsts.Margin = new Thickness(73, 960, 0, 0);
                lblss.Margin = new Thickness(182, 983, 0, 0);
                grdView.Height = 1057;
                
                btnSave_Copy.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        /// <summary>
        /// Replaces the site's http and https bindings with one https binding on the port taken
        /// from the registry. The new binding uses certName imported into the local machine store.
        /// It then records the file name in the database and commits the IIS changes; exceptions
        /// are shown and logged, not thrown.
        /// </summary>
        public void InstallCertificate(string siteName, string certName, string strPassword)
        {
            try
            {
                UpdateProgress("SSL Certificate Binding...", 94);
                string configuredSite = ConfigurationManager.AppSettings["Site"].ToString();

                string LORVEBEXPort = "";

                // The key path comes from ControlPanel.FusionParentRegKey and is opened writable.
                // A missing key or value throws and reaches the outer catch.
                string ControlPanelRegKey = ControlPanel.FusionParentRegKey();

                using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(ControlPanelRegKey, true))
                {
                    string LORVEBEXUrl = parentKey.GetValue("VMSLINK_PRO").ToString();
                    string LORVEBEXHostPort = LORVEBEXUrl.Split('/')[2];
                    LORVEBEXPort = LORVEBEXHostPort.Split(':')[1];
                }
                // ServerManager changes the IIS configuration in memory only; nothing takes effect
                // until CommitChanges.
                ServerManager serverManager = new ServerManager();
                try
                {
                    Site defaultSite = serverManager.Sites[siteName];
                    if (defaultSite != null)
                    {

                        Binding binding = null;

                        try
                        {
                            // First throws InvalidOperationException when the site has no https
                            // binding. The empty catch treats that as nothing to remove.
                            binding = defaultSite.Bindings.First(b =>
                            {
                                return b.Protocol.Equals("https");
                            });

                            if (binding != null)
                            {
                                defaultSite.Bindings.Remove(binding);
                            }
                        }
                        catch { }
                        
                        // The http binding is removed as well, so after commit the site answers
                        // only on the new https binding.
                        try
                        {
                            binding = defaultSite.Bindings.First(b =>
                            {
                                return b.Protocol.Equals("http");
                            });

                            if (binding != null)
                            {
                                defaultSite.Bindings.Remove(binding);
                            }
                        }
                        catch { }

                        if (httpsBinding != null)
                        {
                            defaultSite.Bindings.Add(httpsBinding);
                        }

                        else
                        {


                            try
                            {
                                // OpenExistingOnly makes Open fail if the LocalMachine My store
                                // does not exist instead of creating it.
                                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                                // MachineKeySet and PersistKeySet keep the private key in the
                                // machine key store after this process ends, which IIS needs to
                                // serve the binding. Exportable allows later export.
                                X509Certificate2 cert = new X509Certificate2(certName, strPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                                store.Add(cert);

                                // Binding information is "IP:port:host". Example: "*:8443:" means
                                // all addresses, port 8443, no host header. The certificate hash
                                // and store name tie the binding to the certificate just added.
                                Binding newBinding = defaultSite.Bindings.Add("*:" + LORVEBEXPort + ":", cert.GetCertHash(), store.Name);
                                newBinding.Protocol = "https";


                                defaultSite.ApplicationDefaults.EnabledProtocols = "https";

                                store.Close();

                                string strConnectionString = "";
                                strConnectionString = SQLConnection.GetConnectionString();

                                // Only the file name is stored. Example:
                                // C:\x\websockify\server.pfx gives server.pfx.
                                string[] CertFileName = certName.Split('\\');

                                string CertNameFile = CertFileName[CertFileName.Length - 1];

                                // Three database updates record the pfx name, the key name (again
                                // the pfx name) and a secure-connection flag of "True".
                                DataAccessLayer.SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_VNC", CertNameFile, strConnectionString);
                                DataAccessLayer.SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_KEY_FOR_VNC", CertNameFile, strConnectionString);
                                DataAccessLayer.SSL.UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_IsSecureConnection", "True", strConnectionString);

                                strMsgLog.AppendLine("pfx file has been updated successfully under SCEP file generation.");
                            }
                            catch (Exception ex)
                            {
                                strMsgLog.AppendLine(ex.ToString());
                                MessageBox.Show(".pfx file binding SSL Error:" + ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            
                        }
                    }
                    try
                    {
                        // Writes all binding changes at once. Failures are only appended to
                        // strMsgLog, so the caller goes on as if binding succeeded.
                        serverManager.CommitChanges();
                    }
                    catch (Exception ex)
                    {
                        string ErrMsg = "Source: " + ex.Source.ToString() + Environment.NewLine + "Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace;

                        Exception inner = ex.InnerException;
                        while (inner != null)
                        {
                            ErrMsg += Environment.NewLine + "Inner Exception" + Environment.NewLine;
                            ErrMsg += "Source: " + inner.Source.ToString() + Environment.NewLine + "Message: " + inner.Message + Environment.NewLine + "StackTrace: " + inner.StackTrace;
                            inner = inner.InnerException;
                            strMsgLog.AppendLine(ErrMsg);
                        }

                    }
                }
                finally
                {
                    // ServerManager holds the configuration open, so it is disposed whether or not
                    // the commit worked.
                    if (serverManager != null)
                        serverManager.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(".pfx file binding SSL Error:" + ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                strMsgLog.AppendLine(".pfx file binding SSL Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Shows an invisible modal progress dialog until the worker thread raises
        /// OnWorkerComplete. This blocks the calling handler in a nested message loop, during which
        /// queued dispatcher work such as label updates can run.
        /// </summary>
        private void OnWorkerMethodStart(int val)
        {
            // Start the worker thread
            MyClass workerWrapper = new MyClass();
            workerWrapper.OnWorkerComplete += new
                 MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);

            ThreadStart worker = new ThreadStart(workerWrapper.WorkerMethod);
            System.Threading.Thread thrd = new Thread(worker);
            // The worker starts before ShowDialog, so its completion can close the dialog that is
            // about to block this thread.
            thrd.Start();
            AppSettings window = (AppSettings)Window.GetWindow(this);

            pbw = new ShowProgress();
            pbw.StatusShow(val.ToString());
            
            pbw.Owner = window;
            // Opacity 0 with AllowsTransparency keeps the dialog invisible. ShowDialog still makes
            // it modal, so the owner window takes no input while it is open.
            pbw.Opacity = 0;
            pbw.AllowsTransparency = true;
            // Start the 'message loop' to display the animation
            pbw.ShowDialog();
            // Runs only after the dialog has closed and shows the inline status label, percentage
            // and progress bar.
            lblsts.Visibility = Visibility.Visible;
            lblss.Visibility = Visibility.Visible;
            PbStatus.Visibility = Visibility.Visible;
            Status.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Queued by UpdateProgress through the dispatcher. Example: i = 45 shows "45%", sets the
        /// bar to 45 and shows the current Msg.
        /// </summary>
        private void UpdateMyDelegateLabel(int i)
        {
            lblss.Content = i.ToString()+"%";
            PbStatus.Value = i; // My Progress bar is progress1
            PbStatus.Visibility = Visibility.Visible; //Mark it as visible
            lblsts.Content = Msg; 
        }
        /// <summary>
        /// Raised on the worker thread, so Close is marshalled to the dialog's dispatcher. Closing
        /// ends the ShowDialog call in OnWorkerMethodStart.
        /// </summary>
        private void OnWorkerMethodComplete(string message)
        {
            pbw.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
           delegate()
           {
               pbw.Close();
           }));
        }



        /// <summary>
        /// Validates, asks for confirmation, then either generates certificates and requests the
        /// client-auth certificate, or restores the old files. It then saves the encrypted
        /// settings. On any exception the enterprise password box is cleared and the message is
        /// logged and shown.
        /// </summary>
        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSave.Focus();
                strMsgLog = new StringBuilder();
                // Default confirmation text. IsFormValidate overwrites it with the disable warning
                // when the checkbox is off, so it must be set before validation runs.
                scepMsg = "Are you sure to submit SCEP Data!";

                if (IsFormValidate())
                {
                    strMsgLog.AppendLine("Form Input Validated.");
                    MessageBoxResult MsgResult = MessageBox.Show(scepMsg, "SCEP", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (MsgResult == MessageBoxResult.Yes)
                    {

                        UpdateProgress("Initiating...", 1);

                        string MsgAlert = "Please wait while completion,Do not Close Application or Shut down your machine, It will take few Second's.";

                        MessageBox.Show(MsgAlert, "SCEP", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        int keySize = 256;
                        string Key = "<ENCRYPTION_KEY>";
                        // Every text value is encrypted with the key and keySize LoadScapeDetail
                        // uses to decrypt, so the two must stay in step.
                        string pwdenc = Crypto.Encrypt(txtPwd.Password.Trim(), Key, keySize);
                        ScapeBO objbo = new ScapeBO();
                        Scape obj = new Scape();
                        objbo.F_CertificateFingerprint = Crypto.Encrypt(txtCertificateFingerPrint.Text.Trim(), Key, keySize);
                        objbo.F_CertificateName = Crypto.Encrypt(txtCertificateName.Text.Trim(), Key, keySize);
                        objbo.F_DomainName = Crypto.Encrypt(txtDomainName.Text.Trim(), Key, keySize);
                        objbo.F_IS_SCEP = Convert.ToBoolean(txtChkActive.IsChecked);
                        objbo.F_SCEP_Challenge_URL = Crypto.Encrypt(txtChallURL.Text.Trim(), Key, keySize);
                        objbo.F_Password = pwdenc;
                        objbo.F_SCEP_DLL_URL = Crypto.Encrypt(txtDllUrl.Text.Trim(), Key, keySize);
                        objbo.F_UserName = Crypto.Encrypt(txtUserName.Text.Trim(), Key, keySize);
                        objbo.F_TrustedHostName = Crypto.Encrypt(txtTrustHostName.Text.Trim(), Key, keySize);
                        objbo.F_CreatedBy = SiteConfig.GetHOSTName();
                        objbo.F_Uid = 0;
                        objbo.F_CreatedIP = SiteConfig.GetLocalIPAddress();

                        // The certificate password is stored as read from configuration, still in
                        // its encrypted form, not as the decrypted CertificatePwd.
                        objbo.F_CertificatePassword = ConfigurationManager.AppSettings["Cert_Password"].ToString().Trim();

                        bool result;

                        if ((bool)txtChkActive.IsChecked)
                        {
                            UpdateProgress("", 20);

                            // Server and identity files must be generated before the client-auth
                            // request. Either failure returns before obj.Save, so nothing is
                            // written to the database.
                            if (!GenerateSCAPE_Files())
                            {
                                string msgerr = "SCEP Process unsuccessful.Please try after sometime.";
                                MessageBox.Show(msgerr, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                                Log.WriteLog("SCEP Process unsuccessful :" + strMsgLog, "SCEP");
                                HideProgress();
                                return;
                            }
                            if (!GenerateClientAuthCertificate())
                            {
                                string msgerr = "SCEP Process unsuccessful.Please try after sometime.";
                                MessageBox.Show(msgerr, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                                Log.WriteLog("SCEP Process unsuccessful :" + strMsgLog, "SCEP");
                                HideProgress();
                                return;
                            }
                            // Marks SCEP as set up and restarts polling so Register Certificate
                            // turns on once the CA's .cer appears.
                            ScapeExists = true;
                            DispatcherTimerSample();
                        }
                        else
                        {
                            btnSave.Focus();
                            // The disable path puts the backed-up certificate files back first;
                            // Restore_Generate_Files then rebuilds certificates from the old CA
                            // files in that backup.
                            RestoreFiles();
                            Restore_Generate_Files();

                        }
                        UpdateProgress("Processing...", 95);
                        // Runs for both branches, so a disable also saves a record with F_IS_SCEP
                        // false.
                        result = obj.Save(objbo);

                        if (result)
                        {
                            Log.WriteLog("SCEP Detail Inserted :" + strMsgLog, "SCEP");

                            // Clears the enterprise password and puts the configured certificate
                            // password into the hidden box.
                            txtPwd.Password = string.Empty;
                            txtPWDCert.Password = string.Empty;
                            txtCertPWD.Password = CertificatePwd;

                            // Blocks the UI thread for 10 s before the final progress step.
                            Thread.Sleep(10000);
                            UpdateProgress("Completed...", 100);

                            MessageBox.Show("SCEP detail has been saved and request has been initiated for 'Client Auth Client' certificate generation,Once get created 'Register Certificate' button will enabled.You have to click 'Register Certificate' button to complete SCEP process.", "SCEP", MessageBoxButton.OK, MessageBoxImage.Information);
                            HideProgress();

                        }
                        else
                        {
                            txtPwd.Password = string.Empty;
                            MessageBox.Show("Something goes wrong,SCEP Data not saved.Please contact with administrator.", "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                txtPwd.Password = string.Empty;
                Log.WriteLog(ex.Message, "SCEP");
                MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Hides the inline status label, percentage and progress bar that OnWorkerMethodStart
        /// shows.
        /// </summary>
        private void HideProgress()
        {
            lblsts.Visibility = Visibility.Hidden;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;
        }
        //here certificate generation request for client author authentication
        private bool GenerateClientAuthCertificate()
        {
            // Requests the client-auth certificate. It recreates the request folder, fills the
            // .inf template with the template name, then runs certreq -new and later certreq
            // -submit with the enterprise domain and credentials. It returns false only if the
            // template step or the request creation fails.
            try
            {

                string requestFolder = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE";

                MessageBox.Show("Generating Client Auth Client Certificate.It will take few second's and It will promt to select Domain while processing.So please don't move from PC.", "SCEP", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Deleting the folder first removes any earlier .cer, so the timer enables
                // Register Certificate only for a certificate from this run.
                if (Directory.Exists(requestFolder))
                    Directory.Delete(requestFolder, true);

                Thread.Sleep(1000);

                
                if (!Directory.Exists(requestFolder))
                    Directory.CreateDirectory(requestFolder);

                string newinffile = requestFolder + "\\" + ClientAuthClientCer_Name + ".inf";

                Thread.Sleep(2000);

                UpdateProgress("Generating Client Autheticate Certificate.", 93);
                strMsgLog.AppendLine("Generating Client Autheticate Certificate....");

                // The template path is the assembly folder joined with the setting, so the setting
                // must start with a separator, for example \Templates\auth.inf.
                string strContenxt = File.ReadAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + ConfigurationManager.AppSettings["Custome_AuthCert_inf_Template"].ToString());

                // Only the {Template_Name} placeholder is replaced; the rest of the template is
                // written out unchanged.
                strContenxt = strContenxt.Replace("{Template_Name}", txtClientAuthTemplate.Text.Trim());

                //copy to new path
                File.WriteAllText(newinffile, strContenxt);
                strMsgLog.AppendLine("INF file created....");
                //generate request.req
                string cmdreq = "certreq -v -new " + newinffile + " " + ClientAuthClientCer_Name + ".req";

                // Runs in the request folder, so the relative .req name lands next to the .inf.
                // The domain, user name and password go to CMD.ExecuteCommand, whose boolean
                // decides whether to continue.
                bool result = CMD.ExecuteCommand(cmdreq, requestFolder ?? "", txtDomainName.Text.Trim(), txtUserName.Text.Trim(), txtPwd.Password);



                if (result)
                {
                    strMsgLog.AppendLine("Request File created....");
                    strMsgLog.AppendLine("Client Certificate Authenticate request File Generated.");

                    // Waits 30 s after the request is created before submitting it.
                    Thread.Sleep(30000);

                    // Relative names, resolved in the request folder: the request to submit, the
                    // .cer output that timer_Tick watches for, and a .pfx name as a further output
                    // file.
                    string cmdreqcert = "certreq -v -submit " + ClientAuthClientCer_Name + ".req " + ClientAuthClientCer_Name + ".cer" + " "  + ClientAuthClientCer_Name + ".pfx";

                    result = CMD.ExecuteCommand(cmdreqcert, requestFolder ?? "", txtDomainName.Text.Trim(), txtUserName.Text.Trim(), txtPwd.Password);
                    // The submit result is only logged. The method returns true either way, and
                    // the .cer may appear later.
                    if (result)
                    {
                        strMsgLog.AppendLine("Request for Client Auth Client File creation submitted to CMD....");
                    }
                }
                else
                {
                    string msgerr = "Client Certificate Authenticate Not Generated.Please contact with administrator";
                    MessageBox.Show(msgerr, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                    strMsgLog.AppendLine("Client Certificate Authenticate Not Generated.");
                    return false;
                }

                // Reached only when the request was created.
                UpdateProgress("Processing...", 94);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SCEP-Generate Client Auth Client Certificate", MessageBoxButton.OK, MessageBoxImage.Hand);
                strMsgLog.AppendLine("###Error:Client Certificate Authenticate Not Generated." + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every configured certificate file back from OLD_CERTIFICATES into the live
        /// folder, removes the SCEP entries from the certificate stores and resets the client-auth
        /// flag in the database. Per-file errors are logged and skipped.
        /// </summary>
        private void RestoreFiles()
        {
            strMsgLog.AppendLine("SCEP Disable process started.");



            // Certificates is a comma-separated list without trimming. Example: "server.pfx,
            // server.key" gives " server.key" with a leading space as the second name.
            string[] Files = ConfigurationManager.AppSettings["Certificates"].ToString().Split(',');
            string backupPath = string.Empty;

            string sitePath = SitePath;



            // The first three characters give the drive root. Example: D:\App\Site\ gives D:\, so
            // the temporary folder is created at the drive's root.
            string drive = sitePath.Substring(0, 3);

            backupPath = drive + @"LORVEBEX\Templenovo";

            // Without a backup folder no files are restored, but the store removals and the
            // database reset below still run.
            if (Directory.Exists(sitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES"))
            {
                UpdateProgress(Msg, 67);
                for (int i = 0; i < Files.Length; i++)
                {

                    try
                    {
                        try
                        {
                            // The target is deleted first because File.Copy without overwrite
                            // throws when the target exists.
                            File.Delete(sitePath + @"HTMLVNC\websockify\" + Files[i]);
                        }
                        catch
                        {
                            //Something Error
                        }
                        File.Copy(sitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES" + "\\" + Files[i], sitePath + @"HTMLVNC\websockify\" + Files[i]);
                        strMsgLog.AppendLine("File has been rollbacked with previous Certificate file" + Files[i]);
                        // Progress runs from 67 upward, one step per file. Example: five files
                        // report 67 to 71.
                        UpdateProgress(Msg, 67 + i);
                    }

                    catch (Exception ex)
                    {
                        Log.WriteLog("Error: Moving file " + Files[i] + ex.ToString(), "SCEP");
                    }

                }
            }
            // Drops the last four characters to remove the extension. Example: ca.crt gives ca.
            // Text shorter than four characters throws ArgumentOutOfRangeException, which reaches
            // btnSave_Click_1's catch.
            string customfilename = txtCertificateName.Text.Substring(0, txtCertificateName.Text.Length - 4);
            // Removes store entries named by the first argument from the store named by the third,
            // covering the CA name, the web server address, identity and SSLClientAuthClient.
            MMC.MMC_RemoveCertificate(customfilename, "", "root");
            strMsgLog.AppendLine("Restore: MMC Registriation  Removal " + customfilename);
            MMC.MMC_RemoveCertificate(lblWebServerAddress.Content.ToString().Trim(), "", "root");
            strMsgLog.AppendLine("Restore: MMC Registriation  Removal " + lblWebServerAddress.Content.ToString().Trim());
            MMC.MMC_RemoveCertificate(lblWebServerAddress.Content.ToString().Trim(), "", "rootMy");
            strMsgLog.AppendLine("Restore: MMC Registriation Removal form Personal" + lblWebServerAddress.Content.ToString().Trim());
            MMC.MMC_RemoveCertificate("identity", "", "root");
            MMC.MMC_RemoveCertificate("SSLClientAuthClient", "", "my");
            strMsgLog.AppendLine("Restore: MMC Registriation Removal form Personal SSLClientAuthClient");

            ScapeBO objbo = new ScapeBO();
            Scape obj = new Scape();
            objbo.F_IS_SCEP = false;

            bool result;
            // Resets the client-auth flag. A failure is only logged, and the disable continues.
            result = obj.UpdateClient_Auth_Certificate(objbo);
            if (!result)
            {
                Log.WriteLog("Error: Updating Client_Auth_Cert_Register is disabled " , "SCEP");
            }

        }

        /// <summary>
        /// Sets the status text, blocks in the modal progress dialog until the worker finishes,
        /// then queues the label update. That update runs once the dispatcher gets control: inside
        /// the next UpdateProgress dialog loop or when the handler returns.
        /// </summary>
        private void UpdateProgress(string message, int progress)
        {
            Msg = message;
            OnWorkerMethodStart(progress);

            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateMyDelegate, progress);

        }

        /// <summary>
        /// Used only as a holder for an asynchronous DNS lookup; it does not call
        /// InitializeComponent, so none of the controls exist on such an instance.
        /// </summary>
        public UC_Scape(string host)
        {
            this.hostName = host;
        }

        string hostName;
        IPHostEntry resolvedIPs;
        public IPHostEntry IPs
        {
            get { return resolvedIPs; }
            set { resolvedIPs = value; }

        }
        public String host
        {
            get { return hostName; }
            set { hostName = value; }
        } //end property host

        //callback method for asynchronous resolution
        public static void GetHostEntryCallback(IAsyncResult ar)
        {
            // Runs on a thread-pool thread. It stores the lookup result on the holder instance
            // passed as state, then releases the thread waiting on GetHostEntryFinished.
            UC_Scape lkp = (UC_Scape)ar.AsyncState;
            lkp.IPs = Dns.EndGetHostEntry(ar);
            GetHostEntryFinished.Set();
        }//end GetHostEntryCallback

        /// <summary>
        /// Removes double quotes and the cmd.exe characters &amp; | &lt; &gt; ^ % before a value is
        /// put into a command line. Example: My"Host&amp;1 gives MyHost1; null gives an empty
        /// string.
        /// </summary>
        private static string SafeCmdValue(string value)
        {
            if (value == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if ("\"&|<>^%".IndexOf(c) < 0)
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds new server and identity certificates with OpenSSL in a temporary folder on the
        /// site's drive, signed by the CA certificate and key the user selected. It then moves the
        /// current live certificate files into OLD_CERTIFICATES. The generated files stay in the
        /// temporary folder until RegisterCertificate copies them into place.
        /// </summary>
        private bool GenerateSCAPE_Files()
        {
            string opensslPath = string.Empty;
            string backupPath = string.Empty;
            string iP = string.Empty;
            string sitePath = SitePath;

            // iP is always empty here, so the lookup always runs.
            if (string.IsNullOrEmpty(iP))
            {
                GetHostEntryFinished.Reset();
                string host = Dns.GetHostName();
                UC_Scape lk = new UC_Scape(host);
                Dns.BeginGetHostEntry(host, new AsyncCallback(GetHostEntryCallback), lk);
                GetHostEntryFinished.WaitOne();
                // Takes the second entry of the resolved address list, or an empty string when the
                // host has fewer than two addresses.
                iP = Convert.ToString(lk.IPs.AddressList.ElementAtOrDefault(1));
            }

            string drive = sitePath.Substring(0, 3);

            backupPath = drive + @"LORVEBEX\Templenovo";
            bool exists = System.IO.Directory.Exists(backupPath);

            // Any earlier temporary folder is removed so stale outputs cannot be picked up. The 1
            // s pause comes before the folder is created again.
            if (exists)
            {
                System.IO.Directory.Delete(backupPath, true);
            }

            Thread.Sleep(1000);
            System.IO.Directory.CreateDirectory(backupPath);

            string conffile = backupPath + @"\openssl.cnf";

            // Set on this process, so every cmd.exe and openssl.exe started afterwards inherits it
            // and reads the config copied into the temporary folder.
            System.Environment.SetEnvironmentVariable("OPENSSL_CONF", conffile);
            Msg = "Copying files..";
            UpdateProgress(Msg, 30);
            strMsgLog.AppendLine(Msg);
            opensslPath = backupPath + @"\openssl.exe";

            try
            {
                // File.Copy without overwrite is enough because the folder was just recreated
                // empty. Each copy failure shows its message and returns false before any OpenSSL
                // step runs.
                File.Copy(txtSelCertificate.Text, backupPath + @"\cacert.crt");
                strMsgLog.AppendLine("cacert.crt Copied");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }


            try
            {
                File.Copy(txtKeyFile.Text, backupPath + @"\cakey.key");
                strMsgLog.AppendLine(Msg + " cakey.key");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            try
            {
                File.Copy(SitePath + @"OpenSSLTools\libeay32.dll", backupPath + @"\libeay32.dll");
                strMsgLog.AppendLine("libeay32.dll Copied");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            try
            {
                File.Copy(SitePath + @"OpenSSLTools\newandroid.txt", backupPath + @"\newandroid.txt");
                strMsgLog.AppendLine("newandroid.txt Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\openssl.cnf", backupPath + @"\openssl.cnf");
                strMsgLog.AppendLine("openssl.cnf Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\openssl.exe", backupPath + @"\openssl.exe");
                strMsgLog.AppendLine("openssl.exe Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\server.cnf", backupPath + @"\server.cnf");
                strMsgLog.AppendLine("server.CNF Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\ssleay32.dll", backupPath + @"\ssleay32.dll");
                strMsgLog.AppendLine("ssleay32.DLL Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }

            try
            {
                // The existing server, identity and private keys are reused, so the new
                // certificates keep the site's current key pairs.
                File.Copy(SitePath + @"HTMLVNC\websockify\server.key", backupPath + @"\server.key");
                strMsgLog.AppendLine("server.key Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }

            try
            {
                File.Copy(SitePath + @"HTMLVNC\websockify\identity.key", backupPath + @"\identity.key");
                strMsgLog.AppendLine("identity.key Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }
            try
            {
                File.Copy(SitePath + @"HTMLVNC\websockify\private.key", backupPath + @"\private.key");
                strMsgLog.AppendLine("private.key Copied");
            }
            catch (System.Exception ex)
            {
                UpdateProgress("File copy error...", 40);
                MessageBox.Show(ex.Message);
                return false;
            }

            UpdateProgress("Processing...", 40);
            // Pause before the first OpenSSL step. Every step below is started without waiting, so
            // each relies on the sleep before the next step to have its input file ready.
            Thread.Sleep(CommandExecute_SPC_Sleep);
            Msg = "Generating server.csr file";
            UpdateProgress(Msg, 41);

            // Creates the server signing request from server.key. The CN is the web server address
            // with command characters stripped and wrapped in quotes.
            string cmdline = "req -subj /emailAddress=support@company.example/CN=\"" + SafeCmdValue(lblWebServerAddress.Content.ToString().Trim()) + "\"/OU=IT/O=\"LORVEBEX Software\"/L=Springfield/ST=State/C=IN -new -key server.key -out server.csr";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating server.crt file";
            strMsgLog.AppendLine("Generating server.crt file");
            UpdateProgress(Msg, 45);

            Thread.Sleep(CommandExecuteSleep);
            // Signs server.csr with the selected CA for 1024 days. -CAcreateserial creates the CA
            // serial file if it is missing, and the ssl_server section of server.cnf supplies the
            // extensions.
            cmdline = "x509 -req -days 1024 -in server.csr -CA cacert.crt -CAkey cakey.key -passin pass:" + CertificatePwd + " -CAcreateserial -out server.crt -extfile .\\server.cnf -extensions ssl_server";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);
            strMsgLog.AppendLine(Msg);


            Msg = "Generating identity.csr file";
            UpdateProgress(Msg, 50);
            strMsgLog.AppendLine(Msg);


            Thread.Sleep(CommandExecuteSleep);
            // Identity request with the fixed CN Identity, made from identity.key.
            cmdline = "req -subj /emailAddress=support@company.example/CN=Identity/OU=IT/O=\"LORVEBEX Software\"/L=Springfield/ST=State/C=IN -new -passin pass:" + CertificatePwd + " -key identity.key -out identity.csr";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating identity.crt file";
            UpdateProgress(Msg, 55);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);
            // Signs the identity request with the same CA and validity. No extension file is
            // passed, so only the defaults from openssl.cnf apply.
            cmdline = "x509 -req -days 1024 -in identity.csr -CA cacert.crt -CAkey cakey.key -passin pass:" + CertificatePwd + " -CAcreateserial -out identity.crt";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating identity.p12 file";
            UpdateProgress(Msg, 57);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);
            // Bundles the identity key, certificate and CA certificate into identity.p12,
            // protected with CertificatePwd.
            cmdline = "pkcs12 -export -passout pass:" + CertificatePwd + " -out identity.p12 -inkey identity.key -in identity.crt -certfile cacert.crt";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating server.pfx file";
            UpdateProgress(Msg, 59);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);
            // Bundles server.crt and server.key into server.pfx, which InstallCertificate later
            // binds to the sites.
            cmdline = "pkcs12 -passout pass:" + CertificatePwd + " -export -cacerts -in server.crt -out server.pfx -inkey server.key";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating server_der.der file";
            UpdateProgress(Msg, 62);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);
            // Writes the server certificate as DER, then converts that DER back to PEM, so the PEM
            // depends on this step finishing within the sleep.
            cmdline = "x509 -outform der -in server.crt -out server_der.der";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating server_pem.pem file";
            UpdateProgress(Msg, 64);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);
            cmdline = "x509 -in server_der.der -inform der -out server_pem.pem -outform PEM";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating cacert_der.der file";
            UpdateProgress(Msg, 65);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecute_SPC_Sleep);
            // The CA certificate gets the same DER then PEM pair, with the longer sleep between
            // steps.
            cmdline = "x509 -outform der -in cacert.crt -out cacert_der.der";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Msg = "Generating cacert_pem.pem file";
            UpdateProgress(Msg, 66);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecute_SPC_Sleep);
            cmdline = "x509 -in cacert_der.der -inform der -out cacert_pem.pem -outform PEM";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Thread.Sleep(CommandExecute_SPC_Sleep);

            string[] Files = ConfigurationManager.AppSettings["Certificates"].ToString().Split(',');

            // The backup is taken only when OLD_CERTIFICATES does not exist yet. Later runs keep
            // the first backup, so a disable always restores the files from before SCEP was first
            // enabled.
            if (!Directory.Exists(SitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES"))
            {
                System.IO.Directory.CreateDirectory(SitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES");
                UpdateProgress(Msg, 67);
                for (int i = 0; i < Files.Length; i++)
                {

                    try
                    {
                        // Move removes each live file. Until RegisterCertificate copies the
                        // generated files in, the live folder lacks the listed certificates.
                        File.Move(SitePath + @"HTMLVNC\websockify\" + Files[i], SitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES" + "\\" + Files[i]);
                        UpdateProgress(Msg, 67 + i);
                        strMsgLog.AppendLine("Moved file " + Files[i]);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error: Moving file " + Files[i] + ex.ToString(), "SCEP");
                        strMsgLog.AppendLine("Error: Moving file " + Files[i] + ex.ToString());
                    }

                }
            }

            // Returns true whenever the copies worked, because the OpenSSL steps' exit codes and
            // outputs are never checked.
            return true;
        }
        /// <summary>
        /// Disable counterpart of GenerateSCAPE_Files. It rebuilds the server and identity
        /// certificates from the backed-up CA files, copies them straight into the live folder,
        /// rebinds the sites, and registers the results in the trusted root store. Every copy error
        /// is swallowed.
        /// </summary>
        private void Restore_Generate_Files()
        {
            string opensslPath = string.Empty;
            string backupPath = string.Empty;
            string iP = string.Empty;
            string sitePath = SitePath;

            if (string.IsNullOrEmpty(iP))
            {
                GetHostEntryFinished.Reset();
                string host = Dns.GetHostName();
                UC_Scape lk = new UC_Scape(host);
                Dns.BeginGetHostEntry(host, new AsyncCallback(GetHostEntryCallback), lk);
                GetHostEntryFinished.WaitOne();
                iP = Convert.ToString(lk.IPs.AddressList.ElementAtOrDefault(1));
            }

            string drive = sitePath.Substring(0, 3);

            backupPath = drive + @"LORVEBEX\Templenovo";
            bool exists = System.IO.Directory.Exists(backupPath);

            if (exists)
            {
                System.IO.Directory.Delete(backupPath, true);
            }
            System.IO.Directory.CreateDirectory(backupPath);

            string conffile = backupPath + @"\openssl.cnf";

            System.Environment.SetEnvironmentVariable("OPENSSL_CONF", conffile);
            Msg = "copying files..";
            UpdateProgress(Msg, 30);
            strMsgLog.AppendLine(Msg);
            opensslPath = backupPath + @"\openssl.exe";

            try
            {
                // The CA certificate and key come from OLD_CERTIFICATES rather than from the
                // user's selection; if either is missing, the signing steps below have no CA
                // input.
                File.Copy(sitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES\cacert.crt", backupPath + @"\cacert.crt");
                strMsgLog.AppendLine("cacert.crt Copied");
            }
            catch
            {
            }


            try
            {
                File.Copy(sitePath + @"HTMLVNC\websockify\OLD_CERTIFICATES\cakey.key", backupPath + @"\cakey.key");
                strMsgLog.AppendLine(Msg + " cakey.key");
                strMsgLog.AppendLine("cakey.key Copied");
            }
            catch
            {
            }

            try
            {
                File.Copy(SitePath + @"OpenSSLTools\libeay32.dll", backupPath + @"\libeay32.dll");
                strMsgLog.AppendLine("libeay32.dll Copied");
            }
            catch
            {
            }

            try
            {
                File.Copy(SitePath + @"OpenSSLTools\newandroid.txt", backupPath + @"\newandroid.txt");
                strMsgLog.AppendLine("newandroid.txt Copied");
            }
            catch
            {
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\openssl.cnf", backupPath + @"\openssl.cnf");
                strMsgLog.AppendLine("openssl.cnf Copied");
            }
            catch
            {
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\openssl.exe", backupPath + @"\openssl.exe");
                strMsgLog.AppendLine("openssl.exe Copied");
            }
            catch
            {
            }
            try
            {
                File.Copy(SitePath + @"OpenSSLTools\server.cnf", backupPath + @"\server.cnf");
                strMsgLog.AppendLine("server.CNF Copied");
            }
            catch
            {

            }

            try
            {
                File.Copy(SitePath + @"OpenSSLTools\ssleay32.dll", backupPath + @"\ssleay32.dll");
                strMsgLog.AppendLine("ssleay32.DLL Copied");
            }
            catch
            {
            }


            // The key files are read from the live folder, which RestoreFiles has just refilled
            // from the backup.
            try
            {
                File.Copy(SitePath + @"HTMLVNC\websockify\server.key", backupPath + @"\server.key");
                strMsgLog.AppendLine("server.key Copied");
            }
            catch
            {
            }

            try
            {
                File.Copy(SitePath + @"HTMLVNC\websockify\identity.key", backupPath + @"\identity.key");
                strMsgLog.AppendLine("identity.key Copied");
            }
            catch
            {
            }

            try
            {
                File.Copy(SitePath + @"HTMLVNC\websockify\private.key", backupPath + @"\private.key");
                strMsgLog.AppendLine("private.key Copied");
            }
            catch
            {

            }

            Msg = "Generating server.csr file";

            // Msg is set twice, so the progress shows "copying files.." while the server request
            // is generated.
            Msg = "copying files..";
            UpdateProgress(Msg, 40);
            Thread.Sleep(CommandExecute_SPC_Sleep);

            string cmdline = "req -subj /emailAddress=support@company.example/CN=\"" + SafeCmdValue(lblWebServerAddress.Content.ToString().Trim()) + "\"/OU=IT/O=\"LORVEBEX Software\"/L=Springfield/ST=State/C=IN -new -key server.key -out server.csr";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);
            Msg = "Generating server.crt file";

            strMsgLog.AppendLine("Generating server.crt file");
            UpdateProgress(Msg, 45);
            cmdline = "x509 -req -days 1024 -in server.csr -CA cacert.crt -CAkey cakey.key -passin pass:" + CertificatePwd + " -CAcreateserial -out server.crt -extfile .\\server.cnf -extensions ssl_server";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);
            strMsgLog.AppendLine(Msg);

            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating identity.csr file";
            UpdateProgress(Msg, 50);
            strMsgLog.AppendLine(Msg);

            cmdline = "req -subj /emailAddress=support@company.example/CN=Identity/OU=IT/O=\"LORVEBEX Software\"/L=Springfield/ST=State/C=IN -new -passin pass:" + CertificatePwd + " -key identity.key -out identity.csr";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating identity.crt file";
            UpdateProgress(Msg, 55);
            strMsgLog.AppendLine(Msg);

            cmdline = "x509 -req -days 1024 -in identity.csr -CA cacert.crt -CAkey cakey.key -passin pass:" + CertificatePwd + " -CAcreateserial -out identity.crt";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating identity.p12 file";
            UpdateProgress(Msg, 57);
            strMsgLog.AppendLine(Msg);

            cmdline = "pkcs12 -export -passout pass:" + CertificatePwd + " -out identity.p12 -inkey identity.key -in identity.crt -certfile cacert.crt";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating server.pfx file";
            UpdateProgress(Msg, 59);
            strMsgLog.AppendLine(Msg);

            cmdline = "pkcs12 -passout pass:" + CertificatePwd + " -export -cacerts -in server.crt -out server.pfx -inkey server.key";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating server_der.der file";
            UpdateProgress(Msg, 62);
            strMsgLog.AppendLine(Msg);

            cmdline = "x509 -outform der -in server.crt -out server_der.der";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);

            Thread.Sleep(CommandExecuteSleep);

            Msg = "Generating server_pem.pem file";
            UpdateProgress(Msg, 64);
            strMsgLog.AppendLine(Msg);

            cmdline = "x509 -in server_der.der -inform der -out server_pem.pem -outform PEM";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecute_SPC_Sleep);

            Msg = "Generating cacert_der.der file";
            UpdateProgress(Msg, 65);
            strMsgLog.AppendLine(Msg);

            cmdline = "x509 -outform der -in cacert.crt -out cacert_der.der";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecute_SPC_Sleep);

            Msg = "Generating cacert_pem.pem file";
            UpdateProgress(Msg, 66);
            strMsgLog.AppendLine(Msg);

            cmdline = "x509 -in cacert_der.der -inform der -out cacert_pem.pem -outform PEM";
            ExecuteCommand(opensslPath + " " + cmdline, backupPath);


            Thread.Sleep(CommandExecuteSleep);
            string[] Files = ConfigurationManager.AppSettings["Certificates"].ToString().Split(',');
            Msg = "Copying generated Files...";
            // Each generated file replaces its live copy. A file that failed to generate throws on
            // copy, and that is logged while the loop moves on.
            for (int i = 0; i < Files.Length; i++)
            {
                try
                {
                    try
                    {
                        File.Delete(sitePath + @"HTMLVNC\websockify\" + Files[i]);
                        strMsgLog.AppendLine("Delete file " + Files[i]);
                    }
                    catch
                    {
                        //Something Error
                    }
                    File.Copy(backupPath + @"\" + Files[i], sitePath + @"HTMLVNC\websockify\" + Files[i]);
                    strMsgLog.AppendLine("Copied file " + Files[i]);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Error: Copying file " + Files[i] + "." + ex.ToString(), "SCEP");
                }
                UpdateProgress(Msg, 67 + i);
            }

            //Restore Site Installatin component
            var configuredSite = ConfigurationManager.AppSettings["Site"].ToString();

            // Binding and restarting happen only when StopSite returns false for the configured
            // Site value.
            if (!Common.SiteConfig.StopSite(configuredSite))
            {
                string pfxPath = "";
                string siteName = "";
                pfxPath = sitePath + @"HTMLVNC\websockify\server.pfx";
                if (File.Exists(pfxPath))
                {
                    var serverManager = new ServerManager();
                    // Goes through every IIS site and rebinds only those with one of the two names
                    // compared below.
                    foreach (var site in serverManager.Sites)
                    {
                        siteName = ConfigurationManager.AppSettings["Site"].ToString();
                        siteName = site.Name.ToString();

                        if (siteName == "FDM" || siteName == "LTM")
                        {
                            // Binds using the password literal given here rather than
                            // CertificatePwd.
                            InstallCertificate(siteName, pfxPath, "<PFX_PASSWORD>");
                            strMsgLog.AppendLine("Restore:Of pfx Certificate Installatiion Part done...");
                        }
                    }
                    try
                    {
                        // siteName holds the name of the last site the loop visited, so that site
                        // is the one started.
                        if (Common.SiteConfig.StartSite(siteName))
                        {
                            strMsgLog.AppendLine("Restore:Site started successfully...");
                        }
                    }
                    catch (Exception)
                    {
                        Common.Log.WriteLog(siteName + " Web Site Unbale start,Please contact with administrator .", "Change Certificate");
                        MessageBox.Show(siteName + " Web Site Unbale start,Please contact with administrator.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    strMsgLog.AppendLine("Restore:PFX Certificate file not found for bind site");
                    MessageBox.Show("Restore:Certificate Not Added to Site,Please co-ordinate with administrator", "SCEP", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }

            try
            {
                string currPath = SitePath;

                string localpath = currPath + @"HTMLVNC\websockify\identity.p12";
                // Registers the rebuilt identity bundle, server certificate and CA certificate
                // under root with CertificatePwd. Any failure skips the remaining registrations
                // silently.
                MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                strMsgLog.AppendLine("MMC Registration Trusted Root To identity.p12");
                localpath = currPath + @"HTMLVNC\websockify\server.crt";
                MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                strMsgLog.AppendLine("MMC Registration Trusted Root to server.crt");
                localpath = currPath + @"HTMLVNC\websockify\cacert.crt";
                MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                strMsgLog.AppendLine("MMC Registration Trusted Root to cacert.crt");
            }
            catch
            {
            }
            try
            {
                // Removes the temporary folder, including the copied CA key and OpenSSL tools.
                Directory.Delete(backupPath, true);
            }
            catch { }
        }

        /// <summary>
        /// Imports a certificate file into the LocalMachine Root store with the password from the
        /// hidden certificate password box. Errors are logged, not thrown, and the store stays open
        /// when the import fails.
        /// </summary>
        private void MMC_RegisterCertificate_Root(string file)
        {
            X509Store cstore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            try
            {
                cstore.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                X509Certificate2 cert = new X509Certificate2(file, txtCertPWD.Password.Trim(), X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                cstore.Add(cert);


                cstore.Close();
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Error: Register File Root file " + file + "." + ex.ToString(), "SCEP");
            }



        }
        /// <summary>
        /// Runs a command through cmd.exe in the given folder and returns as soon as it starts. It
        /// does not wait or read the redirected output, so callers must pause before using any
        /// result. Start failures are only logged.
        /// </summary>
        public static void ExecuteCommand(string command, string newdirectorypath)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.WorkingDirectory = newdirectorypath;
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // /c makes cmd.exe run the command and then exit.
                process.StartInfo.Arguments = "/c " + command;
                process.Start();
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "SCEP");
            }
        }

       
        /// <summary>
        /// When the checkbox is on, checks the inputs in order and stops at the first empty field.
        /// It then checks the credentials, the .inf template and the database connection. When the
        /// box is off it checks nothing and only switches the confirmation text. Any exception
        /// returns false.
        /// </summary>
        private bool IsFormValidate()
        {
            string strConnection = string.Empty;
            SqlConnection _conn = null;

            try
            {
                if ((bool)txtChkActive.IsChecked)
                {
                    if (string.IsNullOrEmpty(txtDllUrl.Text))
                    {
                        return ShowInformation("Please enter DLL URL.", txtDllUrl);
                    }
                    if (string.IsNullOrEmpty(txtChallURL.Text))
                    {
                        return ShowInformation("Please enter Challenge URL.", txtChallURL);
                    }
                    if (string.IsNullOrEmpty(txtTrustHostName.Text))
                    {
                        return ShowInformation("Please enter Trusted Host Name.", txtTrustHostName);
                    }
                    if (string.IsNullOrEmpty(txtDomainName.Text))
                    {
                        return ShowInformation("Please enter Domain Name.", txtDomainName);
                    }
                    if (string.IsNullOrEmpty(txtSelCertificate.Text))
                    {
                        return ShowInformation("Please select Certificate.", txtSelCertificate);
                    }
                    // The fingerprint is filled only by btnSelectFile_Click_1 when the chosen .crt
                    // loads; it is cleared at the start of each selection.
                    if (string.IsNullOrEmpty(txtCertificateFingerPrint.Text))
                    {
                        return ShowInformation("Please select Certificate which having Finger Print.", txtCertificateFingerPrint);
                    }
                    if (string.IsNullOrEmpty(txtKeyFile.Text))
                    {
                        return ShowInformation("Please select CAKEY file.", txtKeyFile);
                    }
                    if (string.IsNullOrEmpty(txtClientAuthTemplate.Text))
                    {
                        return ShowInformation("Please enter Template name for Client Authenticate Certificate.", txtClientAuthTemplate);
                    }
                    if (string.IsNullOrEmpty(txtUserName.Text))
                    {
                        return ShowInformation("Please enter user name.", txtUserName);
                    }
                    if (string.IsNullOrEmpty(txtPwd.Password))
                    {
                        txtPwd.Focus();
                        ShowInformation("Please enter Password.");
                        return false;
                    }
                    // txtCertPWD is never visible. Before the first save only chkPwdSame fills it,
                    // by copying the enterprise password.
                    if (string.IsNullOrEmpty(txtCertPWD.Password))
                    {
                        txtPwd.Focus();
                        ShowInformation("Please enter Certificate Password.");
                        return false;
                    }

                    //VALIDATION PWD,USERNAME
                    // Runs ipconfig with the domain and enterprise credentials; a false result
                    // from CMD.ExecuteCommand is reported as invalid credentials.
                    bool Validate = CMD.ExecuteCommand("ipconfig", @"c:\\", txtDomainName.Text.Trim(), txtUserName.Text.Trim(), txtPwd.Password);
                    if (!Validate)
                    {
                        MessageBox.Show("Invalid Domain Name or Enterprise Credentials.", "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                    // Same path construction as GenerateClientAuthCertificate, so a template that
                    // passes here is the file that method reads.
                    if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + ConfigurationManager.AppSettings["Custome_AuthCert_inf_Template"].ToString()))
                    {
                        MessageBox.Show(".inf Template file not available." + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + ConfigurationManager.AppSettings["Custome_AuthCert_inf_Template"].ToString(), "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    strConnection = SQLConnection.GetConnectionString();
                    _conn = new SqlConnection(strConnection);

                    // The connection object is created before the empty check, so the finally
                    // block disposes it on every path.
                    if (string.IsNullOrEmpty(strConnection))
                    {
                        MessageBox.Show("Database connection not found.", "Certificate Chnage", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    try
                    {
                        try
                        {
                            // Opens and closes the connection once to confirm the database can be
                            // reached; an open failure is shown and returns false.
                            if (_conn.State == ConnectionState.Closed)
                            {
                                _conn.Open();
                            }
                            else if (_conn.State == ConnectionState.Open)
                            {
                                _conn.Close();
                                _conn.Open();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Certificate Change", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return false;
                        }
                        if (_conn.State == ConnectionState.Open)
                        {
                            _conn.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Certificate Change", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                    finally
                    {
                        if (_conn != null)
                        {
                            _conn.Close();
                            _conn.Dispose();
                        }
                    }

                }
                else
                {
                    // Off branch: no checks. The warning text becomes the prompt btnSave_Click_1
                    // shows next.
                    txtChkActive.Focus();
                    scepMsg = "You have not selected Checkbox to Enable SCEP.If you 'Not Checked' to Enable SCEP it will Disabled SCEP.Are you sure to process the same.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns false so callers can return its result directly after the field gets focus.
        /// </summary>
        private bool ShowInformation(string Message, TextBox field)
        {
            MessageBox.Show(Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            field.Focus();
            return false;
        }
        private void ShowInformation(string Message)
        {
            MessageBox.Show(Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            // Assumes the hosting window is an AppSettings window; a different host makes the cast
            // throw.
            AppSettings window = (AppSettings)Window.GetWindow(this);
            window.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings window = (AppSettings)Window.GetWindow(this);
            window.SwitchPreviousMenu();
        }

        /// <summary>
        /// Copies the chosen .crt into the live folder, then reads its thumbprint into the hidden
        /// fingerprint box that validation requires. A load failure is shown and logged.
        /// </summary>
        private void btnSelectFile_Click_1(object sender, RoutedEventArgs e)
        {
            txtCertificateFingerPrint.Text = string.Empty;
            Stream stream = null;
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Title = "Open Text File";
            ofd.Filter = "crt files|*.crt";
            ofd.InitialDirectory = @"c:\";



            if (ofd.ShowDialog() == true)
            {
                try
                {
                    if ((stream = ofd.OpenFile()) != null)
                    {
                        using (stream)
                        {
                            // Multiselect is not set, so FileNames holds the single chosen file.
                            foreach (string fileName in ofd.FileNames)
                            {
                                string[] spilt = fileName.Split('\\');

                                txtCertificateName.Text = spilt[spilt.Length - 1];

                                txtSelCertificate.Text = fileName;
                                try
                                {
                                    // The old copy is deleted first because File.Copy does not
                                    // overwrite. Both errors are swallowed, so a failed copy
                                    // leaves any earlier file of the same name to be read below.
                                    File.Delete(SitePath + @"HTMLVNC\websockify\" + txtCertificateName.Text);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    File.Copy(txtSelCertificate.Text, SitePath + @"HTMLVNC\websockify\" + txtCertificateName.Text);
                                }
                                catch 
                                {
                                }


                                // Loads the copy in the live folder, not the original; a .crt has
                                // no private key, so an empty password is passed.
                                X509Certificate2 crt = new X509Certificate2(SitePath + @"HTMLVNC\websockify\" + txtCertificateName.Text, "", X509KeyStorageFlags.Exportable);
                                txtCertificateFingerPrint.Text = crt.Thumbprint;

                                if (string.IsNullOrEmpty(txtCertificateFingerPrint.Text))
                                {
                                    MessageBox.Show("Invalid crt file", "SCEP", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtSelCertificate.Text = string.Empty;
                                    txtCertificateName.Text = string.Empty;
                                    return;
                                }


                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Log.WriteLog(ex.Message, "SCEP");
                }

            }
        }

        /// <summary>
        /// Stores the chosen key path for GenerateSCAPE_Files and also copies the key into the live
        /// folder under its own name; copy errors are ignored.
        /// </summary>
        private void btnSelectCAKEYFile_Click_1(object sender, RoutedEventArgs e)
        {
            Stream stream = null;
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Title = "Open Text File";
            ofd.Filter = "key files|*.key";
            ofd.InitialDirectory = @"C:\";
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    if ((stream = ofd.OpenFile()) != null)
                    {
                        using (stream)
                        {
                            foreach (string fileName in ofd.FileNames)
                            {
                                string[] spilt = fileName.Split('\\');



                                txtKeyFile.Text = fileName;

                                try
                                {
                                    File.Copy(txtKeyFile.Text, SitePath + @"HTMLVNC\websockify\" + spilt[spilt.Length - 1]);
                                }
                                catch 
                                {
                                }


                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Log.WriteLog(ex.ToString(), "SCEP");
                }
            }
        }

        /// <summary>
        /// Updates the label and layout, then Save's state. Unchecking while Save is disabled
        /// enables it so SCEP can be turned off; otherwise Save is enabled only when no SCEP setup
        /// exists.
        /// </summary>
        private void txtChkActive_Click_1(object sender, RoutedEventArgs e)
        {
            txtChkActive.Content = ((bool)txtChkActive.IsChecked == true ? "On" : "Off");
            SetControlIsEnabled((bool)txtChkActive.IsChecked ? Visibility.Visible : Visibility.Hidden);
            if (!btnSave.IsEnabled && ((CheckBox)sender).IsChecked == false)
            {
                btnSave.IsEnabled = true;
            }
            else
            {
                btnSave.IsEnabled = !ScapeExists;
            }


            if ((bool)txtChkActive.IsChecked)
            {
                btnRegisterCertificate.Margin = new Thickness(136, 1016, 0, 0);
            }
            else
            {
                btnRegisterCertificate.Margin = new Thickness(136, 156, 0, 0);
            }

        }

        /// <summary>
        /// Checking copies the enterprise password into the hidden certificate password box and
        /// locks it. Unchecking only unlocks it and keeps the copied value.
        /// </summary>
        private void chkPwdSame_Click_1(object sender, RoutedEventArgs e)
        {
            if ((bool)chkPwdSame.IsChecked)
            {
                txtCertPWD.Password = txtPwd.Password;
                txtCertPWD.IsEnabled = false;
            }
            else
            {
                txtCertPWD.IsEnabled = true;
            }
        }
        private void btnRegisterCertificate_Click_1(object sender, RoutedEventArgs e)
        {
            RegisterCertificate();
        }
        /// <summary>
        /// Completes enabling. It copies the generated files from the temporary folder into the
        /// live folder and SCAPE_FILES, registers them, rebinds the sites, and imports the
        /// client-auth .cer. Then it repairs its key link, exports it as a pfx and sets the
        /// database flag. Exceptions are logged and shown.
        /// </summary>
        private void RegisterCertificate()
        {

            try
            {
                string sitePath;
                string backupPath;
                string MMCClientCer;
                string MMCClientCerdir;
                string[] Files = ConfigurationManager.AppSettings["Certificates"].ToString().Split(',');
                string drive = string.Empty;

                string tempFolder = string.Empty;

                sitePath = SitePath;
                backupPath = sitePath;



                MMCClientCer = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE\\" + ClientAuthClientCer_Name + ".cer";
                MMCClientCerdir = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE";


                drive = sitePath.Substring(0, 3);

                // The temporary folder GenerateSCAPE_Files left on the site's drive; it must still
                // exist, because it is the only source of the generated files.
                tempFolder = drive + @"LORVEBEX\Templenovo";

                UpdateProgress("Initiating...", 1);

                MessageBox.Show("Please wait while completion,Do not Close Application or Shut down your machine, It will take few Second's.", "SCEP- Certificate Register", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                
                Msg = "Copying generated Files...";
                UpdateProgress(Msg, 2);
                #region Copy New Certsc
                try
                {
                    // SCAPE_FILES is emptied and recreated so it holds only this run's files.
                    if (Directory.Exists(SitePath + @"HTMLVNC\websockify\SCAPE_FILES"))
                    {
                        Directory.Delete(SitePath + @"HTMLVNC\websockify\SCAPE_FILES", true);
                    }
                }
                catch { }

                try
                {
                    if (!Directory.Exists(SitePath + @"HTMLVNC\websockify\SCAPE_FILES"))
                    {
                        Directory.CreateDirectory(SitePath + @"HTMLVNC\websockify\SCAPE_FILES");
                    }
                }
                catch { }

                for (int i = 0; i < Files.Length; i++)
                {
                    try
                    {
                        try
                        {
                            File.Delete(SitePath + @"HTMLVNC\websockify\" + Files[i]);
                            strMsgLog.AppendLine("Delete file " + Files[i]);
                        }
                        catch
                        {
                            //Something Error
                        }
                        // Each listed file goes to the live folder and separately to SCAPE_FILES.
                        // A failure in one copy does not stop the other.
                        File.Copy(tempFolder + @"\" + Files[i], SitePath + @"HTMLVNC\websockify\" + Files[i]);
                        strMsgLog.AppendLine("Copied file " + Files[i]);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error: Copying file " + Files[i] + "." + ex.ToString(), "SCEP");
                    }

                    try
                    {
                        try
                        {
                            File.Delete(SitePath + @"HTMLVNC\websockify\SCAPE_FILES\" + Files[i]);
                        }
                        catch { }
                        File.Copy(tempFolder + @"\" + Files[i], SitePath + @"HTMLVNC\websockify\SCAPE_FILES\" + Files[i]);
                        strMsgLog.AppendLine("Copied file " + Files[i]);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error: Copying file " + Files[i] + "." + ex.ToString(), "SCEP");
                        strMsgLog.AppendLine("Error: Copying file " + Files[i] + "." + ex.ToString());
                    }
                    UpdateProgress(Msg, 3 + i);
                }
                #endregion

                UpdateProgress("MMC Registriation in process.", 20);
                try
                {
                    string currPath = SitePath;

                    string localpath = currPath + @"HTMLVNC\websockify\identity.p12";
                    // Registers the identity bundle, server certificate and CA certificate under
                    // root with CertificatePwd, which OpenSSL used for them; the first failure
                    // skips the rest.
                    MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                    strMsgLog.AppendLine("MMC Registration Trusted Root To identity.p12");
                    localpath = currPath + @"HTMLVNC\websockify\server.crt";
                    MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                    strMsgLog.AppendLine("MMC Registration Trusted Root to server.crt");
                    localpath = currPath + @"HTMLVNC\websockify\cacert.crt";
                    MMC.MMC_RegisterCertificate(localpath, CertificatePwd, "root");
                    strMsgLog.AppendLine("MMC Registration Trusted Root to cacert.crt");
                }
                catch
                {
                }
                try
                {
                    // The temporary folder is deleted here, so running registration again finds no
                    // source files and the copy loop only logs errors.
                    Directory.Delete(tempFolder, true);
                }
                catch { }
                #region Stop Site And Reinstall Certificate
                var configuredSite = ConfigurationManager.AppSettings["Site"].ToString();

                if (!Common.SiteConfig.StopSite(configuredSite))
                {
                    UpdateProgress("Certificate binding to Site.", 30);
                    string pfxPath = "";
                    string siteName = "";
                    sitePath = SitePath;
                    pfxPath = sitePath + @"HTMLVNC\websockify\server.pfx";
                    if (File.Exists(pfxPath))
                    {
                        var serverManager = new ServerManager();
                        foreach (var site in serverManager.Sites)
                        {
                            siteName = ConfigurationManager.AppSettings["Site"].ToString();
                            siteName = site.Name.ToString();

                            if (siteName == "FDM" || siteName == "LTM")
                            {
                                // Binds server.pfx with the CertificatePwd used when the pfx was
                                // exported.
                                InstallCertificate(siteName, pfxPath, CertificatePwd);
                                strMsgLog.AppendLine("Certificate Installatiion Part done...");
                            }
                        }
                        
                        // As in Restore_Generate_Files, the site started is the last one the loop
                        // visited.
                        if (Common.SiteConfig.StartSite(siteName))
                        {
                            strMsgLog.AppendLine("Site started successfully...");
                        }
                    }
                    else
                    {
                        // A missing server.pfx stops registration before the client-auth
                        // certificate is touched.
                        strMsgLog.AppendLine("PFX Certificate file not found for bind site");
                        UpdateProgress("Error...", 0);
                        MessageBox.Show("Certificate Not Added to Site,Please co-ordinate with administrator", "SCEP", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                }
                #endregion
                #region Update DB and install Register
                MMCClientCer = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE\\" + ClientAuthClientCer_Name + ".cer";
                MMCClientCerdir = SitePath + "HTMLVNC\\websockify\\CLIENT_AUTH_CERTIFICATE";
                UpdateProgress("Register certificate in process.", 50);
                if (File.Exists(MMCClientCer))
                {

                    // The .cer has no private key, so only its serial number is read; that serial
                    // identifies the certificate for certutil.
                    X509Certificate2 crt = new X509Certificate2(MMCClientCer, "", X509KeyStorageFlags.Exportable);
                    string serialNumber = crt.SerialNumber;


                    // Registers the .cer in the store named my with the enterprise password.
                    MMC.MMC_RegisterCertificate(MMCClientCer, txtPwd.Password, "my");
                    Process process = new Process();
                    process.StartInfo.WorkingDirectory = MMCClientCerdir;
                    process.StartInfo.FileName = "cmd.exe";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // certutil -repairstore with the serial number re-links the certificate in the
                    // user's personal store to its private key, so the certificate can be exported
                    // with that key.
                    process.StartInfo.Arguments = "/c certutil -repairstore -user my " + serialNumber;
                    process.Start();
                    // Waits for certutil to finish, then pauses another 10 s before exporting.
                    process.WaitForExit();
                    Log.WriteLog("certutil -repairstore -user my " + serialNumber, "SCEP-Register Certificate");
                    UpdateProgress("Export certificate in process.", 60);
                    Thread.Sleep(10000);
                    // Exports the user-store certificate with its key to a pfx in the live folder,
                    // protected by CertificatePwd. The log entry below masks that password.
                    string command = "certutil -p " + CertificatePwd + " -exportPFX -user My " + serialNumber + " " + SitePath + "HTMLVNC\\websockify\\" + ClientAuthClientCer_Name + ".pfx";


                    bool result = CMD.ExecuteCommand(command, MMCClientCerdir ?? "");
                    Log.WriteLog("certutil -p ***** -exportPFX -user My " + serialNumber + " " + SitePath + "HTMLVNC\\websockify\\" + ClientAuthClientCer_Name + ".pfx", "SCEP-Register Certificate");
                    if (result)
                    {
                        UpdateProgress("Updating information in database.", 70);
                        ScapeBO objbo = new ScapeBO();
                        Scape obj = new Scape();
                        objbo.F_IS_SCEP = true;

                        // The database flag is set only after the export succeeded. Otherwise an
                        // MMC error is reported and the flag stays unchanged.
                        result = obj.UpdateClient_Auth_Certificate(objbo);
                        if (result)
                        {
                            Log.WriteLog("Database updated successfully.", "SCEP-Register Certificate");

                            try
                            {
                                // Puts a copy of the .cer in the live folder before its request
                                // folder is deleted.
                                File.Delete(SitePath + "HTMLVNC\\websockify\\" + ClientAuthClientCer_Name + ".cer");
                            }
                            catch
                            {
                            }
                            try
                            {
                                File.Copy( MMCClientCer, SitePath + "HTMLVNC\\websockify\\" + ClientAuthClientCer_Name + ".cer");
                            }
                            catch
                            {
                            }

                            // Stops polling and disables the button. Deleting the request folder
                            // removes the .cer, so later loads and ticks keep the button disabled.
                            timer.Stop();
                            btnRegisterCertificate.IsEnabled = false;
                            try
                            {
                                Directory.Delete(MMCClientCerdir, true);
                            }
                            catch { }
                            UpdateProgress("Completed.", 100);
                            MessageBox.Show("Certificate registered successfully", "SCEP - Client Autheticate Cerificate Registration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            HideProgress();
                            Log.WriteLog("Certificate registered successfully.", "SCEP - Client Autheticate Cerificate Registration");
                        }
                        else
                        {
                            Log.WriteLog("Something goes wrong,Client auth registriation update.", "SCEP-Register Certificate");
                            MessageBox.Show("Something goes wrong,Client auth registriation update.", "SCEP - Client Autheticate Cerificate Registration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        Log.WriteLog("Certificate registriation in MMC Error,Please contact with administrator.", "SCEP-Register Certificate");
                        MessageBox.Show("Certificate registriation in MMC Error,Please contact with administrator.", "SCEP - Client Autheticate Cerificate Registration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                }

                #endregion

            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "SCEP");
                MessageBox.Show("Error:Certificate Registration in MMC-" + ex.Message, "SCEP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }


        }

        /// <summary>
        /// Moves the user name box: "b" places it at 33,180; any other value at 216,151.
        /// </summary>
        internal void LoadResize(string s)
        {
            if (s == "b")
            {
                txtUserName.Margin = new Thickness(33, 180, 0, 0);
            }
            else
            {
                txtUserName.Margin = new Thickness(216, 151, 0, 0);
            }
        }

    }
}

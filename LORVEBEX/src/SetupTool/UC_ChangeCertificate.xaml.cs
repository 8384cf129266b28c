/*
 * A WPF page that lets an administrator pick one of three certificate sources from a drop-down
 * and, on Apply, either imports a PFX the user chose or drives openssl.exe through cmd to build a
 * certificate set in a scratch folder. Every path ends the same way: InstallCertificate loads a
 * PFX into the LocalMachine personal store and rebinds the configured IIS site to it on SITE_PORT,
 * UpdateForSSLTABLE records file names through stored procedures, and the generators also grant
 * the machine account database access. Progress is reported through UpdateProgress, which blocks
 * on an invisible modal window while a worker thread runs. Diagnostic text from all steps collects
 * in the shared strMsg builder and is logged at the end with the fixed passwords masked. SitePath,
 * SITE_PORT and VMS_SITE are set once in the constructor and must be valid before any Apply runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Web.Administration;
using Microsoft.Win32;

namespace SetupTool
{
    public partial class UC_ChangeCertificate : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Bool switch read only by GenerateSelfSignedSSL_UEM. When true, each generated file is
        /// also copied into the scratch folder, and the scratch server.cnf and private.key are used
        /// instead of the copies under SitePath. Inside the generators an unqualified newpath is a
        /// local string of the same name, so this property is always reached as this.newpath.
        /// </summary>
        public bool newpath { get; set; }
        /// <summary>
        /// Root of the web site's files, built in the constructor. Most code appends
        /// "OpenSSLTools\" and "HTMLVNC\websockify\" to it with no separator, so the value is
        /// expected to end with a backslash.
        /// </summary>
        public string SitePath;
        /// <summary>
        /// Status text read by UpdateMyDelegateLabel when the queued progress update runs;
        /// UpdateProgress sets it just before queuing that update.
        /// </summary>
        public string Msg;
        /// <summary>
        /// IIS site name. It starts from the "Site" app setting, and ImportFromTrustedCA sets it to
        /// the FDM or LTM site it binds, which is the site it then restarts.
        /// </summary>
        private string VMS_SITE = string.Empty;
        private string password = string.Empty;
        private string strpfxfile = string.Empty;
        /// <summary>
        /// Invisible modal window shown by OnWorkerMethodStart. It is replaced on every progress
        /// step and closed from the worker's completion callback.
        /// </summary>
        LORVEBEX.Application.ShowProgress pbw = new LORVEBEX.Application.ShowProgress();
        /// <summary>
        /// Running log of commands and errors shared by all steps: ExecuteCommand,
        /// InstallCertificate, UpdateForSSLTABLE and the database grant all append to it.
        /// btnApply_Click and ImportFromLocalCA replace it with a fresh builder at the start of a
        /// run.
        /// </summary>
        System.Text.StringBuilder strMsg = new System.Text.StringBuilder();
        /// <summary>
        /// When this holds "1", the generators, getSqlCon and StopSite(int) pop up message boxes
        /// with paths, errors and connection strings. Both generators reset it to "0" when they
        /// start.
        /// </summary>
        private static string strDebuggInstallation = string.Empty;
        private delegate void UpdateMyDelegatedelegate(int i);
        private UpdateMyDelegatedelegate UpdateMyDelegate;

        /// <summary>
        /// Installer session. getSqlCon writes connection-status properties into it only when it is
        /// non-null.
        /// </summary>
        private static Microsoft.Deployment.WindowsInstaller.Session ses;
        /// <summary>
        /// When non-null, InstallCertificate adds this existing binding to the site instead of
        /// creating a new one from the PFX.
        /// </summary>
        private static Binding httpsBinding = null;

        /// <summary>
        /// Set by InstallCertificate on any failure and cleared at the start of an import;
        /// ImportFromTrustedCA reads it after restarting the site.
        /// </summary>
        public static bool IsErr = false;
        /// <summary>
        /// Holds the database connection string; it is fetched from
        /// Common.SQLConnection just before the stored procedure calls.
        /// </summary>
        static string strConnectionString = string.Empty;
        /// <summary>
        /// Port parsed from the registry link in the constructor and used for the https binding;
        /// "8443" gives the binding information "*:8443:".
        /// </summary>
        public static string SITE_PORT = string.Empty;

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. It shows the percentage beside the bar and
        /// copies the current Msg into the status label.
        /// </summary>
        void UpdateMyDelegateLabel(int i)
        {
            lblss.Content = i.ToString() + "%";
            PbStatus.Value = i;
            PbStatus.Visibility = Visibility.Visible;
            lblsts.Content = Msg;
        }
        /// <summary>
        /// Reports one progress step. It first blocks in OnWorkerMethodStart until the worker
        /// closes the hidden dialog, and only then queues the label update. The visible bar
        /// therefore changes when the dispatcher next processes its queue, for example inside the
        /// next step's modal loop or after the current handler returns.
        /// </summary>
        private void UpdateProgress(string message, int progress)
        {
            Msg = message;
            OnWorkerMethodStart(progress);
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            this.lblsts.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, this.UpdateMyDelegate, progress);
        }
        /// <summary>
        /// Starts the worker thread, then opens a fully transparent ShowProgress window as a modal
        /// child of the hosting window. ShowDialog keeps the dispatcher running while it blocks
        /// this method; OnWorkerMethodComplete closes the window when the worker raises
        /// OnWorkerComplete. After the dialog returns, the four status controls are made visible.
        /// </summary>
        private void OnWorkerMethodStart(int val)
        {
            LORVEBEX.Application.MyClass objMyClass = new LORVEBEX.Application.MyClass();
            objMyClass.OnWorkerComplete += new LORVEBEX.Application.MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);
            ThreadStart objThreadStart1 = new ThreadStart(objMyClass.WorkerMethod);
            Thread objThread1 = new Thread(objThreadStart1);
            objThread1.Start();
            // The cast throws InvalidCastException if the page is hosted in any window other than
            // AppSettings.
            AppSettings app = (AppSettings)Window.GetWindow(this);
            pbw = new LORVEBEX.Application.ShowProgress();
            pbw.StatusShow(val.ToString());
            pbw.Owner = app;
            pbw.Opacity = 0.0;
            pbw.AllowsTransparency = true;
            // Blocks until OnWorkerMethodComplete closes the window. Opacity 0 with
            // AllowsTransparency keeps the window invisible, while as a modal window it still
            // blocks input to its owner.
            pbw.ShowDialog();
            lblsts.Visibility = System.Windows.Visibility.Visible;
            lblss.Visibility = System.Windows.Visibility.Visible;
            PbStatus.Visibility = System.Windows.Visibility.Visible;
            Status.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Called on the worker thread, so the close is marshalled to the dialog's dispatcher with
        /// a synchronous Invoke.
        /// </summary>
        private void OnWorkerMethodComplete(string message)
        {
            this.pbw.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
            {
                pbw.Close();
            }));
        }
        /// <summary>
        /// Hides the four status controls that OnWorkerMethodStart makes visible; it is called
        /// after the last progress step of a run.
        /// </summary>
        private void HideProgress()
        {
            lblsts.Visibility = System.Windows.Visibility.Hidden;
            lblss.Visibility = System.Windows.Visibility.Hidden;
            PbStatus.Visibility = System.Windows.Visibility.Hidden;
            Status.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Builds the page with every input hidden until a source is chosen, and derives VMS_SITE,
        /// SITE_PORT and SitePath. Any failure, such as a missing app setting or registry value, is
        /// shown in a message box and stops the remaining assignments, so the fields that were not
        /// yet set keep their empty defaults.
        /// </summary>
        public UC_ChangeCertificate()
        {
            try
            {
                InitializeComponent();
                btnClear.Visibility = System.Windows.Visibility.Hidden;
                btnApply.Visibility = System.Windows.Visibility.Hidden;


                lblcrt.Visibility = System.Windows.Visibility.Hidden;
                lblpwd.Visibility = System.Windows.Visibility.Hidden;
                lblpem.Visibility = System.Windows.Visibility.Hidden;
                lblpfx.Visibility = System.Windows.Visibility.Hidden;
                lblkey.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFileCrt.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFileKey.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFilePem.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFilePfx.Visibility = System.Windows.Visibility.Hidden;
                txtFileCrt.Visibility = System.Windows.Visibility.Hidden;
                txtFilePem.Visibility = System.Windows.Visibility.Hidden;
                txtFileKey.Visibility = System.Windows.Visibility.Hidden;
                txtFilePfx.Visibility = System.Windows.Visibility.Hidden;
                txtPwd.Visibility = System.Windows.Visibility.Hidden;
                btnApply.IsEnabled = false;
                btnClear.IsEnabled = false;
                // Throws NullReferenceException when the "Site" setting is missing, and the outer
                // catch reports it.
                this.VMS_SITE = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();

                string VMSLink = LORVEBEX.CommonLibrary.Regedit.GetValue("VMSLINK_PRO");
                string hostAndPort = VMSLink.Split('/')[2];
                SITE_PORT = hostAndPort.Split(':')[1];

                // Two GetDirectoryName calls climb from the assembly file to the parent of its
                // folder, and the SitePath setting is then appended. An assembly at
                // C:\App\Bin\tool.exe with the setting "Web\" yields C:\App\Web\.
                SitePath = Path.GetDirectoryName(Path.GetDirectoryName(GetType().Assembly.Location)) + "\\" + System.Configuration.ConfigurationManager.AppSettings["SitePath"].ToString();
                // A failed audit log write goes only to the local log, so it never stops the page
                // from loading.
                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Change Certificate", AppSettings.LoginUserId, "Change Certificate Page Loaded");
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The four Browse handlers differ only in the filter and in the FileType key that
        /// UploadFile uses to pick which text box receives the chosen path.
        /// </summary>
        private void btnSelectFilePem_Click(object sender, RoutedEventArgs e)
        {
            UploadFile("Open Text File", "pem files|*.pem", @"C:\", "pem");
        }

        private void btnSelectFileKey_Click(object sender, RoutedEventArgs e)
        {
            UploadFile("Open Text File", "key files|*.key", @"C:\", "key");
        }

        private void btnSelectFileCrt_Click(object sender, RoutedEventArgs e)
        {
            UploadFile("Open Text File", "crt files|*.crt", @"C:\", "crt");
        }

        private void btnSelectFilePfx_Click(object sender, RoutedEventArgs e)
        {
            UploadFile("Open Text File", "pfx files|*.pfx", @"C:\", "pfx");
        }

        /// <summary>
        /// Dispatches on the selected source index. Index 0 only prompts; index 3 generates
        /// certificates; index 1 imports the PFX and then refreshes the proxy files from embedded
        /// resources; index 2 copies the chosen files and then imports. Exceptions that escape a
        /// branch are logged and shown, and after any branch completes the accumulated strMsg is
        /// logged.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps the self-signed description in step with the selection on every Apply.
                if (ddlCerttificate.SelectedIndex == 3)
                {
                    txtSelfSignDescr.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtSelfSignDescr.Visibility = System.Windows.Visibility.Hidden;
                }
                // Fresh log builder for this run; the generators and InstallCertificate append to
                // it.
                strMsg = new System.Text.StringBuilder();
                switch (ddlCerttificate.SelectedIndex)
                {
                    case 0:
                        MessageBox.Show("Please select Certificate source", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case 3:
                        {
                            txtSelfSignDescr.Visibility = System.Windows.Visibility.Visible;
                            MessageBoxResult dr = MessageBox.Show("Are you sure to process for changing Certificate.", "Change Certificate", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (dr == MessageBoxResult.No)
                                return;
                            // First progress step. UpdateProgress blocks until its worker
                            // completes, and only then does the wait message below appear.
                            UpdateProgress("Initiating...", 3);
                            MessageBox.Show("Please wait while completion,Do not close application or shut down your computer, It will take few Second's.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Warning);
                            // The UEM generator, which builds a CA-signed server, identity and
                            // push set, is chosen only when all three app settings match exactly.
                            // Any other combination uses the single self-signed certificate
                            // generator.
                            if (Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsFusionEMM"]) == "2" && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["ProductIconConfig"]) == "FUSION-ENTR" && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsAndroidShow"]) == "1")
                            {
                                GenerateSelfSignedSSL_UEM();
                            }
                            else
                            {
                                GenerateSelfSignedSSL();
                            }
                            this.HideProgress();
                            try
                            {
                                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Change Certificate", AppSettings.LoginUserId, "Change Certificate>>Generate Self Signed SSL processing completed");
                            }
                            catch (Exception)
                            {

                            }
                        }
                        break;
                    case 1:
                        {
                            // ImportFromTrustedCA returns true after a confirmed run and false
                            // when validation fails, the user declines or the certificate cannot
                            // be installed. Only on true is the proxy folder refreshed from
                            // embedded resources.
                            if (ImportFromTrustedCA())
                            {
                                try
                                {
                                    try
                                    {

                                        // Destination for the embedded proxy files. SitePath is
                                        // concatenated without a separator, as in the other
                                        // HTMLVNC paths.
                                        string DestinationPath = this.SitePath + "HTMLVNC\\websockify";
                                        List<string> embeddedResourceFilesName = new List<string>();

                                        Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
                                        string[] Imglist = _assembly.GetManifestResourceNames();
                                        // Manifest names ending in .resources are compiled
                                        // resource sets, not files to extract, so they are
                                        // skipped.
                                        foreach (string val in Imglist)
                                        {
                                            if (!val.EndsWith(".resources"))
                                            {
                                                embeddedResourceFilesName.Add(val);
                                            }
                                        }

                                        string applicationPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                                        if (Environment.OSVersion.Platform != PlatformID.WinCE)
                                        {
                                            applicationPath = applicationPath.Replace(@"file:\", string.Empty);
                                        }
                                        // Each manifest name is split on '.', and the first two
                                        // parts, the namespace segments, are dropped. With four
                                        // parts the last two form the file name, so
                                        // "Tool.Res.run.bat" becomes "run.bat". Otherwise parts
                                        // three to five are joined, so "Tool.Res.app.min.js"
                                        // becomes "app.min.js", and any parts after the fifth are
                                        // dropped. A name with fewer than four parts throws, which
                                        // ends the loop in the catch below.
                                        foreach (string resourceName in embeddedResourceFilesName)
                                        {
                                            string[] nameParts = resourceName.Split('.');
                                            int len = nameParts.Length;
                                            string file = string.Empty;
                                            if (len == 4)
                                            {
                                                file = nameParts[2] + '.' + nameParts[3];
                                            }
                                            else
                                            {
                                                file = nameParts[2] + '.' + nameParts[3] + '.' + nameParts[4];
                                            }
                                            // The file is deleted here and again inside
                                            // ExtractSaveResource, so new content always replaces
                                            // the old file.
                                            if (File.Exists(DestinationPath + "\\" + file))
                                            {
                                                File.Delete(DestinationPath + "\\" + file);
                                            }
                                            ExtractSaveResource(resourceName, DestinationPath + "\\" + file);
                                        }
                                    }
                                    catch (Exception er)
                                    {
                                        Common.Log.WriteLog(er.ToString(), "Change Certificate");
                                        this.HideProgress();
                                    }
                                    // This break leaves the switch, so the HideProgress call after
                                    // the if block runs only when the import returned false. The
                                    // finally still writes the audit entry first.
                                    break;
                                }
                                finally
                                {
                                    try
                                    {
                                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Change Certificate", AppSettings.LoginUserId, "Change Certificate>>Import Certificate from Trusted CA processing completed");
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                            this.HideProgress();
                        }
                        break;
                    case 2:
                        // Copies the chosen files into the site folders and then runs the same
                        // import as index 1, without the embedded-resource refresh that index 1
                        // performs.
                        ImportFromLocalCA();
                        try
                        {
                            LORVEBEX.DataLibrary.AuditLogging.InsertLog("Change Certificate", AppSettings.LoginUserId, "Change Certificate>>Import Certificate from Local CA processing completed");
                        }
                        catch (Exception)
                        {

                        }
                        break;
                }
                // The command log holds the fixed passwords used in the openssl commands, and both
                // are replaced with asterisks before the log is written.
                Common.Log.WriteLog(strMsg.ToString().Replace("pass_123", "************").Replace("pass:fusion", "pass:**********"), "Chnage Certificate");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Change Certificate");
                MessageBox.Show(ex.Message, "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Builds a private CA and a set of certificates signed by it, running openssl.exe step by
        /// step in a scratch folder on the same drive as SitePath. Each step is a command followed
        /// by a block that, if the expected output file appeared, copies it into OpenSSLTools and
        /// HTMLVNC\websockify. Later commands read earlier outputs from the scratch folder, so the
        /// order matters. Every step logs or swallows its own failure, so a failed command shows up
        /// only as missing files later. At the end server.pfx, if present, is bound to the site and
        /// its names are recorded in the database.
        /// </summary>
        private void GenerateSelfSignedSSL_UEM()
        {
            try
            {
                strMsg.AppendLine("Genetaing Self Signed Certificate");
                strDebuggInstallation = "0";
                string opensslExePath = string.Empty;
                // Starts as the tool's own folder but is set to the scratch folder before any file
                // check, so every File.Exists below looks in the scratch folder.
                string openssfullpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string newpath = string.Empty;
                string currentExecutablePath = this.SitePath;
                string FQDM_name = string.Empty;

                try
                {
                    LORVEBEX.DataLibrary.Scape objScape1 = new LORVEBEX.DataLibrary.Scape();
                    // The first row of the web server details supplies the name used as the server
                    // certificate CN. An empty table, a missing column or a database error falls
                    // through to the IP fallback below.
                    DataSet objds = objScape1.GetWeb_Server_Details();
                    FQDM_name = Convert.ToString(objds.Tables[0].Rows[0]["WebServerAddress"]);
                }
                catch (Exception ex)
                {
                    FQDM_name = "";
                    strMsg.AppendLine("FQDM Name Not Found.");
                    Common.Log.WriteLog("FQDM Name Not Found:" + ex.ToString(), "Change Certificate");
                }

                // Without a configured name, the local IP address from Common.SiteConfig becomes
                // the CN.
                if (string.IsNullOrEmpty(FQDM_name))
                {
                    string hostName = Dns.GetHostName(); // Retrive the Name of HOST
                                                         // Get the IP
                    FQDM_name = Common.SiteConfig.GetLocalIPAddress();
                }
                // Keeps only letters, digits and the characters . - _ : so the value cannot break
                // the quoted -subj argument or the cmd line; "web 01.corp/x" becomes
                // "web01.corpx".
                FQDM_name = new string((FQDM_name ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' || c == ':').ToArray());
                // Substring(0, 3) takes the drive root, "D:\" from "D:\Sites\App\", so the scratch
                // folder is at a fixed path on that drive. A SitePath shorter than three
                // characters throws here.
                string driveRoot = currentExecutablePath.Substring(0, 3);
                newpath = driveRoot + "LORVEBEX\\Templenovo";

                // Removing any earlier scratch folder matters because every later step judges
                // success by File.Exists, and a file left from a previous run would be copied out
                // as if it had just been generated.
                bool isExists = System.IO.Directory.Exists(newpath);
                if (isExists)
                {
                    DeleteExistsingFiles(newpath);
                }
                System.IO.Directory.CreateDirectory(newpath);
                strMsg.AppendLine("Creating temporory environment, for generate certificate");

                UpdateProgress("Copying Files...", 10);
                // Each tool file is copied in its own try, so one missing file does not stop the
                // others; without openssl.exe, though, none of the later commands produces output.
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\libeay32.dll", newpath + @"\libeay32.dll");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\newandroid.txt", newpath + @"\newandroid.txt");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\openssl.cnf", newpath + @"\openssl.cnf");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\openssl.exe", newpath + @"\openssl.exe");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\server.cnf", newpath + @"\server.cnf");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\ssleay32.dll", newpath + @"\ssleay32.dll");
                }
                catch
                {

                }
                // OPENSSL_CONF is set in this process's environment, which the cmd and openssl
                // child processes inherit; it is cleared again after the last command.
                string config = newpath + @"\openssl.cnf";
                Environment.SetEnvironmentVariable("OPENSSL_CONF", config);
                opensslExePath = newpath + @"\openssl.exe";
                strMsg.AppendLine("Temporory environment created, for generate certificate");
                UpdateProgress("Executing Files...", 20);
                openssfullpath = newpath;
                // serverName is the cleaned address used as the CN of the customer request;
                // serverName1 is the raw host name used in the CA's CN.
                string serverName = FQDM_name;
                string serverName1 = Dns.GetHostName();
                try

                {
                    // Creates the CA: a new 2048-bit RSA key, written to cakey.key encrypted with
                    // the fixed password, and a self-signed certificate with v3_ca extensions in
                    // cacert.crt, valid for 1024 days. The country code comes from the current
                    // region, so it follows the Windows regional settings of the account running
                    // the tool.
                    ExecuteCommand(opensslExePath + " req –sha256 -subj /emailAddress=support@company.example/CN=\"" + serverName1 + "CA\"/OU=IT/O=\"LORVEBEX Software\"/L=Sampletown/ST=Samplestate/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + " -new -x509 -extensions v3_ca -passout pass:pass_123 -newkey rsa:2048 -keyout cakey.key -out cacert.crt -days 1024", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 1");
                }

                try
                {
                    // Copy-out pattern used after every command. Old copies are deleted first
                    // because File.Copy without overwrite throws when the target exists, and
                    // delete failures are ignored so that a missing target is not an error.
                    if (File.Exists(openssfullpath + "\\cakey.key"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\cakey.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cakey.key", currentExecutablePath + @"OpenSSLTools\cakey.key");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\cakey.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cakey.key", currentExecutablePath + @"HTMLVNC\websockify\cakey.key");
                        // this.newpath is the bool property; the unqualified newpath in these
                        // calls is the local scratch path.
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\cakey.key", newpath + @"\cakey.key");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 2");
                }

                try
                {
                    if (File.Exists(openssfullpath + "\\cacert.crt"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\cacert.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert.crt", currentExecutablePath + @"OpenSSLTools\cacert.crt");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\cacert.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert.crt", currentExecutablePath + @"HTMLVNC\websockify\cacert.crt");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\cacert.crt", newpath + @"\cacert.crt");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 3");
                }



                try
                {
                    // Packs the CA certificate and key into cacert.pfx, reading the key with the
                    // fixed password and protecting the archive with the same one.
                    ExecuteCommand(opensslExePath + " pkcs12 -passout pass:pass_123 -export -in cacert.crt -passin pass:pass_123 -out cacert.pfx -inkey cakey.key", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 4");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\cacert.pfx");
                    }
                    if (File.Exists(openssfullpath + "\\cacert.pfx"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\cacert.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert.pfx", currentExecutablePath + @"OpenSSLTools\cacert.pfx");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\cacert.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert.pfx", currentExecutablePath + @"HTMLVNC\websockify\cacert.pfx");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\cacert.pfx", newpath + @"\cacert.pfx");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 5");
                }

                try
                {
                    // The > redirection works because ExecuteCommand runs the command through cmd
                    // /c; the key is written unencrypted to server.key.
                    ExecuteCommand(opensslExePath + " genrsa 2048 > server.key", newpath, ref strMsg);
                }
                catch (Exception ex)
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server.key");
                    }
                    if (File.Exists(openssfullpath + "\\server.key"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\server.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.key", currentExecutablePath + @"OpenSSLTools\server.key");
                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\server.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.key", currentExecutablePath + @"HTMLVNC\websockify\server.key");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server.key", newpath + @"\server.key");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 6");
                }

                try
                {
                    // Certificate request for the web server, with the cleaned address as CN so
                    // that it matches clients connecting by that name.
                    ExecuteCommand(opensslExePath + " req –sha256 -subj /emailAddress=support@company.example/CN=" + FQDM_name + "/L=Sampletown/ST=Samplestate/O=\"LORVEBEX Software\"/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + " -new -key server.key -out server.csr", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 7");
                }
                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server.csr");
                    }
                    if (File.Exists(openssfullpath + "\\server.csr"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\server.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.csr", currentExecutablePath + @"OpenSSLTools\server.csr");
                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\server.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.csr", currentExecutablePath + @"HTMLVNC\websockify\server.csr");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server.csr", newpath + @"\server.csr");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 8");
                }
                try
                {
                    // Signs server.csr with the CA, and the ssl_server section of server.cnf
                    // supplies the extensions. The bool property selects either the scratch copy
                    // of server.cnf or the copy under OpenSSLTools. -CAcreateserial creates a
                    // serial file next to the CA on the first signing, and the identity signing
                    // below reuses it.
                    if (this.newpath)
                    {
                        ExecuteCommand(opensslExePath + " x509 -req –sha256 -days 1024 -in server.csr -CA cacert.crt -CAkey cakey.key -passin pass:pass_123 -CAcreateserial -out server.crt -extfile " + newpath + @"\server.cnf -extensions ssl_server", newpath, ref strMsg);
                    }
                    else
                    {
                        ExecuteCommand(opensslExePath + " x509 -req –sha256 -days 1024 -in server.csr -CA cacert.crt -CAkey cakey.key -passin pass:pass_123 -CAcreateserial -out server.crt -extfile " + currentExecutablePath + @"OpenSSLTools\server.cnf -extensions ssl_server", newpath, ref strMsg);

                    }
                }
                catch (Exception ex)
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                try
                {


                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server.crt");
                    }
                    if (File.Exists(openssfullpath + "\\server.crt"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\server.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.crt", currentExecutablePath + @"OpenSSLTools\server.crt");
                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\server.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.crt", currentExecutablePath + @"HTMLVNC\websockify\server.crt");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server.crt", newpath + @"\server.crt");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 9");
                }

                try
                {


                    // Writes server.crt again in PEM form to MEMDMCertificate.pem through cmd
                    // redirection.
                    ExecuteCommand(opensslExePath + @" x509 -inform PEM -in server.crt > MEMDMCertificate.pem", newpath, ref strMsg);

                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 10");
                }

                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\MEMDMCertificate.pem");
                    }
                    if (File.Exists(openssfullpath + "\\MEMDMCertificate.pem"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\MEMDMCertificate.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\MEMDMCertificate.pem", currentExecutablePath + @"OpenSSLTools\MEMDMCertificate.pem");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\MEMDMCertificate.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\MEMDMCertificate.pem", currentExecutablePath + @"HTMLVNC\websockify\MEMDMCertificate.pem");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\MEMDMCertificate.pem", newpath + @"\MEMDMCertificate.pem");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 11");
                }


                try
                {
                    // Second key pair, for the identity certificate, again written unencrypted.
                    ExecuteCommand(opensslExePath + " genrsa 2048 > identity.key", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 12");
                }
                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\identity.key");
                    }
                    if (File.Exists(openssfullpath + "\\identity.key"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\identity.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.key", currentExecutablePath + @"OpenSSLTools\identity.key");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\identity.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.key", currentExecutablePath + @"HTMLVNC\websockify\identity.key");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\identity.key", newpath + @"\identity.key");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 13");
                }

                try
                {
                    // Identity request with the fixed CN "Identity", signed below by the same CA.
                    ExecuteCommand(opensslExePath + " req –sha256 -subj /emailAddress=support@company.example/CN=Identity/L=Sampletown/ST=Samplestate/O=\"LORVEBEX Software\"/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + " -new -passin pass:pass_123 -key identity.key -out identity.csr", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 14");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\identity.csr");
                    }
                    if (File.Exists(openssfullpath + "\\identity.csr"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\identity.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.csr", currentExecutablePath + @"OpenSSLTools\identity.csr");
                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\identity.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.csr", currentExecutablePath + @"HTMLVNC\websockify\identity.csr");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\identity.csr", newpath + @"\identity.csr");
                        }
                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 15");
                }

                try
                {
                    // Signs the identity request with the same CA key and serial file, valid for
                    // 1024 days.
                    ExecuteCommand(opensslExePath + " x509 -req –sha256 -days 1024 -in identity.csr -CA cacert.crt -CAkey cakey.key -passin pass:pass_123 -CAcreateserial -out identity.crt", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 16");
                }

                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\identity.crt");
                    }
                    if (File.Exists(openssfullpath + "\\identity.crt"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\identity.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.crt", currentExecutablePath + @"OpenSSLTools\identity.crt");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\identity.crt");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.crt", currentExecutablePath + @"HTMLVNC\websockify\identity.crt");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\identity.crt", newpath + @"\identity.crt");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 17");
                }
                try
                {
                    // identity.p12 bundles the identity key and certificate with the CA
                    // certificate as the chain, protected by the fixed password.
                    ExecuteCommand(opensslExePath + " pkcs12 -export -passout pass:pass_123 -out identity.p12 -inkey identity.key -in identity.crt -certfile cacert.crt", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 18");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\identity.p12");
                    }
                    if (File.Exists(openssfullpath + "\\identity.p12"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\identity.p12");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.p12", currentExecutablePath + @"OpenSSLTools\identity.p12");

                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\identity.p12");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\identity.p12", currentExecutablePath + @"HTMLVNC\websockify\identity.p12");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\identity.p12", newpath + @"\identity.p12");
                        }
                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 19");
                }

                try
                {
                    // server.pfx is the file later bound to IIS. It holds the server certificate
                    // and key but not the CA certificate, under the same fixed password passed to
                    // InstallCertificate below.
                    ExecuteCommand(opensslExePath + " pkcs12 -passout pass:pass_123 -export -in server.crt -out server.pfx -inkey server.key", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 20");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server.pfx");
                    }
                    if (File.Exists(openssfullpath + "\\server.pfx"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- server.pfx");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\server.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.pfx", currentExecutablePath + @"\OpenSSLTools\server.pfx");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\server.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server.pfx", currentExecutablePath + @"\HTMLVNC\websockify\server.pfx");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server.pfx", newpath + @"\server.pfx");
                        }
                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 21");
                }

                try
                {
                    // customer.pem is a 2048-bit key encrypted with Triple DES under the fixed
                    // password, which the next request reads back with -passin.
                    ExecuteCommand(opensslExePath + " genrsa -passout pass:pass_123 -des3 -out customer.pem 2048", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 22");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\customer.pem");
                    }
                    if (File.Exists(openssfullpath + "\\customer.pem"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- customer.pem");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\customer.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\customer.pem", currentExecutablePath + @"\OpenSSLTools\customer.pem");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\customer.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\customer.pem", currentExecutablePath + @"\HTMLVNC\websockify\customer.pem");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\customer.pem", newpath + @"\customer.pem");
                        }
                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 23");
                }

                try
                {
                    // Here the country is fixed, whereas the CA and server requests take it from
                    // the current region.
                    ExecuteCommand(opensslExePath + " req –sha256 -subj /emailAddress=support@company.example/CN=" + serverName + "/OU=IT/O=\"LORVEBEX Software\"/L=Sampletown/ST=Samplestate/C=IN -passin pass:pass_123 -new -key customer.pem -out customer.csr", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 24");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\customer.csr");
                    }
                    if (File.Exists(openssfullpath + "\\customer.csr"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- customer.csr");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\customer.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\customer.csr", currentExecutablePath + @"\OpenSSLTools\customer.csr");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\customer.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\customer.csr", currentExecutablePath + @"\HTMLVNC\websockify\customer.csr");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\customer.csr", newpath + @"\customer.csr");
                        }

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 25");
                }

                try
                {
                    // The push request reads private.key from the scratch folder or from
                    // HTMLVNC\websockify, depending on the bool property. No earlier step here
                    // creates that key, so push.csr is produced only if the key already exists
                    // there.
                    if (this.newpath)
                    {
                        ExecuteCommand(opensslExePath + " " + @"req –sha256 -subj /emailAddress=support@company.example/CN=""Push server""/OU=IT/O=""LORVEBEX Software""/L=Sampletown/ST=Samplestate/C=IN -new -key " + newpath + @"\private.key -out push.csr", newpath, ref strMsg);
                    }
                    else
                    {
                        ExecuteCommand(opensslExePath + " " + @"req –sha256 -subj /emailAddress=support@company.example/CN=""Push server""/OU=IT/O=""LORVEBEX Software""/L=Sampletown/ST=Samplestate/C=IN -new -key " + currentExecutablePath + @"HTMLVNC\websockify\private.key -out push.csr", newpath, ref strMsg);
                    }
                }

                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 26");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\push.csr");
                    }
                    if (File.Exists(openssfullpath + "\\push.csr"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- push.csr");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\push.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\push.csr", currentExecutablePath + @"\OpenSSLTools\push.csr");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\push.csr");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\push.csr", currentExecutablePath + @"\HTMLVNC\websockify\push.csr");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\push.csr", newpath + @"\push.csr");
                        }
                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 27");
                }

                try
                {
                    // server.crt is converted to DER and back to PEM in two steps, giving
                    // server_der.der and server_pem.pem; the CA certificate gets the same
                    // treatment below.
                    ExecuteCommand(opensslExePath + " x509 -outform der -in server.crt -out server_der.der", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 28");
                }
                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server_der.der");
                    }
                    if (File.Exists(openssfullpath + "\\server_der.der"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- server_der.der");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\server_der.der");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server_der.der", currentExecutablePath + @"\OpenSSLTools\server_der.der");

                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\server_der.der");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server_der.der", currentExecutablePath + @"\HTMLVNC\websockify\server_der.der");

                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server_der.der", newpath + @"\server_der.der");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 29");
                }

                try
                {
                    ExecuteCommand(opensslExePath + @" x509 -in server_der.der -inform der -out server_pem.pem -outform PEM", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 30");
                }
                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\server_pem.pem");
                    }
                    if (File.Exists(openssfullpath + "\\server_pem.pem"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- server_pem.pem");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\server_pem.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server_pem.pem", currentExecutablePath + @"\OpenSSLTools\server_pem.pem");

                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\server_pem.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\server_pem.pem", currentExecutablePath + @"\HTMLVNC\websockify\server_pem.pem");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\server_pem.pem", newpath + @"\server_pem.pem");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 31");
                }
                try
                {
                    ExecuteCommand(opensslExePath + " x509 -outform der -in cacert.crt -out cacert_der.der", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(er.Message);
                    }
                }

                try
                {
                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\cacert_der.der");
                    }
                    if (File.Exists(openssfullpath + "\\cacert_der.der"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- cacert_der.der");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\cacert_der.der");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert_der.der", currentExecutablePath + @"\OpenSSLTools\cacert_der.der");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\cacert_der.der");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert_der.der", currentExecutablePath + @"\HTMLVNC\websockify\cacert_der.der");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\cacert_der.der", newpath + @"\cacert_der.der");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 32");
                }

                try
                {
                    ExecuteCommand(opensslExePath + @" x509 -in cacert_der.der -inform der -out cacert_pem.pem -outform PEM", newpath, ref strMsg);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 33");
                }
                try
                {

                    if (strDebuggInstallation == "1")
                    {
                        MessageBox.Show(openssfullpath + "\\cacert_pem.pem");
                    }
                    if (File.Exists(openssfullpath + "\\cacert_pem.pem"))
                    {
                        if (strDebuggInstallation == "1")
                        {
                            MessageBox.Show("File Exists :- cacert_pem.pem");
                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\cacert_pem.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert_pem.pem", currentExecutablePath + @"\OpenSSLTools\cacert_pem.pem");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\cacert_pem.pem");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\cacert_pem.pem", currentExecutablePath + @"\HTMLVNC\websockify\cacert_pem.pem");
                        if (this.newpath)
                        {
                            File.Copy(openssfullpath + "\\cacert_pem.pem", newpath + @"\cacert_pem.pem");
                        }


                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# 34");
                }

                // Clears the inherited config path so that later child processes of this tool do
                // not pick up the scratch config.
                Environment.SetEnvironmentVariable("OPENSSL_CONF", string.Empty);
                strConnectionString = Common.SQLConnection.GetConnectionString();

                // Binding happens only if the copied server.pfx exists, so a failed openssl chain
                // leaves the current binding untouched.
                if (File.Exists(currentExecutablePath + @"\OpenSSLTools\server.pfx"))
                {
                    UpdateProgress("Binding files to IIS Site...", 60);
                    // Uses the site name from configuration and the copy under OpenSSLTools, not
                    // the scratch copy.
                    this.InstallCertificate(this.VMS_SITE, this.SitePath + @"OpenSSLTools\server.pfx", "pass_123");
                    // The stored procedures record the file names, not the contents, of the
                    // certificate and key that the proxy uses.
                    UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_VNC", "server.crt", strConnectionString);
                    UpdateForSSLTABLE("INSERT_UPDATE_SSL_KEY_FOR_VNC", "server.key", strConnectionString);
                    UpdateProgress("Processing.", 70);

                }

                // The secure-connection flag is written even when no PFX was bound.
                UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_IsSecureConnection", "True", strConnectionString);
                UpdateProgress("Processing.", 80);
                try
                {
                    // Grants the machine account access to the database. The extra wrapper keeps a
                    // grant failure from turning the run into an error after the certificate was
                    // bound.
                    this.Execute_Command_Windows_Remote_DB_Authentication(strConnectionString);
                }
                catch
                {

                }

                Common.Log.WriteLog(strMsg.ToString().Replace("pass_123", "************").Replace("fusion", "***********"), "Commands");

                // Success is reported whenever the sequence finishes without an uncaught
                // exception, whatever happened to individual commands.
                UpdateProgress("Completed.", 100);
                MessageBox.Show("Certificate Changed successfully", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "Change certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Requires a PFX path and a password, copies the PFX and any of the optional CRT, KEY and
        /// PEM files into both OpenSSLTools and HTMLVNC\websockify, and then hands over to
        /// ImportFromTrustedCA for validation, confirmation and binding. If any copy throws, the
        /// import is not started and the error is logged and shown.
        /// </summary>
        private void ImportFromLocalCA()
        {
            if (string.IsNullOrEmpty(this.txtFilePfx.Text))
            {
                MessageBox.Show("Please select PFX file", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(this.txtPwd.Password))
            {
                MessageBox.Show("Please Enter Password", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                // Replaces the builder set by btnApply_Click. Messages from this run, including
                // the import's, are logged here and logged again by btnApply_Click.
                strMsg = new System.Text.StringBuilder();
                this.CopyFile(this.txtFilePfx.Text);
                strMsg.AppendLine("PFX file uploaded successfully");
                if (!string.IsNullOrEmpty(this.txtFileCrt.Text))
                {
                    this.CopyFile(this.txtFileCrt.Text);
                    strMsg.AppendLine("CRT file uploaded successfully");
                }
                if (!string.IsNullOrEmpty(this.txtFileKey.Text))
                {
                    this.CopyFile(this.txtFileKey.Text);
                    strMsg.AppendLine("KEY file uploaded successfully");
                }
                if (!string.IsNullOrEmpty(this.txtFilePem.Text))
                {
                    this.CopyFile(this.txtFilePem.Text);
                    strMsg.AppendLine("PEM file uploaded successfully");
                }
                this.ImportFromTrustedCA();
                Common.Log.WriteLog(strMsg.ToString(), "Change Certificate");
            }
            catch (Exception er)
            {
                Common.Log.WriteLog(er.ToString(), "Change Certificate");
                MessageBox.Show(er.ToString(), "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Copies one file, keeping its name, into OpenSSLTools and HTMLVNC\websockify under
        /// SitePath, replacing any existing copy. The name is the text after the last backslash, so
        /// "C:\certs\site.pfx" becomes "site.pfx".
        /// </summary>
        private void CopyFile(string path)
        {
            string OpenSSlPath = this.SitePath + @"/OpenSSLTools/";
            string _copyfilevnc = this.SitePath + @"\HTMLVNC\websockify\";
            string[] strfilename = path.Split('\\');
            string filenames = strfilename[strfilename.Length - 1];
            filenames = OpenSSlPath + filenames;
            string filenamevnc = _copyfilevnc + strfilename[strfilename.Length - 1];
            // File.Copy without overwrite throws when the target exists, so an existing copy is
            // deleted first.
            if (!File.Exists(filenames ?? ""))
            {
                File.Copy(path, filenames ?? "");
            }
            else
            {
                File.Delete(filenames ?? "");
                File.Copy(path, filenames ?? "");
            }
            if (!File.Exists(filenamevnc))
            {
                File.Copy(path, filenamevnc);
            }
            else
            {
                File.Delete(filenamevnc);
                File.Copy(path, filenamevnc);
            }
        }
        /// <summary>
        /// Writes one manifest resource of this assembly to a file, replacing any existing file.
        /// The target is deleted before the resource is looked up, so a name with no matching
        /// resource leaves no file at all. Errors are shown in a message box and not rethrown, so
        /// the caller's loop goes on.
        /// </summary>
        public void ExtractSaveResource(String filename, String location)
        {
            try
            {
                if (File.Exists(location))
                {
                    File.Delete(location);
                }
                Assembly _assembly = Assembly.GetExecutingAssembly();
                var assemblyName = _assembly.GetName().Name;
                // Loads the assembly by its simple name and reads the resource from the assembly
                // returned.
                Assembly thisExe = System.Reflection.Assembly.Load(assemblyName);
                System.IO.Stream file = thisExe.GetManifestResourceStream(filename);
                if (file != null)
                {
                    BinaryReader changesBinaryReader = new BinaryReader(file);
                    FileStream changesFileStream = new FileStream(location, FileMode.Create);
                    BinaryWriter changesBinaryWriter = new BinaryWriter(changesFileStream);
                    // The whole resource is read with one Read call into a buffer sized to the
                    // stream length.
                    byte[] changesByteArray = new byte[file.Length];
                    file.Read(changesByteArray, 0, changesByteArray.Length);
                    changesBinaryWriter.Write(changesByteArray);
                    changesBinaryReader.Close();
                    changesBinaryWriter.Close();
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Single-certificate variant. After the same scratch-folder setup as
        /// GenerateSelfSignedSSL_UEM, it creates one self-signed certificate with an unencrypted
        /// key, packs it into fusion.ca.cert.pfx, copies the results into OpenSSLTools and
        /// HTMLVNC\websockify, and binds that PFX. The scratch folder is deleted before binding, so
        /// only the copied files are used afterwards.
        /// </summary>
        private void GenerateSelfSignedSSL()
        {
            try
            {
                strMsg.AppendLine("Genetaing Self Signed Certificate");
                strDebuggInstallation = "0";
                string opensslExePath = string.Empty;
                string openssfullpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string newpath = string.Empty;
                string currentExecutablePath = this.SitePath;
                string FQDM_name = string.Empty;

                try
                {
                    LORVEBEX.DataLibrary.Scape objScape1 = new LORVEBEX.DataLibrary.Scape();
                    DataSet objds = objScape1.GetWeb_Server_Details();
                    FQDM_name = Convert.ToString(objds.Tables[0].Rows[0]["WebServerAddress"]);
                }
                catch (Exception ex)
                {
                    FQDM_name = "";
                    strMsg.AppendLine("FQDM Name Not Found.");
                    Common.Log.WriteLog("FQDM Name Not Found:" + ex.ToString(), "Change Certificate");
                }

                if (string.IsNullOrEmpty(FQDM_name))
                {
                    string hostName = Dns.GetHostName(); // Retrive the Name of HOST
                                                         // Get the IP
                    FQDM_name = Common.SiteConfig.GetLocalIPAddress();
                }
                FQDM_name = new string((FQDM_name ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' || c == ':').ToArray());
                string driveRoot = currentExecutablePath.Substring(0, 3);
                newpath = driveRoot + "LORVEBEX\\Templenovo";

                bool isExists = System.IO.Directory.Exists(newpath);
                if (isExists)
                {
                    DeleteExistsingFiles(newpath);
                }
                System.IO.Directory.CreateDirectory(newpath);
                strMsg.AppendLine("Creating temporory environment, for generate certificate");

                UpdateProgress("Copying Files...", 10);
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\libeay32.dll", newpath + @"\libeay32.dll");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\newandroid.txt", newpath + @"\newandroid.txt");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\openssl.cnf", newpath + @"\openssl.cnf");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\openssl.exe", newpath + @"\openssl.exe");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\server.cnf", newpath + @"\server.cnf");
                }
                catch
                {

                }
                try
                {
                    File.Copy(currentExecutablePath + @"OpenSSLTools\ssleay32.dll", newpath + @"\ssleay32.dll");
                }
                catch
                {

                }
                string config = newpath + @"\openssl.cnf";
                Environment.SetEnvironmentVariable("OPENSSL_CONF", config);
                opensslExePath = newpath + @"\openssl.exe";
                strMsg.AppendLine("Temporory environment created, for generate certificate");
                UpdateProgress("Executing Files...", 20);
                openssfullpath = newpath;
                try
                {
                    // The command is logged here and logged again by ExecuteCommand. -nodes writes
                    // the key without encryption, and the certificate is self-signed with the
                    // cleaned address as CN and valid for 3650 days.
                    strMsg.AppendLine("Executed command:" + opensslExePath + " req –sha256 -subj \"/CN=" + FQDM_name + "/O=LORVEBEX/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + "\" -new -newkey rsa:2048 -days 3650 -nodes -x509 -keyout fusion.ca.key -out fusion.ca.cert");
                    ExecuteCommand(opensslExePath + " req –sha256 -subj \"/CN=" + FQDM_name + "/O=LORVEBEX/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + "\" -new -newkey rsa:2048 -days 3650 -nodes -x509 -keyout fusion.ca.key -out fusion.ca.cert", newpath, ref strMsg);
                    // Pauses three seconds after the command returns, before checking for its
                    // output.
                    System.Threading.Thread.Sleep(3000);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error#Generate  req –sha256 -subj \"/CN=" + FQDM_name + "/O=LORVEBEX/C=" + System.Globalization.RegionInfo.CurrentRegion.Name + "\" -new -newkey rsa:2048 -days 3650 -nodes -x509 -keyout fusion.ca.key -out fusion.ca.cert");
                }
                UpdateProgress("Executing Files...", 30);
                openssfullpath = newpath;

                try
                {
                    // Old copies are deleted only when a new certificate exists, but both copies
                    // are attempted either way with their failures ignored; without a new
                    // certificate the previous files stay in place.
                    if (File.Exists(openssfullpath + "\\fusion.ca.cert"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"OpenSSLTools\fusion.ca.cert");
                        }
                        catch
                        {

                        }
                        try
                        {
                            File.Delete(currentExecutablePath + @"HTMLVNC\websockify\fusion.ca.cert");
                        }
                        catch
                        {

                        }
                    }
                    try
                    {
                        File.Copy(openssfullpath + "\\fusion.ca.cert", currentExecutablePath + @"OpenSSLTools\fusion.ca.cert");
                    }
                    catch
                    {

                    }
                    try
                    {
                        File.Copy(openssfullpath + "\\fusion.ca.cert", currentExecutablePath + @"HTMLVNC\websockify\fusion.ca.cert");
                    }
                    catch
                    {

                    }

                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# Copy Files fusion.ca.cert");
                }
                UpdateProgress("Executing Files...", 40);
                try
                {
                    if (File.Exists(openssfullpath + "\\fusion.ca.key"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\fusion.ca.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\fusion.ca.key", currentExecutablePath + @"\OpenSSLTools\fusion.ca.key");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\fusion.ca.key");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\fusion.ca.key", currentExecutablePath + @"\HTMLVNC\websockify\fusion.ca.key");

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# Copy Files fusion.ca.key");
                }
                UpdateProgress("Executing Files...", 50);
                try
                {
                    // The first line logs the command with the password masked. ExecuteCommand
                    // then logs the real command, which the final log write masks.
                    strMsg.AppendLine("Executed command:" + opensslExePath + " pkcs12 -passout pass:********** -export -cacerts -in fusion.ca.cert -out fusion.ca.cert.pfx -inkey fusion.ca.key");
                    // Packs the certificate and key into fusion.ca.cert.pfx under the fixed
                    // password that InstallCertificate receives below.
                    ExecuteCommand(opensslExePath + " pkcs12 -passout pass:fusion -export -cacerts -in fusion.ca.cert -out fusion.ca.cert.pfx -inkey fusion.ca.key", newpath, ref strMsg);
                    System.Threading.Thread.Sleep(3000);
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# Copy Files fusion.ca.key");
                }
                try
                {
                    if (File.Exists(openssfullpath + "\\fusion.ca.cert.pfx"))
                    {
                        try
                        {
                            File.Delete(currentExecutablePath + @"\OpenSSLTools\fusion.ca.cert.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\fusion.ca.cert.pfx", currentExecutablePath + @"\OpenSSLTools\fusion.ca.cert.pfx");
                        try
                        {
                            File.Delete(currentExecutablePath + @"\HTMLVNC\websockify\fusion.ca.cert.pfx");
                        }
                        catch
                        {

                        }
                        File.Copy(openssfullpath + "\\fusion.ca.cert.pfx", currentExecutablePath + @"\HTMLVNC\websockify\fusion.ca.cert.pfx");

                    }
                }
                catch (Exception er)
                {
                    Common.Log.WriteLog(er.ToString(), "Change Certificate: Error# Copy Files fusion.ca.cert.pfx");
                }
                UpdateProgress("Processing...", 60);
                Environment.SetEnvironmentVariable("OPENSSL_CONF", string.Empty);
                // The scratch folder is removed before binding; the binding reads the copy in
                // OpenSSLTools.
                DeleteExistsingFiles(newpath);
                strConnectionString = Common.SQLConnection.GetConnectionString();

                // Binding depends on the copy in OpenSSLTools, so a failed pkcs12 step skips the
                // bind, while the flag and the grants below still run.
                if (File.Exists(currentExecutablePath + @"\OpenSSLTools\fusion.ca.cert.pfx"))
                {
                    UpdateProgress("Binding files to IIS Site...", 60);
                    this.InstallCertificate(this.VMS_SITE, this.SitePath + @"OpenSSLTools\fusion.ca.cert.pfx", "fusion");
                    // Records the certificate and key file names that were just copied into
                    // HTMLVNC\websockify for the proxy.
                    UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_VNC", "fusion.ca.cert", strConnectionString);
                    UpdateForSSLTABLE("INSERT_UPDATE_SSL_KEY_FOR_VNC", "fusion.ca.key", strConnectionString);
                    UpdateProgress("Processing.", 70);

                }
                UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_IsSecureConnection", "True", strConnectionString);
                UpdateProgress("Processing.", 80);
                // This call has no extra wrapper here; its own outer catch shows any failure
                // without rethrowing.
                this.Execute_Command_Windows_Remote_DB_Authentication(strConnectionString);
                Common.Log.WriteLog(strMsg.ToString().Replace("pass:fusion", "pass:**********"), "Commands");

                UpdateProgress("Completed.", 100);
                MessageBox.Show("Certificate Changed successfully", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "Change certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Recursively deletes the folder if it is present. A failure is shown but not rethrown,
        /// and the caller's CreateDirectory then simply reuses the existing folder.
        /// </summary>
        private void DeleteExistsingFiles(string newdirectorypath)
        {
            try
            {
                if (System.IO.Directory.Exists(newdirectorypath))
                {
                    System.IO.Directory.Delete(newdirectorypath, true);
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message, "Change certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Adds this computer's domain account, written DOMAIN\HOST$, as a database user and puts
        /// it in db_owner, using the connection string passed in. The domain part is the first
        /// label of the machine's DNS domain, so "corp.example.com" and host "WEB01" give
        /// "corp\WEB01$". On a machine with no DNS domain it returns without touching the database.
        /// Errors are shown or appended to strMsg and never rethrown.
        /// </summary>
        public void Execute_Command_Windows_Remote_DB_Authentication(string ConnectionString)
        {
            try
            {
                SqlConnection objSqlConnection = new SqlConnection();

                string domainname = IPGlobalProperties.GetIPGlobalProperties().DomainName;

                string ServerName = Dns.GetHostName();
                string strServerName = string.Empty;
                bool isMoreThan15Digit = false;
                // Computer account names are limited to the 15-character NetBIOS length, so for
                // longer host names the truncated form is granted as well: "APPSERVERPROD01X" (16
                // characters) gives "APPSERVERPROD01".
                if (ServerName.Length > 15)
                {
                    strServerName = ServerName.Substring(0, 15);
                    isMoreThan15Digit = true;
                }
                string strDomainPrefix = string.Empty;
                if (domainname.Contains("."))
                {
                    string[] domainParts = domainname.Trim().Split('.');
                    strDomainPrefix = domainParts[0].Trim();

                }
                else
                {
                    strDomainPrefix = domainname;
                }
                if (string.IsNullOrEmpty(strDomainPrefix))
                {
                    return;
                }

                try
                {
                    // getSqlCon returns a connection that is already open, so the block below
                    // closes and reopens it.
                    objSqlConnection = getSqlCon(ConnectionString);

                    try
                    {
                        if (objSqlConnection.State == System.Data.ConnectionState.Closed)
                        {
                            objSqlConnection.Open();
                        }
                        else if (objSqlConnection.State == System.Data.ConnectionState.Open)
                        {
                            objSqlConnection.Close();
                            objSqlConnection.Open();
                        }
                    }
                    catch (Exception exp11)
                    {
                        MessageBox.Show("1Execute_Command_Windows_Remote_DB_Authontication called error  " + exp11.ToString());
                    }

                    SqlCommand objCommnad = null;
                    SqlCommand objCommnad1 = null;

                    try
                    {
                        if (isMoreThan15Digit)
                        {
                            // Both commands pass the account name as a parameter rather than
                            // building it into the SQL text.
                            objCommnad = new SqlCommand("exec sp_grantdbaccess @machinename", objSqlConnection);
                            objCommnad.CommandType = CommandType.Text;
                            objCommnad.Parameters.AddWithValue("@machinename", strDomainPrefix + "\\" + strServerName + "$");
                            objCommnad.ExecuteNonQuery();

                            objCommnad1 = new SqlCommand("exec sp_addrolemember  'db_owner', @machinename", objSqlConnection);
                            objCommnad1.CommandType = CommandType.Text;
                            objCommnad1.Parameters.AddWithValue("@machinename", strDomainPrefix + "\\" + strServerName + "$");
                            objCommnad1.ExecuteNonQuery();
                            if (objCommnad != null)
                            {
                                objCommnad.Dispose();
                            }
                            if (objCommnad1 != null)
                            {
                                objCommnad1.Dispose();
                            }
                        }
                    }
                    catch (Exception exp11)
                    {
                        MessageBox.Show("2" + exp11.ToString(), "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // The full-name user and role membership are attempted even after the
                    // truncated pair; their errors go only to strMsg.
                    SqlCommand objCommnad11 = new SqlCommand("exec sp_grantdbaccess @machinename", objSqlConnection);
                    objCommnad11.Parameters.AddWithValue("@machinename", strDomainPrefix + "\\" + ServerName + "$");

                    SqlCommand objCommnad12 = new SqlCommand("exec sp_addrolemember  'db_owner', @machinename", objSqlConnection);
                    objCommnad12.Parameters.AddWithValue("@machinename", strDomainPrefix + "\\" + ServerName + "$");

                    try
                    {
                        objCommnad11.CommandType = CommandType.Text;
                        objCommnad11.ExecuteNonQuery();
                    }
                    catch (Exception exp)
                    {
                        strMsg.AppendLine("exec sp_grantdbaccess '" + strDomainPrefix + "\\" + ServerName + "$'" + exp.Message);
                    }

                    try
                    {
                        objCommnad12.CommandType = CommandType.Text;
                        objCommnad12.ExecuteNonQuery();
                    }
                    catch (Exception exp)
                    {
                        strMsg.AppendLine("exec sp_addrolemember  'db_owner','" + strDomainPrefix + "\\" + ServerName + "$'" + exp.Message);

                    }
                    if (objSqlConnection.State == System.Data.ConnectionState.Open)
                    {
                        objSqlConnection.Close();
                    }
                    if (objCommnad11 != null)
                    {
                        objCommnad11.Dispose();
                    }
                    if (objCommnad12 != null)
                    {
                        objCommnad12.Dispose();
                    }

                }

                catch (Exception exp)
                {
                    MessageBox.Show("3" + exp.ToString(), "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
                }



                finally
                {
                    if (objSqlConnection != null)
                    {
                        objSqlConnection.Close();
                        objSqlConnection.Dispose();
                    }
                }

            }

            catch (Exception exp1)
            {
                MessageBox.Show("4" + exp1.Message, "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Loads the PFX into the LocalMachine personal store with a persisted, exportable machine
        /// key and makes it the site's https binding on SITE_PORT for all addresses with no host
        /// name. The first https binding and the first http binding are removed before the
        /// certificate is added to the store and bound by its hash. Sets IsErr and returns false
        /// when loading, binding or committing fails; returns true otherwise, also when siteName is
        /// not found, in which case nothing changes.
        /// </summary>
        public bool InstallCertificate(string siteName, string certName, string strPassword)
        {
            try
            {
                X509Certificate2 certificate;
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                // OpenExistingOnly makes the call fail rather than create the store if it is
                // missing.
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                using (ServerManager serverManager = new ServerManager())
                {
                    Site site = serverManager.Sites[siteName];
                    if (site != null)
                    {
                        // A wrong password or an unreadable file throws here, and the outer
                        // handler shows the message and returns false.
                        certificate = new X509Certificate2(certName, strPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        try
                        {
                            Binding b = null;
                            // First throws when no binding matches, and the empty catch absorbs
                            // it. Because both removals share one try, a site without an https
                            // binding also keeps its http binding.
                            b = site.Bindings.First(b2 => b2.Protocol.Equals("https"));
                            if (b != null)
                            {
                                site.Bindings.Remove(b);
                            }

                            b = site.Bindings.First(b3 => b3.Protocol.Equals("http"));
                            if (b != null)
                            {
                                site.Bindings.Remove(b);
                            }
                        }
                        catch
                        {

                        }
                        if (httpsBinding != null)
                        {
                            site.Bindings.Add(httpsBinding);
                        }
                        else
                        {
                            try
                            {
                                store.Add(certificate);

                                // Binding information "*:8443:" means every IP address, port 8443
                                // and no host name; the store name tells IIS where to find the
                                // certificate by its hash.
                                Binding httpsBinding = site.Bindings.Add("*:" + SITE_PORT + ":", certificate.GetCertHash(), store.Name);
                                httpsBinding.Protocol = "https";
                                // The site's application defaults now allow only https.
                                site.ApplicationDefaults.EnabledProtocols = "https";
                                store.Close();
                                strMsg.AppendLine("pfx Certificate file bind successfully.");
                            }
                            catch (Exception er)
                            {
                                IsErr = true;
                                strMsg.AppendLine("###Error:" + er.Message);
                                MessageBox.Show(er.Message);

                                return false;
                            }

                        }
                    }
                    try
                    {

                        // None of the binding changes reach the IIS configuration until this
                        // commit.
                        serverManager.CommitChanges();

                    }

                    catch (Exception er)
                    {
                        IsErr = true;
                        string message = @"Source: " + er.Source.ToString() + Environment.NewLine +
                                       @"Message: " + er.Message + Environment.NewLine +
                                       @"StackTrace: " + er.StackTrace;
                        // Walks the inner exceptions and appends their details to strMsg.
                        for (Exception inner = er.InnerException; inner != null; inner = inner.InnerException)
                        {
                            message += Environment.NewLine + @"Inner Exception" + Environment.NewLine;
                            message += @"Source: " + inner.Source.ToString() + Environment.NewLine +
                                       @"Message: " + inner.Message + Environment.NewLine +
                                       @"StackTrace: " + inner.StackTrace;
                            strMsg.AppendLine("###Error:" + message);
                        }
                        return false;
                    }


                }
            }
            catch (Exception er)
            {
                IsErr = true;
                strMsg.AppendLine("###Error:" + er.Message);
                 MessageBox.Show("Something goes wrong:" + er.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs a command line through cmd /c in the given folder, with no window, and waits for it
        /// to finish. Going through cmd is what makes the &gt; redirections in the generator
        /// commands work. The exit code and the redirected output are not read, so callers judge
        /// success only by whether the expected file exists afterwards. The command is appended to
        /// strMsg before it runs, passwords included.
        /// </summary>
        private static void ExecuteCommand(string command, string DirPath, ref System.Text.StringBuilder strMsg)
        {
            strMsg.AppendLine(command);
            var procStartInfo = new ProcessStartInfo("cmd", "/c " + command);
            procStartInfo.WorkingDirectory = DirPath;
            procStartInfo.FileName = "cmd.exe";
            procStartInfo.CreateNoWindow = true;
            procStartInfo.UseShellExecute = false;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = true;
            procStartInfo.Arguments = "/c " + command;
            var proc = new Process();
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit();

        }
        /// <summary>
        /// Validates the form, asks for confirmation, stops the configured site, binds the chosen
        /// PFX to the matching IIS sites, records the file names in the database and restarts a
        /// site. Returns false when validation fails, the user declines or InstallCertificate
        /// fails, the site being started again first. Returns true after any other confirmed run,
        /// including one where nothing was bound because StopSite returned true or the PFX file was
        /// gone.
        /// </summary>
        private bool ImportFromTrustedCA()
        {
            if (ValidateFormInput())
            {
                MessageBoxResult dr = MessageBox.Show("Are you sure to process for Certificate upload.", "Change Certificate confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dr == MessageBoxResult.Yes)
                {
                    UpdateProgress("Initiating...", 1);
                    MessageBox.Show("Please wait while completion,Do not Close Application or Shut down your , It will take few Second's.", "Application Database", MessageBoxButton.OK, MessageBoxImage.Warning);

                    IsErr = false;
                    this.password = txtPwd.Password;
                    this.strpfxfile = txtFilePfx.Text;
                    string SiteName = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                    // This is Common.SiteConfig.StopSite, not the static StopSite of this class;
                    // processing continues only when it returns false.
                    if (!Common.SiteConfig.StopSite(SiteName))
                    {
                        UpdateProgress("Please Wait...", 10);

                        if (File.Exists(this.strpfxfile))
                        {
                            UpdateProgress("Processing", 15);
                            using (ServerManager serverManager = new ServerManager())
                            {
                                // Only sites named exactly FDM or LTM are bound. VMS_SITE is
                                // set to each one bound, so the last of them is restarted below.
                                foreach (Site site in serverManager.Sites)
                                {
                                    UpdateProgress("Processing", 20);
                                    if (site.Name == "FDM" || site.Name == "LTM")
                                    {
                                        UpdateProgress("Processing", 30);
                                        this.VMS_SITE = site.Name;
                                        strConnectionString = Common.SQLConnection.GetConnectionString();

                                        if (!InstallCertificate(this.VMS_SITE, this.strpfxfile, this.password))
                                        {
                                            Common.SiteConfig.StartSite(this.VMS_SITE);
                                            return false;
                                        }
                                        UpdateProgress("Processing", 40);
                                        // The CRT name stored is taken from the CRT box, not from
                                        // the PFX path. "C:\certs\site.crt" gives "site.crt", and
                                        // an empty box writes nothing, so the stored name stays;
                                        // the KEY name below is handled the same way.
                                        string[] str = this.strpfxfile.Split('\\');
                                        string crtfile = str[str.Length - 1];
                                        str = this.txtFileCrt.Text.Split('\\');
                                        crtfile = str[str.Length - 1];
                                        if (crtfile != string.Empty)
                                            UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_VNC", crtfile, strConnectionString);
                                        UpdateProgress("Processing", 50);
                                        str = this.txtFileKey.Text.Split('\\');
                                        string keyfile = str[str.Length - 1];
                                        if (keyfile != string.Empty)
                                            UpdateForSSLTABLE("INSERT_UPDATE_SSL_KEY_FOR_VNC", keyfile, strConnectionString);
                                        UpdateProgress("Processing", 60);
                                        UpdateForSSLTABLE("INSERT_UPDATE_SSL_FOR_IsSecureConnection", "True", strConnectionString);
                                        UpdateProgress("Processing", 70);
                                    }
                                }
                            }

                            // The restart runs even when no FDM or LTM site was found.
                            UpdateProgress("Site restarting", 80);

                            // Common.SiteConfig.StartSite is tried first; Start_IISSite starts the
                            // site by name only if that call throws.
                            try
                            {
                                if (Common.SiteConfig.StartSite(this.VMS_SITE))
                                {
                                    // IsErr here reflects a failure in InstallCertificate during
                                    // this run.
                                    if (IsErr)
                                    {
                                        Common.Log.WriteLog(this.VMS_SITE + " Web Site Started .", "Change Certificate");
                                        MessageBox.Show("Unable to start Web Site,Please contact with administrator.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    if (Start_IISSite(this.VMS_SITE))
                                    {
                                        MessageBox.Show("Web site started successfully.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    else
                                    {
                                        Common.Log.WriteLog(this.VMS_SITE + " Web Site Unbale start,Please contact with administrator .", "Change Certificate");
                                        MessageBox.Show(this.VMS_SITE + " Web Site Unbale start,Please contact with administrator.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                                catch
                                {
                                    Common.Log.WriteLog(this.VMS_SITE + " Web Site Unbale start,Please contact with administrator .", "Change Certificate");
                                    MessageBox.Show(this.VMS_SITE + " Web Site Unbale start,Please contact with administrator.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }

                            UpdateProgress("Completed.", 100);
                            Common.Log.WriteLog("PFX Certificate Added successfullly.", "Change Certificate");
                            MessageBox.Show("Certificate Updated succesfully.", "Change Certificate", MessageBoxButton.OK, MessageBoxImage.Information);
                            // The inputs are cleared only on this path; after a failure or a
                            // skipped run the form keeps its values.
                            this.txtFilePfx.Text = string.Empty;
                            this.txtFileCrt.Text = string.Empty;
                            this.txtFileKey.Text = string.Empty;
                            this.txtFilePem.Text = string.Empty;

                            this.txtPwd.Password = string.Empty;
                            this.HideProgress();
                        }
                    }

                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Stops the named site when it is started and has at least one IP:port:host binding with
        /// an endpoint, and turns off its automatic start so that IIS does not start it again.
        /// Errors are logged and the current flag is returned.
        /// </summary>
        public static bool StopSite(string SiteName)
        {
            bool wasRunning = false;

            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection sc = serverManager.Sites;
                    if (sc != null)
                    {
                        foreach (Site site in sc)
                        {
                            if (site.Name == SiteName)
                            {
                                if (site.State == ObjectState.Started)
                                {
                                    BindingCollection binds = site.Bindings;
                                    foreach (Binding b in binds)
                                    {
                                        if (b.IsIPPortHostBinding && b.EndPoint != null)
                                        {
                                            { wasRunning = true; }
                                            site.ServerAutoStart = false;
                                            site.Stop();
                                            { wasRunning = false; }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    serverManager.CommitChanges();
                }
                return wasRunning;
            }
            catch (Exception er)
            {
                Common.Log.WriteLog(er.ToString(), "IIS");
                return wasRunning;
            }
        }
        /// <summary>
        /// Starts the site whose name matches VMS_SITE, ignoring case and surrounding spaces, if it
        /// is stopped, stopping or in an unknown state, and turns automatic start back on. Returns
        /// true at the first match. Returns false when no such site exists or it is already
        /// running, and also after logging any error.
        /// </summary>
        private bool Start_IISSite(string VMS_SITE)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection sc = serverManager.Sites;
                    if (sc != null)
                    {
                        foreach (Site site in sc)
                        {
                            if (site.State == ObjectState.Stopped || site.State == ObjectState.Unknown || site.State == ObjectState.Stopping)
                            {
                                if (site.Name.Trim().ToUpper() == VMS_SITE.Trim().ToUpper())
                                {
                                    site.ServerAutoStart = true;
                                    site.Start();
                                    serverManager.CommitChanges();
                                    return true;
                                }
                            }
                        }
                    }
                    serverManager.CommitChanges();
                }
                return false;
            }
            catch (Exception er)
            {
                Common.Log.WriteLog(er.ToString(), "Start IIS Site");

                return false;
            }
        }
        /// <summary>
        /// Starts every site that is stopped, stopping or in an unknown state, turns automatic
        /// start on for each, and then commits. The result is the wasRunning flag, which stays
        /// false.
        /// </summary>
        private static bool StartSite(string StoppedSiteName)
        {
            bool wasRunning = false;
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection sc = serverManager.Sites;
                    if (sc != null)
                    {
                        foreach (Site site in sc)
                        {
                            if (site.State == ObjectState.Stopped || site.State == ObjectState.Unknown || site.State == ObjectState.Stopping)
                            {
                                site.ServerAutoStart = true;
                                site.Start();
                            }
                        }

                    }
                    serverManager.CommitChanges();
                }
                return wasRunning;
            }
            catch (Exception er)
            {
                Common.Log.WriteLog(er.ToString(), "Start IIS Site");
                return wasRunning;
            }
        }
        /// <summary>
        /// Stops every started site that has an IP:port:host binding with an endpoint and turns off
        /// its automatic start; when debug output is on, a message is shown first.
        /// </summary>
        private static bool StopSite(int Port)
        {
            bool wasRunning = false;
            if (strDebuggInstallation.Trim() == "1")
            {
                System.Windows.MessageBox.Show("StopSite Called!");
            }
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection sc = serverManager.Sites;
                    if (sc != null)
                    { //this loop to check all sites 
                        foreach (Site site in sc)
                        {
                            if (site.State == ObjectState.Started)
                            {
                                BindingCollection bindingC = site.Bindings;
                                foreach (Binding b in bindingC)
                                {
                                    if (b.IsIPPortHostBinding && b.EndPoint != null)
                                    {
                                        { wasRunning = true; }
                                        site.ServerAutoStart = false;
                                        site.Stop();
                                        { wasRunning = false; }
                                    }
                                }
                            }
                        }
                    }
                    serverManager.CommitChanges();
                }
                return wasRunning;
            }
            catch (Exception er)
            {
                Common.Log.WriteLog(er.ToString(), "Stop IIS Site");
                return wasRunning;
            }
        }

        /// <summary>
        /// Checks that a PFX path and a non-blank password are given, that the PFX opens with that
        /// password when the configured site exists, and that the database connection string is
        /// present and can be opened. Each failure shows a message and returns false, and the
        /// caller proceeds only on true.
        /// </summary>
        private bool ValidateFormInput()
        {
            try
            {
                if (this.txtFilePfx.Text.Trim() == "" || this.txtFilePfx.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Please Select pfx file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.txtFilePfx.Focus();
                    return false;
                }
                // A password made only of spaces is rejected, but the untrimmed value is what
                // opens the PFX.
                if (this.txtPwd.Password == "" || this.txtPwd.Password.Trim().Length == 0)
                {
                    MessageBox.Show("Please enter the password.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.txtPwd.Focus();
                    return false;
                }
                IsErr = false;
                this.password = txtPwd.Password;
                this.strpfxfile = txtFilePfx.Text;
                string SiteName = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                #region Certificate Validation
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                using (ServerManager serverManager = new ServerManager())
                {
                    Site site = serverManager.Sites[SiteName];
                    if (site != null)
                    {
                        // Loading the PFX is the password check: a wrong password throws, and the
                        // outer catch returns false.
                        X509Certificate2 certificate = new X509Certificate2(this.strpfxfile, this.password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    }
                }
                #endregion
                #region Database Validation
                string Conn = Common.SQLConnection.GetConnectionString();
                SqlConnection objSqlConnection = new SqlConnection(Conn);
                // An empty connection string ends validation with its own message before any open
                // is tried.
                if (string.IsNullOrEmpty(Conn))
                {
                    MessageBox.Show("Database connection not found.", "Certificate Chnage", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                try
                {
                    using (objSqlConnection)
                    {

                        if (objSqlConnection != null)
                        {
                            if (objSqlConnection.State == System.Data.ConnectionState.Closed)
                            {
                                objSqlConnection.Open();
                            }
                            else if (objSqlConnection.State == System.Data.ConnectionState.Open)
                            {
                                objSqlConnection.Close();
                                objSqlConnection.Open();
                            }
                        }

                        if (objSqlConnection.State == System.Data.ConnectionState.Open)
                        {
                            objSqlConnection.Close();
                        }

                    }

                }
                catch (Exception er)
                {
                    MessageBox.Show(er.Message, "Certificate Change", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                #endregion
                return true;
            }
            catch (Exception exp1)
            {
                MessageBox.Show("Something goes wrong,Please contact with administrator:" + exp1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }



        }
        /// <summary>
        /// Shows an open dialog and stores the chosen path in the text box selected by FileType
        /// (pem, crt, key or pfx); the other boxes keep their text. Opening the stream checks that
        /// the file can be read before the path is accepted. OpenSSLTools is created under SitePath
        /// beforehand if it is missing, and cancelling the dialog leaves every box unchanged.
        /// </summary>
        private void UploadFile(string DialogTitleText, string DialogFilesFilter, string DialogInitialDirectory, string FileType)
        {
            try
            {
                System.IO.Stream stream = null;
                // Setup and show the OpenFileDialog
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = DialogTitleText;
                dlg.Filter = DialogFilesFilter;
                dlg.InitialDirectory = DialogInitialDirectory;
                string OpenSSlPath = this.SitePath + "/OpenSSLTools/";
                if (!Directory.Exists(OpenSSlPath))
                {
                    Directory.CreateDirectory(OpenSSlPath);
                }
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        if ((stream = dlg.OpenFile()) != null)
                        {
                            using (stream)
                            {
                                // Multiselect is not enabled, so the loop body runs once, for
                                // dlg.FileName.
                                foreach (var file in dlg.FileNames)
                                {
                                    txtFilePem.Text = (FileType == "pem") ? dlg.FileName : txtFilePem.Text;
                                    txtFileCrt.Text = (FileType == "crt") ? dlg.FileName : txtFileCrt.Text;
                                    txtFileKey.Text = (FileType == "key") ? dlg.FileName : txtFileKey.Text;
                                    txtFilePfx.Text = (FileType == "pfx") ? dlg.FileName : txtFilePfx.Text;
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception exp1)
            {
                MessageBox.Show("Something goes wrong,Please contact with administrator:" + exp1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Creates and opens a connection for the given string and returns it open; the caller owns
        /// it and must close it. Error numbers 18452 and 18456 are SQL Server login failures, and
        /// for these the installer session, when present, is marked as not connected. Any failure
        /// is rethrown as a plain Exception whose message carries the source, message and stack
        /// trace of the error and of its inner errors.
        /// </summary>
        public static SqlConnection getSqlCon(string SqlConnectionstring)
        {

            try
            {
                SqlConnection sqlCon = new SqlConnection(SqlConnectionstring);
                if (strDebuggInstallation == "1")
                {
                    System.Windows.MessageBox.Show("getSqlCon called : " + SqlConnectionstring);
                }

                if (sqlCon != null)
                {
                    if (sqlCon.State == System.Data.ConnectionState.Closed)
                    {
                        sqlCon.Open();

                    }
                    else if (sqlCon != null)
                    {
                        sqlCon.Close();
                        if (strDebuggInstallation == "1")
                        {
                            System.Windows.MessageBox.Show("getSqlCon called : " + sqlCon.ConnectionString);
                        }
                        sqlCon.Open();
                    }
                }
                return sqlCon;
            }
            catch (SqlException ex)
            {
                if (ex.Number == 18452 || ex.Number == 18456)
                {
                    if (ses != null)
                    {
                        ses["IS_DB_CONNECTED"] = "False";
                        ses["SQLReadWrite_Check"] = "BAD";

                    }

                    if (strDebuggInstallation == "1")
                    {
                        System.Windows.MessageBox.Show("You do not have permission to read/write database. Please contact your system administrator for permission.", ses["ProductName"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                string strMessage = @"1- getSqlCon   Source: " + ex.Source.ToString() + Environment.NewLine +
                                   @"Message: " + ex.Message + Environment.NewLine +
                                   @"StackTrace: " + ex.StackTrace;
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    strMessage += Environment.NewLine + @"Inner Exception" + Environment.NewLine;
                    strMessage += @"Source: " + inner.Source.ToString() + Environment.NewLine +
                               @"Message: " + inner.Message + Environment.NewLine +
                               @"StackTrace: " + inner.StackTrace;

                }
                if (strDebuggInstallation == "1")
                {
                    System.Windows.MessageBox.Show("getSqlCon called 1: " + strMessage);
                }
                // An exception thrown inside a catch clause is not handled by the sibling catch
                // below, so this message reaches the caller unchanged.
                throw new Exception(strMessage);

            }
            catch (Exception Ex)
            {
                string strMessage = @"1- getSqlCon   Source: " + Ex.Source.ToString() + Environment.NewLine +
                                  @"Message: " + Ex.Message + Environment.NewLine +
                                  @"StackTrace: " + Ex.StackTrace;
                for (Exception inner = Ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    strMessage += Environment.NewLine + @"Inner Exception" + Environment.NewLine;
                    strMessage += @"Source: " + inner.Source.ToString() + Environment.NewLine +
                               @"Message: " + inner.Message + Environment.NewLine +
                               @"StackTrace: " + inner.StackTrace;

                }
                throw new Exception(strMessage);
            }
        }
        private void UpdateForSSLTABLE(string spName, string FileName, string SqlConnectionString)
        {
            SqlConnection sqlCon = new SqlConnection();
            try
            {
                if (strDebuggInstallation == "1")
                {
                    System.Windows.MessageBox.Show("UpdateForSSLTABLE called SqlConnectionString " + SqlConnectionString);
                }

                sqlCon = getSqlCon(SqlConnectionString);

                try
                {
                    if (sqlCon.State == System.Data.ConnectionState.Closed)
                    {
                        sqlCon.Open();
                    }
                    else if (sqlCon.State == System.Data.ConnectionState.Open)
                    {
                        sqlCon.Close();
                        sqlCon.Open();
                    }
                }
                catch (Exception er)
                {
                    strMsg.AppendLine("###Error:Update Database for SSL2:" + er.Message);
                }
                // The using block disposes the connection when it ends, and the finally below
                // closes and disposes it again.
                using (sqlCon)
                {
                    SqlCommand command = new SqlCommand(spName, sqlCon);
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@parameter_value", SqlDbType.VarChar, 255);
                    command.Parameters["@parameter_value"].Value = FileName;
                    command.ExecuteNonQuery();
                    if (sqlCon.State == System.Data.ConnectionState.Open)
                    {
                        sqlCon.Close();
                    }
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            catch (Exception er)
            {
                strMsg.AppendLine("###Error:Update Database for SSL2:" + er.Message);

            }
            finally
            {
                if (sqlCon != null)
                {
                    sqlCon.Close();
                    sqlCon.Dispose();
                }
            }

        }
        /// <summary>
        /// Asks the hosting AppSettings window to show the previous page; like Next, it throws if
        /// the page is hosted in another window type.
        /// </summary>
        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings app = (AppSettings)Window.GetWindow(this);
            app.SwitchPreviousMenu();
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings app = (AppSettings)Window.GetWindow(this);
            app.SwitchNextMenu();
        }

        /// <summary>
        /// Clears only the PFX path and the password; the CRT, KEY and PEM boxes keep their values.
        /// </summary>
        private void btnClear_Click_3(object sender, RoutedEventArgs e)
        {
            this.txtFilePfx.Text = string.Empty;
            this.txtPwd.Password = string.Empty;
        }

        /// <summary>
        /// Resets the form so that everything is hidden, then shows what the chosen source needs:
        /// index 1 shows the PFX path and password, index 2 shows all four file boxes and the
        /// password, and index 3 shows only the description text. Apply and Clear appear for any
        /// index above 0.
        /// </summary>
        private void ddlCerttificate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The XAML sets SelectedIndex on the ComboBox while it loads, which raises this event
            // before the controls declared after the ComboBox exist. Testing one of those controls
            // for null skips the reset during that first call.
            if (btnSelectFileCrt != null)
            {
                lblcrt.Visibility = System.Windows.Visibility.Hidden;
                lblpwd.Visibility = System.Windows.Visibility.Hidden;
                lblpem.Visibility = System.Windows.Visibility.Hidden;
                lblpfx.Visibility = System.Windows.Visibility.Hidden;
                lblkey.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFileCrt.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFileKey.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFilePem.Visibility = System.Windows.Visibility.Hidden;
                btnSelectFilePfx.Visibility = System.Windows.Visibility.Hidden;
                txtFileCrt.Visibility = System.Windows.Visibility.Hidden;
                txtFilePem.Visibility = System.Windows.Visibility.Hidden;
                txtFileKey.Visibility = System.Windows.Visibility.Hidden;
                txtFilePfx.Visibility = System.Windows.Visibility.Hidden;
                txtPwd.Visibility = System.Windows.Visibility.Hidden;
                txtSelfSignDescr.Visibility = System.Windows.Visibility.Hidden;
                btnClear.IsEnabled = false;
                btnApply.IsEnabled = false;
                btnClear.Visibility = System.Windows.Visibility.Hidden;
                btnApply.Visibility = System.Windows.Visibility.Hidden;
            }
            if (ddlCerttificate.SelectedIndex > 0)
            {
                btnClear.IsEnabled = true;
                btnApply.IsEnabled = true;
                btnClear.Visibility = System.Windows.Visibility.Visible;
                btnApply.Visibility = System.Windows.Visibility.Visible;
            }
            if (ddlCerttificate.SelectedIndex == 3)
            {
                txtSelfSignDescr.Visibility = System.Windows.Visibility.Visible;
            }
            if (ddlCerttificate.SelectedIndex == 1)
            {

                txtFilePfx.Visibility = System.Windows.Visibility.Visible;
                btnSelectFilePfx.Visibility = System.Windows.Visibility.Visible;
                txtPwd.Visibility = System.Windows.Visibility.Visible;

                btnClear.IsEnabled = true;
                btnApply.IsEnabled = true;

                lblpfx.Visibility = System.Windows.Visibility.Visible;
                lblpwd.Visibility = System.Windows.Visibility.Visible;

                // Returning here keeps the index 2 block from running for index 1.
                return;
            }

            if (ddlCerttificate.SelectedIndex == 2)
            {
                txtPwd.Visibility = System.Windows.Visibility.Visible;
                btnSelectFileCrt.Visibility = System.Windows.Visibility.Visible;
                btnSelectFileKey.Visibility = System.Windows.Visibility.Visible;
                btnSelectFilePem.Visibility = System.Windows.Visibility.Visible;
                btnSelectFilePfx.Visibility = System.Windows.Visibility.Visible;
                txtFileCrt.Visibility = System.Windows.Visibility.Visible;
                txtFilePem.Visibility = System.Windows.Visibility.Visible;
                txtFileKey.Visibility = System.Windows.Visibility.Visible;
                txtFilePfx.Visibility = System.Windows.Visibility.Visible;
                btnClear.Visibility = System.Windows.Visibility.Visible;
                btnApply.Visibility = System.Windows.Visibility.Visible;
                btnClear.IsEnabled = true;
                btnApply.IsEnabled = true;
                lblcrt.Visibility = System.Windows.Visibility.Visible;
                lblpwd.Visibility = System.Windows.Visibility.Visible;
                lblpem.Visibility = System.Windows.Visibility.Visible;
                lblpfx.Visibility = System.Windows.Visibility.Visible;
                lblkey.Visibility = System.Windows.Visibility.Visible;

            }
        }
    }
}

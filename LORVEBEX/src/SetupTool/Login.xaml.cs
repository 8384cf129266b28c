/*
 * Implements the login window of a setup tool. The constructor checks whether another process with
 * the same name is running, then styles the window from app settings and a registry version. The
 * login button and the Enter key both run ValidateLogin, which takes one of three paths. Master
 * credentials from config open SqlTunner. A user name the database marks as a domain user is
 * checked by a stored procedure and Active Directory. Any other user is checked against the
 * database with an encrypted password. LoadAccess then sets p_UtilityAccess, and on success an
 * AppSettings window is filled in and shown, using ProjectIcon and UtilityName stored earlier by
 * Page_Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using DataAccessLayer;
using LORVEBEX.DataLibrary;
using System.Data;
using System.Configuration;
using LORVEBEX.AdminTool;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using Common;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using Microsoft.Deployment.WindowsInstaller;
using System.Management;
using System.Security.Cryptography;
using LORVEBEX.CommonLibrary;
using System.DirectoryServices;
using System.Windows.Media.Animation;
using System.Web.Services;
using WebDeviceManager;
using WebDeviceManager.DataAccess;
using WebDeviceManager.Common;
using WebDeviceManager.Interface;
using WebDeviceManager.Factory;


namespace SetupTool
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        public static int UserId;

        /// <summary>
        /// Win32 logon call: returns true when Windows accepts the user, domain and password, and
        /// writes a logon token handle into phToken.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern bool LogonUser(
        string userName,
        string domainName,
        string password,
        int logonType,
        int logonProvider,
        ref IntPtr phToken);

        /// <summary>
        /// InitializeComponent must run first because Page_Init writes to named XAML elements;
        /// Application_Startup runs between them.
        /// </summary>
        public Login()
        {
            InitializeComponent();
            Application_Startup();
            Page_Init();
        }

        private void Application_Startup()
        {
            //WPF call instead of main()
            Process proc = Process.GetCurrentProcess();
            // The current process matches its own name, so a count above one means another copy is
            // running.
            int count = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName).Count();
            if (count > 1)
            {
                MessageBox.Show("Already an instance is running...");
                // Shutdown does not end this constructor, so Page_Init still runs after the
                // message.
                App.Current.Shutdown();
            }
        }
        void Page_Init()
        {
            try
            {
                // Used as the assembly name in the relative "/Name;component/..." resource URIs
                // below, so it must match the assembly that holds the Resources folder.
                this.UtilityName = "ServerConfigurationManager";
                lvlVersionHdr.Content = Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["TooName"]);
                // The registry value has its underscores turned into dots, so "3_2_1" is shown as
                // "v3.2.1".
                lvlVersionHdr_Copy.Content = "v" + Convert.ToString((LORVEBEX.CommonLibrary.Regedit.GetValue("Version")).Replace('_', '.'));
                // These are the defaults kept when ProductIconConfig matches no case in the switch
                // below.
                string SetupBg = "Fusion-UEM.jpg";
                ProjectIcon = "Fusion-UEM.png";
                BrushConverter bc = new BrushConverter();
                //For Backgroud Color
                btnClose.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#374d65"));
                btnLogin.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#374d65"));

                BitmapImage liLogin;
                // When the EMM flag setting is "0" and the icon setting is the STD value, the
                // UDM-P branch is used instead. A missing key makes ToString throw, and the outer
                // catch then skips the rest of the styling.
                if (System.Configuration.ConfigurationManager.AppSettings["IsFusionEMM"].ToString() == "0" && System.Configuration.ConfigurationManager.AppSettings["ProductIconConfig"].ToString() == "FUSION-STD")
                {
                    ProductIconConfig = "FUSION-UDM-P";
                }
                else
                {
                    ProductIconConfig = System.Configuration.ConfigurationManager.AppSettings["ProductIconConfig"].ToString();
                }


                // Only this switch ignores case. ProductIconConfig keeps the casing it had in
                // config, and the later header colour check compares it exactly.
                switch (ProductIconConfig.ToUpper())
                {
                    #region Evritra
                    case "EVRITRA-STD":
                        SetupBg = "Evritra-LTM-Pro.jpg";
                        ProjectIcon = "Evritra-LTM-Pro.png";

                        btnClose.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#666"));
                        btnLogin.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#666"));

                        this.lblLoginCompanyFtrVersion.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        this.lblLoginCompanyFtr.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        break;
                    #endregion

                    #region Fusion Pro
                    case "FUSION-STD":
                        SetupBg = "FusionUDM-premium.jpg";
                        ProjectIcon = "FusionUDM-premium.png";

                        this.lblLoginCompanyFtrVersion.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        this.lblLoginCompanyFtr.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        break;
                    #endregion

                    #region Fusion EMM Enterprise
                    case "FUSION-ENTR":
                        SetupBg = "Fusion-UEM.jpg";
                        ProjectIcon = "Fusion-UEM.png";

                        this.lblLoginCompanyFtrVersion.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        this.lblLoginCompanyFtr.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("White"));
                        break;
                    #endregion

                    #region Fusion UDM Pro
                    // Both UDM values share a light theme: a blank background, black text and
                    // borders, grey buttons, a grey header border and a separate login logo image.
                    case "FUSION-UDM-P":
                    case "FUSION-UDM":
                        SetupBg = "BlankBG.jpg";

                        ProjectIcon = "FusionUDM-pro.png";

                        liLogin = new BitmapImage();
                        liLogin.BeginInit();
                        liLogin.UriSource = new Uri("/" + UtilityName + ";component/Resources/Logo/lorvebexSoftware_black.png", UriKind.Relative);
                        liLogin.EndInit();
                        imhLoginLogo.Source = liLogin;

                        lvlVersionHdr.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        lvlVersionHdr_Copy.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        lblLogin.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        lblLoginCompanyFtr.SetValue(Label.ForegroundProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        btnClose.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#666"));
                        btnLogin.SetValue(Button.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#666"));
                        btn1.SetValue(Button.BorderBrushProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        btn2.SetValue(Button.BorderBrushProperty, (SolidColorBrush)bc.ConvertFromString("Black"));
                        brdHdr.SetValue(Border.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#DEDEDE"));
                        break;
                    #endregion

                }

                // Shows the product version of this assembly's file as a build number. Any failure
                // is ignored and the label keeps its XAML content.
                try
                {
                    lblLoginCompanyFtrVersion.Content = "BN:" + FileVersionInfo.GetVersionInfo(Assembly.LoadFile(Assembly.GetExecutingAssembly().Location).Location).ProductVersion.ToString();

                }
                catch
                {
                }



                // The background comes from the application's pack resources. The Image is used
                // only to hold the decoded source for the brush.
                ImageBrush logoBrush = new ImageBrush();
                Image image = new Image();
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/bg/" + SetupBg));
                logoBrush.ImageSource = image.Source;

                gridLogin.Background = logoBrush;
                // The header icon uses the ProjectIcon chosen by the config switch, or the
                // default.
                liLogin = new BitmapImage();
                liLogin.BeginInit();
                liLogin.UriSource = new Uri("/" + UtilityName + ";component/Resources/Logo/" + ProjectIcon, UriKind.Relative);
                liLogin.EndInit();
                imgLoginHdr.Source = liLogin;

            }
            catch (Exception err)
            {
                // Errors are only logged, so any styling step after the one that threw is not
                // applied.
                Common.Log.WriteLog(err.ToString(), "page_Init");
            }
        }


        /// <summary>
        /// Checks the typed credentials with LogonUser against a fixed domain through a new Login
        /// instance. That instance's constructor runs the process check and styling again. Access
        /// is then loaded for an empty user name.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Login lgn = new Login();
            bool isValid = lgn.IsValidateCredentials(txtUId.Text, txtPWD.Password, "Norvivel");

            if (isValid == true)
            {
                LoadAccess("");

                // Reads the flag that LoadAccess just set on this window, not on the new instance.
                if (p_UtilityAccess == true)
                {

                    AppSettings home = new AppSettings();

                    this.Close();
                    home.Show();
                }
                else
                {
                    MessageBox.Show("User not authorized for this application.", "Authentication", MessageBoxButton.OK, MessageBoxImage.Information);

                }
            }
            else
            {
                MessageBox.Show("Invalid User ID or Password.", "Authentication", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// Grants access when the first row's Full_Access is "1" or "True" and revokes it for any
        /// other value. A null table leaves p_UtilityAccess unchanged. An empty table throws when
        /// row 0 is read, and the exception goes to the caller.
        /// </summary>
        private void LoadAccess(string strusername)
        {
            LORVEBEX.DataLibrary.User objuser = new LORVEBEX.DataLibrary.User();
            DataTable dtUserAccess = objuser.GetUserAccess(strusername);
            Common.Log.WriteLog("access load", "1");
            if (dtUserAccess != null)
            {
                Common.Log.WriteLog("access load", "2"+ Convert.ToString(dtUserAccess.Rows[0]["Full_Access"]));
                p_UtilityAccess = ((Convert.ToString(dtUserAccess.Rows[0]["Full_Access"]) == "1") || (Convert.ToString(dtUserAccess.Rows[0]["Full_Access"]) == "True")) ? true : false;
            }
        }

        /// <summary>
        /// Logon type 2 is an interactive logon and provider 0 is the default provider. Only the
        /// success flag is returned.
        /// </summary>
        public bool IsValidateCredentials(string userName, string password, string domain)
        {
            IntPtr token = IntPtr.Zero;
            bool isValid = LogonUser(userName, domain, password, 2, 0, ref token);
            return isValid;
        }

        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }
        /// <summary>
        /// ProjectIcon, UtilityName and ProductIconConfig are set in Page_Init and read again in
        /// ValidateLogin to style the next window.
        /// </summary>
        public string ProjectIcon { get; set; }
        public string UtilityName { get; set; }
        public string ProductIconConfig { get; set; }
        /// <summary>
        /// The login button and the Enter key handler both go through ValidateLogin.
        /// </summary>
        private void btnLogin_Click_1(object sender, RoutedEventArgs e)
        {
            ValidateLogin();
        }

        /// <summary>
        /// Checks run in a fixed order: empty fields, master credentials, then domain or database
        /// user, then access rights. Each failure shows a message and returns early.
        /// </summary>
        private void ValidateLogin()
         {
            try
            {
                string Domain = string.Empty, UserName = string.Empty, Password = string.Empty;
                                
                // Empty-field checks put focus back on the missing field and end the attempt
                // without contacting the database.
                if (string.IsNullOrEmpty(txtUId.Text))
                {
                    MessageBox.Show("Please Enter User Id.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtUId.Focus();
                }
                else if (string.IsNullOrEmpty(txtPWD.Password))
                {
                    MessageBox.Show("Please Enter Password.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtPWD.Focus();
                }
                else if (Crypto.Encrypt(txtUId.Text, "CRYPTO_KEY_PLACEHOLDER") ==  Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["masterId"]) && Crypto.Encrypt(txtPWD.Password.Trim(), "CRYPTO_KEY_PLACEHOLDER")== Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["masterIdPwd"]))
                {
                    // The master branch compares the encrypted, untrimmed user id and the trimmed
                    // password with the encrypted masterId and masterIdPwd settings. On a match it
                    // opens SqlTunner without any access check.
                    SqlTunner sqlTunner = new SqlTunner();
                    sqlTunner.Show();
                    this.Close();
                }
                else
                {
                    string userName = txtUId.Text.Trim();
                    // dt stays empty on the domain path until ValidateAdsUser merges rows into it.
                    // On the database path it is replaced by ValidateUser. Both paths later read
                    // dt.Rows[0]["id"].
                    DataTable dt = new DataTable();
                    // A database lookup, not the input format, decides which path is taken. A name
                    // without a separator can still be a domain user.
                    bool isAdsDomainUser = CheckDomainuser(userName);
                    if (isAdsDomainUser)
                    {
                        Domain = string.Empty;
                        UserName = string.Empty;
                        if (userName.Contains("\\"))
                        {
                            string[] strarry = userName.Split('\\');
                            UserName = strarry[1].Trim();
                            Domain = strarry[0].Trim();
                            Password = txtPWD.Password.Trim();

                        }
                        else if (userName.Contains("@"))
                        {
                            string[] strarry = userName.Split('@');
                            UserName = strarry[0].Trim();
                            Domain = strarry[1].Trim();
                            Password = txtPWD.Password.Trim();

                        }
                        //ValidateAdsUser
                        if (ValidateAdsUser(UserName, Password, Domain, dt) == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        LORVEBEX.DataLibrary.User objUser = new LORVEBEX.DataLibrary.User();
                        UserName = txtUId.Text.Trim();
                        // The password is trimmed and encrypted before lookup, so it must match
                        // the stored encrypted form. UserName is set here for LoadAccess.
                        dt = objUser.ValidateUser(txtUId.Text, Crypto.Encrypt(txtPWD.Password.Trim(), "CRYPTO_KEY_PLACEHOLDER"));
                        // A null result and an empty table both count as bad credentials.
                        if (dt == null)
                        {
                            MessageBox.Show("Invalid User ID or Password.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        else if (dt.Rows.Count == 0)
                        {
                            MessageBox.Show("Invalid User ID or Password.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }
                    // On the domain path this is the bare user name with the domain part removed.
                    LoadAccess(UserName);
                    if ((p_UtilityAccess == false))
                    {
                        MessageBox.Show("User not authorized for this application.", "Authentication", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }                 
                        

                    BrushConverter bc = new BrushConverter();
                    // Statics on AppSettings are assigned before home.SwitchMenu() is called.
                    AppSettings home = new AppSettings();
                    AppSettings.AppVersion = lvlVersionHdr_Copy.Content.ToString();
                    home.lblHdrUserName.Content = "Welcome " + Convert.ToString(txtUId.Text.Trim());
                    // For domain users, this id comes from the Validate_Domain_Users rows merged
                    // into dt.
                    AppSettings.LoginUserId = Convert.ToInt32(dt.Rows[0]["id"]);
                    home.lblHdrUseId.Content = Convert.ToInt32(dt.Rows[0]["id"]);
                    home.lblLoginCompanyFtrVersion.Content = this.lblLoginCompanyFtrVersion.Content;
                    AppSettings.MenuId = 15;
                    home.SwitchMenu();
                    BitmapImage lisw = new BitmapImage();
                    lisw.BeginInit();
                    lisw.UriSource = new Uri("/" + UtilityName + ";component/Resources/Logo/" + ProjectIcon, UriKind.Relative);
                    lisw.EndInit();
                    home.imgLogo2.Source = lisw;

                   

                    // The title joins tool name, version and the first web server row. For
                    // example, "Setup", "v3.2.1" and "srv01" give "Setup v3.2.1 ( srv01 )".
                    // Missing rows throw into the catch below.
                    DBA da = new DBA();
                    DataSet ds = da.GetWeb_Server_Details();
                   
                    home.Title = lvlVersionHdr.Content.ToString() + " " + lvlVersionHdr_Copy.Content.ToString() + " ( " + Convert.ToString(ds.Tables[0].Rows[0]["WebServerAddress"]) + " )";

                    // The default header colour is overridden for one config value, using an
                    // exact, case-sensitive compare.
                    home.HeaderPanel.SetValue(StackPanel.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#526a84"));
                    if (ProductIconConfig == "EVRITRA-STD")
                    {
                        home.HeaderPanel.SetValue(StackPanel.BackgroundProperty, (SolidColorBrush)bc.ConvertFromString("#383838"));
                    }

                    // A failed audit insert is only logged and does not block the login.
                    try
                    {
                        AuditLogging.InsertLog("Login", Convert.ToInt32(dt.Rows[0]["id"]), "Login Successfull");
                    }
                    catch (Exception ex)
                    {
                        Common.Log.WriteLog(ex.ToString(), "Audit Logging");
                    }

                    home.Show();
                    this.Close();
                }
            }
            catch (Exception err)
            {
                // Any exception thrown during validation, including database errors and empty
                // tables, ends here. It is audited with user id 0 and reported as an invalid user
                // id or password.
                try
                {
                    AuditLogging.InsertLog("Login", 0, "Login Failed for User Id: " + txtUId.Text.Trim());
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Audit Logging");
                }
                Common.Log.WriteLog(err.ToString(), "User Login");
                MessageBox.Show("Invalid User ID or Password.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Looks up the domain user with a stored procedure and copies the rows into found so the
        /// caller can read the id. It refuses inactive accounts and then checks the password
        /// against Active Directory. Every failure path shows a message and returns false.
        /// </summary>
        private bool ValidateAdsUser(string Username, string password, string DomainName, DataTable found)
        {
            DataTable dt = new DataTable();
            DataTable dtSchedules = new DataTable();
            IUser user = FactoryUser.getUser();
            bool isLogin = false;
            try
            {
                user.Operation_Name = "Validate_Domain_Users";
                user.Is_Procedure = "PROCEDURE";
                user.UserName = Username;
                user.Domain_Name = DomainName;
                dt = (DataTable)user.ReadFromDatabase();
                // The merge happens before finally disposes dt, so the caller keeps its own copy
                // of the rows.
                found.Merge(dt);
                if (dt.Rows.Count > 0)
                {
                    // Text5 holds the account status, and "INACTIVE" is matched in any case. An
                    // empty status is allowed through.
                    if (!string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["Text5"])))
                    {
                        if (dt.Rows[0]["Text5"].ToString().ToUpper() == "INACTIVE")
                        {
                            isLogin = false;
                            MessageBox.Show("Account has been disabled.", "Login", MessageBoxButton.OK, MessageBoxImage.Error);
                            return isLogin;
                        }
                    }
                    // Active Directory is asked only once a registered, non-inactive row exists.
                    isLogin = ActiveDirectoryConnector.IsUserLoggedIn(Username, password, DomainName);

                }
                else
                {
                    MessageBox.Show("Domain user not registered.", "Login", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return isLogin;
            }
            catch (Exception err)
            {
                Common.Log.WriteLog(err.ToString(), "Login > ValidateAdsUser");
                MessageBox.Show("Please input a valid user name & password", "Invalid user authentication", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;

            }
            finally
            {
                // Releases the local tables and drops the user object. found is not touched here.
                if (dt != null)
                {
                    dt.Dispose();
                    dt = null;
                }
                if (dtSchedules != null)
                {
                    dtSchedules.Dispose();
                    dtSchedules = null;
                }
                if (user != null)
                {
                    user = null;
                }
            }
        }

        private void txtPWD_PasswordChanged_1(object sender, RoutedEventArgs e)
        {
            // Shows the password watermark only while the box is empty.
            pwdWat.Visibility = txtPWD.Password.Length > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void txtClearUid_Click_1(object sender, RoutedEventArgs e)
        {
            txtUId.Text=string.Empty;
        }

        private void txtClearPwd_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing the password raises PasswordChanged, which shows the watermark again.
            txtPWD.Password = string.Empty;
        }

        /// <summary>
        /// Runs the ChkDomainUser query and returns true only when the single result reads "1". All
        /// three name forms send a user and domain. A plain name sends an empty domain. Errors are
        /// logged and return false, which sends the caller down the database path.
        /// </summary>
        private bool CheckDomainuser(string userName)
        {
            bool isAdsDomain = false;
            string strUserName = string.Empty;
            string strDomain = string.Empty;
            IUser user = FactoryUser.getUser();
            user.Operation_Name = "ChkDomainUser";
            user.Is_Procedure = "QUERY";
            try
            {
                if (userName.Contains("\\"))
                {
                    string[] strarry = userName.Split('\\');
                    strUserName = strarry[1].Trim();
                    strDomain = strarry[0].Trim();
                    user.UserName = strUserName;
                    user.Domain_Name = strDomain;
                    string strErrMsgs = Convert.ToString(user.ReadSingleValueFromDatabase());
                    if (strErrMsgs == "1")
                    {
                        isAdsDomain = true;
                    }

                }
                else if (userName.Contains("@"))
                {
                    string[] strarry = userName.Split('@');
                    strUserName = strarry[0].Trim();
                    strDomain = strarry[1].Trim();
                    user.UserName = strUserName;
                    user.Domain_Name = strDomain;
                    string strErrMsgs = Convert.ToString(user.ReadSingleValueFromDatabase());
                    if (strErrMsgs == "1")
                    {
                        isAdsDomain = true;
                    }
                }
                else
                {
                    user.UserName = userName;
                    user.Domain_Name = strDomain;
                    string strErrMsgs = Convert.ToString(user.ReadSingleValueFromDatabase());
                    if (strErrMsgs == "1")
                    {
                        isAdsDomain = true;
                    }
                }
                return isAdsDomain;
            }
            catch (Exception err)
            {
                Common.Log.WriteLog(err.ToString(), "Login > CheckDomainuser");
                return false;
            }
        }

        /// <summary>
        /// Set by LoadAccess and read right after it. Its default is false until some access row
        /// grants it.
        /// </summary>
        public bool p_UtilityAccess { get; set; }

        private void Window_KeyDown_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Pressing Enter anywhere in the window submits the login, the same as the login
            // button.
            if (e.Key == Key.Return)
            {
                ValidateLogin();
            }
        }

        /// <summary>
        /// On a master match SqlTunner opens, but the login window stays open.
        /// </summary>
        private void btnAdminLogin_RequestNavigate_1(object sender, RequestNavigateEventArgs e)
        {
            if (IsMasterUser(txtUId.Text, txtPWD.Password))
            {
                SqlTunner sqlTunner = new SqlTunner();
                sqlTunner.Show();
            }
            else
            {
                MessageBox.Show("Invalid User ID or Password.", "Login", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Uses the same encrypted comparison as the master branch in ValidateLogin, but it rejects
        /// empty input first.
        /// </summary>
        private bool IsMasterUser(string userId, string password)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                return false;
            }
            return Crypto.Encrypt(userId, "CRYPTO_KEY_PLACEHOLDER") == Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["masterId"]) && Crypto.Encrypt(password.Trim(), "CRYPTO_KEY_PLACEHOLDER") == Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["masterIdPwd"]);
        }

    }
}

/*
 * Main window logic for the admin tool. A static MenuId picks which user control SwitchMenu puts
 * in the content panel, and each menu click handler just sets that id and calls SwitchMenu.
 * SwitchMenu also fits the side menu to the window width, checks for administrator rights before
 * most panels, highlights the matching menu item through UpMenu, and sets the header label and
 * icon. LoadAlerts reads counts from the MIME and service-status controls, builds the
 * troubleshooting text and updates the notification badge, which ShowNotification then shows.
 * Closing or exiting the window force-ends the process by image name through taskkill.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Management;
using System.Security.Principal;
using SetupTool;
using LORVEBEX.AdminTool.Notification;
using System.Media;
using LORVEBEX.AdminTool.User_Control;
using System.Data;
using System.Text;

namespace SetupTool
{
    public partial class AppSettings : Window
    {
        /// <summary>
        /// Id of the current panel, shared statically across instances. It matches the case labels
        /// in SwitchMenu and the Tag values of the side menu items. A negative value makes both
        /// SwitchMenu and Window_SizeChanged keep the side menu visible instead of collapsing it.
        /// </summary>
        public static int MenuId = 0;
        /// <summary>
        /// Counts SwitchMenu calls and menu clicks. SwitchNextMenu reads it so its first call shows
        /// panel 0 instead of skipping past it, and it is reset to 0 when stepping wraps back to
        /// the home view.
        /// </summary>
        public static int InitMenu = 0;
        public static bool IsWinMax = false;
        GrowlNotifiactions growlNotifications = new GrowlNotifiactions();
        /// <summary>
        /// Used as the assembly name inside the relative pack URIs for header icons, so it must
        /// equal the assembly's short name for those images to resolve.
        /// </summary>
        public static string UtilityName = "";
        public static string AppName = "";
        public static string AppVersion = "";
        /// <summary>
        /// Last window width in whole pixels, rounded in Window_SizeChanged.
        /// </summary>
        public int newSize { get; set; }
        /// <summary>
        /// Pixel offsets for the popup notification window: 100 below the top of the work area and
        /// 400 left of its right edge.
        /// </summary>
        private const double topOffset = 100;
        private const double leftOffset = 400;
        /// <summary>
        /// Troubleshooting text, rebuilt from scratch by every LoadAlerts call. It is empty until
        /// LoadAlerts has run at least once, and panel 17 in SwitchMenu reads it.
        /// </summary>
        public StringBuilder strTroubleshootDescr = new StringBuilder();
        /// <summary>
        /// Set from the hidden header label lblHdrUseId whenever SwitchMenu runs and that label is
        /// not empty.
        /// </summary>
        public static int LoginUserId = 0;
        /// <summary>
        /// Folder holding the executing assembly; shortcuts target an exe in its bin subfolder.
        /// </summary>
        private string RootPath = null;

        public AppSettings()
        {
            // Names are set before LoadView runs. The content border stays hidden until the first
            // SwitchMenu call makes it visible. Until then the content panel is centered with the
            // same margin the home view uses in SwitchNextMenu.
            InitializeComponent();
            AppName = "ServerConfigurationManager";
            brdMaster.Visibility = Visibility.Hidden;
            UtilityName = "ServerConfigurationManager";

            RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            pnlmain.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            pnlmain.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            brdMaster.Margin = new System.Windows.Thickness(15, -48, 10, -4);
            // With this hook, closing the window by any route ends in CloseApplication.
            this.Closing += new System.ComponentModel.CancelEventHandler(OnWindowClosing);
            LoadView();
            DispatcherTimerSample();
        }

        /// <summary>
        /// Shifts every menu icon up 15 pixels on a 32-bit OS and leaves it unshifted on 64-bit.
        /// ClearMenuActive makes the matching 32-bit choice for the font size.
        /// </summary>
        private void LoadView()
        {
            bool Is64Bit = Environment.Is64BitOperatingSystem;
            if (Is64Bit)
            {
                ImgMnInfo.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo2.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo3.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo4.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo5.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo6.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo7.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo8.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo9.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo10.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo11.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo23.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                ImgMnInfo24.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
            else
            {
                ImgMnInfo.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo1.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo2.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo3.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo4.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo5.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo6.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo7.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo8.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo9.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo10.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo11.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo23.Margin = new System.Windows.Thickness(0, -15, 0, 0);
                ImgMnInfo24.Margin = new System.Windows.Thickness(0, -15, 0, 0);
            }
        }

        /// <summary>
        /// Starts a DispatcherTimer that ticks every second on the UI thread and refreshes alerts
        /// through timer_Tick. The timer is held only by a local, and nothing in this class stops
        /// it.
        /// </summary>
        public void DispatcherTimerSample()
        {
            InitializeComponent();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Passes false, so periodic refreshes update the badge count and troubleshooting text
            // without raising popups. A sound can still play when the count rises.
            LoadAlerts(false);
        }

        void LoadServerDetail()
        {
            // Puts the web server address from the first row of the first table into the title. An
            // empty dataset, a missing column or a database error all end in the catch, which
            // keeps the plain title and logs the exception.
            try
            {
                DataAccessLayer.DBA dAccess = new DataAccessLayer.DBA();
                DataSet dsDomainDetail = dAccess.GetWeb_Server_Details();
                this.Title = "LORVEBEX Admin Tool - FQDN " + Convert.ToString(dsDomainDetail.Tables[0].Rows[0]["WebServerAddress"]);
            }
            catch (Exception ex)
            {
                this.Title = "LORVEBEX Admin Tool";
                Common.Log.WriteLog("FQDM Name Not Found:" + ex.ToString(), "Home Page");
            }
        }

        /// <summary>
        /// Resets every side menu item and the notification button to the unselected look: black
        /// text and null background and border brushes. On a 32-bit OS it also sets the item font
        /// size to 15. UpMenu and ShowNotification call it before applying their own highlight, so
        /// only one entry looks selected.
        /// </summary>
        private void ClearMenuActive()
        {
            var brushConverter = new BrushConverter();
            System.Windows.Media.Brush bg = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString("#000000");
            bool Is64Bit = Environment.Is64BitOperatingSystem;
            foreach (MenuItem MainMenuItem in mainMenu.Items.OfType<MenuItem>())
            {
                MainMenuItem.Foreground = bg;
                MainMenuItem.SetValue(BackgroundProperty, null);
                MainMenuItem.SetValue(BorderBrushProperty, null);
                if (!Is64Bit)
                {
                    MainMenuItem.FontSize = 15;
                }
            }
            btnNotification.SetValue(BackgroundProperty, null);
            btnNotification.SetValue(BorderBrushProperty, null);
            lblNotify.Foreground = bg;
        }

        /// <summary>
        /// Replaces the content panel with a Result control and hands it the text to display. The
        /// header shows HeaderText, and the control's label gets a suffix, so "Backup" becomes
        /// "Backup result....". The menu highlight is cleared because the result view belongs to no
        /// menu item.
        /// </summary>
        internal void ResultShow(StringBuilder str, string HeaderText)
        {
            Result rc_result = new Result();
            this.pnlmain.Children.Clear();
            this.pnlmain.Children.Add(rc_result);
            ClearMenuActive();
            rc_result.lblresult.Content = HeaderText + " result....";
            lblHdrName.Content = HeaderText;
            rc_result.LoadData(str);
        }

        /// <summary>
        /// Swaps the content panel for the error control and leaves the header, icon and menu
        /// highlight as they were.
        /// </summary>
        internal void ErrorShow()
        {
            UC_Error rc_result = new UC_Error();
            this.pnlmain.Children.Clear();
            this.pnlmain.Children.Add(rc_result);
        }

        public void SwitchMenu()
        {
            // The user id is read from the hidden header label on every call. A non-numeric value
            // makes Convert.ToInt32 throw here, before any panel changes.
            if (!string.IsNullOrEmpty(Convert.ToString(lblHdrUseId.Content)))
            {
                LoginUserId = Convert.ToInt32(lblHdrUseId.Content);
            }

            brdMaster.Visibility = Visibility.Visible;
            mainScroll.Visibility = Visibility.Visible;
            // The window's root element gives the width for the collapse decision. At 881 pixels
            // or less, with a non-negative MenuId, the side menu and logos are hidden and the Menu
            // button appears; otherwise the wide header layout is restored. Window_SizeChanged
            // makes the same choice with a strict less-than-881 test.
            FrameworkElement parent = this.Content as FrameworkElement;
            if (parent.ActualWidth <= 881 && MenuId >= 0)
            {
                mainMenu.Visibility = Visibility.Hidden;
                imgLogo1.Visibility = Visibility.Hidden;
                imgLogo2.Visibility = Visibility.Hidden;
                brdMenu.Visibility = Visibility.Hidden;
                lblHdrName.Margin = new System.Windows.Thickness(80, 2, 0, 5);
                imgHdr.Margin = new System.Windows.Thickness(50, 4, 0, 0);
                btnSettings.Visibility = Visibility.Visible;
                brdMenu.Width = 0;
                imgLogo1.Width = 0;
            }
            else
            {
                imgLogo2.Visibility = Visibility.Visible;
                lblHdrName.Margin = new System.Windows.Thickness(0, 1, -16, 4);
                imgHdr.Margin = new System.Windows.Thickness(250, 10, 0, 0);
            }
            pnlmain.Visibility = Visibility.Visible;
            imgHdr.Visibility = Visibility.Visible;
            pnlmain.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            pnlmain.VerticalAlignment = System.Windows.VerticalAlignment.Top;            
            // Counted on every call, including calls that stop early at the administrator check.
            // SwitchNextMenu relies on it being non-zero after its first call.
            InitMenu = InitMenu + 1;
            brdMaster.Margin = new System.Windows.Thickness(10, -10, 10, -4);
            // BeginInit runs once before the switch, and each case supplies UriSource and calls
            // EndInit. Cases 21 to 24 start a new BitmapImage instead of using this one.
            BitmapImage bImage = new BitmapImage();
            bImage.BeginInit();
            // Each case replaces the single child of pnlmain and sets the header text and icon;
            // panels that have a side menu item also call UpMenu to highlight it. When the user is
            // not an administrator, cases that call CheckAdministratorPrivilage return before
            // replacing the panel, so the previous panel stays and the scroll reset at the end is
            // skipped. An id with no case, such as 9, changes only the layout.
            switch (MenuId)
            {
                case 0:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_ChangeCertificate ucCert = new UC_ChangeCertificate();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucCert);
                    // UpMenu writes the item's Tag back into MenuId. Each Tag in the XAML must
                    // therefore equal its case number, or later stepping with SwitchPreviousMenu
                    // and SwitchNextMenu starts from the wrong id.
                    UpMenu(mn1);
                    lblHdrName.Content = "Change Certificate";
                    mn1.Focus();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/certificate_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 1:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_ChangeAppDBConnection ucDBConn = new UC_ChangeAppDBConnection();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucDBConn);
                    UpMenu(ChangeApplicationPath);
                    lblHdrName.Content = "Database Connection Settings";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/database_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    ChangeApplicationPath.Focus();
                    break;

                case 2:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_CheckServiceStatus ucServiceStatus = new UC_CheckServiceStatus();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucServiceStatus);
                    UpMenu(CheckServiceStatus);
                    lblHdrName.Content = "Services Status";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/Status_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                // Panels 3, 4, 5, 10, 11, 16, 18 and 21 have no side menu item. They are reached
                // through their own click handlers or by stepping, and they leave the previous
                // menu highlight in place.
                case 3:
                    US_CheckUpdates ucUpdate = new US_CheckUpdates();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucUpdate);
                    lblHdrName.Content = "Software Update";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/CheckUpdates.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 4:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_CheckPortOpen ucPortStatus = new UC_CheckPortOpen();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucPortStatus);
                    lblHdrName.Content = "Port Service Status";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/PortStatus.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 5:
                    UC_PerformanceCounter ucCPUInfo = new UC_PerformanceCounter();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucCPUInfo);
                    lblHdrName.Content = "Performance Monitoring";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/MemoryUsage.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 6:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_MimeType ucInfoMime = new UC_MimeType();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucInfoMime);
                    UpMenu(infoMIME);
                    lblHdrName.Content = "MIME Settings";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/mime_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 7:
                    UC_ProxySetting ucProxySettings = new UC_ProxySetting();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucProxySettings);
                    UpMenu(infoProxy);
                    lblHdrName.Content = "Proxy Settings";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/proxy_settings_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 8:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_IIS_Settings ucInfoIIS = new UC_IIS_Settings();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucInfoIIS);
                    UpMenu(infoIIS);
                    lblHdrName.Content = "IIS Components";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/iis_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                // Panel 10 sets no header icon, so imgHdr keeps the icon of the previous panel.
                case 10:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.Application.User_Control.UC_AdjustDateTime ucUserCtrlDateTime = new LORVEBEX.Application.User_Control.UC_AdjustDateTime();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucUserCtrlDateTime);
                    lblHdrName.Content = "Change date and time";
                    break;

                case 11:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.Application.User_Control.UC_Scape Scape = new LORVEBEX.Application.User_Control.UC_Scape();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(Scape);
                    lblHdrName.Content = "Simple Certificate Enrolment Protocol - SCEP";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/System-Settings.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 12:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.Application.User_Control.UC_ShrinkDatabase ucShrinkDB = new LORVEBEX.Application.User_Control.UC_ShrinkDatabase();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucShrinkDB);
                    UpMenu(mnDBShrink);
                    lblHdrName.Content = "Shrink Database";
                    mnDBShrink.Focus();
                    // Already set to 12 by UpMenu from the item's Tag.
                    MenuId = 12;
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/database Shrink_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 13:
                    if (!CheckAdministratorPrivilage()) return;
                    UC_DatabaseBackup ucDBBackup = new UC_DatabaseBackup();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucDBBackup);
                    UpMenu(dbBkpRestore);
                    lblHdrName.Content = "Manage Database";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/database_32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 14:
                    UC_DBUsageReport ucInfoDBUsageRpt = new UC_DBUsageReport();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucInfoDBUsageRpt);
                    UpMenu(mnDBUsageRpt);
                    lblHdrName.Content = "Database Table Usage Report";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/database_report_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 15:
                    UC_GeneralInfoAndSettings ucGeneralInfoAndSettings = new UC_GeneralInfoAndSettings();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucGeneralInfoAndSettings);
                    UpMenu(mnGnrlSettings);
                    lblHdrName.Content = "Information";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/information.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 16:
                    LORVEBEX.AdminTool.User_Control.UC_Dashboard ucInfoDashboard = new LORVEBEX.AdminTool.User_Control.UC_Dashboard();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucInfoDashboard);
                    lblHdrName.Content = "Dashboard";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/graphic.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                // Shows the text of the last LoadAlerts run; ShowNotification always runs
                // LoadAlerts before selecting this id.
                case 17:
                    UC_Troubleshooting ucTroubleshoot = new UC_Troubleshooting();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucTroubleshoot);
                    lblHdrName.Content = "Troubleshooting";
                    ucTroubleshoot.txtDescription.Text = string.Empty;
                    ucTroubleshoot.txtDescription.Text = strTroubleshootDescr.ToString();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/settings_32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 18:
                    UC_IISCrypto ucIISCryptoConfig = new UC_IISCrypto();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucIISCryptoConfig);
                    lblHdrName.Content = "IIS Crypto Settings";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/ServerLock.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 19:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.AdminTool.User_Control.UC_Schannel ucschannels = new LORVEBEX.AdminTool.User_Control.UC_Schannel();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucschannels);
                    UpMenu(mnSchannels);
                    lblHdrName.Content = "Schannels Settings";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/schannels_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 20:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.AdminTool.User_Control.UC_CiphersSuits ucciphers = new LORVEBEX.AdminTool.User_Control.UC_CiphersSuits();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucciphers);
                    UpMenu(mnCipherSuits);
                    lblHdrName.Content = "Cipher Suites";
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/lock_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
                case 21:
                    if (!CheckAdministratorPrivilage()) return;
                    LORVEBEX.Application.User_Control.DBSettings ucDbSetting = new LORVEBEX.Application.User_Control.DBSettings();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucDbSetting);
                    lblHdrName.Content = "Database Tools";
                    bImage = new BitmapImage();
                    bImage.BeginInit();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/DatabaseSetting.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 22:
                    UC_AboutUs ucAboutUs = new UC_AboutUs();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(ucAboutUs);
                    UpMenu(mnAboutUs);
                    lblHdrName.Content = "About Us";
                    mnAboutUs.Focus();
                    bImage = new BitmapImage();
                    bImage.BeginInit();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/Logo/vxllogoicon_2J2_icon.ico"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 23:
                    UC_ApplicationSettings appSettings = new UC_ApplicationSettings();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(appSettings);
                    UpMenu(mnAppSettings);
                    lblHdrName.Content = "Application Settings";
                    mnAppSettings.Focus();
                    bImage = new BitmapImage();
                    bImage.BeginInit();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/AppSettings_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;

                case 24:
                    UC_AgentUpgradeVersion appAgentVersion = new UC_AgentUpgradeVersion();
                    this.pnlmain.Children.Clear();
                    this.pnlmain.Children.Add(appAgentVersion);
                    UpMenu(mnAgentVersion);
                    lblHdrName.Content = "Agent Auto Upgrade";
                    mnAgentVersion.Focus();
                    bImage = new BitmapImage();
                    bImage.BeginInit();
                    bImage.UriSource = new Uri(("/" + UtilityName + ";component/Resources/images/32x32/AppSettings_W32x32.png"), UriKind.Relative);
                    bImage.EndInit();
                    imgHdr.Source = bImage;
                    break;
            }
            // Every completed switch starts the new panel scrolled to the top.
            mainScroll.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// Checks whether the current Windows token is in the built-in Administrators role; under
        /// UAC a process that was not started elevated reports false. On false it shows a warning,
        /// and SwitchMenu abandons the switch.
        /// </summary>
        private bool CheckAdministratorPrivilage()
        {
            bool currentStatus = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (currentStatus == false)
            {
                MessageBox.Show("Please run application throug Administrator,by right clicking on application", "LORVEBEX Software", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears all highlights first, then paints the given item grey with blue text and copies
        /// its Tag into MenuId. A non-numeric Tag makes Convert.ToInt32 throw after the highlight
        /// has been applied.
        /// </summary>
        private void UpMenu(System.Windows.Controls.MenuItem miName)
        {
            ClearMenuActive();
            var brushConverter = new BrushConverter();
            miName.Background = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString("#E6E6E6");
            miName.Foreground = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString("#0078D7");
            MenuId = Convert.ToInt32(miName.Tag);
        }

        /// <summary>
        /// Steps back one id, for example from 13 to 12, and stops at 0. Ids without a SwitchMenu
        /// case are not skipped, so stepping onto one changes only the layout.
        /// </summary>
        internal void SwitchPreviousMenu()
        {
            if (MenuId > 0)
            {
                MenuId--;
                SwitchMenu();
            }
        }

        internal void SwitchNextMenu()
        {
            // MenuCount is one less than the number of side menu items: 15 items give 14. Ids 0 to
            // 13 are stepped through, and the call after 13 returns to the home view. Example:
            // from MenuId 12, 13 < 14 holds and panel 13 opens; from 13, 14 < 14 fails and the
            // else branch runs.
            int MenuCount = mainMenu.Items.Count - 1;
            if (MenuId + 1 < MenuCount && InitMenu >= 0)
            {
                // On the very first call InitMenu is 0, so MenuId stays at 0 and InitMenu is
                // raised, which shows panel 0. Every later call adds one to MenuId.
                if (InitMenu != 0)
                {
                    MenuId = MenuId + 1;
                }
                if (MenuId == 0)
                {
                    InitMenu++;
                }
                SwitchMenu();
            }
            else
            {
                // Wrapping resets both counters, clears the highlight and restores the home
                // control with the centered-layout margin from the constructor.
                MenuId = 0;
                InitMenu = 0;
                ClearMenuActive();
                Home ucHome = new Home();
                this.pnlmain.Children.Clear();
                this.pnlmain.Children.Add(ucHome);
                lblHdrName.Content = string.Empty;
                brdMaster.Margin = new Thickness(15, -48, 10, -4);
            }
        }

        private void MenuItem_CertChage_Click(object sender, RoutedEventArgs e)
        {
            // Together with the increment inside SwitchMenu, this leaves InitMenu non-zero, so a
            // later SwitchNextMenu moves on from panel 0 instead of showing it again.
            InitMenu = InitMenu + 1;
            MenuId = 0;
            SwitchMenu();
        }

        private void ChangeApplicationPath_Click_1(object sender, RoutedEventArgs e)
        {
            // Each click handler only sets the panel id; SwitchMenu does the layout, rights check,
            // panel swap and highlight.
            MenuId = 1;
            SwitchMenu();
        }

        private void CheckServiceStatus_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 2;
            SwitchMenu();
        }

        private void CheckUpdates_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 3;
            SwitchMenu();
        }

        private void CheckPort_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 4;
            SwitchMenu();
        }

        private void infoCPU_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 5;
            SwitchMenu();
        }

        private void infoMIME_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 6;
            SwitchMenu();
        }

        private void infoProxy_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 7;
            SwitchMenu();
        }

        private void infoIIS_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 8;
            SwitchMenu();
        }

        private void infoDBBK_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 13;
            SwitchMenu();
        }

        private void Exit_Click_1(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer ends the process; No leaves the window open.
            MessageBoxResult yesnocancel = MessageBox.Show("Do you want to exit the application?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (yesnocancel == MessageBoxResult.Yes)
            {
                CloseApplication();
            }
        }

        /// <summary>
        /// Runs a hidden cmd.exe with taskkill /F /IM and /T, which force-ends every process with
        /// this executable's image name along with their child processes, then waits for it. When
        /// this tool runs under that image name its own process is ended too, so code after the
        /// call may never run. A failure to start cmd is logged.
        /// </summary>
        private void CloseApplication()
        {
            try
            {
                Process killProcess = new Process();
                killProcess.StartInfo.WorkingDirectory = "C:\\";
                killProcess.StartInfo.FileName = "cmd.exe";
                killProcess.StartInfo.CreateNoWindow = true;
                killProcess.StartInfo.UseShellExecute = false;
                killProcess.StartInfo.RedirectStandardOutput = true;
                killProcess.StartInfo.RedirectStandardError = true;
                string command = ("taskkill /F /IM ServerConfigurationManager.exe /T");
                killProcess.StartInfo.Arguments = "/c " + command;
                killProcess.Start();
                killProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.Message, "Log-out application");
            }
        }

        /// <summary>
        /// Hooked in the constructor, so closing the window by its frame also force-ends the
        /// process. Any exception that escapes is swallowed so it never blocks the close.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                CloseApplication();
            }
            catch
            {
            }
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// After a Yes answer, removes the application through
        /// Common.ControlPanel.RemoveApplication and then shuts down the WPF application; No leaves
        /// everything unchanged.
        /// </summary>
        private void btnUninstall_Click_1(object sender, RoutedEventArgs e)
        {
            MessageBoxResult yesnocancel = MessageBox.Show("Are you sure to Uninstall application!", "LORVEBEX Software", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (yesnocancel == MessageBoxResult.Yes)
            {
                Common.ControlPanel.RemoveApplication();
                Application.Current.Shutdown();
            }
        }

        #region Toolbar Shortcut Icon Menu Click

        private void adjDateTime_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 10;
            SwitchMenu();
        }

        private void settingScape_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 11;
            SwitchMenu();
        }

        private void DBShrink_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 12;
            SwitchMenu();
        }

        private void btnHelp_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens EncryptDecryptUI as a separate modeless window, so it stays open alongside this
        /// one.
        /// </summary>
        private void EncDecry_Click_1(object sender, RoutedEventArgs e)
        {
            LORVEBEX.Application.EncryptDecryptUI wind = new LORVEBEX.Application.EncryptDecryptUI();
            wind.Show();
        }

        /// <summary>
        /// Creates the shortcut in the all-users Start Menu Accessories folder and on the built-in
        /// Administrator account's desktop. Each path is handled on its own, so a failure on one
        /// does not stop the other.
        /// </summary>
        private void CreateShortcut()
        {
            CreateShortcut("C:" + @"\ProgramData\Microsoft\Windows\Start Menu\Programs\Accessories\" + AppName + ".lnk");
            CreateShortcut("C:\\Users\\Administrator\\Desktop\\" + AppName + ".lnk");
        }

        /// <summary>
        /// Skips paths that already exist, so an existing shortcut is never overwritten even if it
        /// points elsewhere. Writes the .lnk through the Windows Script Host COM shell, targeting
        /// the exe named by UtilityName in the bin folder under RootPath. Any COM or IO failure is
        /// logged together with the path.
        /// </summary>
        private void CreateShortcut(string Path)
        {
            try
            {
                if (!System.IO.File.Exists(Path))
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path);
                    shortcut.TargetPath = RootPath + @"\bin\" + UtilityName + ".exe";
                    shortcut.Description = AppName;
                    shortcut.Save();
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("###Error:Shortcut Creation " + Path + ":-" + ex.Message, "Shortcut Creation");
            }
        }

        #endregion

        private void DBSettings_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 21;
            SwitchMenu();
        }

        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Rounds the new width to whole pixels, so 880.6 becomes 881 and counts as wide.
            newSize = Convert.ToInt32(Math.Round(e.NewSize.Width).ToString());
            // The maximized block runs first and restores the full menu. The width test below
            // still runs afterwards and can collapse it again, unless a negative MenuId returns
            // early after showing the logo.
            if (this.WindowState == WindowState.Maximized)
            {
                mainMenu.Visibility = Visibility.Visible;
                imgLogo2.Visibility = Visibility.Visible;
                brdMenu.Visibility = Visibility.Visible;
                btnSettings.Visibility = Visibility.Hidden;
                lblHdrName.Margin = new System.Windows.Thickness(320, 2, 0, 5);
                imgHdr.Margin = new System.Windows.Thickness(239, 4, 0, 0);
                brdMenu.Width = 235;
            }
            if (MenuId < 0)
            {
                imgLogo2.Visibility = Visibility.Visible;
                return;
            }
            // Below 881 pixels the menu, logos and header text are hidden and the Menu button is
            // shown. Otherwise the full 235-pixel menu returns and the toggle button moves back to
            // its edge.
            if (newSize < 881)
            {
                btnMenuHideSHow.Margin = new System.Windows.Thickness(1, 53, 0, 0);
                mainMenu.Visibility = Visibility.Hidden;
                imgLogo1.Visibility = Visibility.Hidden;
                imgLogo2.Visibility = Visibility.Hidden;
                brdMenu.Visibility = Visibility.Hidden;
                lblHdrName.Margin = new System.Windows.Thickness(-190, 1, 0, 5);
                imgHdr.Margin = new System.Windows.Thickness(60, 11, 0, 0);
                btnSettings.Visibility = Visibility.Visible;
                brdMenu.Width = 0;
                imgLogo1.Width = 0;
                txtHeaderName.Visibility = Visibility.Hidden;
            }
            else
            {
                btnMenuHideSHow.Margin = new System.Windows.Thickness(233, 53, 0, 0);
                txtHeaderName.Visibility = Visibility.Visible;
                mainMenu.Visibility = Visibility.Visible;
                imgLogo2.Visibility = Visibility.Visible;
                brdMenu.Visibility = Visibility.Visible;
                btnSettings.Visibility = Visibility.Hidden;
                lblHdrName.Margin = new System.Windows.Thickness(0, 1, -16, 4);
                imgHdr.Margin = new System.Windows.Thickness(250, 10, 0, 0);
                brdMenu.Width = 235;
            }
        }

        private void btnSettings_Click_2(object sender, RoutedEventArgs e)
        {
            // Restores the full menu layout and hides the content while it resets. It then sets
            // the width to 910, which is above the 881 collapse threshold, and opens the
            // Information panel; SwitchMenu makes the content visible again.
            mainScroll.Visibility = Visibility.Hidden;
            this.pnlmain.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.pnlmain.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtHeaderName.Visibility = Visibility.Visible;
            mainMenu.Visibility = Visibility.Visible;
            imgLogo2.Visibility = Visibility.Visible;
            brdMenu.Visibility = Visibility.Visible;
            btnSettings.Visibility = Visibility.Hidden;
            lblHdrName.Margin = new System.Windows.Thickness(280, 3, 0, 5);
            imgHdr.Margin = new System.Windows.Thickness(239, 4, 0, 0);
            pnlmain.Visibility = Visibility.Hidden;
            brdMenu.Width = 235;
            lblHdrName.Content = string.Empty;
            imgHdr.Visibility = Visibility.Hidden;
            this.Width = 910;
            MenuId = 15;
            SwitchMenu();
        }

        private void mnGnrlSettings_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 15;
            SwitchMenu();
        }

        private void mnDashboard_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 16;
            SwitchMenu();
        }

        private void btnNotification_Click_1(object sender, RoutedEventArgs e)
        {
            ShowNotification();
        }

        /// <summary>
        /// Refreshes alerts without popups so the troubleshooting text is current, then opens panel
        /// 17 and highlights the notification button. ClearMenuActive runs first because panel 17
        /// has no menu item, and the previous highlight would otherwise stay.
        /// </summary>
        public void ShowNotification()
        {
            LoadAlerts(false);
            MenuId = 17;
            SwitchMenu();
            var brushConverter = new BrushConverter();
            ClearMenuActive();
            btnNotification.Background = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString("#E6E6E6");
            lblNotify.Foreground = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString("#0078D7");
        }

        /// <summary>
        /// Counts alert categories into alertCount, from 0 to 2: one when UC_MimeType reports missing MIME
        /// types, and one when UC_CheckServiceStatus lists stopped services. Both values are
        /// statics that those controls fill in their load methods, so a fresh control is created
        /// and loaded on each call. With ShowNotification true, each category also adds a popup and
        /// plays the sound.
        /// </summary>
        private void LoadAlerts(bool ShowNotification)
        {
            try
            {
                // Each call starts new text and a new popup window object, so nothing from an
                // earlier refresh carries over.
                strTroubleshootDescr = new StringBuilder();
                growlNotifications = new LORVEBEX.AdminTool.Notification.GrowlNotifiactions();
                // Places the popup 100 pixels below the work-area top and 400 pixels left of its
                // right edge; on a 1920-wide work area starting at 0, Left is 1520.
                growlNotifications.Top = SystemParameters.WorkArea.Top + topOffset;
                growlNotifications.Left = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width - leftOffset;

                //MIME Information
                UC_MimeType ucMIMEInfo = new UC_MimeType();
                // Fills the static UC_MimeType.mimeMismatchCount read below.
                ucMIMEInfo.LoadMimeStatus();

                int alertCount = 0;
                // The sound file, notification.wav beside the exe (RootPath), is loaded only when
                // Play is called. If it cannot be played, the exception goes to the catch and the
                // badge keeps its old value.
                SoundPlayer audio = new SoundPlayer(Path.Combine(RootPath, "notification.wav"));
                strTroubleshootDescr.Append("");
                if (UC_MimeType.mimeMismatchCount > 0)
                {
                    if (ShowNotification)
                    {
                        growlNotifications.AddNotification(new SetupToolNotification.Notification
                        {
                            Title = "# Mime",
                            ImageUrl = @"pack://application:,,,/Resources/notification-icon.png",
                            Message = "There are " + Convert.ToString(UC_MimeType.mimeMismatchCount) + " number of MIME types are missing in Web Site."
                        });
                        audio.Play();
                    }
                    alertCount += 1;
                    // Appended whether or not popups are shown, so the troubleshooting panel
                    // always reflects the latest check.
                    strTroubleshootDescr.Append("# MIME \n There are " + Convert.ToString(UC_MimeType.mimeMismatchCount) + " number of MIME types are missing in Web Site. \n\n");
                }
                else
                {
                    strTroubleshootDescr.Append("");
                }

                //Service Status
                UC_CheckServiceStatus usCheckServices = new UC_CheckServiceStatus();
                // Fills the static UC_CheckServiceStatus.strServicess read below.
                usCheckServices.LoadServiceDetail();
                // A non-empty list means at least one stopped service. A null list throws here,
                // and the catch handles it.
                if (UC_CheckServiceStatus.strServicess.Length > 0)
                {
                    if (ShowNotification)
                    {
                        growlNotifications.AddNotification(new SetupToolNotification.Notification
                        {
                            Title = "# Services",
                            ImageUrl = @"pack://application:,,,/Resources/notification-icon.png",
                            Message = "There are few below services are stopped. \n" + UC_CheckServiceStatus.strServicess
                        });
                        audio.Play();
                    }
                    alertCount += 1;
                    strTroubleshootDescr.Append("# Service Status \n There are few below services are stopped. \n" + UC_CheckServiceStatus.strServicess);
                }

                // Plays the sound again only when the count has risen since the last refresh, for
                // example badge 1 and alertCount 2. The badge text must parse as an integer; this method
                // writes it, and the XAML starts it at 0.
                if (Convert.ToInt32(txtNotificationCount.Text) < alertCount)
                {
                    audio.Play();
                }
                txtNotificationCount.Text = Convert.ToString(alertCount);
            }
            catch (Exception ex)
            { Common.Log.WriteLog("Load Alerts:-" + ex.Message, "Load Alerts"); }
        }

        private void mnIISCrypto_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 18;
            SwitchMenu();
        }

        private void mnAboutUs_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 22;
            SwitchMenu();
        }

        private void dbBkpRestore_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 13;
            SwitchMenu();
        }

        private void mnProxySettings_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void mnAppSettings_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 23;
            SwitchMenu();
        }

        private void mnDBShrink_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 12;
            SwitchMenu();
        }

        private void mnDBUsageRpt_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 14;
            SwitchMenu();
        }

        private void mnSchannels_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 19;
            SwitchMenu();
        }

        private void mnCipherSuits_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 20;
            SwitchMenu();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Toggles the side menu between 235 pixels and a 1-pixel strip, moving the toggle
            // button onto its edge. Any width other than 1, including the 0 set when the window is
            // narrow, counts as expanded and collapses to 1.
            if (brdMenu.Width == 1)
            {
                brdMenu.Width = 235;
                btnMenuHideSHow.Margin = new System.Windows.Thickness(233, 53, 0, 0);
            }
            else
            {
                brdMenu.Width = 1;
                btnMenuHideSHow.Margin = new System.Windows.Thickness(1, 53, 0, 0);
            }
        }

        private void mnAgentVersion_Click_1(object sender, RoutedEventArgs e)
        {
            MenuId = 24;
            SwitchMenu();
        }
    }
}

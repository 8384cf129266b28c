/*
 * Fills the About screen's name and version labels from configuration and AppSettings, records an
 * audit entry when it is built, and opens the website in the default browser when the hyperlink is
 * clicked.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LORVEBEX.DataLibrary;
using System.Diagnostics;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_AboutUs.xaml
    /// </summary>
    public partial class UC_AboutUs : UserControl
    {
        public UC_AboutUs()
        {
            InitializeComponent();
            ToolName.Content = Convert.ToString(ConfigurationManager.AppSettings["TooName"]);
            lblVersion.Content = "Version " + Convert.ToString(SetupTool.AppSettings.AppVersion);
            // A failed audit insert is written to the local log instead, so the screen still
            // loads.
            try
            {
                AuditLogging.InsertLog("About Us", SetupTool.AppSettings.LoginUserId, "About Us Loaded");
            }
            catch (Exception ex)
            { Common.Log.WriteLog(ex.ToString(), "About Us"); }

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A failure to launch the browser is shown to the user in a message box instead of
            // being thrown.
            try
            {
                Process.Start("http://www.vendor.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}

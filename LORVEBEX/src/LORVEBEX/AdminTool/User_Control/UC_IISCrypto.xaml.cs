/*
 * Shows two large buttons that switch the hosting AppSettings window to another page. Each sets
 * the static MenuId and then calls SwitchMenu, the same way the other settings panels navigate.
 */
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_IISCrypto.xaml
    /// </summary>
    public partial class UC_IISCrypto : System.Windows.Controls.UserControl
    {
        public UC_IISCrypto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast requires the host to be SetupTool.AppSettings. The cipher suites button sets
        /// MenuId 20 and the SChannel button sets 19.
        /// </summary>
        private void btnCiphersSuites_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 20;
            f.SwitchMenu();
        }

        private void btnSSchannel_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings f = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 19;
            f.SwitchMenu();
        }

    }
}

/*
 * Shows three image buttons that each switch the hosting AppSettings window to another view. The
 * constructor loads the button images from resources, and each click handler stores a menu number
 * in the static AppSettings.MenuId and then calls SwitchMenu on the containing window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LORVEBEX.DataLibrary;

namespace LORVEBEX.Application.User_Control
{
    /// <summary>
    /// Interaction logic for DBSettings.xaml
    /// </summary>
    public partial class DBSettings : UserControl
    {
        public DBSettings()
        {
            InitializeComponent();

            // Each image gets its own BitmapImage, and UriSource must be set between BeginInit and
            // EndInit; the relative pack URI names a resource compiled into the ServerConfigurationManager
            // assembly.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(@"/ServerConfigurationManager;component/Resources/DBShrink1.png", UriKind.Relative);
            bitmap.EndInit();
            imgDBShrink.Source = bitmap;

            bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(@"/ServerConfigurationManager;component/Resources/DBRestore1.png", UriKind.Relative);
            bitmap.EndInit();
            imgDBRestore.Source = bitmap;

            bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(@"/ServerConfigurationManager;component/Resources/DBReport.png", UriKind.Relative);
            bitmap.EndInit();
            imgDBUsage.Source = bitmap;
        }

        private void btnBackuprestore_Click_1(object sender, RoutedEventArgs e)
        {
            // The control must sit inside an AppSettings window: any other window type makes the
            // cast throw, and with no window mn is null, so SwitchMenu throws.
            SetupTool.AppSettings mn = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 13;
            mn.SwitchMenu();
        }

        private void btnShrinkDB_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings mn = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 12;
            mn.SwitchMenu();
        }

        private void btnDBUsage_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings mn = (SetupTool.AppSettings)Window.GetWindow(this);
            SetupTool.AppSettings.MenuId = 14;
            mn.SwitchMenu();
        }


    }
}

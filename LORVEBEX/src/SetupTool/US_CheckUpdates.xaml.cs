/*
 * Panel 3, "Software Update": shows the installed version (the registry Version value Login read
 * into AppSettings.AppVersion).
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupTool
{
    public partial class US_CheckUpdates : UserControl
    {
        public US_CheckUpdates()
        {
            InitializeComponent();
            lblVersion.Content = AppSettings.AppVersion;
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            ((AppSettings)Window.GetWindow(this)).SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            ((AppSettings)Window.GetWindow(this)).SwitchPreviousMenu();
        }
    }
}

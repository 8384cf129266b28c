/*
 * Shows and edits the current user's WinINet proxy, which is kept in the HKCU Internet Settings
 * registry key. On construction the page reads that key, splits ProxyServer into address and port,
 * and sets the checkbox from ProxyEnable. The checkbox toggles whether the address and port boxes
 * can be edited. OK writes the values back, reads ProxyEnable again to confirm the write, then
 * notifies WinINet. Each step is audit-logged, and all navigation goes through the hosting
 * AppSettings window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using LORVEBEX.DataLibrary;
using System.Windows.Automation;

namespace SetupTool
{
    /// <summary>
    /// Interaction logic for uc_proxysetting.xaml
    /// </summary>
    public partial class UC_ProxySetting : UserControl
    {
        /// <summary>
        /// WinINet option codes passed to InternetSetOption after the registry is written; 0x27 is
        /// 39 in decimal, the other is given in decimal.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 0x27;
        public const int INTERNET_OPTION_REFRESH = 37;

        /// <summary>
        /// This function refreshes internet setting system variables.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);


        /// <summary>
        /// InitializeComponent must run before LoadProxyDetail because the load writes to the named
        /// controls. A failed audit insert is written to Common.Log rather than thrown, so the page
        /// still opens.
        /// </summary>
        public UC_ProxySetting()
        {
            InitializeComponent();
            LoadProxyDetail();
            try
            {
                AuditLogging.InsertLog("Proxy Settings", AppSettings.LoginUserId, "Proxy Settings Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Proxy Settings");
            }
        }

        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both handlers assume the hosting window is an AppSettings; a different host makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings appSettings = (AppSettings)Window.GetWindow(this);
            appSettings.SwitchPreviousMenu();
        }


        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings appSettings = (AppSettings)Window.GetWindow(this);
            appSettings.SwitchNextMenu();
        }


        /// <summary>
        /// A missing ProxyServer or one without a colon leaves the address or port box empty. If
        /// ProxyEnable is missing, the exception is swallowed and the checkbox keeps its value.
        /// </summary>
        private void LoadProxyDetail()
        {
            try
            {
                RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                // Splits on the first colon, so "proxyhost:8080" gives "proxyhost" in the address
                // box and "8080" in the port box; the added colon leaves the port empty when there
                // is none.
                txtProxyIP.Text = (reg.GetValue("ProxyServer") + ":").Split(':')[0];
                txtPort.Text = (reg.GetValue("ProxyServer") + ":").Split(':')[1];
                chkSetProxy.IsChecked = reg.GetValue("ProxyEnable").ToString() == "1" ? true : false;

            }
            catch (Exception)
            {
            }
            // Runs whether or not the read succeeded, so the editable state of the boxes and the
            // label always match the checkbox.
            if (chkSetProxy.IsChecked == true)
            {
                txtProxyIP.IsEnabled = true;
                txtPort.IsEnabled = true;
                chkSetProxy.Content = "Enable Proxy.";
            }
            else
            {
                txtProxyIP.IsEnabled = false;
                txtPort.IsEnabled = false;
                chkSetProxy.Content = "Disable Proxy.";
            }
        }

        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            LoadProxyDetail();

        }

        private void btnOk_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox state becomes 1 or 0, and that value chooses which registry writes
                // are made.
                int statusCode = (chkSetProxy.IsChecked == true) ? 1 : 0;
                RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                switch (statusCode)
                {
                    case 1:
                        registry.SetValue("ProxyEnable", 1);
                        // The address and port are trimmed and joined with a colon, which is the
                        // form LoadProxyDetail splits apart again.
                        registry.SetValue("ProxyServer", txtProxyIP.Text.Trim() + ":" + txtPort.Text.Trim());
                        // SetValue with an int stores a DWORD, so the value reads back as an int.
                        // The default of 0 treats a missing value as a failed enable.
                        if ((int)registry.GetValue("ProxyEnable", 0) == 0)
                        {
                            Common.Log.WriteLog("Unable to enable the proxy.", "Proxy Settings");
                            MessageBox.Show("Unable to enable the proxy.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            try
                            {
                                AuditLogging.InsertLog("Proxy Settings", AppSettings.LoginUserId, "Proxy Settings Updated.Turned on.");
                            }
                            catch
                            { }
                            Common.Log.WriteLog("The proxy has been turned on.", "Proxy Settings");
                            MessageBox.Show("The proxy has been turned on.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        break;
                    case 0:
                        registry.SetValue("ProxyEnable", 0);
                        // Keeps the address and port as the "host:port" string that
                        // LoadProxyDetail splits apart again.
                        registry.SetValue("ProxyServer", txtProxyIP.Text.Trim() + ":" + txtPort.Text.Trim());
                        if ((int)registry.GetValue("ProxyEnable", 1) == 1)
                        {
                            Common.Log.WriteLog("Unable to disable the proxy.", "Proxy Settings");
                            MessageBox.Show("Unable to disable the proxy.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            try
                            {
                                AuditLogging.InsertLog("Proxy Settings", AppSettings.LoginUserId, "Proxy Settings Updated.Turned Off.");
                            }
                            catch
                            { }
                            Common.Log.WriteLog("The proxy has been turned off.", "Proxy Settings");
                            MessageBox.Show("The proxy has been turned off.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        break;
                    default:

                        MessageBox.Show("Invalid Argument!", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                }
                registry.Close();
                // The registry is written and closed first, then WinINet is told its settings
                // changed and to refresh, so running processes pick up the new proxy.
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Proxy Settings");
                MessageBox.Show(ex.ToString(), "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally {
                // Runs after every outcome, including errors, so each OK click leaves one
                // "Processed" audit entry.
                try
                {
                    AuditLogging.InsertLog("Proxy Settings", AppSettings.LoginUserId, "Proxy Settings Processed.");
                }
                catch
                { }
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Wired to PreviewTextInput on the port box; setting Handled rejects the typed text,
            // so "8" is accepted and "a" or ":" is blocked.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        /// <summary>
        /// Keeps the same rule as the end of LoadProxyDetail: a ticked box enables both text boxes
        /// and changes the label.
        /// </summary>
        private void chkSetProxy_Click_1(object sender, RoutedEventArgs e)
        {
            if (chkSetProxy.IsChecked == true)
            {
                txtProxyIP.IsEnabled = true;
                txtPort.IsEnabled = true;
                chkSetProxy.Content = "Enable Proxy.";
            }
            else
            {
                txtProxyIP.IsEnabled = false;
                txtPort.IsEnabled = false;
                chkSetProxy.Content = "Disable Proxy.";
            }
        }

        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings appSettings = (AppSettings)Window.GetWindow(this);
            // MenuId is static on AppSettings and must be set before SwitchMenu, which reads it to
            // choose the page to show.
            AppSettings.MenuId = 15;
            appSettings.SwitchMenu();
        }
    }
}

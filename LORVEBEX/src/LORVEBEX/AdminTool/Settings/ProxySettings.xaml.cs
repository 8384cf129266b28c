/*
 * Dialog that reads and writes the current user's WinINet proxy settings, "ProxyEnable" and
 * "ProxyServer" as "host:port". The constructor loads the stored values into the fields and sets
 * the checkbox. OK writes the new values, reads ProxyEnable back to report the outcome, then
 * notifies WinINet so running applications reload the settings. The checkbox handler and the
 * constructor apply the same enable and label rule to the inputs.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace LORVEBEX.AdminTool.Settings
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : Window
    {
        /// <summary>
        /// Passing a null handle and no buffer with the options below tells WinINet that the
        /// settings changed and should be re-read, without setting any value.
        /// </summary>
        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;


        public ProxySettings()
        {
            InitializeComponent();
            //To check proxy settings upon opening the form.
            RegistryKey registryKey;

            try
            {
                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                // The added colon gives an empty port, not an exception, when there is none.
                txtProxyIP.Text = (registryKey.GetValue("ProxyServer") + ":").Split(':')[0];
                txtPort.Text = (registryKey.GetValue("ProxyServer") + ":").Split(':')[1];
                chkSetProxy.IsChecked = registryKey.GetValue("ProxyEnable").ToString() == "1" ? true : false ;
            }
            catch
            {}
            // The inputs are editable only while the proxy is checked on. This must run after the
            // registry read so it reflects the loaded state.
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
            this.Close();
        }

        private void btnOk_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                int OptionValue;
                RegistryKey registryKey;

                // An unchecked or indeterminate checkbox counts as 0 (off).
                OptionValue = (chkSetProxy.IsChecked == true) ? 1 : 0;
                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);
                switch (OptionValue)
                {
                    case 0:
                        {
                            registryKey.SetValue("ProxyEnable", 0);
                            // When turning the proxy off, the address and port stay stored as
                            // the "host:port" string.
                            registryKey.SetValue("ProxyServer", txtProxyIP.Text.Trim() + ":" + txtPort.Text.Trim());
                            // Reading the value back confirms the write. A missing value defaults
                            // to 1 and is reported as a failure, and the (int) cast assumes
                            // ProxyEnable is a DWORD.
                            if ((int)registryKey.GetValue("ProxyEnable", 1) == 1)
                            {
                                Common.Log.WriteLog("Unable to disable the proxy.", "Proxy Settings");
                                MessageBox.Show("Unable to disable the proxy.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                Common.Log.WriteLog("The proxy has been turned off.", "Proxy Settings");
                                MessageBox.Show("The proxy has been turned off.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            break;
                        }

                    case 1:
                        {
                            registryKey.SetValue("ProxyEnable", 1);
                            registryKey.SetValue("ProxyServer", txtProxyIP.Text.Trim() + ":" + txtPort.Text.Trim());

                            // A missing ProxyEnable defaults to 0 here, so it is reported as a
                            // failure to enable.
                            if ((int)registryKey.GetValue("ProxyEnable", 0) == 0)
                            {
                                Common.Log.WriteLog("Unable to enable the proxy.", "Proxy Settings");
                                MessageBox.Show("Unable to enable the proxy.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                Common.Log.WriteLog("The proxy has been turned on.", "Proxy Settings");
                                MessageBox.Show("The proxy has been turned on.", "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                            break;
                        }

                    default:
                        {
                            MessageBox.Show("Invalid Argument!","Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                }

                registryKey.Close();
                // SETTINGS_CHANGED is sent before REFRESH so WinINet marks the registry settings
                // as changed before reloading them. Both calls are skipped when an exception jumps
                // to the catch.
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
                this.Close();
            }
            catch (Exception ex)
            {

                Common.Log.WriteLog(ex.ToString(), "Proxy Settings");
                MessageBox.Show(ex.ToString(), "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Typed text containing any non-digit is rejected, so the port box only accepts digits as
        /// they are typed.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Keeps the inputs and label in step with the checkbox, using the same rule as the
        /// constructor.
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
    }
}

/*
 * Dialog that appends one cipher name to the comma-separated "Functions" value under a
 * machine-wide registry key, then writes an audit entry. The key path comes from the
 * WinCipherSuitesExists_Path app setting. Typing is limited by the input filter, and the Add
 * handler reads the current list, writes the extended list, logs and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LORVEBEX.AdminTool.Settings
{
    /// <summary>
    /// Interaction logic for AddCipher.xaml
    /// </summary>
    public partial class AddCipher : Window
    {
        public AddCipher()
        {
            InitializeComponent();
           
         }
       

        private void btnAddNewCipher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtCipher.Text))
                {
                    // A missing app setting or a missing key gives a null here, and the resulting
                    // NullReferenceException goes to the outer catch, which logs it and shows it.
                    RegistryKey MyNewKey = Registry.LocalMachine.OpenSubKey(System.Configuration.ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"].ToString().Trim());

                    String functions = Convert.ToString(MyNewKey.GetValue("Functions"));

                    RegistryKey functionkey = null;

                    // CreateSubKey opens the same key with write access and creates it if absent,
                    // because the key from OpenSubKey above is read-only.
                    functionkey = Registry.LocalMachine.CreateSubKey(System.Configuration.ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"].ToString().Trim());
                    // The new name is trimmed and upper-cased, then appended after a comma, or
                    // stored alone when the list is empty. For example, "AES,RC4" plus " sha "
                    // gives "AES,RC4,SHA". A name already in the list is appended again.
                    if (!string.IsNullOrEmpty(functions))
                    {
                        functionkey.SetValue("Functions", functions + "," + txtCipher.Text.Trim().ToUpper());
                    }
                    else
                    {
                        functionkey.SetValue("Functions", txtCipher.Text.Trim().ToUpper());
                    }
                    MyNewKey.Close();

                    // The text is captured before the box is cleared so the audit message can
                    // still quote it.
                    string newCipher = txtCipher.Text;
                    txtCipher.Text = string.Empty;

                    // An audit logging failure is ignored, so the registry change is still
                    // reported as a success.
                    try
                    {
                        DataLibrary.AuditLogging.InsertLog("Cipher Suites", SetupTool.AppSettings.LoginUserId, "New Cipher '" + newCipher + "' Cipher key added successfully.");
                    }
                    catch (Exception) 
                    {   }

                    MessageBox.Show("Cipher Added Successfully", "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Please enter text.", "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Cipher Suites - Add Error");
                MessageBox.Show(ex.Message, "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

        /// <summary>
        /// Each typed chunk must consist entirely of letters, digits or underscores, or it is
        /// rejected. This blocks commas, which separate names in the stored list, as well as
        /// spaces.
        /// </summary>
        private void txtTextboxType_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[\p{L}_0-9]+$");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Encrypts or decrypts the entered text with the entered key through Common.Crypto. Encrypt uses
 * the fixed-salt form, so the result is the value Login compares stored settings with; Decrypt
 * reads back either form. A wrong key or text that is not an encrypted value is reported.
 */
using System;
using System.Windows;

namespace LORVEBEX.Application
{
    public partial class EncryptDecryptUI : Window
    {
        public EncryptDecryptUI()
        {
            InitializeComponent();
        }

        private void btnEncrypt_Click_1(object sender, RoutedEventArgs e)
        {
            txtOutput.Text = Common.Crypto.Encrypt(txtInput.Text, txtKey.Password);
        }

        private void btnDecrypt_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                txtOutput.Text = Common.Crypto.Decrypt(txtInput.Text, txtKey.Password, 256);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Decrypt", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

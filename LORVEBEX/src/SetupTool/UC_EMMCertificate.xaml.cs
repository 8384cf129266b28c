/*
 * Lets an administrator pick certificate files one type at a time. Each picked file is copied into
 * a per-type subfolder of the configured upload folder, and the entries are checked before they
 * are applied. Each Browse handler calls UploadFile with a filter and a type name, and UploadFile
 * writes the picked path into the matching read-only text box. Apply reads those boxes and the
 * password box through ValidateFormInput, and Cancel empties them. The text boxes are the only
 * state the handlers share.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Configuration;
using System.IO;

namespace SetupTool
{
    /// <summary>
    /// Interaction logic for UC_EMMCertificate.xaml
    /// </summary>
    public partial class UC_EMMCertificate : System.Windows.Controls.UserControl
    {
        public UC_EMMCertificate()
        {
            InitializeComponent();
        }
        /// <summary>
        /// FileType does two jobs: it names the upload subfolder, and it picks which text box gets
        /// the path. Setup errors such as a missing setting or a folder that cannot be created
        /// reach the outer catch. Errors while opening or copying the file reach the inner catch.
        /// </summary>
        private void UploadFile(string DialogTitleText, string DialogFilesFilter, string DialogInitialDirectory, string FileType)
        {
            try
            {
                System.IO.Stream fileStream = null;
                Microsoft.Win32.OpenFileDialog dialogBox = new Microsoft.Win32.OpenFileDialog();
                dialogBox.Title = DialogTitleText;
                dialogBox.Filter = DialogFilesFilter;
                dialogBox.InitialDirectory = DialogInitialDirectory;
                // A missing ApplyCert_UPLD_FilePath setting makes the indexer return null, so
                // ToString throws. For example, a setting of C:\certs with FileType "crt" gives
                // C:\certs/crt/.
                string upBasePath = ConfigurationManager.AppSettings["ApplyCert_UPLD_FilePath"].ToString() + "/" + FileType + "/";
                // The folder is created before the dialog opens, so it exists even if the user
                // then cancels.
                if (!Directory.Exists(upBasePath))
                {
                    Directory.CreateDirectory(upBasePath);
                }

                // ShowDialog returns a nullable bool, and comparing with true treats both false
                // and null as a cancel.
                if (dialogBox.ShowDialog() == true)
                {
                    try
                    {
                        // The opened stream is never read, because copying works from the path.
                        // Opening it only confirms the file can be read, and the using block
                        // closes it once the loop ends.
                        if ((fileStream = dialogBox.OpenFile()) != null)
                        {
                            using (fileStream)
                            {
                                string[] segments;
                                string fi;
                                // Multiselect is not set, so FileNames holds just the one picked
                                // path.
                                foreach (string flName in dialogBox.FileNames)
                                {
                                    // Keeps the last segment after a backslash. For example,
                                    // C:\keys\server.key splits into C:, keys and server.key, so
                                    // the file name is server.key.
                                    segments = flName.Split(new char[] { '\\' });
                                    fi = segments[segments.Length - 1];
                                    // A path ending in a backslash leaves an empty last segment,
                                    // and that case shows a prompt instead of copying.
                                    if (fi == "")
                                    {
                                        System.Windows.MessageBox.Show("Please select file", "EMM Certificate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                    else
                                    {
                                        fi = upBasePath + fi;
                                        // File.Copy without overwrite throws when the target
                                        // exists, so an earlier copy with the same name is deleted
                                        // first.
                                        if (!File.Exists(fi))
                                        {
                                            File.Copy(flName, fi);
                                        }
                                        else
                                        {
                                            File.Delete(fi);
                                            File.Copy(flName, fi);
                                        }
                                        // The box shows the source path the user picked, not the
                                        // path of the copy. The boxes whose type does not match
                                        // keep their own value.
                                        txtFilePem.Text = FileType == "pem" ? dialogBox.FileName : txtFilePem.Text;
                                        txtFileCrt.Text = FileType == "crt" ? dialogBox.FileName : txtFileCrt.Text;
                                        txtFileKey.Text = FileType == "key" ? dialogBox.FileName : txtFileKey.Text;
                                        txtFilePfx.Text = FileType == "pfx" ? dialogBox.FileName : txtFilePfx.Text;
                                        txtFileCsr.Text = FileType == "csr" ? dialogBox.FileName : txtFileCsr.Text;
                                        txtFileDir.Text = FileType == "dir" ? dialogBox.FileName : txtFileDir.Text;
                                        System.Windows.MessageBox.Show("File uploaded succesfully", "Internet Browser", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                  
                                }
                            }
                        }  
                    }
                    catch (Exception wex)
                    {
                        System.Windows.MessageBox.Show("Error: Could not read file from disk. Original error: " + wex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                 System.Windows.MessageBox.Show("Something goes wrong,Please contact with administrator:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each Browse handler passes a single-extension filter and a type name. The type name must
        /// match one of the checks in UploadFile, or no text box is updated.
        /// </summary>
        private void btnSelectFileDir_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "dir files|*.dir", @"C:\", "dir");
        }

        private void btnSelectFileCsr_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "csr files|*.csr", @"C:\", "csr");
        }

        private void btnSelectFilePfx_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "pfx files|*.pfx", @"C:\", "pfx");
        }

        private void btnSelectFilePem_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "pem files|*.pem", @"C:\", "pem");
        }

        /// <summary>
        /// Apply runs the entry checks.
        /// </summary>
        private void btnApply_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateFormInput();
        }
        /// <summary>
        /// Checks run in a fixed order: pfx, crt, key, csr, dir, then password. The first empty
        /// entry shows a message, moves focus to that box and returns false. Text made only of
        /// whitespace counts as empty. The pem entry is not required.
        /// </summary>
        private bool ValidateFormInput()
        {
            try
            {

                if (txtFilePfx.Text.Trim() == "" || txtFilePfx.Text.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please Select pfx file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFilePfx.Focus();
                    return false;
                }
                if (txtFileCrt.Text.Trim() == "" || txtFileCrt.Text.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please Select crt file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFileCrt.Focus();
                    return false;
                }
                if (txtFileKey.Text.Trim() == "" || txtFileKey.Text.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please Select key file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFileKey.Focus();
                    return false;
                }
                if (txtFileCsr.Text == "" || txtFileCsr.Text.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please Select csr file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFileCsr.Focus();
                    return false;
                }
                if (txtFileDir.Text == "" || txtFileDir.Text.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please Select dir file.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFileDir.Focus();
                    return false;
                }
                // A password made only of spaces counts as missing.
                if (txtPwd.Password == "" || txtPwd.Password.Trim().Length == 0)
                {
                    System.Windows.MessageBox.Show("Please enter the password.", "Setup Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPwd.Focus();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the checks counts as a failed check.
                System.Windows.MessageBox.Show("Something goes wrong,Please contact with administrator:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void btnSelectFileCrt_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "crt files|*.crt", @"C:\", "crt");
        }

        private void btnSelectFileKey_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFile("Open Text File", "key files|*.key", @"C:\", "key");
        }

        /// <summary>
        /// Only the form entries are cleared. Files already copied into the upload folder stay
        /// where they are.
        /// </summary>
        private void btnCancel_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
                txtFilePem.Text = string.Empty;
                txtFileCrt.Text = string.Empty;
                txtFileKey.Text = string.Empty;
                txtFilePfx.Text = string.Empty;
                txtFileCsr.Text = string.Empty;
                txtFileDir.Text = string.Empty;
                txtPwd.Password = string.Empty;
        }

    }

}

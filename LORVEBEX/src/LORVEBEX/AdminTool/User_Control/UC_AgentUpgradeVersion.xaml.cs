/*
 * Runs a WPF screen that sets the upgrade version and replaces the upgrade package, and optionally
 * the agent exe, for Linux or Windows agents. Picking a platform in the combo box loads the stored
 * version into three numeric fields and sets which file rows show. Save validates the inputs,
 * backs up and replaces the package file under ServicePath and the exe under binPath, then stores
 * the version through DataLibrary.AgentAutoUpgrade. Every load, save, clear and cancel is written
 * to the audit log, and audit failures never block the screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_AgentUpgradeVersion.xaml
    /// </summary>
    public partial class UC_AgentUpgradeVersion : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Works out both file roots once, when the control is built, and starts with the
        /// three-part version editor hidden until a platform is chosen.
        /// </summary>
        public UC_AgentUpgradeVersion()
            {
                InitializeComponent();
                // ServicePath is a sibling of the assembly's folder: the assembly folder is
                // stripped to its parent, then the ServicePath app setting is appended. For
                // example, an assembly in ...\Tool\bin with the setting "Svc" gives ...\Tool\Svc.
                // A missing setting makes ToString throw here.
                this.ServicePath = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location))
                                   + "\\" + System.Configuration.ConfigurationManager.AppSettings["ServicePath"].ToString();


                // binPath is the assembly's own folder, where the agent exe is replaced on Save.
                this.binPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                txtVersion_lx_1.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_2.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_3.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_d2.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_d1.Visibility = System.Windows.Visibility.Hidden;
                // An audit failure on load is only written to the local log, so the screen still
                // opens.
                try
                {
                    DataLibrary.AuditLogging.InsertLog("Agent Auto Upgrade Loaded.", SetupTool.AppSettings.LoginUserId, "Agent Auto Upgrade Loaded.");
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Agent Auto Upgrade");
                }
            }

      

            /// <summary>
            /// PreviewTextInput handler for the version segments: it marks typed input handled, and
            /// so rejects it, when it holds any non-digit. Typing "a" or "." into a segment is
            /// dropped, while "7" passes.
            /// </summary>
            private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
            {
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text);
            }

            /// <summary>
            /// Checks run in order (platform, version, package, then the exe for Windows only) and
            /// each failure returns before any file is touched. After that the package and exe are
            /// each backed up, deleted and copied in, and the version is saved only when bCanUpdate
            /// is still true.
            /// </summary>
            private void btnSave_Click_1(object sender, RoutedEventArgs e)
            {

                // Read before the index check, so at index 0 this is the placeholder text; it only
                // picks the extension named in the message below.
                string AgentType = ((System.Windows.Controls.ContentControl)ddlAgentType.SelectedItem).Content.ToString();

              
                if (ddlAgentType.SelectedIndex == 0)
                {
                    System.Windows.MessageBox.Show("Please select Agent Type.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (string.IsNullOrEmpty(txtVersion_lx_1.Text.Trim()) || string.IsNullOrEmpty(txtVersion_lx_2.Text.Trim()) || string.IsNullOrEmpty(txtVersion_lx_3.Text.Trim()))
                {
                    System.Windows.MessageBox.Show("Please enter Version.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (string.IsNullOrEmpty(txtPSTFilePath.Text))
                {
                    System.Windows.MessageBox.Show("Please select " + (AgentType == "Linux" ? (".bz2") : (".msi")) + " file.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Index 2 is the Windows item in the XAML list, the only platform whose exe row is
                // shown and so the only one that requires it.
                if (ddlAgentType.SelectedIndex == 2)
                {
                    if (string.IsNullOrEmpty(txtVMSAgentExeFile.Text))
                    {
                        System.Windows.MessageBox.Show("Please select Agent file.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                try
                {
                    DataLibrary.AgentAutoUpgrade AgentAutoUpgrade = new DataLibrary.AgentAutoUpgrade();
                    AgentType = ((System.Windows.Controls.ContentControl)ddlAgentType.SelectedItem).Content.ToString();
                    string Version = "";
                    string PstFile = "";
                    // Maps the display name to the stored code and builds the version string from
                    // the segments. Linux joins all three with dots ("1.4.9"), Windows puts a dash
                    // before the last ("5.2-7"). The package name in WinFiles is fixed per
                    // platform.
                    switch (AgentType)
                    {
                        case "Linux":
                            AgentType = "LX";
                            Version = txtVersion_lx_1.Text.Trim() + "." + txtVersion_lx_2.Text.Trim() + "." + txtVersion_lx_3.Text.Trim();
                            PstFile = "VMSAgent_Linux.tar.bz2.pst";
                            break;
                        case "Windows":
                            AgentType = "WX";
                            Version = txtVersion_lx_1.Text.Trim() + "." + txtVersion_lx_2.Text.Trim() + "-" + txtVersion_lx_3.Text.Trim();
                            PstFile = "VMSAgent.msi.pst";
                            break;
                    }

                 
                    bool bCanUpdate = true;
                    if (!string.IsNullOrEmpty(txtPSTFilePath.Text))
                    {
                        // The backup folder is created on first use so the timestamped copy below
                        // has a target.
                        if (!System.IO.Directory.Exists(ServicePath + "\\OLD_PST"))
                        {
                            System.IO.Directory.CreateDirectory(ServicePath + "\\OLD_PST\\");
                        }
                        try
                        {
                            try
                            {

                                // The current package is copied into OLD_PST with a timestamp
                                // prefix, so repeated saves keep separate backups. A failure here
                                // is logged and the replace still goes on.
                                System.IO.File.Copy(ServicePath + "\\WinFiles\\" + PstFile, ServicePath + "\\OLD_PST\\" + DateTime.Now.ToString("ddMMyyyyhhmmss") + "_" + PstFile);

                            }
                            catch (Exception ex)
                            { Common.Log.WriteLog(ex.ToString(), "VMSAgent.msi.pst backup error"); }
                            try
                            {
                                // File.Copy without the overwrite flag throws if the target
                                // exists, so the old package must be removed before the new one is
                                // copied in.
                                File.Delete(ServicePath + "\\WinFiles\\" + PstFile);
                            }
                            catch (Exception ex)
                            {
                                Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-Delete Existing");
                            }
                            try
                            {
                                // Copies the operator's chosen file under the fixed package name,
                                // whatever the source file was called. A failed copy keeps the
                                // version from being saved.
                                System.IO.File.Copy(txtPSTFilePath.Text, ServicePath + "\\WinFiles\\" + PstFile);
                            }
                            catch (Exception ex)
                            {
                                bCanUpdate = false;
                                Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-Paste New");
                            }

                        }
                        catch (Exception ex)
                        {
                            bCanUpdate = false;
                            Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-PST Copy");
                            System.Windows.MessageBox.Show("Unable to bakcup PST file.File not Replaced:" + ex.Message, "Agent Auto Upgrade-PST Copy", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    // The same backup, delete and copy sequence as the package, applied to the
                    // agent exe in binPath with backups in OLD_EXE. It only runs when an exe path
                    // was chosen, which the UI offers for Windows only.
                    if (!string.IsNullOrEmpty(txtVMSAgentExeFile.Text))
                    {
                        if (!System.IO.Directory.Exists(binPath + "\\OLD_EXE"))
                        {
                            System.IO.Directory.CreateDirectory(binPath + "\\OLD_EXE\\");
                        }
                        try
                        {
                            try
                            {

                                System.IO.File.Copy(binPath + "\\VMSAgent.exe", binPath + "\\OLD_EXE\\" + DateTime.Now.ToString("ddMMyyyyhhmmss") + "_" + "VMSAgent.exe");

                            }
                            catch (Exception ex)
                            { Common.Log.WriteLog(ex.ToString(), "VMSAgent.exe Agent Upgrade Version-backup Existing"); }
                            try
                            {
                                File.Delete(binPath + "\\VMSAgent.exe");
                            }
                            catch (Exception ex)
                            {
                                Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-Delete Existing");
                            }
                            try
                            {
                                System.IO.File.Copy(txtVMSAgentExeFile.Text, binPath + "\\VMSAgent.exe");
                            }
                            catch (Exception ex)
                            {
                                bCanUpdate = false;
                                Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-Paste New");
                            }

                        }
                        catch (Exception ex)
                        {
                            bCanUpdate = false;
                            Common.Log.WriteLog(ex.ToString(), "Agent Upgrade Version-Copy EXE Existsing");
                            System.Windows.MessageBox.Show("Unable to bakcup VMS Agent EXE file.File not Replaced:" + ex.Message, "Agent Auto Upgrade-VMS Agent EXE Copy", MessageBoxButton.OK, MessageBoxImage.Information);
                        }


                    }
                    if (bCanUpdate == true)
                    {
                        // Stores the platform code ("LX" or "WX") with the built version. On
                        // success the audit entry records both, and the path boxes are cleared so
                        // the next Save needs files picked again, while the version segments keep
                        // their values.
                        bool bStatus = AgentAutoUpgrade.Save_Agent_Auto_Upgrade_Version(AgentType, Version.Trim());
                        if (bStatus == true)
                        {
                            try
                            {
                                DataLibrary.AuditLogging.InsertLog("Agent Auto Upgrade", SetupTool.AppSettings.LoginUserId, "Agent Auto Upgrade Data Updated." + "AgentType:" + AgentType + ",AgentVersion:" + Version);
                            }
                            catch
                            {

                            }
                            System.Windows.MessageBox.Show("Data saved successfully.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtPSTFilePath.Text = string.Empty;
                            txtVMSAgentExeFile.Text = string.Empty;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Something goes wrong.Data not saved,Contact with administrator.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Something goes wrong.Data not saved.", "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog("Upgrade Agent Version:" + ex.ToString(), "Agent Auto Upgrade:Save");
                    System.Windows.MessageBox.Show("Error:" + ex.Message, "Agent Auto Upgrade", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
           

       
        /// <summary>
        /// Audits the cancel, then goes back in the host window. MenuId must be set before
        /// SwitchMenu so the switch reads the new id. The cast assumes the control sits inside a
        /// SetupTool.AppSettings window.
        /// </summary>
        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                DataLibrary.AuditLogging.InsertLog("Agent Auto Upgrade", SetupTool.AppSettings.LoginUserId, "Canceled.");
            }
            catch { }
            SetupTool.AppSettings tmpWin = (SetupTool.AppSettings)(System.Windows.Window.GetWindow(this));
            SetupTool.AppSettings.MenuId = 15;
            tmpWin.SwitchMenu();
        }

        /// <summary>
        /// On a real platform this resets the file rows, shows the exe row for Windows only, loads
        /// the stored version into the segments and sets the file-row labels. At index 0 it hides
        /// the segment editor and shows the read-only txtVersion box.
        /// </summary>
        private void ddlAgentType_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (ddlAgentType.SelectedIndex != 0)
            {
                lblVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
                txtVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
                SelVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
                lblNoteExe.Visibility = System.Windows.Visibility.Hidden;
                // The package path is cleared on every switch so a file chosen for one platform
                // can't be saved under the other's package name.
                txtPSTFilePath.Text = string.Empty;
                DataLibrary.AgentAutoUpgrade AgentAutoUpgrade = new DataLibrary.AgentAutoUpgrade();
                string AgentType = ((System.Windows.Controls.ContentControl)ddlAgentType.SelectedItem).Content.ToString();
                switch (AgentType)
                {
                    case "Linux":
                        AgentType = "LX";
                        this.hdrFileName.Content = ".bz2";
                        break;
                    case "Windows":
                        AgentType = "WX";
                        lblVMSAgentExeFile.Visibility = System.Windows.Visibility.Visible;
                        txtVMSAgentExeFile.Visibility = System.Windows.Visibility.Visible;
                        SelVMSAgentExeFile.Visibility = System.Windows.Visibility.Visible;
                        lblNoteExe.Visibility = System.Windows.Visibility.Visible;
                        this.hdrFileName.Content = ".msi";
                        break;
                    default:
                        txtVersion.Visibility = System.Windows.Visibility.Visible;
                        break;


                }

                // With no stored row, or a null result, the method returns here. The segments are
                // emptied first, so no other platform's version is left in them; with no stored
                // row they are shown for a first version. The label step at the end is skipped,
                // so hdrFileName keeps the bare extension set above.
                txtVersion_lx_1.Text = string.Empty;
                txtVersion_lx_2.Text = string.Empty;
                txtVersion_lx_3.Text = string.Empty;
                DataSet dset = AgentAutoUpgrade.Get_Agent_Auto_Upgrade_Details(AgentType);
                if (dset == null)
                {
                    return;
                }
                if (dset.Tables[0].Rows.Count == 0)
                {
                    txtVersion.Visibility = System.Windows.Visibility.Hidden;
                    txtVersion_lx_1.Visibility = System.Windows.Visibility.Visible;
                    txtVersion_lx_2.Visibility = System.Windows.Visibility.Visible;
                    txtVersion_lx_3.Visibility = System.Windows.Visibility.Visible;
                    txtVersion_lx_d2.Visibility = System.Windows.Visibility.Visible;
                    txtVersion_lx_d1.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                txtVersion.Visibility = System.Windows.Visibility.Hidden;
                switch (AgentType)
                {
                    case "LX":
                        // The stored Linux version must have at least three dot-separated parts,
                        // or indexing throws. "1.4.9" fills the segments with 1, 4 and 9.
                        txtVersion_lx_1.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('.')[0];
                        txtVersion_lx_2.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('.')[1];
                        txtVersion_lx_3.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('.')[2];
                        txtVersion_lx_1.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_2.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_3.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_d2.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_d1.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "WX":
                        // A Windows version is stored as "a.b-c". For "5.2-7", Split('.')[1] is
                        // "2-7" and Split('-')[1] is "7", so removing "-7" leaves "2" for the
                        // middle segment and "7" goes to the last. The value must contain both a
                        // dot and a dash.
                        txtVersion_lx_1.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('.')[0];
                        txtVersion_lx_2.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('.')[1].Replace("-" + System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('-')[1], "");
                        txtVersion_lx_3.Text = System.Convert.ToString(dset.Tables[0].Rows[0]["Upgrade_version"]).Split('-')[1];
                        txtVersion_lx_1.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_2.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_3.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_d2.Visibility = System.Windows.Visibility.Visible;
                        txtVersion_lx_d1.Visibility = System.Windows.Visibility.Visible;
                        break;
                    default:
                        txtVersion_lx_1.Visibility = System.Windows.Visibility.Hidden;
                        txtVersion_lx_2.Visibility = System.Windows.Visibility.Hidden;
                        txtVersion_lx_3.Visibility = System.Windows.Visibility.Hidden;
                        txtVersion_lx_d2.Visibility = System.Windows.Visibility.Hidden;
                        txtVersion_lx_d1.Visibility = System.Windows.Visibility.Hidden;
                        txtVersion.Visibility = System.Windows.Visibility.Visible;
                        break;


                }
                
                try
                {
                    // The ProductIconConfig setting picks the branded prefix for both labels.
                    // hdrFileName wraps the extension set above, so ".msi" becomes "<prefix> Agent
                    // .msi :". Any error falls back to the generic labels.
                    if (System.Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["ProductIconConfig"]) == ("OEM-STD"))
                    {
                        lblVMSAgentExeFile.Content = "LTM Agent exe:";
                        this.hdrFileName.Content = "LTM Agent " + this.hdrFileName.Content + " :";
                    }
                    else
                    {
                        lblVMSAgentExeFile.Content = "FUDM Agent exe:";
                        this.hdrFileName.Content = "FUDM Agent " + this.hdrFileName.Content + " :";
                    }
                }
                catch {
                    lblVMSAgentExeFile.Content = "Agent exe:";
                    this.hdrFileName.Content = "Agent :";
                }
            }
            else
            {
                // SelectionChanged can fire while InitializeComponent is still applying the XAML
                // SelectedIndex of 0, before the later controls exist. This guard returns until
                // they are created.
                if (txtVersion_lx_1 == null)
                {
                    return;
                }
                txtVersion_lx_1.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_2.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_3.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_d2.Visibility = System.Windows.Visibility.Hidden;
                txtVersion_lx_d1.Visibility = System.Windows.Visibility.Hidden;
                txtVersion.Visibility = System.Windows.Visibility.Visible;
                lblVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
                txtVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
                lblNoteExe.Visibility = System.Windows.Visibility.Hidden;
                SelVMSAgentExeFile.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Moves focus to the header image, which is marked Focusable in the XAML so it can take
        /// focus.
        /// </summary>
        internal void SetFocus()
        {
            imgHdrAgent.Focus();
        }

        /// <summary>
        /// The file filter follows the chosen platform: "bz2 files|*.bz2" for Linux, "msi
        /// files|*.msi" for Windows. With no platform chosen, Ext stays empty and the filter
        /// matches "*.".
        /// </summary>
        private void btnSelectFile_pst_Click_1(object sender, RoutedEventArgs e)
        {
            string AgentType = ((System.Windows.Controls.ContentControl)ddlAgentType.SelectedItem).Content.ToString();
            string Ext = "";
            switch (AgentType)
            {
                case "Linux":
                    Ext = "bz2";
                    break;
                case "Windows":
                    Ext = "msi";
                    break;
            }


            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open Text File";
            dlg.Filter = Ext + " files|*." + Ext;
            Stream fileStream = null;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // Opening the file confirms that it can be read before its path is accepted,
                    // and the using block releases the handle right away. If it can't be opened,
                    // the exception is swallowed and the path box keeps its old value.
                    if ((fileStream = dlg.OpenFile()) != null)
                    {
                        using (fileStream)
                        {
                            // The dialog allows a single file by default, so the loop writes
                            // dlg.FileName once.
                            foreach (String file in dlg.FileNames)
                            {
                                txtPSTFilePath.Text = dlg.FileName;
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Root folder for the package files, set in the constructor and read by Save for the
        /// WinFiles and OLD_PST paths.
        /// </summary>
        public string ServicePath
        {
            set;
            get;
        }

        /// <summary>
        /// The same picker as the package one, but for the exe row. Windows filters on "*.exe". The
        /// Linux branch is only reachable if the row is shown, and the selection handler shows it
        /// for Windows only.
        /// </summary>
        private void SelVMSAgentExeFile_Click_1(object sender, RoutedEventArgs e)
        {
            string AgentType = ((System.Windows.Controls.ContentControl)ddlAgentType.SelectedItem).Content.ToString();
            string Ext = "";
            switch (AgentType)
            {
                case "Linux":
                    Ext = "bz2";
                    break;
                case "Windows":
                    Ext = "exe";
                    break;
            }


            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open Text File";
            dlg.Filter = Ext + " files|*." + Ext;
            Stream fileStream = null;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    if ((fileStream = dlg.OpenFile()) != null)
                    {
                        using (fileStream)
                        {
                            foreach (String file in dlg.FileNames)
                            {
                                txtVMSAgentExeFile.Text = dlg.FileName;
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// The assembly's own folder, set in the constructor, where Save backs up and replaces the
        /// agent exe.
        /// </summary>
        public string binPath
        {
            set;
            get;
        }

        /// <summary>
        /// Audits the clear, then empties both chosen file paths. The platform selection and
        /// version segments are left as they are.
        /// </summary>
        private void btnCancel_Copy_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                DataLibrary.AuditLogging.InsertLog("Agent Auto Upgrade", SetupTool.AppSettings.LoginUserId, "Cleared.");
            }
            catch { }
            txtPSTFilePath.Text = string.Empty;
            txtVMSAgentExeFile.Text = string.Empty;
        }
    }
}

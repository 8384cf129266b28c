/*
 * Builds a checkable, reorderable list of cipher suite names from two registry keys under HKLM,
 * whose paths come from app settings. One key holds the enabled suites as a comma-separated
 * "Functions" string, and the other holds every suite as a multi-string value. LoadCiphersSettings
 * replaces TheList with the enabled suites first, in saved order, followed by the rest, then
 * re-sets DataContext so the bindings pick up the new collection. The move buttons swap the
 * selected entry with its neighbour, and Apply writes the checked names back in display order.
 * Check all, Uncheck all and Refresh all reload from the registry, so unsaved reordering is lost.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataAccessLayer;
using Microsoft.Win32;
using System.Windows.Forms;
using SetupTool;
using LORVEBEX.DataLibrary;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_CiphersSuits.xaml
    /// </summary>
    public partial class UC_CiphersSuits : System.Windows.Controls.UserControl
    {
        public bool ischeck { get; set; }
        public string wTable { get; set; }
        public UC_CiphersSuits()
        {
            InitializeComponent();

            // Enabled suites start checked and the remaining suites start unchecked.
            LoadCiphersSettings(true,false);
            try
            {
                // A failing audit write is only logged, so the control still finishes
                // constructing.
                AuditLogging.InsertLog("Ciphers Suits", AppSettings.LoginUserId, "Ciphers Suits Page Loaded");
            }
            catch (Exception ex) { Common.Log.WriteLog(ex.ToString(), "Ciphers Suits"); };
        }

         /// <summary>
         /// The collection is replaced, not cleared, on every load, which is why
         /// LoadCiphersSettings nulls and then re-sets DataContext around the rebuild.
         /// </summary>
         public ObservableCollection<BoolStringClass> TheList { get; set; }
        /// <summary>
        /// TheText and TheValue both hold the same trimmed suite name, and check decides whether
        /// that name is written on Apply.
        /// </summary>
        public class BoolStringClass
        {
            public string TheText { get; set; }
            public string TheValue { get; set; }
            public bool check { get; set; }
        }
        private void btnAddNewCipher_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, and setting the owner keeps the dialog
            // tied to the window hosting this control.
            var d = new LORVEBEX.AdminTool.Settings.AddCipher(); d.Owner = Window.GetWindow(this); d.ShowDialog();
          
        }

        private void btnBestPractice_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void btnApply_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Answering No returns before any registry access, but the finally block still
                // records "Settings Processed."
                MessageBoxResult dr = System.Windows.MessageBox.Show("Are you sure to save changes.", "Cipher Suits", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (dr == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();
                // OpenSubKey would give a read-only key, so CreateSubKey is used to open the
                // existing key for writing or to create it.
                RegistryKey rkcs = Registry.LocalMachine.CreateSubKey(ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"].ToString().Trim());
                // Names are written in display order, so the order set with the move buttons is
                // the order saved.
                foreach (var item in TheList)
                {
                    if (item.check)
                    {
                        // For example, with A and C checked and B unchecked, sb becomes "A,C," and
                        // the Substring below drops the trailing comma to give "A,C".
                        sb.Append(item.TheText.Trim() + ",");
                    }
                }
                if (sb.Length > 0)
                {
                    // Registry value names are case-insensitive, so this is the same value that
                    // LoadCiphersSettings reads as "functions".
                    rkcs.SetValue("Functions", sb.ToString().Substring(0, sb.Length - 1));
                }
                else
                {
                    // With nothing checked, the key is deleted and recreated empty, so the next
                    // load finds no value and lists every suite as not enabled; DeleteSubKey
                    // throws if the key has subkeys, and the outer catch reports that.
                    Registry.LocalMachine.DeleteSubKey(ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"].ToString().Trim());
                    Registry.LocalMachine.CreateSubKey(ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"].ToString().Trim()).Close();
                }
                rkcs.Close();
                // Audit failures are swallowed here so the success message is still shown.
                try { LORVEBEX.DataLibrary.AuditLogging.InsertLog("Cipher Suits", SetupTool.AppSettings.LoginUserId, "Settings updated successfully."); }
                catch { }
                System.Windows.MessageBox.Show("Cipher updated successfully", "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Cipher Suites - Apply Error");
                System.Windows.MessageBox.Show(ex.Message, "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success, after a failure and after the early return on No.
                try { LORVEBEX.DataLibrary.AuditLogging.InsertLog("Cipher Suits", SetupTool.AppSettings.LoginUserId, "Settings Processed."); }
                catch { }
            }
        }

        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            // Reloads from the registry and discards any unsaved checks or ordering.
            LoadCiphersSettings(true,false);

        }

         private void btnCipherMoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 with no selection, and the last item has nowhere to move.
                if (listBoxZone.SelectedIndex < 0 || listBoxZone.SelectedIndex >= listBoxZone.Items.Count - 1)
                    return; // no selection or at bottom

                // The fields are copied before RemoveAt, because removing the item clears the
                // selection.
                string szName = ((BoolStringClass)listBoxZone.SelectedValue).TheText;
                string szParam = ((BoolStringClass)listBoxZone.SelectedValue).TheValue;

                int index = listBoxZone.SelectedIndex;
                bool ischecked=((BoolStringClass)listBoxZone.SelectedValue).check;

                // Example: with [A,B,C] and B at index 1, removing gives [A,C] and inserting at 2
                // gives [A,C,B]; the new item is then selected at index 2.
                TheList.RemoveAt(listBoxZone.SelectedIndex);
                TheList.Insert(
                    index + 1,new BoolStringClass() { TheText = szName, TheValue = szParam,check=ischecked}
                    );
                listBoxZone.SelectedIndex = index + 1;
                this.DataContext = this;
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCipherMoveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listBoxZone.SelectedIndex < 0)
                    return; // no selection 

                string szName = ((BoolStringClass)listBoxZone.SelectedValue).TheText;
                string szParam = ((BoolStringClass)listBoxZone.SelectedValue).TheValue;
                int index = listBoxZone.SelectedIndex;
                bool ischecked = ((BoolStringClass)listBoxZone.SelectedValue).check;
                // The first item cannot move up, so the method returns without changing the list.
                if (index - 1 < 0)
                    return;

                TheList.RemoveAt(listBoxZone.SelectedIndex);
                TheList.Insert(
                    index - 1, new BoolStringClass() { TheText = szName, TheValue = szParam, check = ischecked }
                    );
                listBoxZone.SelectedIndex = index - 1;
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Passing true for both flags checks every suite, including those not currently
            // enabled.
            LoadCiphersSettings(true, true); 
        }

        /// <summary>
        /// IsExists sets the check state of the suites already enabled in the registry, and
        /// NotExists sets it for all other suites.
        /// </summary>
        private void LoadCiphersSettings(bool IsExists,bool NotExists)
        {
            try
            {
                // Detaching before the rebuild means the list only rebinds once, at the assignment
                // after both loops.
                this.DataContext = null;
                TheList = new ObservableCollection<BoolStringClass>();

                RegistryKey rkAll = Registry.LocalMachine.OpenSubKey(ConfigurationManager.AppSettings["WinCipherSuitesAll_Path"].ToString().Trim());

                RegistryKey rkcs = Registry.LocalMachine.OpenSubKey(Convert.ToString(ConfigurationManager.AppSettings["WinCipherSuitesExists_Path"]).Trim());
                // Convert.ToString turns a missing value into "", so an absent "functions" value
                // behaves like an empty list.
                string cvalue = Convert.ToString(rkcs.GetValue("functions"));
                rkcs.Close();
                // Split on "" returns one empty string, so the length check below keeps that blank
                // entry out of the list.
                string[] greens = cvalue.Split(',');

                if (cvalue.Length > 0)
                {
                    for (int i = 0; i < greens.Length; i++)
                    {

                        TheList.Add(new BoolStringClass() { TheText = greens[i].Trim(), TheValue = greens[i].Trim(), check = IsExists });
                    }
                }
                
                // The cast expects a multi-string registry value, with one suite name per entry.
                String[] allSuites = (String[])rkAll.GetValue("Functions");
                rkAll.Close();
              
                if (allSuites.Length > 0)
                {
                    for (int i = 0; i < allSuites.Length; i++)
                    {
                        // The comparison is trimmed and case-sensitive; for example, enabled [A,B]
                        // with all [B,C,A,D] gives A,B,C,D, with C and D set to NotExists.
                        if(!greens.Any(g => g.Trim() == allSuites[i].Trim()))
                            TheList.Add(new BoolStringClass() { TheText = allSuites[i].Trim(), TheValue = allSuites[i].Trim(), check = NotExists });
                    }
                }
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Cipher Suites", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // This runs on every load, so construction, Refresh, Check all and Uncheck all
                // each add an audit entry.
                try { AuditLogging.InsertLog("Cipher Suits", AppSettings.LoginUserId, "Cipher Suits Refreshed."); }
                catch { }
            }
        }

        private void btnUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Unchecks every suite, so Apply right after this empties the enabled key.
            LoadCiphersSettings(false, false);
        }
    }
}

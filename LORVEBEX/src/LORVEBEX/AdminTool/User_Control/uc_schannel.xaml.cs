/*
 * Reads and writes the machine-wide SCHANNEL settings for protocols, ciphers, hashes and key
 * exchanges under HKLM. Each checkbox is found at runtime by x:Name from comma-separated lists
 * built in the constructor. The checkbox Content text doubles as the registry subkey name, so a
 * label must match its key exactly. LoadSchannels fills the boxes, Apply writes every box back,
 * and Best Practice uses the UncheckAllCheckbox flag to clear everything through LoadSchannels
 * before ticking a fixed set. Nothing reaches the registry until Apply is confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LORVEBEX.DataLibrary;
using SetupTool;
using System.Text;
using Microsoft.Win32;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for uc_Schannel.xaml
    /// </summary>
    public partial class UC_Schannel : UserControl
    {
        /// <summary>
        /// Path relative to HKLM; GetRegisteryValue opens it under Registry.LocalMachine.
        /// </summary>
        string keyPath;
        /// <summary>
        /// Each array holds control x:Name values, not registry names. A misspelt entry makes
        /// FindName return null, and the code that uses it throws a NullReferenceException.
        /// </summary>
        string[] ciphersSet;
        string[] HashSet;
        string[] KeyExchSet;
        string[] ProtocolSet;
        string[] BestPracticeKeySet;

        public UC_Schannel()
        {
            keyPath = @"System\CurrentControlSet\Control\SecurityProviders\SCHANNEL";

              string ciphers = "chCupherskNull,chCuphersDES5656,chCuphersRC240128," +
                               "chCuphersRC256128,chCuphersRC2128128,chCuphersRC440128," +
                               "chCuphersRC456128,chCuphersRC464128,chCuphersRC4128128," +
                               "chCuphersTripleDES168,chCuphersAES128128,chCuphersTripleAES256256";
              ciphersSet = ciphers.Split(',');

              string HashImp = "chkHasheshMD5,chkHasheshSHA,chkHasheshSHA256,chkHasheshSHA384,chkHasheshSHA512";
              HashSet = HashImp.Split(',');

              string keyExch = "chkKeyExhDH,chkKeyExhPKCS,chkKeyExhECDH";
              KeyExchSet = keyExch.Split(',');

              string protocol = "chkMultiPro,chkPCT10,chkSSL20,chkSSL30,chkTLS10,chkTLS11,chkTLS12";
              ProtocolSet = protocol.Split(',');

              // Names that Best Practice ticks after clearing all boxes: TLS 1.1 and 1.2, both AES
              // ciphers, the SHA-2 hashes and every key exchange.
              string bpSet = "chkTLS11,chkTLS12,chCuphersAES128128,chCuphersTripleAES256256," +
                            "chkHasheshSHA256,chkHasheshSHA384,chkHasheshSHA512,chkKeyExhDH,chkKeyExhPKCS,chkKeyExhECDH";
              BestPracticeKeySet = bpSet.Split(',');

              // Set before the first load so the boxes are filled from the registry rather than
              // cleared.
              UncheckAllCheckbox = false;
            InitializeComponent();
            LoadSchannels();
            try
            {
                AuditLogging.InsertLog("Schannels Settings", AppSettings.LoginUserId, "Schannels Settings Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Schannels Settings");
            }
        }
        /// <summary>
        /// Protocols are read through Regedit using the installation type as an extra path segment.
        /// Ciphers, hashes and key exchanges are read directly by GetRegisteryValue.
        /// </summary>
        private void LoadSchannels()
        {
            try
            {
                LORVEBEX.CommonLibrary.Regedit reg = new LORVEBEX.CommonLibrary.Regedit();
                string productType = reg.InstallationType();
                for (int i=0;i<ProtocolSet.Length;i++)
                {
                    try
                    {
                        // The protocol path is keyPath\Protocols\<Content>\<productType>, for
                        // example ...\Protocols\TLS 1.2\<productType>, read for its
                        // DisabledByDefault value. Each protocol has its own try, so a missing key
                        // clears that one box and the loop moves on.
                        if(UncheckAllCheckbox)
                        {
                            ((CheckBox)this.FindName(ProtocolSet[i])).IsChecked = false;
                        }
                        else
                        {
                        ((CheckBox)this.FindName(ProtocolSet[i])).IsChecked=reg.GetProtocolRegisterKeyVale(keyPath + "\\Protocols\\" + ((CheckBox)this.FindName(ProtocolSet[i])).Content.ToString().Trim() + "\\" + productType, "DisabledByDefault");
                        }
                    }
                    catch
                    {
                        ((CheckBox)this.FindName(ProtocolSet[i])).IsChecked = false;
                    }
                }
                for (int i = 0; i < ciphersSet.Length; i++)
                {
                    
                    // The case strings start and end with a backslash, so they join keyPath and
                    // the checkbox Content into a full subkey path.
                    GetRegisteryValue((CheckBox)this.FindName(ciphersSet[i]), @"\Ciphers\");
                }
                for (int i = 0; i < HashSet.Length; i++)
                {
                    
                    GetRegisteryValue((CheckBox)this.FindName(HashSet[i]), @"\Hashes\");
                }

                for (int i = 0; i < KeyExchSet.Length; i++)
                {
                    
                    GetRegisteryValue((CheckBox)this.FindName(KeyExchSet[i]), @"\KeyExchangeAlgorithms\");
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Schannel-Load Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally {
                try
                {
                    AuditLogging.InsertLog("SChannels Loaded.", AppSettings.LoginUserId, "SChannels Loaded.");
                }
                catch
                { }
            }
        }
        private void btnApply_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Answering No returns before any write, but the finally block still records a
                // "Processed" audit entry.
                MessageBoxResult msgRes = MessageBox.Show("A reboot of your computer is required for the settings to take affect.(Admin tool will not reboot your computer.Are you sure to process the same.",
                    "Schannel- Reboot Required", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (msgRes == MessageBoxResult.No)
                    return;

                LORVEBEX.CommonLibrary.Regedit reg = new LORVEBEX.CommonLibrary.Regedit();
                string prod = "";

                StringBuilder sbError = new StringBuilder();
                for (int i = 0; i < ProtocolSet.Length; i++)
                {
                    CheckBox cbox = (CheckBox)this.FindName(ProtocolSet[i]);
                    // Each protocol is written through Regedit with the same prod string passed by
                    // ref, so a value set by one call is seen by the next.
                    reg.EnableDisableProtocol(cbox.IsChecked == true ? true : false, cbox.Content.ToString().Trim(), ref prod, keyPath + @"\Protocols");
                    sbError.AppendLine("Protocol Set : " + cbox.Content.ToString().Trim() + "-" + (cbox.IsChecked == true ? true : false));

                }
                // SetRegistery catches and records its own errors, so one failing item does not
                // stop the remaining writes.
                for (int i = 0; i < ciphersSet.Length; i++)
                {
                    SetRegistery((CheckBox)this.FindName(ciphersSet[i]), @"\Ciphers\", ref sbError);
                }
                for (int i = 0; i < HashSet.Length; i++)
                {
                    SetRegistery((CheckBox)this.FindName(HashSet[i]), @"\Hashes\", ref sbError);
                }
                for (int i = 0; i < KeyExchSet.Length; i++)
                {
                    SetRegistery((CheckBox)this.FindName(KeyExchSet[i]), @"\KeyExchangeAlgorithms\", ref sbError);
                }
                
                try
                {
                    AuditLogging.InsertLog("Schannels.", AppSettings.LoginUserId, "Settings Appied successfully");
                }
                catch { }
                MessageBox.Show("Settings applied successfully.", "Schannel", MessageBoxButton.OK, MessageBoxImage.Information);
                // The log gets one line per item written, plus any "###Error" lines that
                // SetRegistery added.
                Common.Log.WriteLog(sbError.ToString(), "Schannel-Apply Settings");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Schannel", MessageBoxButton.OK, MessageBoxImage.Error);
                Common.Log.WriteLog(ex.ToString(), "Schannel-Apply Settings");
            }
            finally {
                try
                {
                    AuditLogging.InsertLog("Schannels.", AppSettings.LoginUserId, "Settings Appied Processed done.");
                }
                catch { }
            }
        }
        /// <summary>
        /// Writes Enabled as -1 when the box is ticked and 0 otherwise, under keyPath + Case +
        /// Content. For example, "AES 128/128" goes to SCHANNEL\Ciphers\AES 128/128.
        /// GetRegisteryValue treats only -1 as ticked.
        /// </summary>
        private void SetRegistery(CheckBox Channel, string Case, ref StringBuilder strMsg)
        {
            try
            {
                LORVEBEX.CommonLibrary.Regedit reg = new LORVEBEX.CommonLibrary.Regedit();
                reg.SetRegisterKeyVale(keyPath + Case + Channel.Content.ToString(), "Enabled", Channel.IsChecked == true ? -1 : 0);
                // Removing the backslashes turns "\Ciphers\" into "Ciphers", giving a line such as
                // ">Ciphers Set : AES 128/128-True".
                strMsg.AppendLine(">" + Case.Replace(@"\", "") + " Set : " + Channel.Content.ToString().Trim() + "-" + Channel.IsChecked.ToString());
            }
            catch (Exception err)
            {
                strMsg.AppendLine("###Error:" + err.ToString());
                MessageBox.Show(err.Message, "Schannel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Opens the subkey read-only. If the subkey is missing, OpenSubKey returns null and the
        /// next line throws, so the catch clears the box and logs the error.
        /// </summary>
        private void GetRegisteryValue(CheckBox checkBox, string Case)
        {
            RegistryKey rkSubRegKey = null;
            try
            {
                rkSubRegKey = Registry.LocalMachine.OpenSubKey(keyPath + Case + checkBox.Content.ToString());
                // Convert.ToString turns a missing value into an empty string, and a DWORD of -1
                // into "-1". Only "-1" ticks the box.
                string Registry_Value = Convert.ToString(rkSubRegKey.GetValue("Enabled"));
                rkSubRegKey.Close();
                if (UncheckAllCheckbox)
                {
                    ((CheckBox)this.FindName(checkBox.Name)).IsChecked = false;
                }
                else
                {
                     ((CheckBox)this.FindName(checkBox.Name)).IsChecked = Convert.ToBoolean(Registry_Value == "-1" ? true : false);
                }
            }
            catch (Exception err)
            {
                checkBox.IsChecked = false;
                Common.Log.WriteLog("Error: Read Cipher Setting:" + checkBox.Name + "-" + err.ToString(), "Schannel-Read Cipher Settings");
            }
        }
        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            LoadSchannels();

        }
        /// <summary>
        /// When true, both load paths clear every box instead of showing the registry state; only
        /// btnBestPractice_Click_1 sets it.
        /// </summary>
        public bool UncheckAllCheckbox { get; set; }
        /// <summary>
        /// The order matters: set the flag, clear every box through LoadSchannels, tick the Best
        /// Practice list, then reset the flag so Refresh reads the registry again. Boxes not in the
        /// list stay cleared.
        /// </summary>
        private void btnBestPractice_Click_1(object sender, RoutedEventArgs e)
        {
            this.UncheckAllCheckbox = true;
            LoadSchannels();
            
            for (int i = 0; i < BestPracticeKeySet.Length; i++)
            {
                ((CheckBox)this.FindName(BestPracticeKeySet[i])).IsChecked = true;
            }
            this.UncheckAllCheckbox = false;
            try
            {
                AuditLogging.InsertLog("Schannels.", AppSettings.LoginUserId, "SChannels Best Pracice List Loaded.");
            }
            catch { }
            MessageBox.Show("Best Practice for your computer has been set.Please click the apply button to save the changes.", "Schannel-Best Practice Set", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

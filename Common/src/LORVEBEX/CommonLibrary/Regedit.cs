/*
 * Reads the product's registry settings and turns SSL/TLS protocols on or off by writing Enabled
 * and DisabledByDefault DWORDs under HKEY_LOCAL_MACHINE. GetValue searches every product subkey
 * under the vendor key and returns the first non-empty value for a name. EnableDisableProtocol
 * first reads the Windows product name through IsWindowsCompatible, then picks a key layout and
 * calls SetRegistry for the Client and Server subkeys. Failures are logged through Common.Log and
 * reported as false or an empty string, not thrown.
 */
using Microsoft.Win32;
using System;

namespace LORVEBEX.CommonLibrary
{
    public class Regedit

    {
        /// <summary>
        /// Hold the last values read by InstallationType and IsWindowsCompatible;
        /// EnableDisableProtocol refreshes both before it branches.
        /// </summary>
        private string checkInstallationType = null;
        private string productName = null;

        /// <summary>
        /// Looks up strKey in each subkey of the vendor key and returns the first non-empty value
        /// found, or "" when none has it or the vendor key is missing.
        /// </summary>
        public static string GetValue(string strKey)
        {
            try
            {
                string strpath = @"SOFTWARE\\WOW6432Node\\LORVEBEX\\";
                string strfullprogramdb = "";
                // On a 64-bit OS the WOW6432Node branch is read, where 32-bit applications keep
                // their HKLM settings.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    strpath = @"SOFTWARE\\WOW6432Node\\LORVEBEX\\";
                }
                else
                {
                    strpath = @"SOFTWARE\\LORVEBEX\\";
                }

                string strprogramdb = "";

                using (RegistryKey dirKey = Registry.LocalMachine.OpenSubKey(strpath))
                {
                    if (dirKey != null)
                    {
                        // A subkey without strKey makes GetValue return null, so ToString throws;
                        // the inner catch swallows that and the loop moves on to the next subkey.
                        for (int i = 0; i < dirKey.SubKeyCount; i++)
                        {
                            strfullprogramdb = strpath + dirKey.GetSubKeyNames()[i] + "\\";
                            using (RegistryKey dirKeydb = Registry.LocalMachine.OpenSubKey(strfullprogramdb))
                            {
                                try
                                {
                                    strprogramdb = dirKeydb.GetValue(strKey).ToString();

                                    if (!string.IsNullOrEmpty(strprogramdb))
                                    {
                                        return strprogramdb;
                                    }
                                    strprogramdb = "";
                                }
                                catch
                                {
                                    strprogramdb = "";
                                }
                            }
                        }
                    }
                }

                // Reached only when no subkey held a non-empty value, so this is always "".
                return strprogramdb;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "REGEDIT GET DIR PATH");
                return "";
            }
        }

        /// <summary>
        /// Returns the InstallationType value from the Windows NT CurrentVersion key, for example
        /// "Server" or "Client".
        /// </summary>
        public string InstallationType()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            try
            { checkInstallationType = rk?.GetValue("InstallationType")?.ToString(); }
            catch (UnauthorizedAccessException e)
            { Console.WriteLine("Not enough permission to access the registry", e.Message); }
            finally
            { rk.Close(); }
            return checkInstallationType;
        }


        /// <summary>
        /// Returns the Windows ProductName string that EnableDisableProtocol compares against its
        /// case labels.
        /// </summary>
        public string IsWindowsCompatible()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            try
            {
                productName = rk?.GetValue("ProductName").ToString();
            }
            catch (UnauthorizedAccessException e)
            {
                Common.Log.WriteLog("Not enough permission to access the registry:" + e.ToString(), "Registery Protocol-IsWindowsCompatible");
            }
            finally
            { rk.Close(); }
            return productName;
        }
        /// <summary>
        /// Creates keyPath if needed and writes the pair that turns a protocol side on or off;
        /// returns false only when the key can't be created or a write throws.
        /// </summary>
        public bool SetRegistry(string keyPath, bool choice)
        {
            RegistryKey cipher_key = null;
            try
            {
                cipher_key = Registry.LocalMachine.CreateSubKey(@keyPath);
                if (cipher_key != null && choice == true)
                {
                    // -1 as a DWORD is stored as 0xFFFFFFFF; together with DisabledByDefault 0
                    // this marks the protocol as on.
                    cipher_key.SetValue(@"Enabled", -1, RegistryValueKind.DWord);
                    cipher_key.SetValue(@"DisabledByDefault", 0, RegistryValueKind.DWord);                 
                }
                else if (cipher_key != null && choice == false)
                {
                    // Enabled 0 and DisabledByDefault 1 mark the protocol as off.
                    cipher_key.SetValue(@"Enabled", 0, RegistryValueKind.DWord);
                    cipher_key.SetValue(@"DisabledByDefault", 1, RegistryValueKind.DWord);                 
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Error:" + ex.ToString(), "Registery Protocol-SetRegistry");
                return false;
            }
            finally
            {
                if (cipher_key != null)
                    cipher_key.Close();
            }
        }
        /// <summary>
        /// Builds the protocol key under keyPath and sets both its Client and Server subkeys; only
        /// the Server result is returned, and Msg carries any explanation.
        /// </summary>
        public bool EnableDisableProtocol(bool EnableDisable, string protocolType, ref string Msg, string keyPath)
        {
            try
            {
                RegistryKey cipher_key = null;
                checkInstallationType = InstallationType();
                productName = IsWindowsCompatible();

                // The match is exact and case-sensitive against the full ProductName text, so any
                // other name takes the default branch.
                switch (productName)
                {
                    case ("Windows 10 Server 2016"):
                    case ("Windows 10 Version 1607"):
                        // For SSL 2.0 and 3.0 on these two names nothing is written; Msg is set
                        // and control reaches the final return false.
                        switch (protocolType)
                        {
                            case "SSL 2.0":
                            case "SSL 3.0":
                                Msg = "Protocols are disabled in these operating systems by default";
                                break;
                            default:
                                // With keyPath "P" and protocolType "TLS 1.2" this writes "P\TLS
                                // 1.2\Client" and then "P\TLS 1.2\Server"; the empty string adds
                                // nothing.
                                SetRegistry(keyPath + "\\" + protocolType + "\\" + "" + "Client", EnableDisable);
                                return SetRegistry(keyPath + "\\" + protocolType + "\\" + "" + "Server", EnableDisable);
                        }
                        break;                   
                    // Here keyPath itself is extended, so the Client and Server paths below are
                    // built on top of the protocol key.
                    case ("Windows Server 2008 R2"):                       
                        keyPath = keyPath + "\\" + protocolType;
                        // The protocol key gets its own DisabledByDefault value before the Client
                        // and Server subkeys are set.
                        cipher_key = Registry.LocalMachine.CreateSubKey(@keyPath);
                        if (cipher_key != null)
                        {
                            //create subkeys
                            cipher_key.SetValue(@"DisabledByDefault", "1", RegistryValueKind.DWord);
                            SetRegistry(keyPath + "\\Client", EnableDisable);                            
                            return SetRegistry(keyPath + "\\Server", EnableDisable);
                        }
                        else
                        {
                            Msg = "Not possible due to exception in creating key";
                            break;
                        }                    
                    default:
                        SetRegistry(keyPath + "\\" + protocolType + "\\" + "" + "Client", EnableDisable);
                        return SetRegistry(keyPath + "\\" + protocolType + "\\" + "" + "Server", EnableDisable);
                }
                // Reached only from the SSL message case and from a failed key creation.
                return false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Error:" + ex.ToString(), "Registery Protocol");
                Msg = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// Reads one value under keyPath: a missing key or value gives false, the text "1" (for
        /// Enabled, "0") gives false, and any other value gives true.
        /// </summary>
        public bool GetProtocolRegisterKeyVale(string keyPath, string Key)
        {
            RegistryKey cipher_key = null;
            try
            {
                cipher_key = Registry.LocalMachine.OpenSubKey(@keyPath);
                // A missing key leaves cipher_key null, so GetValue throws and the catch returns
                // false; a missing value becomes "" and falls to the else branch.
                string regValue = Convert.ToString(cipher_key.GetValue(@Key));
                cipher_key.Close();
                if (!string.IsNullOrEmpty(regValue))
                {
                    // DisabledByDefault 1 gives false and 0 gives true; Enabled 0 gives false, and
                    // a DWORD of 0xFFFFFFFF reads back as "-1" and gives true.
                    return regValue == (Key.Equals("Enabled", StringComparison.OrdinalIgnoreCase) ? "0" : "1") ? false : true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Error reading Register key value path:" + keyPath + "-" + ex.ToString(), "Registery Protocol");
                return false;
            }
            finally
            {
                if (cipher_key != null)
                    cipher_key.Close();
            }
        }
        /// <summary>
        /// Creates keyPath if needed and writes Value as a DWORD; a Value that can't be stored as a
        /// DWORD throws and the method returns false.
        /// </summary>
        public bool SetRegisterKeyVale(string keyPath, string Key, object Value)
        {
            RegistryKey cipher_key = null;
            try
            {
                cipher_key = Registry.LocalMachine.CreateSubKey(@keyPath);
                cipher_key.SetValue(@Key, Value, RegistryValueKind.DWord);
                cipher_key.Close();
                return true;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Error Set Register key value path:" + keyPath + "-" + ex.ToString(), "Registery Cipher -SetRegisterKeyVale");
                return false;
            }
            finally
            {
                if (cipher_key != null)
                    cipher_key.Close();
            }
        }
    }
}

/*
 * Runs outside programs for the admin tool: aspnet_regiis to decrypt or encrypt one section of a
 * site's web.config, and command lines through the shell. ExecuteCommand runs cmd.exe /c, waits
 * for the command and reports whether it ran and exited with code 0; the five-argument form runs it
 * as the given domain user, so a wrong password gives false.
 */
using Common;
using System;
using System.Diagnostics;
using System.Security;

namespace LORVEBEX.CommonLibrary
{
    public class CMD
    {
        /// <summary>
        /// Callers pass the section and the folder already quoted. Returns once aspnet_regiis
        /// has exited, so callers can read the file right after.
        /// </summary>
        public static void DecryptWebConfig(string WebPathDestination, string section)
        {
            ProcessStartInfo decrypt = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe");
            decrypt.Arguments = "-pdf " + section + " " + WebPathDestination;
            decrypt.UseShellExecute = false;
            decrypt.CreateNoWindow = true;
            Process.Start(decrypt).WaitForExit();
        }

        public static void EncryptWebConfig(string WebPathDestination, string section, string DataProvider)
        {
            ProcessStartInfo encrypt = new ProcessStartInfo(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe");
            encrypt.Arguments = "-pef " + section + " " + WebPathDestination + " -prov " + DataProvider;
            encrypt.UseShellExecute = false;
            encrypt.CreateNoWindow = true;
            Process.Start(encrypt);
        }

        public static bool ExecuteCommand(string command, string WorkingDirectory)
        {
            return ExecuteCommand(command, WorkingDirectory, null, null, null);
        }

        public static bool ExecuteCommand(string command, string WorkingDirectory, string domain, string user, string password)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.WorkingDirectory = WorkingDirectory;
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.Arguments = "/c " + command;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                if (!string.IsNullOrEmpty(user))
                {
                    proc.StartInfo.Domain = domain;
                    proc.StartInfo.UserName = user;
                    proc.StartInfo.Password = new SecureString();
                    foreach (char c in password)
                        proc.StartInfo.Password.AppendChar(c);
                }
                proc.Start();
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (Exception ex)
            {
                // The command is left out of the log: some carry a certificate password.
                Log.WriteLog(ex.ToString(), "CMD");
                return false;
            }
        }
    }
}

/*
 * Controls the local IIS sites, Windows services and processes, and checks network facts for the
 * setup tools. Sites are stopped and started through ServerManager, with an older path that
 * resolves the site id through the IIS metabase and invokes Start or Stop over WMI; when that path
 * fails it falls back to ServerManager. InstallCertificate imports a PFX file into the machine
 * certificate store and replaces the site's https binding with one on port 443. The remaining
 * helpers start services, kill processes by name, report service and process state, validate IPv4
 * text, read the local address and probe TCP ports, logging failures through Log.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using LORVEBEX.CommonLibrary;
using System.Net.Sockets;
using System.Net;

namespace Common
{
    public class SiteConfig
    {
        #region "IIS"

        /// <summary>
        /// Both names are read from the application settings once, when the class is first used.
        /// </summary>
        public static string WebSiteName = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("Site");
        public static string ParentWindowsServiceName = LORVEBEX.CommonLibrary.clsWebConfig.GetAppSettings_KeyValue("ParentWindowsServiceName");
        /// <summary>
        /// When set, InstallCertificate reuses this binding instead of importing a certificate.
        /// </summary>
        private static Binding httpsBinding = null;

        /// <summary>
        /// Sets ServerAutoStart to false and stops the named site when it is started and has an
        /// IP/port/host binding with an endpoint; CommitChanges saves the auto-start change.
        /// </summary>
        public static bool StopSite(string SiteName)
        {
            bool SiteStopped = false;
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection collection = serverManager.Sites;
                    if (collection != null)
                    {
                        //site stop iis site manualstyle code written.
                        foreach (Site sites in collection)
                        {
                            // The name match is exact and case-sensitive, unlike Start_IISSite.
                            if (sites.Name == SiteName)
                            {
                                if (sites.State == ObjectState.Started)
                                {
                                    BindingCollection bindingCollection = sites.Bindings;
                                    foreach (Binding binding in bindingCollection)
                                    {
                                        if (binding.IsIPPortHostBinding)
                                        {
                                            if (binding.EndPoint != null)
                                            {
                                                SiteStopped = true;
                                                // Turning off auto-start keeps the site stopped
                                                // after IIS or the machine restarts.
                                                sites.ServerAutoStart = false;
                                                sites.Stop();
                                                SiteStopped = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    serverManager.CommitChanges();
                }
                return SiteStopped;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return SiteStopped;
            }
            finally
            {
            }
        }

        private static DirectoryEntry getDirectoryEntry(string path)
        {
            return new DirectoryEntry(path);
        }
        /// <summary>
        /// Maps a site's display name to its numeric metabase id, such as "1" for the first site,
        /// or returns null when no web server entry matches.
        /// </summary>
        private static string getSiteIdByName(string siteName)
        {
            // This ADSI path needs the IIS 6 metabase compatibility layer; without it enumerating
            // the children throws, and siteInvoke catches that.
            DirectoryEntry diSitesRoot = getDirectoryEntry("IIS://localhost/W3SVC");

            foreach (DirectoryEntry entry in diSitesRoot.Children)
            {
                if (entry.SchemaClassName == "IIsWebServer")
                {
                    // ServerComment holds the name shown in IIS Manager and is compared
                    // case-insensitively; an entry without it would throw here.
                    if (entry.Properties["ServerComment"].Value.ToString().Equals(siteName, StringComparison.OrdinalIgnoreCase))
                    {
                        return entry.Name;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// siteInvoke passes only the member name, such as "Start", to WMI as the method to call;
        /// the numeric values are not used.
        /// </summary>
        private enum eStates
        {
            Start = 2,
            Stop = 4,
            Pause = 6,
        }
        /// <summary>
        /// Finds the site id, then calls the WMI method named by state on the matching IIsWebServer
        /// object; any failure falls back to Start_IISSite, or StopSite for a stop, and returns
        /// its result.
        /// </summary>
        private static bool siteInvoke(eStates state, string SiteName)
        {
            string strSiteId = "";

            try
            {
                strSiteId = getSiteIdByName(SiteName.Trim());
            }
            catch (Exception)
            {
                // If the metabase can't be read, the ServerManager route is tried instead,
                // stopping or starting as asked.
                if ((state == eStates.Stop ? !StopSite(SiteName) : Start_IISSite(SiteName)) == true)
                { return true; }
                else
                { return false; }
            }

            if (strSiteId == null)
            {
                Log.WriteLog("Website '" + SiteName + "' not foundCan't " + state + " website", "IIS");
                return false;
            }

            try
            {
                ConnectionOptions connection = new ConnectionOptions();

                // root\microsoftiisv2 is the IIS 6 WMI provider namespace; when it isn't installed
                // the exception text contains "Invalid namespace", which the catch below reports.
                ManagementScope scope = new ManagementScope(@"\\localhost\root\microsoftiisv2", connection);
                scope.Connect();

                if (!scope.IsConnected)
                {
                    Log.WriteLog("Could not connect to WMI namespace " + scope.Path + " Connect Failed", "IIS");
                }
                else
                {
                    // With site id "1" the query matches the object named 'W3SVC/1'.
                    SelectQuery searchQuery = new SelectQuery("Select * From IIsWebServer Where Name = 'W3SVC/" + strSiteId + "'");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, searchQuery))
                    {
                        // InvokeMethod runs synchronously for each match; if nothing matches, no
                        // call is made and true is still returned.
                        foreach (ManagementObject webServer in searcher.Get())
                            webServer.InvokeMethod(state.ToString(), new object[0]);
                    } // using

                }


                return true;
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("Invalid namespace"))
                    Log.WriteLog("Invalid Namespace Exception" + Environment.NewLine + Environment.NewLine +
                        "This program only works with IIS 6 and laterCan't " + state + " website", "IIS");
                else
                    Log.WriteLog(ex.Message + "Can't " + state + " website", "IIS");

                if ((state == eStates.Stop ? !StopSite(SiteName) : Start_IISSite(SiteName)) == true)
                { return true; }
                else
                { return false; }
            }
        }
        /// <summary>
        /// Starts a stopped site through the metabase and WMI route, whose own fallback uses
        /// ServerManager.
        /// </summary>
        public static bool StartSite(string StoppedSiteName)
        {
            try
            {
                return siteInvoke(eStates.Start, StoppedSiteName);
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Stops a site through the same WMI route as StartSite and passes its result back.
        /// </summary>
        public static bool StopSite_SiteInvoke(string SiteName)
        {
            try
            {
                return siteInvoke(eStates.Stop, SiteName);
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return true;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Starts the first site whose trimmed name matches SiteName ignoring case and whose state
        /// is Stopped, Stopping or Unknown, and sets it to start automatically.
        /// </summary>
        public static bool Start_IISSite(string SiteName)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection collection = serverManager.Sites;
                    if (collection != null)
                    {
                        foreach (Site sites in collection)
                        {
                            // A site that is already started is skipped, so calling this on a
                            // running site returns false.
                            if (sites.State == ObjectState.Stopped || sites.State == ObjectState.Stopping || sites.State == ObjectState.Unknown)
                            {
                                // "  Default Web Site " matches "default web site", since both
                                // sides are trimmed and upper-cased.
                                if (sites.Name.Trim().ToUpper() == SiteName.Trim().ToUpper())
                                {
                                    sites.ServerAutoStart = true;
                                    sites.Start();
                                    serverManager.CommitChanges();
                                    return true;
                                }
                            }
                        } // for
                    }

                    serverManager.CommitChanges();
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Start IIS Site");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns false when the site named SiteName is Stopped, Stopping or Unknown, and true
        /// otherwise, including when reading the sites fails.
        /// </summary>
        public static bool IISSiteStatus(string SiteName)
        {
            bool blnStatus = true;
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    SiteCollection collection = serverManager.Sites;
                    if (collection != null)
                    {
                        foreach (Site sites in collection)
                        {
                            if (sites.Name.Trim().ToUpper() == SiteName.Trim().ToUpper() && (sites.State == ObjectState.Stopped || sites.State == ObjectState.Stopping || sites.State == ObjectState.Unknown))
                                return false;
                        }
                    }
                }

                return blnStatus;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return blnStatus;
            }
        }



        /// <summary>
        /// Replaces the https binding of siteName, importing the PFX file at certName with
        /// strPassword into the machine's Personal store when no cached binding exists; a missing
        /// site leaves the bindings unchanged.
        /// </summary>
        public static void InstallCertificate(string siteName, string certName, string strPassword)
        {
            using (ServerManager server = new ServerManager())
            {
                var site = server.Sites[siteName];

                if (site != null)
                {
                    // get your current default https binding
                    Binding binding = site.Bindings.FirstOrDefault(b => b.Protocol.Equals("https"));
                    // Only the first https binding is removed, which keeps a port 443 conflict
                    // from blocking the new binding.
                    if (binding != null)
                        site.Bindings.Remove(binding);

                    // add our new https binding
                    if (httpsBinding != null)
                    {
                        site.Bindings.Add(httpsBinding);
                    }
                    else
                    {
                        // install certificate if it is not in the store.
                        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                        // OpenExistingOnly makes the call fail rather than create the store when
                        // it doesn't exist.
                        store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                        // MachineKeySet with PersistKeySet keeps the private key in the machine
                        // key store after this object is gone, where IIS can use it for the
                        // binding.
                        var certificate = new X509Certificate2(certName, strPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        store.Add(certificate);

                        // "*:443:" means all IP addresses, port 443 and no host name; the
                        // certificate is referred to by its hash and store name.
                        Binding webBinding = site.Bindings.Add("*:443:", certificate.GetCertHash(), store.Name);
                        webBinding.Protocol = "https";
                        // The site's applications are set to accept https only.
                        site.ApplicationDefaults.EnabledProtocols = "https";
                        store.Close();
                    }
                }

                try
                {
                    // Nothing above is saved to IIS until this commit; a failure here is logged
                    // and not rethrown.
                    server.CommitChanges();
                }
                catch (Exception ex)
                {
                    string str = ("Source: " + ex.Source.ToString() + Environment.NewLine +
                            "Message: " + ex.Message + Environment.NewLine +
                            "StackTrace: " + ex.StackTrace);

                    Exception innerException = ex.InnerException;

                    while (innerException != null)
                    {
                        str += Environment.NewLine + "Inner Exception" + Environment.NewLine;
                        str += "Source: " + innerException.Source.ToString() + Environment.NewLine +
                            "Message: " + innerException.Message + Environment.NewLine +
                            "StackTrace: " + innerException.StackTrace;
                        innerException = innerException.InnerException;
                    }
                    Log.WriteLog(ex.ToString(), "IIS");
                }

            }
        }

        #endregion "IIS"

        #region "Exe Process Start and Stop"

        /// <summary>
        /// Starts the Windows service with this service name; true means the start request was
        /// issued, not that the service is running yet.
        /// </summary>
        public static bool Exe_StartProcess(string ServiceName)
        {
            try
            {
                ServiceController ctl = new ServiceController(ServiceName);
                // Throws when the service doesn't exist or is already running, so those cases
                // return false.
                ctl.Start();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return false;
            }
        }

        /// <summary>
        /// Kills every process with this name, given without the ".exe" extension; no matching
        /// processes still returns true.
        /// </summary>
        public static bool Exe_StopProcess(string ProcessName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(ProcessName);
                foreach (Process process in processes)
                {
                    // A failed Kill stops the loop, so processes after it keep running and false
                    // is returned.
                    process.Kill();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "IIS");
                return false;
            }
        }
        #endregion "Exe Process Start and Stop"

        #region "IP / ValidateIPv4"
        /// <summary>
        /// Accepts text with exactly four dot-separated parts, each parsing as a byte from 0 to
        /// 255.
        /// </summary>
        public static bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            byte tempForParsing;

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
        #endregion

        #region "Server Status"
        /// <summary>
        /// Reports "Running" when at least one process with this name exists, else "Stopped".
        /// </summary>
        public static string EXE_CheckServiceStatus(string processName)
        {
            bool isRunning = true;
            Process[] pname = Process.GetProcessesByName(processName);
            if (pname.Length == 0)
                isRunning = false;

            return isRunning ? "Running" : "Stopped";
        }

        /// <summary>
        /// Returns the status name of the service whose ServiceName matches exactly, such as
        /// "Running" or "StartPending", or "NA" when none does.
        /// </summary>
        public static string EXE_CheckWinServiceStatus(string serviceName)
        {
            // The comparison is case-sensitive, so the service name must be given as registered.
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);

            if (service != null)
                return service.Status.ToString();

            return "NA";
        }
        #endregion

        #region "Get Local IP Address and HOST Name "
        /// <summary>
        /// Returns the first IPv4 address DNS lists for this machine and throws when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                // IPv6 addresses are skipped.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
        public static string GetHOSTName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Tries a TCP connection to host and port and returns "Open" or "Closed".
        /// </summary>
        public static string IsPortOpen(string host, int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);

                    // A host that doesn't answer within a second is reported as "Closed".
                    var success = result.AsyncWaitHandle.WaitOne(1000);
                    if (!success)
                    {
                        return "Closed";
                    }

                    // A refused connection throws here and is caught as "Closed".
                    client.EndConnect(result);
                }
            }
            catch
            {
                return "Closed";
            }

            return "Open";
        }
        #endregion
    }
}

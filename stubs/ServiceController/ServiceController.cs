/*
 * Stand-in for the Windows Service Control Manager's System.ServiceProcess.ServiceController
 * (Mono's throws NotImplementedException), with only the members the project calls. Services are
 * read where Windows keeps them, the subkeys of HKLM\SYSTEM\CurrentControlSet\Services with an
 * ImagePath value (Mono's registry). Start launches ImagePath, a .exe under mono; a service is
 * Running while a process named after its ImagePath file (without extension) or the service runs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
    }

    public class ServiceController
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                string program = Path.GetFileNameWithoutExtension(SplitImagePath(ImagePath())[0]);
                return Runs(program) || Runs(ServiceName) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot start service " + ServiceName + " on computer '.'.", new InvalidOperationException("An instance of the service is already running."));
            string[] command = SplitImagePath(ImagePath());
            ProcessStartInfo start = new ProcessStartInfo(command[0], command[1]) { UseShellExecute = false };
            if (command[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(command[0]))
                start = new ProcessStartInfo("mono", "\"" + command[0] + "\" " + command[1]) { UseShellExecute = false };
            try
            {
                Process.Start(start);
            }
            catch (ComponentModel.Win32Exception e)
            {
                throw new InvalidOperationException("Cannot start service " + ServiceName + " on computer '.'.", e);
            }
        }

        /// <summary>
        /// Every subkey of the Services key that has an ImagePath.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey service = key.OpenSubKey(name))
                        {
                            if (service == null || service.GetValue("ImagePath") == null)
                                continue;
                            // Mono's registry keeps key names in lower case; a DisplayName equal to
                            // the name but for case gives the name as it was registered.
                            string displayName = service.GetValue("DisplayName") as string;
                            services.Add(new ServiceController(string.Equals(displayName, name, StringComparison.OrdinalIgnoreCase) ? displayName : name));
                        }
                    }
                }
            }
            return services.ToArray();
        }

        private string ImagePath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + ServiceName))
            {
                string imagePath = key == null ? null : key.GetValue("ImagePath") as string;
                if (string.IsNullOrEmpty(imagePath))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return imagePath;
            }
        }

        /// <summary>
        /// Whether a process of this name runs. Mono names every program it runs "mono", so a
        /// process whose command line holds name.exe counts too.
        /// </summary>
        private static bool Runs(string name)
        {
            if (Process.GetProcessesByName(name).Length > 0)
                return true;
            if (!Directory.Exists("/proc"))
                return false;
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                string commandLine;
                try
                {
                    commandLine = File.ReadAllText(Path.Combine(process, "cmdline"));
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string argument in commandLine.Split('\0'))
                {
                    if (argument.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetFileNameWithoutExtension(argument), name, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The program and its arguments: "\"C:\\a b\\svc.exe\" -x" or "C:\\svc.exe -x" give
        /// the path and "-x"; without a file of that name the whole text is the program.
        /// </summary>
        private static string[] SplitImagePath(string imagePath)
        {
            imagePath = imagePath.Trim();
            int end;
            if (imagePath.StartsWith("\""))
            {
                end = imagePath.IndexOf('"', 1);
                if (end > 0)
                    return new[] { imagePath.Substring(1, end - 1), imagePath.Substring(end + 1).Trim() };
                return new[] { imagePath.Trim('"'), "" };
            }
            // Unquoted, the program is the shortest part before a space that names a file, as
            // Windows reads an unquoted path with spaces.
            for (end = imagePath.IndexOf(' '); end > 0; end = imagePath.IndexOf(' ', end + 1))
            {
                if (File.Exists(imagePath.Substring(0, end)))
                    return new[] { imagePath.Substring(0, end), imagePath.Substring(end + 1).Trim() };
            }
            return new[] { imagePath, "" };
        }
    }
}

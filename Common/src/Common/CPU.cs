/*
 * Memory readings for the tool's service status, dashboard and performance views: the working set
 * of the processes with a given name, and the machine's total and available physical memory.
 * ComputerInfo reads the physical memory on Windows and under Mono alike.
 */
using Microsoft.VisualBasic.Devices;
using System.Diagnostics;
using System.Linq;

namespace Common
{
    public class CPU
    {
        /// <summary>
        /// The working set, in KiB, of all processes named processName (callers show it with
        /// " k"); 0 when none is running, as for a stopped service.
        /// </summary>
        public static float GetMemoryUsage(string processName)
        {
            return Process.GetProcessesByName(processName).Sum(p => p.WorkingSet64) / 1024f;
        }

        public static long GetTotalMemoryInMiB()
        {
            return (long)(new ComputerInfo().TotalPhysicalMemory / (1024 * 1024));
        }

        public static long GetPhysicalAvailableMemoryInMiB()
        {
            return (long)(new ComputerInfo().AvailablePhysicalMemory / (1024 * 1024));
        }
    }
}

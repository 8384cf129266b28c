/*
 * Appends framed entries to a per-day text file, the same frame the setup and uninstall programs
 * write: a line of '=', "=====<operation>=====<dd/MM/yyyy hh:mm:ss:fff>=====", the text and a
 * line of '='. The two-argument form writes Logs\Log-MM-dd-yyyy.txt under the product root, the
 * folder above the bin folder that holds this library; the three-argument form writes the same
 * file name into a folder the caller chose and returns the file's path.
 */
using System;
using System.IO;
using System.Reflection;

namespace Common
{
    public static class Log
    {
        public static void WriteLog(string strLog, string Operation)
        {
            string strBinPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            WriteLog(strLog, Operation, Path.GetDirectoryName(strBinPath) + "\\Logs");
        }

        public static string WriteLog(string strLog, string Operation, string FolderPath)
        {
            string logFilePath = FolderPath + "\\Log-" + DateTime.Today.ToString("MM-dd-yyyy") + ".txt";
            Directory.CreateDirectory(FolderPath);
            using (StreamWriter log = new StreamWriter(logFilePath, true))
            {
                log.WriteLine("================================================================================================");
                log.WriteLine("=====" + Operation + "=====" + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:fff") + "=====");
                log.WriteLine(strLog);
                log.WriteLine("================================================================================================");
            }
            return logFilePath;
        }
    }
}

/*
 * Holds a database's name, backup date, backup path, version and file-exists flag, all as text.
 */
using System;

namespace SetupTool
{
    public class DBInfo
    {
        public string DatabaseName { get; set; }
        public string BackupDate { get; set; }
        public string BackupPath { get; set; }
        public string Version { get; set; }
        public string FileExists { get; set; }
    }
}

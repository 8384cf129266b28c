/*
 * Tests Log, SQLConnection and Regedit against a temporary log folder, a config file written
 * beside the assembly, and HKEY_LOCAL_MACHINE; each test removes what it wrote.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Common.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// GetConnectionString reads child service configs from this folder, the one holding the
        /// assembly that defines SQLConnection.
        /// </summary>
        private static readonly string BinFolder = Path.GetDirectoryName(typeof(SQLConnection).Assembly.Location);

        [Fact]
        public void WriteLog_AppendsFramedEntryToTheDaysFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logtest" + Guid.NewGuid().ToString("N"));
            string path = Log.WriteLog("backup written", "Result", folder);
            Log.WriteLog("second", "Result", folder);

            // The path is joined with a backslash on every platform and named by today's date in
            // MM-dd-yyyy form. Both calls append to that one file.
            Assert.Equal(folder + "\\Log-" + DateTime.Today.ToString("MM-dd-yyyy") + ".txt", path);
            string text = File.ReadAllText(path);
            Assert.Contains("=====Result=====", text);
            Assert.Contains("backup written", text);
            Assert.Contains("second", text);
        }

        [Fact]
        public void ConnectionString_ComesFromTheFirstChildServiceConfig()
        {
            string childConfig = Path.Combine(BinFolder, "TestChildService.exe.config");
            File.WriteAllText(childConfig, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"SQLConnection\" value=\"Data Source=127.0.0.1,14330;Initial Catalog=LORVEBEX;User ID=sa;Password=x\" />" +
                "</appSettings></configuration>");
            try
            {
                Assert.Contains("Initial Catalog=LORVEBEX", SQLConnection.GetConnectionString());
                Assert.Equal("LORVEBEX", SQLConnection.GetDatabaseName());
            }
            finally
            {
                // Deleting in finally leaves no config behind, after which both calls return an
                // empty string.
                File.Delete(childConfig);
            }
            Assert.Equal("", SQLConnection.GetConnectionString());
            Assert.Equal("", SQLConnection.GetDatabaseName());
        }

        [Fact]
        public void Regedit_GetValue_FindsTheValueInAProductSubkey()
        {
            // On a 64-bit system, the vendor key is read through the 32-bit WOW6432Node view.
            string vendor = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\LORVEBEX" : @"SOFTWARE\LORVEBEX";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vendor + @"\RegeditTest"))
            {
                key.SetValue("TestVersion", "5_2_0_1");
            }
            try
            {
                // GetValue finds the value inside a product subkey of the vendor key and returns
                // an empty string for a name found nowhere.
                Assert.Equal("5_2_0_1", LORVEBEX.CommonLibrary.Regedit.GetValue("TestVersion"));
                Assert.Equal("", LORVEBEX.CommonLibrary.Regedit.GetValue("NoSuchValue"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(vendor + @"\RegeditTest");
            }
        }
    }
}

/*
 * Reads the running program's application settings (its <exe>.config appSettings section).
 */
using System.Configuration;

namespace LORVEBEX.CommonLibrary
{
    public static class clsWebConfig
    {
        /// <summary>
        /// The value of appSettings key, or "" when the key is missing.
        /// </summary>
        public static string GetAppSettings_KeyValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}

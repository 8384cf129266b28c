/*
 * One slice of the dashboard's table-usage pie: a table name and its data size in KB.
 */
namespace ServerConfigurationManager.Common
{
    public class DBClass
    {
        /// <summary>
        /// The table name; the slice's label.
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// The table's data size in KB; the value the pie plots by default.
        /// </summary>
        public float Tables { get; set; }
    }
}

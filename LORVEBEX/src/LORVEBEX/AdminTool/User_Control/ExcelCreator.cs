/*
 * Saves a DataTable as an .xls file without Excel: the file is an XML Spreadsheet 2003
 * (SpreadsheetML) workbook, which Excel opens as .xls. It has one worksheet named after the table
 * and one row per DataRow, each with one text cell per column. Column names are not written,
 * since the caller (ToDataTableForExcel) puts its own header in the first row.
 */
using System;
using System.Data;
using System.Xml;

namespace LORVEBEX.AdminTool.User_Control
{
    public static class ExcelCreator
    {
        private const string SpreadsheetNs = "urn:schemas-microsoft-com:office:spreadsheet";

        /// <summary>
        /// Writes (or overwrites) xlsPath. DBNull and null become empty text cells.
        /// </summary>
        public static void Create(DataTable table, string xlsPath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(xlsPath, settings))
            {
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("", "Workbook", SpreadsheetNs);
                writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNs);
                writer.WriteStartElement("", "Worksheet", SpreadsheetNs);
                writer.WriteAttributeString("ss", "Name", SpreadsheetNs, String.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName);
                writer.WriteStartElement("", "Table", SpreadsheetNs);
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteStartElement("", "Row", SpreadsheetNs);
                    foreach (object value in row.ItemArray)
                    {
                        writer.WriteStartElement("", "Cell", SpreadsheetNs);
                        writer.WriteStartElement("", "Data", SpreadsheetNs);
                        writer.WriteAttributeString("ss", "Type", SpreadsheetNs, "String");
                        writer.WriteString(Convert.ToString(value));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}

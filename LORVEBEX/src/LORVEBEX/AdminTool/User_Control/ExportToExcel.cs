/*
 * Builds and shows an Excel workbook from a list of objects through Excel COM interop. When
 * dataToPrint is non-empty, GenerateReport has CreateExcelRef set the Excel fields, then writes a
 * bold header row of property names at A1 and the property values from A2 down. It then makes
 * Excel visible. The interop fields are shared between these steps and released in the finally
 * block whether or not the report succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;

namespace LORVEBEX.AdminTool.User_Control
{
    public partial class ExportToExcel<T, U> 
        where T : class
        where U : List<T>
    {
        #region Vars
        /// <summary>
        /// Must be set before GenerateReport is called; if it is null or empty, nothing is written.
        /// </summary>
        public List<T> dataToPrint;
        private Excel.Application _excelApp;
        private Excel.Workbooks _books;
        private Excel._Workbook _book;
        private Excel.Sheets _sheets;
        private Excel._Worksheet _sheet;
        private Excel.Range _range;
        private Excel.Font _font;
        private object _optionalValue = Missing.Value;
        #endregion
        #region Generate Report
        public void GenerateReport()
        {
            try
            {
                if (dataToPrint != null && dataToPrint.Count != 0)
                {
                    Mouse.SetCursor(Cursors.Wait);
                    CreateExcelRef();
                    FillSheet();
                    OpenReport();
                    Mouse.SetCursor(Cursors.Arrow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while generating Excel report,Please check Microsoft Excel is avilabale or not on your computer." + ex.Message, "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                Common.Log.WriteLog(ex.ToString(), "Excel Report download-DB table Usage rpt");
            }
            finally
            {
                // When the list was empty the fields are still null, so each release throws, and
                // ReleaseObject catches and logs it.
                ReleaseObject(_font);
                ReleaseObject(_range);
                ReleaseObject(_sheet);
                ReleaseObject(_sheets);
                ReleaseObject(_book);
                ReleaseObject(_books);
                ReleaseObject(_excelApp);
            }
        }
        #endregion
        #region Open Report
        private void OpenReport()
        {
            _excelApp.Visible = true;
            return;
        }
        #endregion
        #region Fill Sheet
        private void FillSheet()
        {
            object[] header = CreateHeader();
            WriteData(header);

            return;
        }
        #endregion
        #region Write Data
        private void WriteData(object[] header)
        {

            // The values go in as one block. For example, 3 items with 6 properties give a 3×6
            // array written at A2, and the autofit then spans 4 rows from A1 to include the
            // header.
            object[,] data = new object[dataToPrint.Count, header.Length];


            for (int r = 0; r < dataToPrint.Count; r++)
            {
                T item = dataToPrint[r];
                for (int c = 0; c < header.Length; c++)
                {
                    // Each header name is looked up as a property by name, so the header must hold
                    // the exact property names. Null becomes an empty cell; any other value
                    // becomes its ToString text.
                    object value = typeof(T).InvokeMember(header[c].ToString(), BindingFlags.GetProperty, null, item, null);
                    data[r, c] = value == null ? "" : value.ToString();
                }
            }
            AddExcelRows("A2", dataToPrint.Count, header.Length, data);
            AutoFitColumns("A1", dataToPrint.Count + 1, header.Length);
            return;
        }
        #endregion
        #region Create Header
        private object[] CreateHeader()
        {

            PropertyInfo[] info = typeof(T).GetProperties();
            List<object> columns = new List<object>();
            for (int i = 0; i < info.Length; i++)
            {
                columns.Add(info[i].Name);
            }
            object[] header = columns.ToArray();

            AddExcelRows("A1", 1, header.Length, header);
            SetHeaderStyle();
            return header;
        }
        #endregion
        #region Set Style


        /// <summary>
        /// Styles whatever _range holds when called; CreateHeader calls it right after writing the
        /// header row.
        /// </summary>
        private void SetHeaderStyle()
        {
            _font = _range.Font;
            _font.Bold = true;
        }
        #endregion
        #region Release Object
        /// <summary>
        /// Meed to release reference of Excel sheet 
        /// </summary>
        private void ReleaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                Common.Log.WriteLog(ex.ToString(), "Excel Dowload-database Table Size Report");
            }
            finally
            {
                // GC.Collect runs after every release, whether or not the release succeeded.
                GC.Collect();
            }
        }
        #endregion
    }
}

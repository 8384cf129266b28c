/*
 * The Excel interop steps of ExportToExcel: open a workbook in a new Excel instance, write a block
 * of values at a cell, and fit the column widths of a block. Each write leaves _range on the block
 * it wrote, which SetHeaderStyle then styles.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace LORVEBEX.AdminTool.User_Control
{
    public partial class ExportToExcel<T, U>
        where T : class
        where U : List<T>
    {
        /// <summary>
        /// Starts Excel and opens a new workbook on its first sheet.
        /// </summary>
        private void CreateExcelRef()
        {
            _excelApp = new Excel.Application();
            _books = _excelApp.Workbooks;
            _book = _books.Add(_optionalValue);
            _sheets = _book.Worksheets;
            _sheet = (Excel._Worksheet)_sheets.get_Item(1);
        }

        /// <summary>
        /// Writes data (object[] for one row, object[rows, cols] for a block) into the rows x cols
        /// block starting at startCell.
        /// </summary>
        private void AddExcelRows(string startCell, int rows, int cols, object data)
        {
            _range = _sheet.get_Range(startCell, _optionalValue).get_Resize(rows, cols);
            _range.Value2 = data;
        }

        private void AutoFitColumns(string startCell, int rows, int cols)
        {
            _range = _sheet.get_Range(startCell, _optionalValue).get_Resize(rows, cols);
            _range.Columns.AutoFit();
        }
    }
}

/*
 * Stand-in for Excel's COM interop (Microsoft.Office.Interop.Excel), which needs Excel installed.
 * It keeps the sheet's cell values in memory, with only the members the admin tool's ExportToExcel
 * calls; Visible, Bold and AutoFit only take the call, since there is no Excel window to show.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public bool Visible { get; set; }
    }

    public class Workbooks
    {
        /// <summary>
        /// Adds a new workbook holding one empty sheet; Template is ignored.
        /// </summary>
        public Workbook Add(object Template)
        {
            return new Workbook();
        }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
    }

    public class Workbook : _Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
    }

    public class Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet> { new Worksheet() };

        /// <summary>
        /// Index is 1-based, as in Excel.
        /// </summary>
        public object get_Item(object Index)
        {
            return sheets[Convert.ToInt32(Index) - 1];
        }
    }

    public interface _Worksheet
    {
        Range get_Range(object Cell1, object Cell2);
    }

    public class Worksheet : _Worksheet
    {
        /// <summary>
        /// Cell values keyed by 1-based (row, column).
        /// </summary>
        internal readonly Dictionary<Tuple<int, int>, object> Cells = new Dictionary<Tuple<int, int>, object>();

        /// <summary>
        /// The one-cell range at Cell1, an A1-style reference such as "B3"; Cell2 (Missing in
        /// every call) is not read.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            string cell = Cell1.ToString().ToUpperInvariant();
            int column = 0;
            int i = 0;
            while (i < cell.Length && char.IsLetter(cell[i]))
            {
                column = column * 26 + (cell[i] - 'A' + 1);
                i++;
            }
            return new Range(this, int.Parse(cell.Substring(i)), column, 1, 1);
        }
    }

    public class Range
    {
        internal readonly Worksheet Sheet;
        private readonly int row;
        private readonly int column;
        private readonly int rows;
        private readonly int columns;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            Sheet = sheet;
            this.row = row;
            this.column = column;
            this.rows = rows;
            this.columns = columns;
        }

        public Range get_Resize(object RowSize, object ColumnSize)
        {
            return new Range(Sheet, row, column, Convert.ToInt32(RowSize), Convert.ToInt32(ColumnSize));
        }

        public Range Columns
        {
            get { return this; }
        }

        public Font Font
        {
            get { return new Font(); }
        }

        /// <summary>
        /// Fills the range from an object[] (one row) or an object[,] (rows by columns).
        /// </summary>
        public object Value2
        {
            set
            {
                object[,] block = value as object[,];
                object[] line = value as object[];
                foreach (Tuple<int, int> address in Addresses())
                {
                    int r = address.Item1 - row;
                    int c = address.Item2 - column;
                    Sheet.Cells[address] = block != null ? block[r, c] : line != null ? line[c] : value;
                }
            }
        }

        public object AutoFit()
        {
            return true;
        }

        internal IEnumerable<Tuple<int, int>> Addresses()
        {
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    yield return Tuple.Create(row + r, column + c);
                }
            }
        }
    }

    public class Font
    {
        public object Bold
        {
            set { }
        }
    }
}

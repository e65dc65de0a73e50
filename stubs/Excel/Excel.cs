// A stand-in for Microsoft Excel and its interop assembly, which do not run here: only the members
// ConnectivityCheck calls, reading and writing the .xls file through NPOI.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlWindows = 2
    }

    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    /// <summary>
    /// The members of Application, as C# gives no class a member of its own name.
    /// </summary>
    public class _Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public _Application Application
        {
            get { return this; }
        }

        public Workbook ActiveWorkbook
        {
            get { return Workbooks.Last; }
        }

        public void Quit()
        {
        }
    }

    public class Application : _Application
    {
    }

    public class Workbooks
    {
        /// <summary>
        /// The workbook last opened.
        /// </summary>
        internal Workbook Last;

        /// <summary>
        /// Reads the file; of the further arguments only the second, ReadOnly, counts here.
        /// </summary>
        public Workbook Open(string Filename, params object[] arguments)
        {
            Last = new Workbook(Filename, true.Equals(arguments[1]));
            return Last;
        }
    }

    public class Workbook
    {
        private readonly HSSFWorkbook workbook;
        private string fileName;
        private bool readOnly;

        internal Workbook(string fileName, bool readOnly)
        {
            this.fileName = fileName;
            this.readOnly = readOnly;
            using (FileStream stream = File.OpenRead(fileName))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        public object ActiveSheet
        {
            get { return new Worksheet { Cells = new Range(workbook.GetSheetAt(workbook.ActiveSheetIndex), 0, 0) }; }
        }

        /// <summary>
        /// Writes the workbook to the file it was opened from or last saved as.
        /// </summary>
        public void Save()
        {
            if (readOnly)
            {
                throw new IOException(fileName + " is read-only.");
            }
            using (FileStream stream = File.Create(fileName))
            {
                workbook.Write(stream);
            }
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            fileName = (string)Filename;
            readOnly = false;
            Save();
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (true.Equals(SaveChanges))
            {
                Save();
            }
        }
    }

    public class Worksheet
    {
        public Range Cells { get; internal set; }
    }

    public class Range
    {
        private readonly ICell cell;

        internal Range(ISheet sheet, int row, int column)
        {
            cell = CellUtil.GetCell(CellUtil.GetRow(row, sheet), column);
        }

        /// <summary>
        /// The cell at the 1-based row and column, counted from this range's first cell.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(cell.Sheet, cell.RowIndex + (int)RowIndex - 1, cell.ColumnIndex + (int)ColumnIndex - 1); }
        }

        /// <summary>
        /// Null for an empty cell, a double for a number, else the text.
        /// </summary>
        public object Value2
        {
            get
            {
                if (cell.CellType == CellType.Blank)
                {
                    return null;
                }
                return cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.ToString();
            }
            set { cell.SetCellValue(value.ToString()); }
        }
    }
}

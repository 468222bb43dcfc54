// Stand-in for Microsoft Office Excel interop (COM). There is no Excel here: the workbook keeps
// the cells it is given and SaveAs/Save write them out as an .xls file through NPOI, so an
// export can be read back. Pasting from the clipboard has no source here and adds nothing.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class ApplicationClass
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks = new Workbooks();
        public void Quit() { }
    }

    public class Workbooks
    {
        private readonly List<Workbook> books = new List<Workbook>();
        public Workbook this[int index] { get { return books[index - 1]; } }

        public Workbook Add(object template)
        {
            Workbook b = new Workbook();
            books.Add(b);
            return b;
        }

        public Workbook Open(string filename, params object[] options)
        {
            Workbook b = new Workbook();
            b.Load(filename);
            books.Add(b);
            return b;
        }
    }

    public class Workbook
    {
        internal string path;
        public Sheets Sheets = new Sheets();
        public object ActiveSheet { get { return Sheets[1]; } }

        internal void Load(string filename)
        {
            path = filename;
            using (FileStream fs = File.OpenRead(filename))
            {
                ISheet s = new HSSFWorkbook(fs).GetSheetAt(0);
                Worksheet w = (Worksheet)Sheets[1];
                for (int r = s.FirstRowNum; r <= s.LastRowNum; r++)
                {
                    IRow row = s.GetRow(r);
                    for (int c = 0; row != null && c < row.LastCellNum; c++)
                    {
                        if (row.GetCell(c) != null) w.Cells[r + 1, c + 1] = row.GetCell(c).ToString();
                    }
                }
            }
        }

        public void SaveAs(string filename, params object[] options)
        {
            path = filename;
            Save();
        }

        public void Save()
        {
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet s = wb.CreateSheet("Sheet1");
            foreach (KeyValuePair<long, object> cell in ((Worksheet)Sheets[1]).Cells.values)
            {
                int r = (int)(cell.Key >> 16) - 1, c = (int)(cell.Key & 0xffff) - 1;
                IRow row = s.GetRow(r) ?? s.CreateRow(r);
                row.CreateCell(c).SetCellValue(cell.Value == null ? "" : cell.Value.ToString());
            }
            using (FileStream fs = File.Create(path))
            {
                wb.Write(fs);
            }
        }

        /// <summary>
        /// Close does nothing in this stub and ignores saveChanges, whereas Excel closes the
        /// workbook and, when saveChanges is true, saves it first.
        /// </summary>
        public void Close(object saveChanges, object filename, object routeWorkbook) { }
    }

    public class Sheets
    {
        private readonly Worksheet sheet = new Worksheet();
        /// <summary>
        /// Every index gives the same single worksheet in this stub, whereas Excel's Sheets
        /// collection returns the sheet at that 1-based position and fails for an index out of
        /// range.
        /// </summary>
        public object this[int index] { get { return sheet; } }
    }

    public class Worksheet
    {
        public Cells Cells = new Cells();
        public Range UsedRange = new Range();
        public void PasteSpecial(params object[] options) { }
    }

    public class Cells
    {
        internal readonly SortedDictionary<long, object> values = new SortedDictionary<long, object>();
        public object this[int row, int col]
        {
            get { object v; return values.TryGetValue(((long)row << 16) | (uint)col, out v) ? v : null; }
            set { values[((long)row << 16) | (uint)col] = value; }
        }
    }

    public class Range
    {
        public object Select() { return true; }
    }
}

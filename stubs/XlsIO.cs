// Stand-in for the Syncfusion XlsIO spreadsheet library (a paid package, not used here). Only the
// members the rules call; the reading and writing of .xls/.xlsx files is handed to NPOI.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2003Legacy, Excel2007, Excel2010 }
    public enum ExcelExportDataTableOptions { None, ColumnNames }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel = new IApplication();
        public void Dispose() { }
    }

    public class IApplication
    {
        public ExcelVersion DefaultVersion = ExcelVersion.Excel2003Legacy;
        public IWorkbooks Workbooks;
        public IApplication() { Workbooks = new IWorkbooks(this); }
    }

    public class IWorkbooks
    {
        private readonly IApplication app;
        internal IWorkbooks(IApplication app) { this.app = app; }

        public IWorkbook Open(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                return new IWorkbook(WorkbookFactory.Create(fs));
            }
        }

        public IWorkbook Create(int sheets)
        {
            IWorkbook b = new IWorkbook(app.DefaultVersion == ExcelVersion.Excel2007 || app.DefaultVersion == ExcelVersion.Excel2010 ? (NPOI.SS.UserModel.IWorkbook)new XSSFWorkbook() : new HSSFWorkbook());
            for (int i = 0; i < sheets; i++) b.Worksheets.Create();
            return b;
        }
    }

    public class IWorkbook
    {
        internal readonly NPOI.SS.UserModel.IWorkbook book;
        public IWorksheets Worksheets;
        internal IWorkbook(NPOI.SS.UserModel.IWorkbook book) { this.book = book; Worksheets = new IWorksheets(book); }

        public void SaveAs(string path)
        {
            using (FileStream fs = File.Create(path))
            {
                book.Write(fs);
            }
        }

        public void Close() { book.Close(); }
    }

    public class IWorksheets
    {
        private readonly NPOI.SS.UserModel.IWorkbook book;
        internal IWorksheets(NPOI.SS.UserModel.IWorkbook book) { this.book = book; }
        public int Count { get { return book.NumberOfSheets; } }
        public IWorksheet this[int index] { get { return new IWorksheet(book.GetSheetAt(index)); } }
        public IWorksheet Create() { return new IWorksheet(book.CreateSheet("Sheet" + (book.NumberOfSheets + 1))); }
    }

    public class IRange { }

    public class IWorksheet
    {
        private readonly ISheet sheet;
        internal IWorksheet(ISheet sheet) { this.sheet = sheet; }

        public string Name
        {
            get { return sheet.SheetName; }
            set { sheet.Workbook.SetSheetName(sheet.Workbook.GetSheetIndex(sheet), value); }
        }

        /// <summary>
        /// UsedRange carries no cells in this stub, unlike XlsIO, where it spans the sheet's used
        /// cells; ExportDataTable below ignores the range it is given and reads the whole sheet
        /// from its first row.
        /// </summary>
        public IRange UsedRange { get { return new IRange(); } }

        //第一行为列名
        public DataTable ExportDataTable(IRange range, ExcelExportDataTableOptions options)
        {
            DataTable dt = new DataTable(sheet.SheetName);
            DataFormatter f = new DataFormatter();
            IRow head = sheet.GetRow(sheet.FirstRowNum);
            if (head == null) return dt;
            for (int c = 0; c < head.LastCellNum; c++)
            {
                string name = options == ExcelExportDataTableOptions.ColumnNames ? f.FormatCellValue(head.GetCell(c)) : "Column" + (c + 1);
                dt.Columns.Add(dt.Columns.Contains(name) || name == "" ? "Column" + (c + 1) : name);
            }
            for (int r = sheet.FirstRowNum + (options == ExcelExportDataTableOptions.ColumnNames ? 1 : 0); r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                DataRow dr = dt.NewRow();
                for (int c = 0; c < dt.Columns.Count; c++) dr[c] = f.FormatCellValue(row.GetCell(c));
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// maxRows and maxColumns are ignored in this stub, which writes every row and column of
        /// the table, unlike XlsIO, which limits the import to those counts.
        /// </summary>
        public int ImportDataTable(DataTable dt, bool columnHeaders, int firstRow, int firstColumn, int maxRows, int maxColumns)
        {
            int r = firstRow - 1;
            if (columnHeaders)
            {
                IRow h = sheet.CreateRow(r++);
                foreach (DataColumn col in dt.Columns) h.CreateCell(firstColumn - 1 + col.Ordinal).SetCellValue(col.ColumnName);
            }
            foreach (DataRow dr in dt.Rows)
            {
                IRow row = sheet.CreateRow(r++);
                foreach (DataColumn col in dt.Columns) row.CreateCell(firstColumn - 1 + col.Ordinal).SetCellValue(Convert.ToString(dr[col]));
            }
            return dt.Rows.Count;
        }
    }
}

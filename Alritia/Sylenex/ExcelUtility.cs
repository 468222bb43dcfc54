/*
 * Turns a CSV file or one worksheet of an Excel workbook into a DataTable of trimmed text. The
 * first non-blank line, or the sheet's first row, gives the column names. A blank or repeated
 * header name is replaced by "Column" plus that column's 1-based position. Each Excel method opens
 * and parses the whole workbook again, so listing sheets and then reading one parses the file
 * twice.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using NPOI.SS.UserModel;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 读取 csv 与 Excel 文件（Excel 由 NPOI 读），第一行为列名
    /// </summary>
    public static class ExcelUtility
    {
        public static DataTable GetDataTableFromCsv(string path)
        {
            DataTable dt = new DataTable();
            string[] lines = File.ReadAllLines(path, Encoding.Default);
            for (int i = 0; i < lines.Length; i++)
            {
                // Blank lines are skipped anywhere, so the header is the first line that has text.
                if (lines[i].Trim() == "")
                {
                    continue;
                }
                string[] cells = lines[i].Split(',');
                if (dt.Columns.Count == 0)
                {
                    foreach (string c in cells)
                    {
                        // Example: the header a,,a gives columns a, Column2 and Column3, because
                        // the count before each add is the new column's zero-based index.
                        dt.Columns.Add(dt.Columns.Contains(c.Trim()) || c.Trim() == "" ? "Column" + (dt.Columns.Count + 1) : c.Trim());
                    }
                    continue;
                }
                DataRow r = dt.NewRow();
                // Cells past the last column are dropped, and a short line leaves its trailing
                // columns DBNull.
                for (int j = 0; j < cells.Length && j < dt.Columns.Count; j++)
                {
                    r[j] = cells[j].Trim();
                }
                dt.Rows.Add(r);
            }
            return dt;
        }

        //工作表名，名称后带 $
        public static string[] GetXlsSheets(string path)
        {
            IWorkbook book = Open(path);
            List<string> names = new List<string>();
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                names.Add(book.GetSheetName(i) + "$");
            }
            return names.ToArray();
        }

        public static DataTable GetDataTableFromXls(string path, string sheetName)
        {
            ISheet sheet = Open(path).GetSheet(sheetName);
            DataTable dt = new DataTable(sheetName);
            DataFormatter f = new DataFormatter();
            // A missing sheet or header row yields an empty table named after the requested sheet.
            IRow head = sheet == null ? null : sheet.GetRow(sheet.FirstRowNum);
            if (head == null)
            {
                return dt;
            }
            for (int c = 0; c < head.LastCellNum; c++)
            {
                string name = f.FormatCellValue(head.GetCell(c)).Trim();
                dt.Columns.Add(name == "" || dt.Columns.Contains(name) ? "Column" + (c + 1) : name);
            }
            // Row slots with no stored row are skipped. Each cell becomes its displayed text, and
            // only as many cells as there are header columns are read.
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                DataRow dr = dt.NewRow();
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    dr[c] = f.FormatCellValue(row.GetCell(c)).Trim();
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        private static IWorkbook Open(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                return WorkbookFactory.Create(fs);
            }
        }
    }
}

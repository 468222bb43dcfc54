// Stand-in for the WPS spreadsheet interop (ET, COM). WPS is not installed here: creating its
// application fails as it does on a machine without WPS, so the code takes the Excel path.
using System.Runtime.InteropServices;

namespace ET
{
    public enum ETSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class ApplicationClass
    {
        public ApplicationClass() { throw new COMException("WPS is not installed"); }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get { return null; } }
        public void Quit() { }
    }

    public class Workbooks
    {
        public _Workbook this[int index] { get { return null; } }
        public _Workbook Add(object template) { return null; }
        public _Workbook Open(string filename, params object[] options) { return null; }
    }

    public class _Workbook
    {
        public Sheets Sheets { get { return null; } }
        public _Worksheet ActiveSheet { get { return null; } }
        public void SaveAs(string filename, params object[] options) { }
        public void Save() { }
        public void Close(object saveChanges, object filename, object routeWorkbook) { }
    }

    public class Sheets
    {
        public object this[int index] { get { return null; } }
    }

    public class _Worksheet
    {
        public Microsoft.Office.Interop.Excel.Cells Cells { get { return null; } }
        public Microsoft.Office.Interop.Excel.Range UsedRange { get { return null; } }
        public void Paste(object destination, object link) { }
    }
}

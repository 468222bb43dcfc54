/*
 * Drives a spreadsheet application over COM to open or create a workbook, fill cells from string
 * arrays or XML node attributes, paste clipboard contents, save, and release the COM objects. A
 * workbook must exist first, through openExcel or createExcel (pasteHtml calls createExcel
 * itself). CreateCell then writes to the active sheet, and SaveBook or saveExcelAs ends the
 * session through clearExcel. The backend choice is cached per instance in isexcel. The static
 * InputFilePath carries the last opened or saved path into clearExcel's Close and SaveBook's
 * ShowHelp call.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using ET;
using System.Reflection;
using Alritia.WebFramework;
using System.Xml;
using System.Windows.Forms;

namespace Alritia.AppFrame
{
    /// <summary>
    /// Writes spreadsheets through either WPS (ET) or Microsoft Excel. Each method picks the
    /// backend via codeboolisExcelInstalled, so both sets of fields must not be mixed within one
    /// object's lifetime.
    /// </summary>
    public class ExportExcel
    {
        /// <summary>
        /// Static, so it is shared by every instance: openExcel and saveExcelAs set it, and
        /// clearExcel and SaveBook read it.
        /// </summary>
        public static string InputFilePath = "";
        /// <summary>
        /// Caches the chosen backend: 0 not yet checked, 1 Excel, 2 WPS.
        /// </summary>
        private int isexcel = 0;
        /// <summary>
        /// Set only on the WPS path by openExcel, createExcel, pasteHtml and CreateCell; these stay
        /// null while Excel is the backend.
        /// </summary>
        private ET.ApplicationClass etmyApp;
        private ET._Workbook etmyBook;
        private ET._Worksheet etmySheet;

        /// <summary>
        /// Set only on the Excel path; these stay null while WPS is the backend.
        /// </summary>
        private Microsoft.Office.Interop.Excel.ApplicationClass myApp;
        private Microsoft.Office.Interop.Excel.Workbook myBook;
        private Microsoft.Office.Interop.Excel.Worksheet mySheet;


        /// <summary>
        /// isexcel keeps its 0 here, so the first backend-dependent call on a new object runs the
        /// detection.
        /// </summary>
        public ExportExcel()
        {
            myApp = null;
            myBook = null;
            mySheet = null;
        }

        /// <summary>
        /// Returns 1 when a WPS application object can be created, otherwise 0. The test instance
        /// is quit and released again here.
        /// </summary>
        public int ExistsRegedit()
        {
            //是否有注册表
            int isregedit = 0;
            // Creating the application fails when no WPS COM class is registered, which lands in
            // the catch, is logged, and yields 0.
            try
            {
                ET.ApplicationClass et = new ET.ApplicationClass();
                isregedit = 1;
                // Once creation succeeded the result stays 1, even if quitting or releasing the
                // probe instance throws.
                try
                {
                    et.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(et);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Alritia.WebFramework.Ehailog.writeLog("ExistsRegedit", ex.ToString(), "Exception");
                isregedit = 0;
            }
            return isregedit;
        }

        /// <summary>
        /// WPS wins whenever it can be created, and Excel is used otherwise, including when the
        /// check throws. The result is cached after the first call.
        /// </summary>
        private bool codeboolisExcelInstalled()
        {
            try
            {
                // After the first call the cached 1 or 2 answers directly, so ExistsRegedit starts
                // a WPS instance at most once per object.
                if (isexcel != 0)
                    return isexcel == 1 ? true : false;
                Type eType = Type.GetTypeFromProgID("Excel.Application");
                if (ExistsRegedit() == 1)
                {
                    isexcel = 2;
                    return false;
                }
                else
                {
                    if (eType != null && eType.FullName.IndexOf("Excel") >= 0)
                    {
                        isexcel = 1;
                        return true;
                    }
                    else
                    {
                        isexcel = 1;
                        return true;
                    }
                }
            }
            catch
            {
                isexcel = 1;
                return true;
            }
        }

        /// <summary>
        /// 打开excle 可以编辑
        /// </summary>
        /// <param name="filename"></param>
        public void openExcel(string filename,bool isV)
        {
            InputFilePath = filename;
            // Missing.Value fills the optional COM parameters: WPS Open gets the filename plus 12
            // of them, Excel Open the filename plus 14.
            object m = System.Reflection.Missing.Value;
            if (codeboolisExcelInstalled() == false)
            {
                etmyApp = new ET.ApplicationClass();
                etmyApp.Visible = isV;
                etmyApp.Workbooks.Open(filename, m, m, m, m, m, m, m, m, m, m, m, m);
                // COM collections are 1-based, and the application instance was just created, so
                // item 1 is the workbook opened above.
                etmyBook = etmyApp.Workbooks[1];
            }
            else
            {
                myApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                myApp.Visible = isV;
                myApp.Workbooks.Open(filename, m, m, m, m, m, m, m, m, m, m, m, m, m, m);
                myBook = myApp.Workbooks[1];
            }
        }

        /// <summary>
        /// 创建一个Excle 不可编辑
        /// </summary>
        public void createExcel()
        {
            // Each call starts a new hidden application and overwrites the references from any
            // earlier session on this object.
            object m = System.Reflection.Missing.Value;
            if (codeboolisExcelInstalled() == false)
            {
                etmyApp = new ET.ApplicationClass();
                etmyApp.Visible = false;
                etmyApp.Workbooks.Add(null);
                etmyBook = etmyApp.Workbooks[1];
            }
            else
            {
                myApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                myApp.Visible = false;
                myApp.Workbooks.Add(true);
                myBook = myApp.Workbooks[1];
            }
        }

        /// <summary>
        /// 另存为一个文件
        /// </summary>
        /// <param name="filename"></param>
        public void saveExcelAs(string filename)
        {
            // An existing file is deleted first so that SaveAs does not stop on an overwrite
            // prompt.
            InputFilePath = filename;
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
            object m = System.Reflection.Missing.Value;
            if (codeboolisExcelInstalled() == false)
            {
                // The workbook is saved with the xlShared access mode on both backends.
                etmyBook.SaveAs(filename, m, m, m, m, m, ET.ETSaveAsAccessMode.xlShared, m, m, m, m);
            }
            else
            {
                // Only the Excel path closes the workbook after saving. The WPS workbook stays
                // open.
                myBook.SaveAs(
                       filename, m, m, m, m, m,
                       Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlShared,
                       m, m, m, m, m);//转换格式
                clearExcel();
            }
        }

        /// <summary>
        /// 粘贴内容
        /// </summary>
        public void pasteHtml()
        {
            try
            {
                // A new workbook is created on every call, so the paste always lands in a fresh,
                // empty first sheet.
                createExcel();
                object m = System.Reflection.Missing.Value;
                if (codeboolisExcelInstalled() == false)
                {
                    etmySheet = (ET._Worksheet)etmyBook.Sheets[1];
                    // Paste without a destination pastes the clipboard at the current selection,
                    // which is the used range selected here.
                    etmySheet.UsedRange.Select();//使用的range
                    etmySheet.Paste(m, m);

                }
                else
                {
                    mySheet = (Microsoft.Office.Interop.Excel.Worksheet)myBook.Sheets[1];
                    mySheet.UsedRange.Select();//使用的range
                    // PasteSpecial is called with the format left missing, Link false and
                    // DisplayAsIcon false.
                    mySheet.PasteSpecial(m, false, false, m, m, m, m);

                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal, and the workbook may be
                // partly created.
                Alritia.WebFramework.Ehailog.writeLog("pasteHtml", ex.ToString(), "Exception");
            }
        }

        /// <summary>
        /// 循环写入xml节点数据到excel
        /// </summary>
        /// <param name="beginrowIndex">初始位置行</param>
        /// <param name="begincolIndex">初始位置列</param>
        /// <param name="XN">xml节点元素</param>
        /// <param name="arr">xml节点属性值数组</param>
        public void CreateCell(int beginrowIndex, int begincolIndex, XmlNode XN, string[] arr)
        {
            if (codeboolisExcelInstalled() == false)
            {
                // Writes go to whichever sheet is active, which after openExcel or createExcel is
                // the workbook's active sheet.
                etmySheet = etmyBook.ActiveSheet;
                // The first cell takes the parent node's NA attribute; if the parent has no NA
                // attribute, reading Value throws.
                etmySheet.Cells[beginrowIndex, begincolIndex] = XN.ParentNode.Attributes["NA"].Value; ;
                // For example, row 3, column 1 and arr {"A","JT"} put NA in (3,1), A in (3,2) and
                // JT in (3,3).
                begincolIndex++;//进入第二列
                for (int j = 0; j < arr.Length; j++)
                {
                    // A missing attribute leaves its cell unwritten but keeps its column, because
                    // the offset is always j.
                    if (XN.Attributes[arr[j]] != null)
                    {
                        if (arr[j] == "JT")
                        {
                            // Any JT value other than "全托" is written as "日托".
                            etmySheet.Cells[beginrowIndex, begincolIndex + j] = XN.Attributes[arr[j]].Value == "全托" ? "全托" : "日托";
                        }
                        else
                        {
                            etmySheet.Cells[beginrowIndex, begincolIndex + j] = XN.Attributes[arr[j]].Value;
                        }
                    }
                }
            }
            else
            {
                // The Excel branch writes the same layout as the WPS branch above.
                mySheet = (Microsoft.Office.Interop.Excel.Worksheet)myBook.ActiveSheet;
                mySheet.Cells[beginrowIndex, begincolIndex] = XN.ParentNode.Attributes["NA"].Value; ;
                begincolIndex++;//进入第二列
                for (int j = 0; j < arr.Length; j++)
                {
                    if (XN.Attributes[arr[j]] != null)
                    {
                        if (arr[j] == "JT")
                        {
                            mySheet.Cells[beginrowIndex, begincolIndex + j] = XN.Attributes[arr[j]].Value == "全托" ? "全托" : "日托";
                        }
                        else
                        {
                            mySheet.Cells[beginrowIndex, begincolIndex + j] = XN.Attributes[arr[j]].Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 循环写入数据到excel
        /// </summary>
        /// <param name="beginrowIndex">初始位置行</param>
        /// <param name="begincolIndex">初始位置列</param>
        /// <param name="arr">数组</param>
        public void CreateCell(int beginrowIndex, int begincolIndex, string[] arr)
        {
            // Values go left to right along one row: row 2, column 4 and {"x","y"} fill (2,4) and
            // (2,5).
            if (codeboolisExcelInstalled() == false)
            {
                etmySheet = etmyBook.ActiveSheet;
                for (int j = 0; j < arr.Length; j++)
                {
                    etmySheet.Cells[beginrowIndex, begincolIndex + j] = arr[j];
                }
            }
            else
            {
                mySheet = (Microsoft.Office.Interop.Excel.Worksheet)myBook.ActiveSheet;
                for (int j = 0; j < arr.Length; j++)
                {
                    mySheet.Cells[beginrowIndex, begincolIndex + j] = arr[j];
                }
            }
        }

        /// <summary>
        /// 保存修改
        /// </summary>
        public void SaveBook()
        {
            // Save writes back to the file the workbook was opened from, so this suits openExcel
            // sessions.
            if (codeboolisExcelInstalled() == false)
            {
                etmyBook.Save();
            }
            else
            {
                myBook.Save();
            }
            // clearExcel closes with SaveChanges true and quits the application, which ends the
            // session before the file is shown.
            clearExcel();
            myApp = null;
            GC.Collect();
            // The path is passed to Help.ShowHelp with the active form as parent; Form.ActiveForm
            // is null when no form of this application is active.
            Help.ShowHelp(Form.ActiveForm, InputFilePath);
        }

        /// <summary>
        /// 释放excle函数
        /// </summary>
        public void clearExcel()
        {
            // Any exception during close, quit or release is swallowed, for example when the
            // session has already been released.
            try
            {
                if (codeboolisExcelInstalled() == false)
                {
                    // Close receives SaveChanges true, InputFilePath as the file name and
                    // RouteWorkbook true.
                    etmyBook.Close(true, InputFilePath, true);
                    etmyApp.Quit();
                    // The sheet field is set only by pasteHtml or CreateCell, so it is released
                    // only when one of them ran.
                    if (etmySheet != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(etmySheet);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(etmyBook);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(etmyApp);
                }
                else
                {
                    myBook.Close(true, InputFilePath, true);
                    myApp.Quit();
                    if (mySheet != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(mySheet);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myBook);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myApp);
                }
                // Only the application fields are reset; the book and sheet fields keep their
                // released references, so further work needs openExcel or createExcel first.
                myApp = null;
                etmyApp = null;
                // Forces a collection so that wrappers of COM objects that are no longer
                // referenced can be finalized.
                GC.Collect();

            }
            catch
            {
            }
        }
    }
}

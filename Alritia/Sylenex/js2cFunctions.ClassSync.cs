/*
 * Keeps three stores consistent for one checkup record: the XML roster of classes and people (the
 * Class document), the FatRecord document, and the Medical or Physical record tables. A record ID
 * starting with "Mh" picks Medical. SyncClassPID matches each person in the current record against
 * the earlier record returned by GetLastRecord. When the same name, birthday and sex show up there
 * under another ID, it hands the move to the recursive syncClassPIDchild. Every ID change is
 * applied to four tables, the Class node and, through SyncFat, the fat record. SyncClass rebuilds
 * a record's class list and per-person rows from the roster as of the record day, and updateCNO
 * copies class numbers into the rows. getClassjDay and setClassjDay list people with no join day
 * and write back the days entered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using Microsoft.Office.Interop.Excel;

using mshtml; 

 

using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        #region 同步人员标识

        /// <summary>
        /// 查询人员是否同名不同身份证，有无当前体检记录
        /// </summary>
        /// <returns></returns>
        public static void SyncClassPID(string recordid)
        {
            #region 参数准备
            // A record ID starting with "Mh" selects the Medical documents and tables; any other
            // ID selects Physical.
            string filename;
            if (recordid.StartsWith("Mh"))
                filename = "Medical";
            else
                filename = "Physical";

            //初始化
            if (DomDataBase.instance().domDB[filename + "His"] == null)
                LoadXmlDom(filename + "His");
            // The Class and FatRecord documents are loaded on demand because the loop and SyncFat
            // change them and both are saved at the end.
            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            if (DomDataBase.instance().domDB["FatRecord"] == null)
                LoadXmlDom("FatRecord");

            XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB[filename + "His"]).SelectSingleNode("//FO[@ID = '" + recordid + "']");
            // If the record is not in the history document, RecordDay stays today's date, so the
            // earlier-record window is taken from the current month instead.
            DateTime RecordDay = DateTime.Now;
            if (xn != null)
                RecordDay = Convert.ToDateTime(xn.Attributes["DAY"].Value);

            int m = RecordDay.Month;//取得当前月份  

            //1-7月份取上一年上半年的记录，否则取上一年下半年的记录
            string[] range = new string[2];
            // For a record in March of year Y, range becomes ["(Y-1)0130", "(Y-1)0730"]; for one
            // in October it becomes ["(Y-1)0801", "(Y-1)1231"], with range[0] the start and
            // range[1] the end.
            if (m >= 1 && m <= 7)
            {
                range[1] = (RecordDay.Year - 1).ToString() + "0730";
                range[0] = (RecordDay.Year - 1).ToString() + "0130";
            }
            else
            {
                range[1] = (RecordDay.Year - 1).ToString() + "1231";
                range[0] = (RecordDay.Year - 1).ToString() + "0801";
            }
            // lastrecordid is the earlier record that every later query compares against.
            string lastrecordid = GetLastRecord(range, filename + "His");
            #endregion

            // Each FO node here is a person under a class; ID, NA, BDAY and SEX are read without a
            // check, so a node lacking one of them throws.
            XmlNodeList xnlc = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO");
            string logfilename = "";
            string recordname = recordid.StartsWith("Mh") ? "MedicalRecord" : "PhysicalRecord";
            string recordkey = recordid.StartsWith("Mh") ? "Medicalid" : "Physicalid";
            foreach (XmlNode xnc in xnlc)
            {
                string pid = xnc.Attributes["ID"].Value;
                string pname = xnc.Attributes["NA"].Value;
                string pbday = xnc.Attributes["BDAY"].Value;
                string psex = xnc.Attributes["SEX"].Value;
                // This query only tells whether the person appears in the current record; people
                // not in it are left alone.
                string sql = "select pname from " + recordname + " where pid='" + EscapeSqlLiteral(pid) + "' and " + recordkey + "='" + EscapeSqlLiteral(recordid) + "'";
                object curname = AccessSQL.ExecuteScalar(sql, out logfilename);
                if (curname != null)
                {
                    // Looks for the same name, birthday and sex in the earlier record; a different
                    // pid there means this person should take the earlier ID so one person keeps
                    // one ID across records.
                    sql = "select pid from " + recordname + " where pname='" + EscapeSqlLiteral(pname) + "' and bday='" + EscapeSqlLiteral(pbday) + "' and sex='" + EscapeSqlLiteral(psex) + "' and " + recordkey + "='" + EscapeSqlLiteral(lastrecordid) + "'";
                    object curid = AccessSQL.ExecuteScalar(sql, out logfilename);
                    if (curid != null)
                    {
                        if (curid.ToString() != pid)
                        {
                            // The empty array, empty perpid and null node tell syncClassPIDchild
                            // that no caller batch is waiting, so it runs only its own updates.
                            syncClassPIDchild(curname, curid, pid, recordid, lastrecordid, recordname, recordkey, new string[] { }, "", null);
                        }
                    }
                    else
                    {
                        // With no name, birthday and sex match, the person's pid is checked
                        // against a different name in the earlier record, which would mean two
                        // people sharing one ID across records.
                        sql = "select pid from " + recordname + " where pid='" + EscapeSqlLiteral(pid) + "' and pname<>'" + EscapeSqlLiteral(pname) + "' and " + recordkey + "='" + EscapeSqlLiteral(lastrecordid) + "'";
                        object repeatpid = AccessSQL.ExecuteScalar(sql, out logfilename);
                        if (repeatpid != null)
                        {
                            // The change is also applied to the other record table, so Medical and
                            // Physical rows, Duty_Member and CurBacterin stay joined on one ID.
                            string recordename = recordname == "MedicalRecord" ? "PhysicalRecord" : "MedicalRecord";
                            Random r = new Random();
                            // The new ID comes from CreatePersonId using the birthday with its
                            // dashes removed and a fresh Random.
                            string newpid = CreatePersonId(xnc.Attributes["BDAY"].Value.Replace("-", ""), r);

                            // Three updates match on name and old pid so only this person's rows
                            // move; CurBacterin has no name filter and matches on pid alone.
                            string[] sqlarr = new string[] { 
                                "update " + recordname + "  set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(pname) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update " + recordename + " set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(pname) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update Duty_Member set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(pname) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update CurBacterin set pid='" + EscapeSqlLiteral(newpid) + "' where pid='" + EscapeSqlLiteral(pid) + "'"
                             };
                            ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + pid + "']").Attributes["ID"].Value = newpid;
                            // The Class node and fat record move to newpid before the SQL runs, so
                            // if the batch fails the documents still hold newpid and only the log
                            // line records it.
                            SyncFat(pid, newpid);
                            AccessSQL.ExecuteNonQuery(sqlarr, out logfilename);
                            // A non-empty logfilename means the batch failed; the line logged is
                            // the old pid, the name and that file name, tab-separated.
                            if (logfilename != "")
                                Function.writeLog("SyncClassPID", pid + "\t" + pname + "\t" + logfilename, "Exception");
                        }
                    }
                }
            }

            // Both documents are saved once after the whole loop; the history document is only
            // read here.
            DomDataBase.instance().Save("Class");
            DomDataBase.instance().Save("FatRecord");
        }

        /// <summary>
        /// Moves the person named obj from pid to the ID obj1 in the current record after asking
        /// who already holds obj1 there. If nobody, or this same name, holds it, the move is
        /// direct. If another person holds it and has another ID in the earlier record, the method
        /// recurses to move that holder first. Otherwise the holder gets a fresh ID and both moves
        /// run in one batch, holder first. arrsql, perpid and xnper carry the caller's pending
        /// batch, target ID and Class node, run after this level's updates.
        /// </summary>
        private static void syncClassPIDchild(object obj, object obj1, string pid, string recordid, string lastrecordid, string tablename, string keyid, string[] arrsql, string perpid, XmlNode xnper)
        {
            string logfilename = "";
            string sql = "select pname from " + tablename + "  where pid='" + EscapeSqlLiteral(obj1.ToString()) + "' and " + keyid + "='" + EscapeSqlLiteral(recordid) + "'";
            // curname is the name of whoever holds obj1 in the current record, or null when no row
            // has it.
            object curname = AccessSQL.ExecuteScalar(sql, out logfilename);//查每次记录
            string recordename = tablename == "MedicalRecord" ? "PhysicalRecord" : "MedicalRecord";
            string[] sqlarr = new string[4];
            string newpid = obj1.ToString();
            // These four updates move this person from pid to newpid; they are built up front
            // because two of the three paths below run them unchanged.
            sqlarr = new string[] { 
                                "update " + tablename + "  set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update " + recordename + " set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update Duty_Member set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                                "update CurBacterin set pid='" + EscapeSqlLiteral(newpid) + "' where pid='" + EscapeSqlLiteral(pid) + "'"
                             };//执行语句置前，便于执行
            // When obj1 is free or already carries this person's name, the fat record can be moved
            // at once.
            if (curname == null || curname.ToString() == obj.ToString())
                SyncFat(pid, newpid);
            if (curname != null && curname.ToString() != obj.ToString())//和上次记录不相同才判断是否是重名
            {
                /*和上次记录姓名不同，且上次有    和上次的同名，且不是自己，且不同身份证*/
                sql = "select b.pid from (select * from " + tablename + "  where pid='" + EscapeSqlLiteral(obj1.ToString()) + "' and " + keyid + "='" + EscapeSqlLiteral(recordid) + "') a," + tablename + "  b where a.pname=b.pname and a.sex=b.sex and a.bday=b.bday and b." + keyid + "='" + EscapeSqlLiteral(lastrecordid) + "' and b.pname='" + EscapeSqlLiteral(curname.ToString()) + "'";
                // The self-join takes the holder of obj1 in the current record and finds the row
                // with the same name, sex and birthday in the earlier record, so lastid is the ID
                // the holder had last time.
                object lastid = AccessSQL.ExecuteScalar(sql, out logfilename);//查到社交关系表中上次记录与这个人身份证不同 但姓名相同的人
                // xn is the holder's Class node, looked up while it still carries obj1; only the
                // fresh-ID path below uses it.
                XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + obj1.ToString() + "']");
                if (lastid != null && lastid.ToString() != obj1.ToString())//如果上次还有同名，并且不是自己，说明这个同名不是第一次出现才同名了，这次也出现
                {
                    // The holder of obj1 has its own identifier in the last record, so it moves
                    // there first. This level's batch goes down as arrsql with newpid and this
                    // person's Class node, and the deeper call runs it once obj1 is free.
                    syncClassPIDchild(curname, lastid, obj1.ToString(), recordid, lastrecordid, tablename, keyid, sqlarr, newpid, ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + pid + "']"));
                    // The deeper call has already moved the holder's fat node off obj1, so this
                    // SyncFat renames this person's node instead of merging it into the holder's.
                    SyncFat(pid, newpid);
                    // This level's own batch already ran inside the deeper call, so only the
                    // caller's batch is left; tempid keeps the caller's old ID for the log before
                    // its node is renamed.
                    if (arrsql.Length > 0 && perpid != "" && xnper != null)
                    {
                        string tempid = xnper.Attributes["ID"].Value;
                        xnper.Attributes["ID"].Value = perpid;
                        AccessSQL.ExecuteNonQuery(arrsql, out logfilename);
                        if (logfilename != "")
                            Function.writeLog("SyncClassPID", tempid + "\t" + xnper.Attributes["NA"].Value + "\t" + logfilename, "Exception");
                    }
                    // Returning here skips the shared tail, which would otherwise run this level's
                    // sqlarr a second time.
                    return;
                }
                //上次的同名者更换身份证，继续执行
                Random r = new Random();
                // The holder has no other ID in the earlier record, so it gets a fresh one built
                // from its own birthday.
                string newid = CreatePersonId(xn.Attributes["BDAY"].Value.Replace("-", ""), r);
                // The holder's updates come before this person's because CurBacterin rows match on
                // pid alone; moving this person onto obj1 first would let the holder's update
                // carry those rows to newid too.
                string[] afterrarr = new string[] {//同名之后
                    "update " + tablename + "  set pid='" + EscapeSqlLiteral(newid) + "' where pname='" + EscapeSqlLiteral(curname.ToString()) + "' and pid='" + EscapeSqlLiteral(obj1.ToString()) + "'",
                    "update " + recordename + " set pid='" + EscapeSqlLiteral(newid) + "' where pname='" + EscapeSqlLiteral(curname.ToString()) + "' and pid='" + EscapeSqlLiteral(obj1.ToString()) + "'",
                    "update Duty_Member set pid='" + EscapeSqlLiteral(newid) + "' where pname='" + EscapeSqlLiteral(curname.ToString()) + "' and pid='" + EscapeSqlLiteral(obj1.ToString()) + "'",
                    "update CurBacterin set pid='" + EscapeSqlLiteral(newid) + "' where pid='" + EscapeSqlLiteral(obj1.ToString()) + "'",
                    "update " + tablename + "  set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                    "update " + recordename + " set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                    "update Duty_Member set pid='" + EscapeSqlLiteral(newpid) + "' where pname='" + EscapeSqlLiteral(obj.ToString()) + "' and pid='" + EscapeSqlLiteral(pid) + "'",
                    "update CurBacterin set pid='" + EscapeSqlLiteral(newpid) + "' where pid='" + EscapeSqlLiteral(pid) + "'"
                 };
                sqlarr = afterrarr;//执行语句置后，方便控制
                // Class nodes and fat records change in the same order as the SQL, so obj1 is
                // already free when SyncFat(pid, newpid) runs and the node is renamed, not merged.
                xn.Attributes["ID"].Value = newid;
                SyncFat(obj1.ToString(), newid);
                SyncFat(pid, newpid);
                ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + pid + "']").Attributes["ID"].Value = newpid;
            }
            else
            {
                ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + pid + "']").Attributes["ID"].Value = newpid;
            }
            // Shared tail: this level's batch runs first, then the caller's pending batch.
            AccessSQL.ExecuteNonQuery(sqlarr, out logfilename);
            if (logfilename != "")
                Function.writeLog("SyncClassPID", pid + "\t" + obj.ToString() + "\t" + logfilename, "Exception");
            // xnper is the caller's Class node, found by its old ID when the caller recursed;
            // renaming it to perpid only now means this level's node has already left that ID, so
            // the two never share it.
            if (arrsql.Length > 0 && perpid != "" && xnper != null)
            {
                xnper.Attributes["ID"].Value = perpid;
                AccessSQL.ExecuteNonQuery(arrsql, out logfilename);
                if (logfilename != "")
                    Function.writeLog("SyncClassPID", pid + "\t" + xnper.Attributes["NA"].Value + "\t" + logfilename, "Exception");
            }
        }
        /// <summary>
        /// Moves the PE node in FatRecord from curid to newid. If no node has newid, the curid
        /// node, if present, is renamed. If newid already has one, the curid node's FAT, WFAT and
        /// MT overwrite it, its child content is appended, and the curid node is removed; with no
        /// curid node nothing changes. Example: PE 'A' with FAT 20 moved onto an existing PE 'B'
        /// with FAT 25 leaves one PE 'B' with FAT 20 holding both nodes' children.
        /// </summary>
        private static void SyncFat(string curid, string newid)
        {

            XmlNode xnfatnew = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']");
            if (xnfatnew == null)//更换值成功
            {

                XmlNode xnfatold = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + curid + "']");
                if (xnfatold != null)
                    ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + curid + "']").Attributes["ID"].Value = newid;
            }
            else
            {//当前估计值有新值。把老值放入新人员名下，然后删除老的
                XmlNode xnfatcur = ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + curid + "']");//查老值
                if (xnfatcur != null)
                {
                    //复制老值至新值
                    if (((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").Attributes["FAT"] != null)
                        ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").Attributes["FAT"].Value = xnfatcur.Attributes["FAT"].Value;
                    else
                        xml.CreateNodeAttribute(xnfatnew, "FAT", xnfatcur.Attributes["FAT"].Value);

                    // WFAT is copied like FAT, added through xml.CreateNodeAttribute when the
                    // target lacks it; MT is assigned directly, so the code relies on the newid
                    // node already having MT.
                    if (((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").Attributes["WFAT"] != null)
                        ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").Attributes["WFAT"].Value = xnfatcur.Attributes["WFAT"].Value;
                    else
                        xml.CreateNodeAttribute(xnfatnew, "WFAT", xnfatcur.Attributes["WFAT"].Value);

                    ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").Attributes["MT"].Value = xnfatcur.Attributes["MT"].Value;
                    ((XmlDocument)DomDataBase.instance().domDB["FatRecord"]).SelectSingleNode("//PE[@ID='" + newid + "']").InnerXml += xnfatcur.InnerXml;


                    // The old node goes only after its children were appended by InnerXml, so the
                    // newid node keeps them.
                    xnfatcur.ParentNode.RemoveChild(xnfatcur);
                }
            }
        }
        /// <summary>
        /// 同步类别已检记录
        /// </summary>
        /// <returns>完成提示</returns>
        public static void SyncClass(string recordid)
        {
            // The history FO node for recordid is read without a null check, so this method
            // expects the record to exist in the loaded history document.
            string filename = "", logfilename = "";
            if (recordid.StartsWith("Mh"))
                filename = "Medical";
            else
                filename = "Physical";

            XmlNode xnhistory = ((XmlDocument)DomDataBase.instance().domDB[filename + "His"]).SelectSingleNode("//FO[@ID = '" + recordid + "']");//供单位体检结果登记同步某类别已检及时更新平均值等
            // These CLASS children are the classes the record listed before this call.
            XmlNodeList xn = xnhistory.SelectNodes("CLASS");
            XmlNodeList xnlc = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI");
            Dictionary<string, string> rms = new Dictionary<string, string>();
            foreach (XmlNode xncl in xn)
            {
                XmlNode xncls = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + xncl.Attributes["ID"].Value + "']");
                // A listed class the roster no longer has, or one marked EXCE '1', goes into rms
                // and its rows for this record are deleted; Dictionary.Add throws if a CLASS ID
                // appears twice.
                if (xncls == null || (xncls.Attributes["EXCE"] != null && xncls.Attributes["EXCE"].Value == "1"))
                {
                    rms.Add(xncl.Attributes["ID"].Value, xncl.Attributes["ID"].Value);
                    string sql = "delete from " + filename + "record where " + filename + "id='" + EscapeSqlLiteral(xnhistory.Attributes["ID"].Value) + "' and bid='" + EscapeSqlLiteral(xncl.Attributes["ID"].Value) + "'";
                    AccessSQL.ExecuteNonQuery(sql, out logfilename);

                }
            }


            // DAY is read before the content is cleared; setting InnerXml removes only child
            // nodes, so the node's attributes stay and the list is rebuilt into strNow.
            string rday = xnhistory.Attributes["DAY"].Value;
            xnhistory.InnerXml = "";



            IDataReader reader = null;
            Dictionary<string, XmlNode> personall = new Dictionary<string, XmlNode>();
            StringBuilder strNow = new StringBuilder();
            // A class with EXCE missing or '0' is listed unless it was dropped into rms, so roster
            // classes absent from the old list get added; other EXCE values besides '1' are synced
            // below but not listed.
            foreach (XmlNode xnc in xnlc)
            {
                if (!rms.ContainsKey(xnc.Attributes["ID"].Value))
                {
                    if (xnc.Attributes["EXCE"] == null || xnc.Attributes["EXCE"].Value == "0")
                        strNow.Append("<CLASS ID='" + xnc.Attributes["ID"].Value + "' NA='" + System.Security.SecurityElement.Escape(xnc.Attributes["NA"].Value) + "' />");//供界面显示多余
                }
                // Rows are synced for every class not marked '1'.
                if (xnc.Attributes["EXCE"] == null || xnc.Attributes["EXCE"].Value != "1")
                {
                    //删除现有记录中多余的人员
                    personall.Clear();
                    XmlNodeList xnpc = xnc.ChildNodes;
                    StringBuilder strbc = new StringBuilder();
                    foreach (XmlNode xnpchild in xnpc)
                    {
                        string jday = xnpchild.Attributes["JDAY"].Value;
                        string pid = xnpchild.Attributes["ID"].Value;
                        // Only people whose join day is on or before the record day count; those
                        // skipped are also left out of the IN list, so their rows in this class
                        // are deleted below.
                        if (jday == "" || Convert.ToDateTime(jday) > Convert.ToDateTime(rday))//不考虑无入班日期或体检日期后面的记录
                            continue;
                        {

                            // strbc builds a quoted IN list such as 'a','b' once the trailing
                            // comma is cut.
                            strbc.Append("'" + EscapeSqlLiteral(pid) + "'");
                            strbc.Append(",");
                            personall.Add(pid, xnpchild);
                        }
                    }
                    // With no qualifying people nothing is deleted or inserted, so this class's
                    // existing rows stay as they are.
                    if (strbc.Length > 0)
                    {
                        strbc.Remove(strbc.Length - 1, 1);
                        // Deletes this class's rows for people no longer among those qualifying.
                        string sql = "delete from " + filename + "record where " + filename + "id='" + EscapeSqlLiteral(recordid) + "' and bid='" + EscapeSqlLiteral(xnc.Attributes["ID"].Value) + "' and pid not in(" + strbc.ToString() + ")";
                        AccessSQL.ExecuteNonQuery(sql, out logfilename);


                        // This query has no bid filter, so a person already in the record under
                        // any class is not inserted again; personall ends up holding only people
                        // to insert.
                        sql = "select pid from " + filename + "record where " + filename + "id='" + EscapeSqlLiteral(recordid) + "' and pid in(" + strbc.ToString() + ")";
                        try
                        {
                            // The reader is closed right after reading and again in finally, so an
                            // exception while reading or inserting does not leave it open.
                            reader = AccessSQL.ExecuteReader(sql, out logfilename);
                            while (reader != null && reader.Read())
                            {
                                string delpid = reader["pid"].ToString();
                                if (personall.ContainsKey(delpid))
                                    personall.Remove(delpid);
                            }
                            if (reader != null && !reader.IsClosed)
                            {
                                reader.Close();
                                reader = null;
                            }
                            //插入该类别单位人员数据
                            if (personall.Count > 0)
                            {
                                strbc = new StringBuilder();
                                foreach (string pid in personall.Keys)
                                {
                                    //复制管理信息
                                    strbc.Append("insert into " + filename + "record(" + filename + "id,pid,pname,BDAY,AGE,SEX,BID,BNAME,[NO],location,rDay");
                                    // Each insert copies roster fields; age is computed for the
                                    // record day and written unquoted as a number, and the four
                                    // type-specific columns get null.
                                    if (recordid.StartsWith("Mh"))
                                        strbc.Append(",LEYE,REYE,EYECHECK,EYECORRECT");
                                    else
                                        strbc.Append(",SOFTBALL,ANTE,SANTE,SSOFTBALL");
                                    strbc.Append(") values('");
                                    XmlNode rcbase = personall[pid];

                                    strbc.Append(EscapeSqlLiteral(recordid) + "','" + EscapeSqlLiteral(pid) + "','" + EscapeSqlLiteral(rcbase.Attributes["NA"].Value)
                                         + "','" + EscapeSqlLiteral(rcbase.Attributes["BDAY"].Value)
                                         + "'," + Function.GetAgeFromDate(rcbase.Attributes["BDAY"].Value, rday) + ",'" + EscapeSqlLiteral(rcbase.Attributes["SEX"].Value)
                                         + "','" + EscapeSqlLiteral(rcbase.ParentNode.Attributes["ID"].Value)
                                         + "','" + EscapeSqlLiteral(rcbase.ParentNode.Attributes["NA"].Value)
                                         + "','" + EscapeSqlLiteral(rcbase.Attributes["NO"].Value)
                                         + "','" + EscapeSqlLiteral(rcbase.Attributes["LOCATION"].Value)
                                         + "','" + EscapeSqlLiteral(rday) + "'");
                                    strbc.Append(",null,null,null,null");
                                    strbc.Append(")" + Sp.s1);
                                }
                                if (strbc.Length > 0)
                                {
                                    // Statements were joined with Sp.s1; the last separator is cut
                                    // and the text split back into an array so one ExecuteNonQuery
                                    // call runs them all.
                                    strbc.Remove(strbc.Length - Sp.s1.Length, Sp.s1.Length);
                                    AccessSQL.ExecuteNonQuery(strbc.ToString().Split(new string[] { Sp.s1 }, StringSplitOptions.None), out logfilename);
                                }

                            }

                        }
                        finally
                        {
                            if (reader != null && !reader.IsClosed)
                            {
                                reader.Close();
                                reader = null;
                            }
                        }
                    }

                }
            }
            // The rebuilt class list replaces the history node's content and the history document
            // is saved; the Class document is not changed here.
            xnhistory.InnerXml = strNow.ToString();
            DomDataBase.instance().Save(filename + "His");
        }
        /// <summary>
        /// Copies each person's NO in class classid from the roster into the record's rows, one
        /// UPDATE per person from a format string with {0} for NO and {1} for pid. An unknown class
        /// returns at once, and any exception ends the loop silently with earlier updates kept.
        /// </summary>
        public static void updateCNO(string recordid, string classid)
        {
            XmlNode xnc = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + classid + "']");
            if (xnc == null) return;
            string recordname = recordid.StartsWith("Mh") ? "medicalrecord" : "physicalrecord";
            string recordkey = recordid.StartsWith("Mh") ? "medicalid" : "physicalid";
            string sql = "update " + recordname + " set [NO]='{0}' where " + recordkey + "='" + EscapeSqlLiteral(recordid) + "' and bid='" + EscapeSqlLiteral(classid) + "' and pid='{1}'";
            string logfilename = "";
            try
            {
                foreach (XmlNode xn in xnc.ChildNodes)
                {
                    AccessSQL.ExecuteNonQuery(string.Format(sql, EscapeSqlLiteral(xn.Attributes["NO"].Value), EscapeSqlLiteral(xn.Attributes["ID"].Value)), out logfilename);
                }
            }
            catch (Exception e) { }
        }
        #endregion

        /// <summary>
        /// Finds roster people with an empty or missing JDAY and returns "" if there are none, or
        /// "1" when isexist is "1". Otherwise it returns a script-style array of rows [pid, class
        /// name, name, sex, age, birthday, ''], then Sp.s1, then an HTML tbody with a txtDay+pid
        /// input per person. Two people give "[[...],[...]]" + Sp.s1 + "&lt;tbody&gt;&lt;tr No='0'
        /// ...&gt;...&lt;tr No='1' ...&gt;...&lt;/tbody&gt;".
        /// </summary>
        public static string getClassjDay(string isexist)
        {

            if (DomDataBase.instance().domDB["Class"] == null)
                LoadXmlDom("Class");
            XmlNodeList xnl = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FO[@JDAY='' or not(@JDAY)]");
            // SelectNodes gives an empty list rather than null when nothing matches, so the Count
            // test is what ends the call.
            if (xnl == null || xnl.Count == 0) return "";
            if (isexist == "1")//仅验证是否存在
                return "1";
            StringBuilder strc = new StringBuilder("<tbody>");
            StringBuilder strd = new StringBuilder("[");
            try
            {
                string cid = "divgrid";
                int n = 0;
                foreach (XmlNode xnc in xnl)
                {

                    strd.Append("[");
                    string pid = xnc.Attributes["ID"].Value;
                    string bday = xnc.Attributes["BDAY"].Value;
                    string age = Function.GetAge(bday);
                    // The seventh, empty slot of each row lines up with field 6, which
                    // setClassjDay reads as the join day.
                    strd.Append("'" + pid + "','" + xnc.ParentNode.Attributes["NA"].Value + "','" + xnc.Attributes["NA"].Value + "','" + xnc.Attributes["SEX"].Value + "','" + age + "','" + bday + "',''],");

                    // Rows alternate between sgridline and sgridlinespace by parity of n, and the
                    // label shows n+1, so numbering on screen starts at 1.
                    strc.Append("<tr No='" + n + "' style='height:25px;' did='" + pid + "' cid='" + cid + "' onclick='rowClick(this);' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='" + (n % 2 == 0 ? "sgridline" : "sgridlinespace") + "' >");
                    strc.Append("<td class='sgridnotd'><label class='sgridno'>" + (n + 1).ToString() + "</label></td>");
                    strc.Append("<td class='sgridtd'><label class='sgridlabel'>" + xnc.ParentNode.Attributes["NA"].Value + "</label></td>");
                    strc.Append("<td class='sgridtd'><label class='sgridlabel'>" + xnc.Attributes["NA"].Value + "</label></td>");
                    strc.Append("<td class='sgridtd'><label class='sgridlabel'>" + xnc.Attributes["SEX"].Value + "</label></td>");
                    strc.Append("<td class='sgridtd'><label class='sgridlabel'>" + age + "</label></td>");
                    strc.Append("<td class='sgridtd'><label class='sgridlabel'>" + bday + "</label></td>");
                    strc.Append("<td class='sgridtd'><input id='txtDay" + pid + "' cid='" + cid + "'  style='width: 100px;' type='text' value='' dst='txtDay" + pid + "' maxlength='10' onchange='inputChangeData(this);' onblur='inputChangeData(this);' func='inputChangeData' calendar='calendar'  format='1' onclick='window.calendar.showCalendar();event.cancelBubble =true;return;'  /></td></tr>");
                    n++;
                }
            }
            catch (Exception e) { }
            // If an exception stopped the loop, the rows built so far are still returned; the
            // trailing comma is dropped either way.
            if (strd.ToString().EndsWith(","))
                strd.Remove(strd.Length - 1, 1);
            strd.Append("]");
            strc.Append("</tbody>");
            return strd.ToString() + Sp.s1 + strc.ToString();
        }

        /// <summary>
        /// Takes rows split by Sp.s1 and fields split by Sp.s3, with field 0 the person ID and
        /// field 6 the join day, sets JDAY on each matching FO node, saves the Class document and
        /// returns "1". Any exception, such as from a row with fewer than seven fields, returns "0"
        /// without saving, though nodes set before it stay changed in memory.
        /// </summary>
        public static string setClassjDay(string str)
        {
            string[] tempStr;
            string[] arrStr;
            XmlNode xnc;
            try
            {
                arrStr = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                foreach (string s in arrStr)
                {
                    tempStr = s.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
                    xnc = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + tempStr[0] + "']");
                    // An ID not found in the roster is skipped.
                    if (xnc != null)
                        xnc.Attributes["JDAY"].Value = tempStr[6];
                }
                DomDataBase.instance().Save("Class");
            }
            catch
            {
                return "0";
            }
            return "1";
        }

    }
}

/*
 * Rewrites hierarchical records whose tree position is held as a digit code in column p[5] of
 * table p[4]; each level appends a fixed-width segment, so a node's descendants share its code as
 * a prefix. TreeHandleEntry reads the action from p[2] and passes the parameter array to the
 * insert, copy-paste, cut-paste or delete routine. Each routine builds SQL text from p, adjusted
 * for the dialect reported by CurDatatype, and logs every statement under p[1]. It then runs the
 * statements together through RunSqlTransaction. Renumbering happens inside SQL by adding or
 * subtracting a power of ten at one digit position, so a sibling and its whole subtree shift by
 * one slot.
 */
using System;
using System.Collections;

namespace Alritia.AppFrame
{
    public static class TreeHandle
    {
        /// <summary>
        /// Dispatches on p[2]. An action other than the six listed returns "". The paste routines
        /// tell their four actions apart again by reading p[2] themselves.
        /// </summary>
        public static string TreeHandleEntry(string[] p, Hashtable reqContent)
        {
            string strReturn = "";

            switch (p[2])
            {
                // In each of the four paste cases, p[11] equal to "copy" selects copyPaste and any
                // other value selects cutPaste, so for these actions the array must reach index
                // 11.
                case "treepaste":
                    if (p[11] == "copy")
                        strReturn = copyPaste(p, reqContent);
                    else
                        strReturn = cutPaste(p, reqContent);
                    break;
                case "treeinsertpaste":
                    if (p[11] == "copy")
                        strReturn = copyPaste(p, reqContent);
                    else
                        strReturn = cutPaste(p, reqContent);
                    break;
                case "treeinsertpastebefore":
                    if (p[11] == "copy")
                        strReturn = copyPaste(p, reqContent);
                    else
                        strReturn = cutPaste(p, reqContent);
                    break;
                case "treeinsertpasteafter":
                    if (p[11] == "copy")
                        strReturn = copyPaste(p, reqContent);
                    else
                        strReturn = cutPaste(p, reqContent);
                    break;
                case "delete":
                    strReturn = treeDelete(p, reqContent);
                    break;
                case "updateadd1":
                    strReturn = updateAdd(p, reqContent);
                    break;
            }
            return strReturn;
        }

        /// <summary>
        /// Inserts a node at code p[3]. It first moves p[3] and every later code below the bound
        /// p[8] up one slot at p[3]'s level, then inserts the row, then adjusts the p[13] column of
        /// the later siblings. When p[15] is supplied, it updates an existing row in place instead
        /// and does no renumbering.
        /// </summary>
        static string updateAdd(string[] p, Hashtable reqContent)
        {
            Alritia.WebFramework.AlritiaSQL alritiaSqlHandle = new Alritia.WebFramework.AlritiaSQL("", reqContent["constring"], reqContent["datatype"],reqContent["spath"]); 
            string strReturn = "";
            string curDatatype = alritiaSqlHandle.CurDatatype;
            // Datatypes "2" and "3" drop square brackets from the table name and the field list.
            // This writes into the caller's array, so every later use of p[4] and p[9] sees the
            // stripped text.
            if (curDatatype == "2" || curDatatype == "3")
            {
                p[4] = p[4].Replace("[", "").Replace("]", "");
                p[9] = p[9].Replace("[", "").Replace("]", "");
            }
            string isautoaddfield = System.Configuration.ConfigurationManager.AppSettings["isautoaddfield"];
            // When the isautoaddfield setting is absent it counts as "1", and Rule.addcreator then
            // builds the field and value lists. Any other value uses p[9] and p[10] as given.
            isautoaddfield = isautoaddfield == null ? "1" : isautoaddfield;
            bool isreset = false;
            // datas[0] is the comma-separated field list and datas[1] the matching value list.
            // Both are spliced directly into the insert text.
            string[] datas=(isautoaddfield=="1"?Rule.addcreator(p[4], p[9], p[10],out isreset,alritiaSqlHandle, reqContent):new string[] { p[9], p[10] });
            string strSql1 = "insert into " + p[4] + "(" + datas[0] + ") values(" + datas[1] + ")";
            // Shift formula example: for p[3] = "0102" and a row "010305", 10^6 + 10305 + 10^(6-4)
            // = 1010405, and its text from position 2 for 6 characters is "010405". The leading
            // power of ten preserves leading zeros. The added 10^(len-4) bumps the last digit of
            // p[3]'s level, so descendants move together with their ancestor.
            string strSql2 = " update " + p[4] + " set " + p[5] + "=";
            if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
            {
                // Dialects "2" to "4" pass the column through joinCode with an empty prefix before
                // the arithmetic. Dialect "5" casts to numeric and back to text. The remaining
                // dialect casts the sum to varchar(500).
                strSql2 = strSql2 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")+power(10.0,(length(" + p[5] + ")-" + p[3].Length + "))),2,length(" + p[5] + "))";
            }
            else if (curDatatype == "5")
            {
                strSql2 = strSql2 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)+power(10.0,(length(" + p[5] + ")-" + p[3].Length + ")) as text),2,length(" + p[5] + "))";
            }
            else
            {
                strSql2 = strSql2 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "+power(10.0,(len(" + p[5] + ")-" + p[3].Length + "))) as varchar(500)),2,len(" + p[5] + "))";
            }
            // The range runs from p[3] inclusive to p[8] exclusive, ANDed with the raw condition
            // in p[6] when one is given. With p[8] empty there is no upper bound.
            strSql2 = strSql2 + " where " + p[5] + ">='" + p[3] + "'" + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            // p[15] is read only when the array has more than 15 entries. A non-empty p[15]
            // becomes the where clause of an update that replaces the insert.
            if (p.Length > 15)
            {
                if (!string.IsNullOrEmpty(p[15]))
                {
                    string[] strFields = new string[1] { datas[0] };
                    string[] strValues = new string[1] { datas[1] };
                    // A list without commas stays a one-element array. A comma splits both lists,
                    // which assumes the values split into the same pieces as the fields.
                    if (datas[0].IndexOf(",") >= 0)
                    {
                        strFields = datas[0].Split(',');
                        strValues = datas[1].Split(',');
                    }
                    // f indexes the fields separately from i because Rule.handlesinglequote
                    // receives i by ref and can advance it. That lets one value span several split
                    // pieces while still pairing with a single field.
                    int f = 0;
                    string strsetvalue = "";
                    for (int i = 0; i < strValues.Length; i++)
                    {
                        string value = strValues[i];
                        value = Rule.handlesinglequote(value, strValues, ref i);
                        strsetvalue += strFields[f] + "=" + value + ",";
                        f++;
                    }
                    strsetvalue = strsetvalue.Remove(strsetvalue.Length - 1);
                    // In update mode strSql2 is cleared, so no renumbering runs. RunSqlTransaction
                    // then receives "" in place of "1" and the table name.
                    strSql1 = "update " + p[4] + " set " + strsetvalue + " where " + p[15];
                    strSql2 = "";
                }
            }
            // Statements are logged under p[1], prefixed with the action name, before the
            // transaction runs.
            Alritia.WebFramework.Ehailog.writeLog(p[1],p[2]+":"+ strSql2,"1");
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql1, "1");

            // strSql3 changes the p[13] column of siblings at p[3]'s level whose value is already
            // above 0. It runs after the shift and the insert, so the strict "> p[3]" skips the
            // new row at p[3] and reaches the moved siblings from p[3]+1 onward.
            string strSql3 = "";
            if (p.Length > 13 && !string.IsNullOrEmpty(p[13]))
            {
                strSql3 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "+1 where " + p[5] + ">'" + p[3] + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + p[3].Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                if (p.Length > 15)
                {
                    // With more than 15 entries, a p[14] of "0" or empty cancels the counter
                    // update and "1" turns it into a decrement. Any other value keeps the
                    // increment.
                    if (p[14] == "0" || string.IsNullOrEmpty(p[14]))
                    {
                        strSql3 = "";
                    }
                    if (p[14] == "1")
                    {
                        strSql3 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "-1 where " + p[5] + ">'" + p[3] + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + p[3].Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                    }
                }
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql3, "1");
            }
            // The shift must run before the insert: it frees code p[3], which the existing sibling
            // would otherwise still occupy when the new row arrives.
            strReturn = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql2, strSql1, strSql3 }, strSql2 == "" ? "" : "1", strSql2 == "" ? "" : p[4]);
            // When p[16] exists, every result other than "0" is replaced by it. The replacement
            // still passes through the success/error mapping below.
            if (p.Length > 16 && strReturn != "0")
                strReturn = p[16];
            return strReturn == "" ? "\"success\"" : (strReturn == "0" ? "\"error\"" : strReturn);
        }

        /// <summary>
        /// Copies the subtree rooted at source code p[7] to a position relative to target p[3].
        /// Each copied row receives the new node's code followed by the tail of its old code beyond
        /// p[7]'s length.
        /// </summary>
        static string copyPaste(string[] p, Hashtable reqContent)
        {
            string str_;
            string strReturn = "";
            Alritia.WebFramework.AlritiaSQL alritiaSqlHandle = new Alritia.WebFramework.AlritiaSQL("", reqContent["constring"], reqContent["datatype"],reqContent["spath"]); 
            string curDatatype = alritiaSqlHandle.CurDatatype;
            // This rewrites p[4] and p[9] in the caller's array. getcurcodeafter repeats the
            // stripping, which has no further effect.
            if (curDatatype == "2" || curDatatype == "3")
            {
                p[4] = p[4].Replace("[", "").Replace("]", "");
                p[9] = p[9].Replace("[", "").Replace("]", "");
            }
            string str_code = p[3];
            string curcode = "";
            string nextcode = "";
            // "treepaste" uses p[3] plus one (nextcode) and renumbers nothing.
            // "treeinsertpastebefore" takes p[3] itself as curcode. The other two actions ask
            // getcurcodeafter for the first same-level code after p[3] and fall back to nextcode
            // when it returns "".
            if (p[2] == "treepaste")
            {
                // Prepending "1" keeps leading zeros through the Int64 round trip: "0109" becomes
                // 10109, plus one gives 10110, and dropping the first character gives "0110". An
                // all-nines code such as "99" gives 200 and so "00". Convert.ToInt64 throws on a
                // non-digit code.
                nextcode = (Convert.ToInt64("1" + p[3]) + 1).ToString().Substring(1);
            }
            else if (p[2] == "treeinsertpastebefore")
            {
                curcode = str_code;
            }
            else
            {
                curcode = getcurcodeafter(p, reqContent);          
                nextcode = (Convert.ToInt64("1" + p[3]) + 1).ToString().Substring(1);
            }

            // strSql_ reads the p[10] columns of the row at the new node's code. It is queued
            // after the copy, so it sees the copied row.
            string strSql_ = "select " + p[10] + " from " + p[4] + " where " + p[5] + "='" + (curcode == "" ? nextcode : curcode) + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            // When curcode is set, the new node takes a code already in use, so the siblings from
            // curcode onward are shifted first. The source may lie inside that range, and str_
            // records where it will be when the copy runs.
            if (curcode != "")
            {
                str_ = p[7];
                // When p[8] equals p[12] and the source sorts at or after p[3], the source itself
                // is shifted one slot. For example, "0105" is then looked up as "0106".
                if ((p[8] == p[12] && p[7].CompareTo(p[3]) >= 0))
                {
                    str_ = (Convert.ToInt64("1" + p[7]) + 1).ToString().Substring(1);
                }
                else if (p[7].CompareTo(curcode) >= 0)
                {
                    // Otherwise, a source at or after curcode that lies inside the shifted range
                    // (below p[8], or p[8] empty with p[12] set) is a deeper node whose ancestor
                    // at curcode's level moves. Only that prefix is incremented.
                    if ((!string.IsNullOrEmpty(p[8]) && p[7].CompareTo(p[8]) < 0) || (string.IsNullOrEmpty(p[8]) && !string.IsNullOrEmpty(p[12])))
                    {
                        string str_temp = p[7];
                        // Example: curcode "0102" and p[7] "01030405" give the prefix "0103",
                        // which becomes "0104", so str_ is "01040405".
                        str_temp = (Convert.ToInt64("1" + str_temp.Substring(0, curcode.Length)) + 1).ToString().Substring(1);
                        str_ = str_temp + p[7].Substring(str_temp.Length);
                    }
                }

                //保存记录
                string strSql_0 = "insert into " + p[4] + "(" + p[9] + ") select " + ("," + p[9] + ",").Replace("," + p[5] + ",", "," + joinCode(curDatatype, curcode == "" ? nextcode : curcode, (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" ? "substr(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : (curDatatype == "5" ? "substring(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : "substring(" + p[5] + "," + (p[7].Length + 1) + ",len(regioncode)-")) + (p[7].Length - 1) + ")") + ",").Trim(',') + " from " + p[4] + " where " + p[5] + " like '" + str_ + "%'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                //重置相关代码
                string strSql_1 = " update " + p[4] + " set " + p[5] + "=";
                // This is the same one-slot shift as in updateAdd, applied from curcode up to p[8]
                // at p[3]'s length to open the target slot.
                if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
                {
                    strSql_1 = strSql_1 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")+power(10.0,(length(" + p[5] + ")-" + p[3].Length + "))),2,length(" + p[5] + "))";
                }
                else if (curDatatype == "5")
                {
                    strSql_1 = strSql_1 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)+power(10.0,(length(" + p[5] + ")-" + p[3].Length + ")) as text),2,length(" + p[5] + "))";
                }
                else
                {
                    strSql_1 = strSql_1 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "+power(10.0,(len(" + p[5] + ")-" + p[3].Length + "))) as varchar(500)),2,len(" + p[5] + "))";
                }
                strSql_1 = strSql_1 + " where " + p[5] + ">='" + curcode + "'" + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_1, "1");

                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_0, "1");
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_, "1");

                //统计子节点总数f0
                string strSql_2 = "";
                //在目标节点陈列前，转移节点增加，起始节点减少
                string strSql_3 = "";
                // Counter statements need more than 14 entries and a non-empty p[14]. The first
                // adds one to later same-level siblings whose count is above 0. The second sets
                // the count of the row at curcode to p[14].
                if (p.Length > 14 && !string.IsNullOrEmpty(p[14]))
                {
                    strSql_2 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "+1 where " + p[5] + ">'" + curcode + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + curcode.Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    strSql_3 = " update " + p[4] + " set " + p[13] + "=" + p[14] + " where " + p[5] + "='" + curcode + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_2, "1");
                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_3, "1");
                }

                // The order is: open the slot, copy, read back, then update the counters.
                // strSql_2's strict "> curcode" therefore skips the new node and covers only the
                // shifted siblings, and strSql_3 then sets the new node's own value.
                strReturn = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql_1, strSql_0, strSql_, strSql_2, strSql_3 }, "2", "");
            }
            else
            {
                // Wrapping p[9] in commas and replacing ",p[5]," swaps the code column for an
                // expression that joins the new code onto the part of the old code after p[7]'s
                // length. Example: source "0103", new code "0205" and row "010304" give "020504".
                // The match requires p[5] to appear in p[9] exactly, delimited by commas with no
                // spaces.
                string strSql_0 = "insert into " + p[4] + "(" + p[9] + ") select " + ("," + p[9] + ",").Replace("," + p[5] + ",", "," + joinCode(curDatatype, curcode == "" ? nextcode : curcode, (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" ? "substr(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : (curDatatype == "5" ? "substring(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : "substring(" + p[5] + "," + (p[7].Length + 1) + ",len(regioncode)-")) + (p[7].Length - 1) + ")") + ",").Trim(',') + " from " + p[4] + " where " + p[5] + " like '" + p[7] + "%'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_0, "1");
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_, "1");
                string strSql_3 = "";
                if (p.Length > 14 && !string.IsNullOrEmpty(p[14]))
                {
                    // With no slot opened, only the new node at nextcode gets its count set to
                    // p[14]; no sibling counts change.
                    strSql_3 = " update " + p[4] + " set " + p[13] + "=" + p[14] + " where " + p[5] + "='" + nextcode + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_3, "1");
                }

                strReturn = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql_0, strSql_, strSql_3 }, "1", "");
            }
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + "re:" + strReturn, "1");
            return strReturn == "" ? "\"success\"" : (strReturn == "0" ? "\"error\"" : strReturn);
        }

        //新节点的代码接上复制节点代码的后段：SQL Server 用 +，MySQL 用 concat，其他用 ||
        static string joinCode(string curDatatype, string code, string rest)
        {
            // Called with an empty code by the shift formulas, so the result there is just the
            // column joined onto an empty string literal.
            if (curDatatype == "2") return "concat('" + code + "'," + rest + ")";
            return "'" + code + "'" + (curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "||" : "+") + rest;
        }

        /// <summary>
        /// 获取参考节点后的新代码
        /// </summary>
        static string getcurcodeafter(string[] p, Hashtable reqContent)
        {
            // Returns the first code after p[3] with the same length, below p[8] when given and
            // matching p[6], or "" when no row qualifies.
            string curcode = "";
            Alritia.WebFramework.AlritiaSQL alritiaSqlHandle = new Alritia.WebFramework.AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            string curDatatype = alritiaSqlHandle.CurDatatype;
            if (curDatatype == "2" || curDatatype == "3")
            {
                p[4] = p[4].Replace("[", "").Replace("]", "");
                p[9] = p[9].Replace("[", "").Replace("]", "");
            }
            // Dialects differ only in how they limit to one row: "3" uses rownum, "2" and "4" use
            // limit 0,1, "5" uses limit 1 offset 0, and every other value uses top 1.
            if (curDatatype == "3")
            {
                curcode = "select " + p[5] + " from " + p[4] + " where rownum <=1 and " + p[5] + ">'" + p[3] + "' and length(" + p[5] + ")=" + p[3].Length + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]) + " order by " + p[5];
            }
            else if (curDatatype == "2" || curDatatype == "4")
            {
                curcode = "select " + p[5] + " from " + p[4] + " where " + p[5] + ">'" + p[3] + "' and length(" + p[5] + ")=" + p[3].Length + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]) + " order by " + p[5] + " limit 0,1";
            }
            else if (curDatatype == "5")
            {
                curcode = "select " + p[5] + " from " + p[4] + " where " + p[5] + ">'" + p[3] + "' and length(" + p[5] + ")=" + p[3].Length + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]) + " order by " + p[5] + " limit 1 OFFSET 0";
            }
            else
            {
                curcode = "select top 1 " + p[5] + " from " + p[4] + " where " + p[5] + ">'" + p[3] + "' and len(" + p[5] + ")=" + p[3].Length + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]) + " order by " + p[5];
            }
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + curcode, "1");
            alritiaSqlHandle.Sql = curcode;
            // A null scalar becomes "". The paste routines read "" as "no later sibling" and use
            // nextcode instead.
            object o = alritiaSqlHandle.ExecuteScalar();
            return o != null ? o.ToString() : "";
        }

        /// <summary>
        /// Moves the subtree at p[7] rather than copying it. Rows are renamed in place, the slot
        /// after the source is renumbered, and counts are adjusted on both the source and target
        /// sides.
        /// </summary>
        static string cutPaste(string[] p, Hashtable reqContent)
        {
            string str_;
            Alritia.WebFramework.AlritiaSQL alritiaSqlHandle = new Alritia.WebFramework.AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            string curDatatype = alritiaSqlHandle.CurDatatype;
            if (curDatatype == "2" || curDatatype == "3")
            {
                p[4] = p[4].Replace("[", "").Replace("]", "");
                p[9] = p[9].Replace("[", "").Replace("]", "");
            }
            string str_code = p[3];
            /* 转移节点位置确认*/
            string curcode = "";
            string nextcode = "";
            // The target position is chosen the same way as in copyPaste: nextcode for
            // "treepaste", p[3] for "treeinsertpastebefore", otherwise the next sibling found by
            // getcurcodeafter.
            if (p[2] == "treepaste")
            {
                nextcode = (Convert.ToInt64("1" + p[3]) + 1).ToString().Substring(1);
            }
            else if (p[2] == "treeinsertpastebefore")
            {
                curcode = str_code;
            }
            else
            {
                curcode = getcurcodeafter(p, reqContent);
                nextcode = (Convert.ToInt64("1" + p[3]) + 1).ToString().Substring(1);
            }

            // Reads p[10] at the node's new code. It is queued after the move, so it finds the
            // moved row.
            string strSql_ = "select " + p[10] + " from " + p[4] + " where " + p[5] + "='" + (curcode == "" ? nextcode : curcode) + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);//转移节点上节点的必须字段值
            //end

            //重置转移节点位置下节点相关代码;起始位置之后所有节点的相关
            string strSql_1 = " update " + p[4] + " set " + p[5] + "=";
            // strSql_1 renumbers, at p[7]'s level, the rows from the code after p[7] up to p[12].
            // Case 2 below replaces this statement when the source lies inside the range shifted
            // for the target.
            if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
            {
                strSql_1 = strSql_1 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")+power(10.0,(length(" + p[5] + ")-" + p[7].Length + "))),2,length(" + p[5] + "))";
            }
            else if (curDatatype == "5")
            {
                strSql_1 = strSql_1 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)+power(10.0,(length(" + p[5] + ")-" + p[7].Length + ")) as text),2,length(" + p[5] + "))";
            }
            else
            {
                strSql_1 = strSql_1 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "-power(10.0,(len(" + p[5] + ")-" + p[7].Length + "))) as varchar(500)),2,len(" + p[5] + "))";
            }
            // The lower bound is p[7] plus one. For p[7] = "0103" it is "0104", which leaves out
            // the source and every code under it such as "010305".
            strSql_1 = strSql_1 + " where " + p[5] + ">='" + (Convert.ToInt64("1" + p[7]) + 1).ToString().Substring(1) + "'" + (string.IsNullOrEmpty(p[12]) ? "" : " and " + p[5] + "<'" + p[12] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            //end

            string strReturn_ = "";
            // When curcode is set, the target slot is occupied. strSql_6 opens it, and str_ and
            // str__ follow the source and its bound p[12] through that shift.
            if (curcode != "")
            {
                str_ = p[7];
                string str__ = p[12];
                string strSql_3 = "";
                string strSql_4 = "";
                //起始位置相关记录统计f2、目标节点之前（节点移入目标节点最后子节点后时目标父节点之间）减少统计f3、目标节点移入增加统计f1
                string strSql_5 = "";
                //转移记录
                if (p.Length > 14 && !string.IsNullOrEmpty(p[14]))
                {
                    // These counter statements run first, on the codes before the move, and str_
                    // still equals p[7] here. They add one at curcode's level from curcode below
                    // p[8], subtract one at the source's level from p[7] below p[12], and set the
                    // source row's count to p[14] while it is still at p[7].
                    strSql_3 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "+1 where " + p[5] + ">='" + curcode + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + curcode.Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    strSql_4 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "-1 where " + p[5] + ">='" + str_ + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + str_.Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[12]) ? "" : " and " + p[5] + "<'" + p[12] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                    strSql_5 = " update " + p[4] + " set " + p[13] + "=" + p[14] + " where " + p[5] + "='" + p[7] + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_3, "1");
                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_4, "1");
                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_5, "1");
                }

                //情形1
                if (p[12].CompareTo(p[8]) == 0 && p[7].CompareTo(p[3]) > 0)//有后兄弟节点情形
                {
                    // Case 1: with the same bound and the source after the target, strSql_6 shifts
                    // the source by one slot, so it is looked up at p[7] plus one.
                    str_ = (Convert.ToInt64("1" + p[7]) + 1).ToString().Substring(1);
                }
                else if (p[7].CompareTo(curcode) >= 0)                                            //情形2
                {
                    //取消最后子节点判断
                    if ((!string.IsNullOrEmpty(p[8]) && p[7].CompareTo(p[8]) < 0) || (string.IsNullOrEmpty(p[8]) && !string.IsNullOrEmpty(p[12])))
                    {
                        // Case 2: the source lies deeper inside the shifted range, so both p[7]
                        // and p[12] have their prefix at curcode's length incremented, the same
                        // way copyPaste adjusts str_.
                        string str_temp = p[7], str_temp1 = p[12];
                        //更改起始后的记录
                        str_temp = (Convert.ToInt64("1" + str_temp.Substring(0, curcode.Length)) + 1).ToString().Substring(1);
                        // str__ becomes the shifted bound used in the rebuilt strSql_1.
                        str_temp1 = (Convert.ToInt64("1" + str_temp1.Substring(0, curcode.Length)) + 1).ToString().Substring(1);
                        str__ = str_temp1 + p[12].Substring(str_temp1.Length);
                        str_ = str_temp + p[7].Substring(str_temp.Length);

                        // The rebuilt statement subtracts the power of ten in every dialect.
                        // Example: str_ "01040405" and a row "01040406" give 10^8 + 1040406 - 10^0
                        // = 101040405, which becomes "01040405".
                        strSql_1 = " update " + p[4] + " set " + p[5] + "=";
                        if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
                        {
                            strSql_1 = strSql_1 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")-power(10.0,(length(" + p[5] + ")-" + (str_.Length) + "))),2,length(" + p[5] + "))";
                        }
                        else if (curDatatype == "5")
                        {
                            strSql_1 = strSql_1 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)-power(10.0,(length(" + p[5] + ")-" + (str_.Length) + ")) as text),2,length(" + p[5] + "))";
                        }
                        else
                        {
                            strSql_1 = strSql_1 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "-power(10.0,(len(" + p[5] + ")-" + (str_.Length) + "))) as varchar(500)),2,len(" + p[5] + "))";
                        }
                        // The range starts at the code after the shifted source and stops below
                        // the shifted bound str__.
                        strSql_1 = strSql_1 + " where " + p[5] + ">='" + (Convert.ToInt64("1" + str_) + 1).ToString().Substring(1) + "'" + (string.IsNullOrEmpty(p[12]) ? "" : " and " + p[5] + "<'" + str__ + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                    }
                }
                //重置转移节点及其子节点相关代码
                string strSql_2 = " update " + p[4] + " set " + p[5] + "='" + (curcode == "" ? nextcode : curcode) + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" ? "'+substr(" + p[5] + "," + (p[7].Length + 1) + ",length(" + p[5] + ")-" : (curDatatype == "5" ? "'+substring(" + p[5] + "," + (p[7].Length + 1) + ",length(" + p[5] + ")-" : "'+substring(" + p[5] + "," + (p[7].Length + 1) + ",len(" + p[5] + ")-")) + (p[7].Length - 1) + ") where " + p[5] + " like '" + str_ + "%'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                //重置目标节点下新子节点起始和目的之间的其他相关代码
                string strSql_6 = " update " + p[4] + " set " + p[5] + "=";
                // strSql_6 opens the target slot with the same one-slot increase as updateAdd,
                // from curcode below p[8] at p[3]'s length.
                if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
                {
                    strSql_6 = strSql_6 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")+power(10.0,(length(" + p[5] + ")-" + p[3].Length + "))),2,length(" + p[5] + "))";
                }
                else if (curDatatype == "5")
                {
                    strSql_6 = strSql_6 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)+power(10.0,(length(" + p[5] + ")-" + p[3].Length + ")) as text),2,length(" + p[5] + "))";
                }
                else
                {
                    strSql_6 = strSql_6 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "+power(10.0,(len(" + p[5] + ")-" + p[3].Length + "))) as varchar(500)),2,len(" + p[5] + "))";
                }
                strSql_6 = strSql_6 + " where " + p[5] + ">='" + curcode + "'" + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_6, "1");

                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_2, "1");
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_, "1");
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_1, "1");
                // The order is: counts on the original codes, open the target slot, rename the
                // subtree found at str_ to curcode plus each row's tail, read back, then renumber
                // the source side. Changing this order would make the later statements look for
                // codes that have already moved.
                strReturn_ = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql_3, strSql_4, strSql_5, strSql_6, strSql_2, strSql_, strSql_1 }, "5", "");
            }
            else
            {
                //重置目标节点下其他子节点相关代码
                string strSql_0 = " update " + p[4] + " set " + p[5] + "='" + (curcode == "" ? nextcode : curcode) + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" ? "'+substr(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : (curDatatype == "5" ? "'+substring(" + p[5] + "," + (p[7].Length + 1) + ",length(regioncode)-" : "'+substring(" + p[5] + "," + (p[7].Length + 1) + ",len(regioncode)-")) + (p[7].Length - 1) + ") where " + p[5] + " like '" + p[7] + "%'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                // With no curcode, strSql_0 renames every code starting with p[7] to nextcode plus
                // its tail beyond p[7]'s length, without opening any slot.
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_0, "1");
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_, "1");

                string strSql_3 = "";
                string strSql_2 = "";
                //原始节点的父节点提交减1
                if (p.Length > 14 && !string.IsNullOrEmpty(p[14]))
                {
                    // Subtracts one from same-level siblings from p[7] below p[12]. It runs after
                    // the rename, so the moved rows no longer carry p[7] as a prefix.
                    strSql_3 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "-1 where " + p[5] + ">='" + p[7] + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + p[7].Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[12]) ? "" : " and " + p[5] + "<'" + p[12] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    // The new node's count is p[14], reduced by one when p[12] equals p[8]. In
                    // that case Convert.ToInt64 throws if p[14] is not an integer.
                    strSql_2 = " update " + p[4] + " set " + p[13] + "=" + (p[12].CompareTo(p[8]) == 0 ? Convert.ToInt64(p[14]) - 1 + "" : p[14]) + " where " + p[5] + "='" + nextcode + "'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);

                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_3, "1");
                    Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_2, "1");
                }
                Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql_1, "1");
                // strSql_1 runs last, renumbering the source side after the subtree has left it.
                strReturn_ = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql_0, strSql_, strSql_3, strSql_2, strSql_1 }, "1", "");
            }
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + "re:" + strReturn_, "1");
            return strReturn_ == "" ? "\"success\"" : (strReturn_ == "0" ? "\"error\"" : strReturn_);

        }

        /// <summary>
        /// Deletes node p[3] with its subtree, then moves the later siblings below p[8] down one
        /// slot and lowers their counts.
        /// </summary>
        static string treeDelete(string[] p, Hashtable reqContent)
        {
            Alritia.WebFramework.AlritiaSQL alritiaSqlHandle = new Alritia.WebFramework.AlritiaSQL("", reqContent["constring"], reqContent["datatype"],reqContent["spath"]); 
            string curDatatype = alritiaSqlHandle.CurDatatype;
            if (curDatatype == "2" || curDatatype == "3")
            {
                p[4] = p[4].Replace("[", "").Replace("]", "");
                p[9] = p[9].Replace("[", "").Replace("]", "");
            }

            // The LIKE prefix matches the node and all its descendants; for example, "0102%"
            // covers "0102" and "010203".
            string strSql1 = " delete from " + p[4] + " where " + p[5] + " like '" + p[3] + "%'" + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            //重置相关代码
            string strSql2 = " update " + p[4] + " set " + p[5] + "=";
            // Example: p[3] "0102" and row "010305" give 10^6 + 10305 - 10^2 = 1010205, which
            // becomes "010205", so "0103" and its subtree take over "0102".
            if (curDatatype == "2" || curDatatype == "3" || curDatatype == "4")
            {
                strSql2 = strSql2 + "substr((power(10.0,length(" + p[5] + "))+(" + joinCode(curDatatype, "", p[5]) + ")-power(10.0,(length(" + p[5] + ")-" + p[3].Length + "))),2,length(" + p[5] + "))";
            }
            else if (curDatatype == "5")
            {
                strSql2 = strSql2 + "substring(cast(power(10.0,length(" + p[5] + "))+cast(" + p[5] + " as numeric)-power(10.0,(length(" + p[5] + ")-" + p[3].Length + ")) as text),2,length(" + p[5] + "))";
            }
            else
            {
                strSql2 = strSql2 + "substring(cast((power(10.0,len(" + p[5] + "))+" + p[5] + "-power(10.0,(len(" + p[5] + ")-" + p[3].Length + "))) as varchar(500)),2,len(" + p[5] + "))";
            }
            // The range starts at the code after p[3]. The deleted rows are already gone when this
            // runs, because the delete comes first in the transaction.
            strSql2 = strSql2 + " where " + p[5] + ">='" + (Convert.ToInt64("1" + p[3]) + 1).ToString().Substring(1) + "'" + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            //统计节点数
            string strSql3 = "";
            if (p.Length > 13 && !string.IsNullOrEmpty(p[13]))
            {
                // This runs after the shift, so ">= p[3]" reaches the sibling that moved into
                // p[3]'s slot and every later one whose count is above 0.
                strSql3 = " update " + p[4] + " set " + p[13] + "=" + p[13] + "-1 where " + p[5] + ">='" + p[3] + "' and " + (curDatatype == "2" || curDatatype == "3" || curDatatype == "4" || curDatatype == "5" ? "length(" : "len(") + p[5] + ")=" + p[3].Length + " and " + p[13] + ">0 " + (string.IsNullOrEmpty(p[8]) ? "" : " and " + p[5] + "<'" + p[8] + "'") + (string.IsNullOrEmpty(p[6]) ? "" : " and " + p[6]);
            }

            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql1, "1");
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql2, "1");
            Alritia.WebFramework.Ehailog.writeLog(p[1], p[2] + ":" + strSql3, "1");
            // Runs delete, shift, then counts, with an empty flag and table name. The result is
            // mapped to "success" or "error" the same way as in the other routines.
            string strReturn = alritiaSqlHandle.RunSqlTransaction(new string[] { strSql1, strSql2, strSql3 }, "", "");
            return strReturn == "" ? "\"success\"" : (strReturn == "0" ? "\"error\"" : strReturn);

        }




    }
}

/*
 * Wraps OleDb access to one password-protected Access database in the application's temporary
 * folder, and adds a JRO compaction of that file. Every query method builds a new connection from
 * GetConnection. Failures are reported through the Error out parameter instead of being thrown:
 * Error is "" on success and holds the exception message otherwise. Most methods open and close
 * their own connection. ExecuteReader instead leaves its connection open for the returned reader
 * and records it in arrlist, where closeconn later closes any that are still open.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace Alritia.Sylenex
{
    public static class AccessSQL
    {
        /// <summary>
        /// Holds the connections opened by ExecuteReader until closeconn closes and clears them.
        /// Entries stay here even after their reader has closed the connection.
        /// </summary>
        public static System.Collections.ArrayList arrlist = new System.Collections.ArrayList();
      
        /// <summary> 
        /// 获取
        /// </summary> 
        /// <returns></returns> 
        public static string GetConnection()
        {
             
            // Example: with PathTemp "tmp" the data source is AppPath\tmp\zip2\SylenexData.db. A
            // new Settings instance is created on every call.
            Alritia.Sylenex.Properties.Settings set = new Alritia.Sylenex.Properties.Settings();
            // The Jet 4.0 provider opens SylenexData.db as an Access database despite the .db
            // extension.
            string ss = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppFramework.AppPath + "\\"+set.PathTemp+"\\zip2\\SylenexData.db;" + "Jet OLEDB:Database Password=YOUR_DB_PASSWORD";

            return ss;
 
        }
        
        /// <summary> 
        /// 压缩数据库
        /// </summary> 
        /// <returns></returns> 
        public static void CompactAccessDB()
        {
            // Compaction writes a compacted copy to temp.mdb in the PathTemp folder and then swaps
            // it in for SylenexData.db.
            Alritia.Sylenex.Properties.Settings set = new Alritia.Sylenex.Properties.Settings();
            string destPath = AppFramework.AppPath + "\\" + set.PathTemp + "\\zip2\\SylenexData.db";
            string tmpPath = AppFramework.AppPath + "\\" + set.PathTemp + "\\temp.mdb";
            // If no JRO.JetEngine class is registered, this yields null, CreateInstance throws,
            // and the exception is logged below with the database untouched.
            Type objClassType = Type.GetTypeFromProgID("JRO.JetEngine");
            object objJet = null;
            try
            {
                objJet = Activator.CreateInstance(objClassType);
                // The source is the live connection string. The destination keeps the same
                // password and adds Engine Type=5, which selects the Jet 4.x file format.
                object[] paras = new object[] { AccessSQL.GetConnection(), "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tmpPath + ";"
            + "Jet OLEDB:Database Password=YOUR_DB_PASSWORD;Engine Type=5" };
                // The old temp file is removed first because CompactDatabase will not write over
                // an existing destination. File.Delete does nothing when the file is absent.
                System.IO.File.Delete(tmpPath);
                objClassType.InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, objJet, paras);
                // The original is deleted only after compaction has succeeded, so a failed
                // compaction leaves it in place. A failure between this delete and the move leaves
                // only temp.mdb.
                System.IO.File.Delete(destPath);
                System.IO.File.Move(tmpPath, destPath);

            }
            catch (Exception ex)
            {
                // Entries are appended with no separator between them. If the ekanglog folder does
                // not exist, this call throws, and that exception leaves the method after the
                // finally block runs.
                System.IO.File.AppendAllText(AppFramework.AppPath + "\\ekanglog\\saveerror.log", ex.ToString());
            }
            finally
            {
                if (objJet != null)
                {
                    // Releases the COM reference at once instead of waiting for garbage
                    // collection.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objJet);
                }
                objJet = null;
            }
            
        }
       
        /// <summary> 
        /// 执行单条语句 
        /// </summary>
        /// <param name="Sql"></param> 
        /// <returns></returns> 
        public static int ExecuteNonQuery(string Sql, out string Error)
        {
            // Stays -1 on failure. ExecuteNonQuery also reports -1 for statements other than
            // INSERT, UPDATE and DELETE, so Error, not the count, tells whether the call
            // succeeded.
            int Result = -1;
            Error = "";
            using (OleDbConnection conn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    conn.Open();
                    OleDbCommand Cmd = new OleDbCommand(Sql, conn);
                    Result = Cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    conn.Close();
                }
            }
            return Result;
        }
        /// <summary> 
        ///执行多条语句
        /// </summary> 
        /// <param name="Sql"></param> 
        /// <returns></returns> 
        public static int[] ExecuteNonQuery(string[] Sql, out string Error)
        {
            // Statements run in order on one connection, with no transaction. Example: with three
            // statements where the second fails, Result is {n, 0, 0}, Error holds the second
            // statement's message, and the first statement's changes remain.
            int[] Result = new int[Sql.Length];
            Error = "";
            using (OleDbConnection conn = new OleDbConnection(GetConnection()))
            {
                try
                { 
                    // One command object is reused, and only its text changes for each statement.
                    OleDbCommand Cmd = conn.CreateCommand();
                    conn.Open();
                    for (int i = 0; i < Sql.Length; i++)
                    {
                        Cmd.CommandText = Sql[i];
                        Result[i] = Cmd.ExecuteNonQuery();

                         
                    } 
                }
                catch (Exception ex)
                {
                    Error = ex.Message; 
                }
                finally
                {
                    conn.Close();
                }
            }
            return Result;

        }


        /// <summary> 
        /// 获取DataReader 
        /// </summary> 
        /// <param name="Sql"></param> 
        /// <param name="Error"></param> 
        /// <returns></returns> 
        public static OleDbDataReader ExecuteReader(string Sql, out string Error)
        {
            // Returns null on failure. On success the caller must close the reader, or call
            // closeconn, to release the connection.
            OleDbDataReader Result = null;
            Error = "";
            OleDbConnection conn = null;
            try
            {
                conn = new OleDbConnection(GetConnection());
                conn.Open();
                // The connection is registered before the command runs. A connection whose command
                // fails is closed in the catch but stays listed until closeconn.
                arrlist.Add(conn);

                OleDbCommand Cmd = new OleDbCommand(Sql, conn);
               
                //执行完Datareader会自动关闭数据库连接 
                Result = Cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                if (conn != null)
                {
                    conn.Close();
                }
                
            }
            return Result;
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public static void closeconn()
        {
            // The cast expects only OleDbConnection objects in the list. Connections already
            // closed by their readers are skipped.
            foreach (Object obj in arrlist)
            {
                OleDbConnection temp = (OleDbConnection)obj;
                if (temp.State != ConnectionState.Closed)
                {
                    temp.Close();
                }
            }

            // Any reader still open on a connection closed above can no longer read.
            arrlist.Clear();
        }

        /// <summary> 
        /// 返回结果集中的首行首列 
        /// </summary>
        /// <param name="Sql"></param> 
        /// <param name="Error"></param> 
        /// <returns></returns> 
        public static object ExecuteScalar(string Sql, out string Error)
        {
            // Result is null when the query fails or returns no rows. A database NULL in the first
            // cell comes back as DBNull.Value.
            object Result = null;
            Error = "";
            using (OleDbConnection conn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    conn.Open();
                    OleDbCommand Cmd = new OleDbCommand(Sql, conn);
                    Result = Cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    conn.Close();
                }
            }
            return Result;

        }
        /// <summary> 
        /// 获取Datatable表 
        /// </summary> 
        /// <param name="Sql"></param> 
        /// <param name="Error"></param> 
        /// <returns></returns> 
        public static DataTable GetTable(string Sql, out string Error)
        {
            Error = "";
            // The table starts empty, so on failure the caller gets an empty table rather than
            // null.
            DataTable Dt = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    conn.Open();
                    OleDbCommand Cmd = new OleDbCommand(Sql, conn);
                    OleDbDataAdapter Da = new OleDbDataAdapter();
                    Da.SelectCommand = Cmd;
                    DataSet Ds = new DataSet();
                    Da.Fill(Ds);
                    // A statement that returns no result set leaves Ds with no tables. The index
                    // then throws, and the error is reported through Error.
                    Dt = Ds.Tables[0];
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    conn.Close();
                }
            }
            return Dt;

        }
    }
}

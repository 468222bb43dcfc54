/*
 * Runs SQL through OLE DB against a password-protected Jet database file under the application
 * path. Every call builds a fresh connection from GetConnection. Errors from opening or running a
 * command are caught and reported through the Error out parameter plus a fallback return value.
 * ExecuteReader differs in cleanup: it leaves its connection open for the returned reader and
 * records it in arrlist, so closeconn can close any that are left open.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.OleDb;
using Alritia.AppFrame;

namespace Alritia.Sylenex
{
    public static class AccessSQL
    {
        /// <summary>
        /// Connections opened by ExecuteReader are kept here until closeconn closes and clears
        /// them; being static, the list is shared by all callers.
        /// </summary>
        public static ArrayList arrlist = new ArrayList();

        public static string GetConnection()
        {
            // Points at EkangData.db in Data\temp\zip2 under AppFramework.AppPath, using the Jet
            // 4.0 provider and a database password.
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppFramework.AppPath + "\\Data\\temp\\zip2\\EkangData.db;Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
        }

        public static int ExecuteNonQuery(string Sql, out string Error)
        {
            // -1 is what callers see when opening or running the command fails; Error then holds
            // the message.
            int res = -1;
            Error = "";
            using (OleDbConnection oleConn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    oleConn.Open();
                    OleDbCommand oleCmd = new OleDbCommand(Sql, oleConn);
                    res = (int)oleCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    oleConn.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// 单个连接中执行多条sql语句
        /// </summary>
        /// <param name="Sql"></param>
        /// <param name="Error"></param>
        /// <returns></returns>
        public static int[] ExecuteNonQuery(string[] Sql, out string Error)
        {
            // Entries start at 0; statements run in order on one connection without a transaction,
            // and the first failure stops the loop. With three statements where the second fails,
            // the result is [n, 0, 0] and the first statement's change remains.
            int[] res = new int[Sql.Length];
            Error = "";
            using (OleDbConnection oleConn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    OleDbCommand oleCmd = (OleDbCommand)oleConn.CreateCommand();
                    oleConn.Open();
                    for (int i = 0; i < Sql.Length; i++)
                    {
                        oleCmd.CommandText = Sql[i];
                        res[i] = (int)oleCmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    oleConn.Close();
                }
            }
            return res;
        }

        public static OleDbDataReader ExecuteReader(string Sql, out string Error)
        {
            OleDbDataReader res = null;
            Error = "";
            OleDbConnection oleConn = null;
            try
            {
                oleConn = new OleDbConnection(GetConnection());
                oleConn.Open();
                OleDbCommand oleCmd = new OleDbCommand(Sql, oleConn);
                // CloseConnection makes closing the reader also close this connection, which is
                // why no using block wraps it.
                res = oleCmd.ExecuteReader(CommandBehavior.CloseConnection);
                arrlist.Add(oleConn);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                // If the failure happens before a reader exists, the connection is disposed here,
                // and null is returned with the message in Error.
                if (oleConn != null && res == null)
                {
                    oleConn.Dispose();
                }
            }
            return res;
        }

        public static void closeconn()
        {
            foreach (Object obj in arrlist)
            {
                OleDbConnection o = obj as OleDbConnection;
                // Connections already closed through their reader are skipped; the list is emptied
                // afterwards either way.
                if (o.State != ConnectionState.Closed)
                {
                    o.Close();
                }
            }
            arrlist.Clear();
        }

        public static object ExecuteScalar(string Sql, out string Error)
        {
            object res = null;
            Error = "";
            using (OleDbConnection oleConn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    oleConn.Open();
                    OleDbCommand oleCmd = new OleDbCommand(Sql, oleConn);
                    // Null comes back both for a result with no rows and for a failed command;
                    // only Error tells the two apart.
                    res = oleCmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    oleConn.Close();
                }
            }
            return res;
        }

        public static DataTable GetTable(string Sql, out string Error)
        {
            Error = "";
            DataTable dt = new DataTable();
            using (OleDbConnection oleConn = new OleDbConnection(GetConnection()))
            {
                try
                {
                    oleConn.Open();
                    OleDbCommand oleCmd = new OleDbCommand(Sql, oleConn);
                    OleDbDataAdapter oleDAdp = new OleDbDataAdapter();
                    oleDAdp.SelectCommand = oleCmd;
                    DataSet dsTemp = new DataSet();
                    oleDAdp.Fill(dsTemp);
                    // Only the first filled table is returned; on failure the empty DataTable
                    // created above comes back, distinguishable from an empty result only by
                    // Error.
                    dt = dsTemp.Tables[0];
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                finally
                {
                    oleConn.Close();
                }
            }
            return dt;
        }
    }
}

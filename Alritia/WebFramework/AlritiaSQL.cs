/*
 * Runs SQL against several database back ends, chosen per instance by a string type code
 * (curdatatype) and by a connection setting name or raw connection string (DataProvider). The
 * constructors get these two values in one of three ways: from the current request's "datatype"
 * and "constring" fields, from explicit arguments, or from the appSettings defaults. GetConnection
 * then turns them into the final connection string, expanding file paths, placeholders and a
 * stored password. gConection, gCommand and gDataAdapter build provider-specific objects from the
 * type code and the current Sql text; every public execute method uses them and opens and closes
 * its own connection. The transaction helpers keep a connection, command and transaction in fields
 * across calls, so InitTransaction must run before TransExecuteScalar and CommitTransaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Windows.Forms;
using System.Web;
using Alritia.AppFrame;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Text;
using System.Data.Common;
using System.Data.OracleClient;
using MySql.Data.MySqlClient;
using System.Data.SQLite;
using System.Collections.Specialized;
using Npgsql;

namespace Alritia.WebFramework
{
    /// <summary>
    /// AlritiaSQL 
    /// </summary>
    public class AlritiaSQL
    {
        /// <summary>
        /// AppPath 应用的路径
        /// </summary>
        private static string AppPath;
        /// <summary>
        /// dataPath 数据文件的路径
        /// </summary>
        private static string dataPath;

        /// <summary>
        /// datatype是数据库类型的配置
        /// </summary>
        public static string datatype;
        /// <summary>
        /// URL-decoded path from the four-argument constructor. GetConnection puts it in place of a
        /// [name] token when the request has no usable "spath" field, or when there is no request
        /// at all.
        /// </summary>
        public string strspath = "";//当前调取了哪个web.config

        /// <summary>
        /// The field initializer runs before every constructor body. So the appSettings "datatype"
        /// value is the fallback that getRequestDataType returns when the request has no value. It
        /// is also the value the explicit-argument constructors keep when they are given an empty
        /// type.
        /// </summary>
        public string curdatatype = ConfigurationManager.AppSettings["datatype"];//当前操作的数据类型

        /// <summary>
        /// Takes the type and the connection from the current request, falling back to the
        /// configured defaults.
        /// </summary>
        public AlritiaSQL()
        {
            m_Error = "";
            // The type must be resolved first: getRequestDataProvider may run a lookup query, and
            // gConection picks that query's back end from curdatatype.
            curdatatype = getRequestDataType();
            // Besides returning the provider, the lookup can overwrite curdatatype with the type
            // stored next to the connection.
            DataProvider = getRequestDataProvider();
        }

        public AlritiaSQL(string strSQL)
        {
            // Unlike the parameterless constructor, this one sets Sql first and then reads the
            // request exactly the same way.
            m_strSQL = strSQL;
            m_Error = "";
            curdatatype = getRequestDataType();
            DataProvider = getRequestDataProvider();
        }

        /// <summary>
        /// Does not consult the request. An empty string keeps the default: the "DataProvider"
        /// setting name or the configured type.
        /// </summary>
        public AlritiaSQL(string strSQL, string strdataProvider, string strdatatype)
        {
            m_strSQL = strSQL;
            m_Error = "";
            if (strdataProvider != "")
            {
                DataProvider = strdataProvider;
            }
            if (strdatatype != "")
            {
                curdatatype = strdatatype;
            }
        }

        /// <summary>
        /// Values arrive as objects. Null, or an empty ToString result, keeps the default. spath is
        /// URL-decoded, so "C%3A%5Cdb" becomes "C:\db".
        /// </summary>
        public AlritiaSQL(string strSQL, object strdataProvider, object strdatatype, object spath)
        {
            m_strSQL = strSQL;
            m_Error = "";
            if (strdataProvider != null && strdataProvider.ToString() != "")
            {
                DataProvider = strdataProvider.ToString();
            }
            if (strdatatype != null && strdatatype.ToString() != "")
            {
                curdatatype = strdatatype.ToString();
            }
            if (spath != null && spath.ToString() != "")
            {
                strspath = HttpUtility.UrlDecode(spath.ToString());
            }
        }

        #region Sql 执行的sql语句
        /// <summary>
        /// Sql
        /// </summary>
        private string m_strSQL;//string类型的成员变量

        /// <summary>
        /// Sql
        /// </summary>
        public string Sql
        {
            get { return m_strSQL; }
            set { m_strSQL = value; }
        }
        #endregion

        #region Error 执行的错误语句
        private string m_Error = "";//string类型的成员变量
        /// <summary>
        /// Error
        /// </summary>
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }
        #endregion

        #region DataProvider变量
        /// <summary>
        /// Defaults to the name of a connectionStrings entry. GetConnection treats any value that
        /// is not such a name as the literal connection string.
        /// </summary>
        private string dataProvider = "DataProvider";//数据连接源变量
        /// <summary>
        /// DataProvider 数据连接源
        /// </summary>
        public string DataProvider
        {
            get { return dataProvider; }
            set { dataProvider = value; }
        }
        #endregion

        #region CurDatatype变量
        /// <summary>
        /// CurDatatype 当前使用的链接类型
        /// </summary>
        public string CurDatatype
        {
            get { return curdatatype; }
            set { curdatatype = value; }
        }
        #endregion

        #region DataFile 变量
        /// <summary>
        /// Set only by the type "4" branch of GetConnection, to the Data Source path with
        /// |DataDirectory| expanded.
        /// </summary>
        private string datafile;
        /// <summary>
        /// DataFile 当前使用的数据文件 
        /// </summary>
        public string DataFile
        {
            get { return datafile; }
            set { datafile = value; }
        }
        #endregion

        /// <summary>
        /// 得到请求中的数据类型get请求用
        /// </summary>
        /// <returns></returns>
        private string getRequestDataType()
        {
            HttpContext httpcontex = HttpContext.Current;
            // Outside a web request, such as in a desktop host, the type already in the field is
            // kept.
            if (httpcontex == null)
            {
                 return curdatatype;
            }
            // GET requests are read from the query string and every other method from the posted
            // form.
            NameValueCollection formlist = httpcontex.Request.HttpMethod == "GET" ? httpcontex.Request.QueryString : httpcontex.Request.Form;
            // An empty collection, a missing key or a blank value all keep the current type. A
            // value that passes is returned without trimming.
            if (formlist.ToString() == string.Empty || formlist["datatype"] == null || formlist["datatype"].Trim()==string.Empty)
            {
                return curdatatype;
            }
            else
            {
                return formlist["datatype"];
            }
        }

        /// <summary>
        /// 得到请求中的数据链接配置get请求用
        /// </summary>
        /// <returns></returns>
        private string getRequestDataProvider()
        {
            HttpContext httpcontex = HttpContext.Current;
            if (httpcontex == null)
            {
                return dataProvider;
            }
            // "constring" has three outcomes: a connectionStrings name is returned as is; a
            // numeric id is looked up in the database; anything else keeps the current provider.
            NameValueCollection formlist = httpcontex.Request.HttpMethod == "GET" ? httpcontex.Request.QueryString : httpcontex.Request.Form;
            if (formlist.ToString() == string.Empty || formlist["constring"] == null || formlist["constring"].Trim() == string.Empty)
            {
                return dataProvider;
            }
            string constring = formlist["constring"];
            if (ConfigurationManager.ConnectionStrings[constring] == null)
            {
                //如果没有.则需要去数据库中得到
                long connectid;
                // A value that is neither a configured name nor a long integer keeps the current
                // provider unchanged.
                if (!long.TryParse(constring, out connectid))
                {
                    return this.DataProvider;
                }
                // ExecuteReader runs whatever is in Sql, so the caller's statement is saved here
                // and put back after the lookup.
                string sql = this.Sql;
                // The lookup runs against the provider and type current at this moment, normally
                // the configured defaults. Example: constring=12 reads row id 12 and makes its
                // strconnection the raw connection string.
                this.Sql = "select strconnection,datatype from ehaipf_connect where id=" + connectid;
                IDataReader dr = this.ExecuteReader();
                // When the query fails or finds no row, DataProvider and curdatatype stay as they
                // were and the current provider is returned.
                if (dr != null && dr.Read())
                {
                    this.DataProvider = dr["strconnection"].ToString();
                    this.curdatatype = dr["datatype"].ToString();
                    dr.Close();
                }
                this.Sql = sql;
                // Clears any error from the lookup so that it is not reported as the failure of
                // the caller's later statement.
                this.Error = "";
                return this.DataProvider;
            }
            else
            {
                return constring;
            }
        }

        #region 得到数据库连接
        /// <summary>
        /// GetConnection 得到数据库连接
        /// </summary>
        /// <returns>数据库连接字符串</returns>
        public string GetConnection()
        {
            // sqlhash is an optional Base64 text of a password. It applies only when DataProvider
            // names a connectionStrings entry; a raw connection string clears it at the next step.
            string sqlhash = ConfigurationManager.AppSettings["sqlhash"] == null ? "" : ConfigurationManager.AppSettings["sqlhash"];
            string connectionStr = "";
            if (ConfigurationManager.ConnectionStrings[DataProvider] == null)
            {
                sqlhash = "";
                connectionStr = DataProvider;
            }
            else
            {
                connectionStr = ConfigurationManager.ConnectionStrings[DataProvider].ToString();
            }
            //================如果数据库是Aceess
            if (curdatatype != "3" && connectionStr.ToLower().IndexOf("sqloledb") < 0 && connectionStr.ToLower().IndexOf("data source") >= 0)
            {
                if (curdatatype == "0")
                {
                    //密码部分由于自带了;关键字
                    string pw = sqlhash != "" ? "Jet OLEDB:Database Password=" + System.Text.UTF8Encoding.UTF8.GetString(Convert.FromBase64String(sqlhash)) : "";
                    // Each "data\" (in any case) is replaced by the configured datapath. For
                    // example, "Data Source=data\a.mdb" with datapath "D:\store\" becomes "Data
                    // Source=D:\store\a.mdb".
                    if (dataPath != null && dataPath != "")
                    {
                        connectionStr = Regex.Replace(connectionStr, @"data\\", dataPath, RegexOptions.IgnoreCase);
                    }
                    //存在物理路径
                    Match mc = Regex.Match(connectionStr, @"Data Source=[\w\\\/\.]*(;)*", RegexOptions.IgnoreCase);
                    if (mc.Success)
                    {
                        // Relative values get the application path in front. For example, "Data
                        // Source=db\a.mdb;" with AppPath "C:\site\" gives "C:\site\db\a.mdb".
                        string ds = AppPath + Regex.Replace(mc.ToString(), @"(Data Source=|;)", "", RegexOptions.IgnoreCase);
                        connectionStr = Regex.Replace(connectionStr, @"Data Source=[\w\\\/\.]*(;)*", "Data Source=" + ds + ";" + pw, RegexOptions.IgnoreCase);
                        // The resolved file path is also stored in the static
                        // AccessSQL.dbfilename.
                        AccessSQL.dbfilename = ds; //访问密码库中
                    }
                    else
                    {
                        // Reached when "Data Source" is not directly followed by "=". The plain
                        // Replace is case-sensitive and the password goes at the end.
                        connectionStr = connectionStr.Replace("Data Source=", "Data Source=" + AppPath) + pw;
                    }
                    return connectionStr;
                }
                //sqlite
                else if (curdatatype == "4")
                {
                    //将{}的变量转换成app配置键对应值
                    string newconstr = connectionStr;
                    // Each {key} token is replaced by the appSettings value of that key, or by
                    // AppPath when the setting is missing or empty. For example, "{root}app.db"
                    // with no root setting becomes "C:\site\app.db".
                    MatchCollection mclist = Regex.Matches(newconstr, @"\{\w+\}");
                    foreach (Match mc in mclist)
                    {
                        string keyname = mc.Value.TrimStart('{').TrimEnd('}');
                        string apppathkey = ConfigurationManager.AppSettings[keyname];
                        if (string.IsNullOrEmpty(apppathkey))
                        {
                            newconstr = newconstr.Replace(mc.Value, AppPath);
                        }
                        else
                        {
                            newconstr = newconstr.Replace(mc.Value, apppathkey);
                        }
                    }

                    //存在物理路径
                    Match mc2 = Regex.Match(newconstr, @"\[\w+\]", RegexOptions.IgnoreCase);
                    if (mc2.Success)
                    {
                        //判断是否不是web请求
                        if (System.Web.HttpContext.Current != null)
                        {
                            NameValueCollection formlist = System.Web.HttpContext.Current.Request.HttpMethod == "GET" ? System.Web.HttpContext.Current.Request.QueryString : System.Web.HttpContext.Current.Request.Form;

                            // The request's "spath" wins over the constructor path. A value
                            // containing ';' is skipped because it would end this key's value and
                            // begin another key.
                            if (IsConnectionPathValue(formlist["spath"]))
                            {
                                newconstr = newconstr.Replace(mc2.Value, formlist["spath"]);
                            }
                            else if (IsConnectionPathValue(this.strspath))
                            {
                                newconstr = newconstr.Replace(mc2.Value, this.strspath);
                            }

                        }
                        else if (IsConnectionPathValue(this.strspath))
                        {
                            newconstr = newconstr.Replace(mc2.Value, this.strspath);
                        }

                    }

                    //开始替换{}里的处理
                    newconstr = GetStringBySessionParams(newconstr);
                    //结束替换{}里的处理

                    Match mc3 = Regex.Match(newconstr, @"Data Source=[\w\\\/\.|:]*(;)*", RegexOptions.IgnoreCase);
                    if (mc3.Success)
                    {
                        string ds = Regex.Replace(mc3.ToString(), @"(Data Source=|;)", "", RegexOptions.IgnoreCase);

                        //|DataDirectory| 是 SQLite 连接串里的程序目录
                        ds = ds.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory);
                        AccessSQL.dbfilename = ds; //访问密码库中
                        DataFile = ds;
                    }

                    return newconstr;
                }

            }
            //==============================
            if (sqlhash != "")
            {
                // The password is decoded from Base64 as UTF-8. Every Password= or pwd= key and
                // its word-character value becomes "Password=<decoded>;". A string with neither
                // key gets no password.
                sqlhash = System.Text.UTF8Encoding.UTF8.GetString(Convert.FromBase64String(sqlhash));
                connectionStr = Regex.Replace(connectionStr, @"(Password|pwd)=\w*(;)*", "Password=" + sqlhash + ";", RegexOptions.IgnoreCase);
            }
            //存在物理路径
            Match mc4 = Regex.Match(connectionStr, @"\[\w+\]", RegexOptions.IgnoreCase);
            if (mc4.Success)
            {
                //判断是否不是web请求
                if (System.Web.HttpContext.Current != null)
                {
                    NameValueCollection formlist = System.Web.HttpContext.Current.Request.HttpMethod == "GET" ? System.Web.HttpContext.Current.Request.QueryString : System.Web.HttpContext.Current.Request.Form;

                    if (IsConnectionPathValue(formlist["spath"]))
                    {
                        connectionStr = connectionStr.Replace(mc4.Value, formlist["spath"]);
                    }
                    else if (IsConnectionPathValue(this.strspath))
                    {
                        connectionStr = connectionStr.Replace(mc4.Value, this.strspath);
                    }

                }
                else if (IsConnectionPathValue(this.strspath))
                {
                    connectionStr = connectionStr.Replace(mc4.Value, this.strspath);
                }
            }
            return connectionStr;
        }
        #endregion

        /// <summary>
        /// HidePassword 隐藏连接字符串中的密码
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <returns>不含密码的连接字符串</returns>
        private static string HidePassword(string connectionString)
        {
            // Used for every logged connection string. Each value is masked up to the next ';' and
            // $1 keeps the key's original spelling; for example, "uid=a;pwd=x;" becomes
            // "uid=a;pwd=***;".
            if (string.IsNullOrEmpty(connectionString)) return connectionString;
            return Regex.Replace(connectionString, @"(Password|pwd)=[^;]*", "$1=***", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// IsConnectionPathValue 判断路径值能否放入连接字符串的一个值中(不含;分隔符)
        /// </summary>
        /// <param name="value">路径值</param>
        /// <returns>是否可用</returns>
        private static bool IsConnectionPathValue(string value)
        {
            // Null and empty values are rejected, as is any value containing the connection-string
            // separator.
            return !string.IsNullOrEmpty(value) && value.IndexOf(';') < 0;
        }

        private static string HidePasswordUnused(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) return connectionString;
            return Regex.Replace(connectionString, @"(Password|pwd)=[^;]*", "$1=***", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// GetStringBySessionParams 利用Session取得字符串
        /// </summary>
        /// <param name="ps">要数据源</param>
        /// <returns>取得的字符串</returns>
        private string GetStringBySessionParams(string ps)
        {
            // A token is an identifier in braces that starts with a letter or underscore, such as
            // "{user_db}". "{1x}" does not match.
            Regex r = new Regex(@"\{([_a-zA-Z]+[_a-zA-Z0-9]*)\}");//设定匹配模式
            // Skips building the evaluator when there is nothing to replace.
            if (!r.IsMatch(ps)) return ps;
            //进行匹配替换
            return r.Replace(ps, new MatchEvaluator(replaceBySession));//调用方式

        }

        /// <summary>
        /// replaceBySession 由Session替换字符
        /// </summary>
        /// <param name="m">匹配到的字符</param>
        /// <returns></returns>
        private string replaceBySession(Match m)
        {
            // A token whose session key is missing is written back unchanged. Outside a web
            // request, every token becomes empty instead.
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Session[m.Groups[1].Value] == null)
                    return "{" + m.Groups[1].Value + "}";
                else
                    return HttpContext.Current.Session[m.Groups[1].Value].ToString();
            }
            else
            {
                return "";
            }
        }
        #region 执行多条sql的方法

        #region 这个是方法不涉及全局的变量

        /// <summary>
        /// RunSqlTransaction 执行sql的事务
        /// </summary>
        /// <param name="arrsql">具体需要执行的sql</param>
        /// <param name="strautopos">自动增加id的sql索引</param>
        /// <param name="tablename">自动增加的数据库表名</param>
        /// <returns>返回的对应自动增加id字符串没有为空''</returns>
        public string RunSqlTransaction(string[] arrsql, string strautopos, string tablename)
        {
            // Runs every non-empty statement on one connection and one transaction. It returns the
            // collected ids joined by commas in statement order, "" when no id was requested, or
            // "0" after a rollback.
            DbConnection cn = gConection();
            cn.Open();
            DbCommand cmd = cn.CreateCommand();
            DbTransaction tran = cn.BeginTransaction();
            cmd.Connection = cn;
            cmd.Transaction = tran;
            string strreturn = "";
            int i = 0;
            try
            {
                for (; i < arrsql.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrsql[i]))
                    {
                        cmd.CommandText = arrsql[i];
                        //==============是否需要返回自增加的值来判断是insert语句
                        if ((("," + strautopos + ",").IndexOf("," + i + ",")) >= 0)
                        {
                            //前面是分割
                            if (strreturn != "")
                            {
                                strreturn += ",";
                            }
                            //如果有表名时候使用类似TransExecuteScalar对应的方法来处理
                            if (tablename != "")
                            {
                                // Type "1" appends an identity query, so one ExecuteScalar both
                                // inserts and returns the id.
                                if (curdatatype == "1")//sql server
                                {
                                    cmd.CommandText = arrsql[i] + ";select @@IDENTITY AS LastOrderId;"; //mdb支持
                                }
                                else if (curdatatype == "3")//oracle：一条命令只执行一条语句
                                {
                                    // Type "3" runs the insert on its own and then reads
                                    // S_<tablename>.currval, so tablename must be the name used
                                    // for the sequence.
                                    cmd.ExecuteNonQuery();
                                    cmd.CommandText = "select S_" + tablename + ".currval from dual";
                                }
                                else if (curdatatype == "4")//SQLite
                                {
                                    cmd.CommandText = arrsql[i] + ";select last_insert_rowid() AS LastOrderId;";
                                }
                                else if (curdatatype == "5")//PostgreSQL
                                {
                                    cmd.CommandText = arrsql[i] + ";select lastval();";
                                }

                                // Types "0" and "2" run the insert and then a separate @@IDENTITY
                                // query on the same connection and transaction.
                                if (curdatatype == "0" || curdatatype == "2")
                                {
                                    cmd.ExecuteNonQuery();
                                    cmd.CommandText = "select @@IDENTITY AS LastOrderId;";
                                    strreturn += cmd.ExecuteScalar().ToString();
                                }
                                else
                                {
                                    strreturn += cmd.ExecuteScalar().ToString();
                                }


                            }
                            else
                            {
                                // With no table name, the statement's own first column of the
                                // first row is taken. A null result throws in ToString and rolls
                                // back the whole batch.
                                strreturn += cmd.ExecuteScalar().ToString();
                            }
                        }
                        else
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                tran.Commit();

            }
            catch (Exception ex)
            {
                try
                {
                    // Only a SqlException from Rollback is caught and logged here. The original
                    // error is then stored and logged with the failing index i and the command
                    // text.
                    tran.Rollback();
                }
                catch (SqlException exSQL)
                {
                    Ehailog.writeLog(HidePassword(cn.ConnectionString), exSQL.ToString(), "Exception");
                }
                m_Error = ex.ToString();
                Ehailog.writeLog(HidePassword(cn.ConnectionString), "sql:" + i + cmd.CommandText + " e:" + ex.ToString(), "Exception");
                return "0";
            }
            finally
            {
                // Runs on both commit and rollback, including after the early "0" return.
                cn.Close();
            }

            return strreturn;
        }

        #endregion

        #region 这些方法是针对同一次事务内的方法组
        /// <summary>
        /// tran.Connection database的连接
        /// </summary>
        private DbConnection tranConnection = null;
        /// <summary>
        /// tran.Connection database的连接
        /// </summary>
        public System.Data.Common.DbConnection TranConnection
        {
            get { return tranConnection; }
            set { tranConnection = value; }
        }
        /// <summary>
        /// tran.comd 执行操作的command对象
        /// </summary>
        private DbCommand tranCommand = null;
        /// <summary>
        /// tran.comd 执行操作的command对象
        /// </summary>
        public DbCommand TranCommand
        {
            get { return tranCommand; }
            set { tranCommand = value; }
        }
        /// <summary>
        /// tran 事务处理对象
        /// </summary>
        private DbTransaction tranTrans = null;

        /// <summary>
        /// tran 事务处理对象
        /// </summary>
        public DbTransaction TranTrans
        {
            get { return tranTrans; }
            set { tranTrans = value; }
        }
        /// <summary>
        /// InitTransaction 初始化事务处理方法
        /// </summary>
        public void InitTransaction()
        {
            // Opens a connection with the current DataProvider and type. It stays open across
            // TransExecuteScalar calls until CommitTransaction closes it.
            TranConnection = gConection();
            TranConnection.Open();
            TranCommand = TranConnection.CreateCommand();
            TranTrans = TranConnection.BeginTransaction();
            TranCommand.Connection = TranConnection;
            TranCommand.Transaction = TranTrans;
        }
        /// <summary>
        /// TransExecuteScalar
        /// </summary>
        /// <param name="tablename">表名 如果是Oracle传入建表序列用</param>
        /// <param name="sql">sql 执行返回新增加记录的id</param>
        /// <returns></returns>
        public string TransExecuteScalar(string tablename, string sql)
        {
            // Same per-type id handling as RunSqlTransaction, but exceptions are not caught here.
            // The connection stays open until CommitTransaction's finally block closes it.
            if (curdatatype == "1")//sql server
            {
                TranCommand.CommandText = sql + ";select @@IDENTITY AS LastOrderId;"; //mdb支持
            }
            else if (curdatatype == "3")//oracle：一条命令只执行一条语句
            {
                TranCommand.CommandText = sql;
                TranCommand.ExecuteNonQuery();
                TranCommand.CommandText = "select S_" + tablename + ".currval from dual";
            }
            else if (curdatatype == "4")//SQLite
            {
                TranCommand.CommandText = sql + ";select last_insert_rowid() AS LastOrderId;";
            }
            else if (curdatatype == "5")//PostgreSQL
            {
                TranCommand.CommandText = sql + ";select lastval();";
            }

            // The insert runs first and @@IDENTITY is read with a second command, because
            // ExecuteScalar on the insert itself does not give the id here.
            if (curdatatype == "0" || curdatatype == "2")//mysql方法对ExecuteScalar()不能返回新增加的记录id
            {
                TranCommand.CommandText = sql;
                TranCommand.ExecuteNonQuery();
                TranCommand.CommandText = "select @@IDENTITY AS LastOrderId;";
                return TranCommand.ExecuteScalar().ToString();
            }
            else
            {
                return TranCommand.ExecuteScalar().ToString();
            }

        }
        /// <summary>
        /// CommitTransaction
        /// </summary>
        /// <returns></returns>
        public string CommitTransaction()
        {
            // Returns "1" on success, or the exception text after trying a rollback.
            try
            {
                TranTrans.Commit();
                return "1";
            }
            catch (Exception ex)
            {
                try
                {
                    TranTrans.Rollback();
                }
                catch (SqlException exSQL)
                {
                    Ehailog.writeLog(HidePassword(TranConnection.ConnectionString), exSQL.ToString(), "Exception");
                }
                Ehailog.writeLog(HidePassword(TranConnection.ConnectionString), "sql:" + TranCommand.CommandText + " e:" + ex.ToString(), "Exception");
                return ex.ToString();
            }
            finally
            {
                // Closes the shared connection in every case. A new InitTransaction is needed
                // before any further transactional call.
                TranConnection.Close();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// ExecuteNonQuery 运行没有返回值的语句 使用Sql
        /// </summary>
        /// <returns>影响的函数</returns>
        public int ExecuteNonQuery()
        {
            // -1 means the statement failed. Error then holds the message, and the log holds Sql
            // plus the masked connection string, which is resolved again.
            int result = -1;
            DbConnection connection = this.gConection();
            try
            {
                connection.Open();

                DbCommand cmd = this.gCommand(connection);
                result = cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Ehailog.writeLog(this.Sql + HidePassword(GetConnection()), ex.ToString(), "Exception");
                this.Error = ex.Message;
            }
            finally
            {
                connection.Close();
            }
            return result;
        }

        /// <summary>
        /// ExecuteNonQuery 运行没有返回值的语句使用传入的sql
        /// </summary>
        /// <returns>影响的函数</returns>
        public int[] ExecuteNonQuery(string[] arrSql)
        {
            // All statements share one connection but no transaction. A failure stops the loop:
            // earlier statements stay applied and later entries keep 0.
            int[] result = new int[arrSql.Length];
            using (DbConnection connection = this.gConection())
            {
                try
                {
                    DbCommand cmd = connection.CreateCommand();
                    connection.Open();
                    for (int i = 0; i < arrSql.Length; i++)
                    {
                        cmd.CommandText = arrSql[i];
                        result[i] = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    this.Error = ex.Message;
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }


        /// <summary>
        /// ExecuteReader 运行并返回阅读器
        /// </summary>
        /// <returns>IDataReader 阅读器</returns>
        public IDataReader ExecuteReader()
        {
            // On success the reader owns the open connection; because of CloseConnection, closing
            // the reader closes it. The caller must close the reader, and null means failure.
            IDataReader result = null;
            DbConnection connection = null;
            try
            {
                connection = this.gConection();
                connection.Open();
                DbCommand cmd = this.gCommand(connection);
                result = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return result;
            }
            catch (Exception ex)
            {
                this.Error = ex.Message;
                Ehailog.writeLog(ex.ToString(), this.Sql, "Exception");
                if (connection != null)
                {
                    connection.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// ExecuteScalar 运行语句
        /// </summary>
        /// <returns>执行列操作sql语句返回<see cref="object"/> </returns>
        public object ExecuteScalar()
        {
            // Null means either a failure, with Error set, or a query that returned no rows.
            object result = null;
            using (DbConnection connection = this.gConection())
            {
                try
                {
                    connection.Open();
                    DbCommand cmd = this.gCommand(connection);
                    result = cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    this.Error = ex.Message;
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }


        /// <summary>
        /// ExecuteInsertScalar
        /// </summary>
        /// <param name="tablename">当前的数据库表名用于oracle中传入序列必须是建表时候的名称</param>
        /// <returns></returns>
        public int ExecuteInsertScalar(string tablename)
        {
            // Rewrites this.Sql permanently before gCommand reads it. For example, type "4" turns
            // "insert …;" into "insert …;select last_insert_rowid() AS LastOrderId;".
            int result = 0;
            using (DbConnection connection = this.gConection())
            {
                try
                {
                    connection.Open();
                    //===============
                    if (curdatatype == "1")
                    {
                        this.Sql = this.Sql.Trim(';') + ";select @@IDENTITY AS LastOrderId;";
                    }
                    else if (curdatatype == "3")
                    {
                        // Type "3" only strips semicolons, because its id is read by a second
                        // command below.
                        this.Sql = this.Sql.Trim(';');
                    }
                    else if (curdatatype == "4")
                    {
                        this.Sql = this.Sql.Trim(';') + ";select last_insert_rowid() AS LastOrderId;";
                    }
                    else if (curdatatype == "5")
                    {
                        this.Sql = this.Sql.Trim(';') + ";select lastval();";
                    }
                    //==================
                    DbCommand cmd = this.gCommand(connection);
                    // Types "0" and "2" use @@IDENTITY and type "3" uses S_<tablename>.currval,
                    // each as a second command after the insert on the same connection.
                    if (curdatatype == "0" || curdatatype == "2" || curdatatype == "3")
                    {
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = curdatatype == "3" ? "select S_" + tablename + ".currval from dual" : "select @@IDENTITY AS LastOrderId;";

                        result = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    else
                    {
                        result = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    // The method returns 0 on failure; Error and the log show why.
                    this.Error = ex.Message;
                    Ehailog.writeLog(this.Sql + HidePassword(GetConnection()), ex.ToString(), "Exception");
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// getDataSet 得到列
        /// </summary>
        /// <returns></returns>
        public DataSet getDataSet()
        {
            // A failure leaves an empty DataSet and sets Error.
            DataSet ds = new DataSet();
            using (DbConnection connection = this.gConection())
            {
                try
                {
                    connection.Open();
                    DbDataAdapter dbAdap = this.gDataAdapter(connection);
                    dbAdap.Fill(ds);
                }
                catch (Exception ex)
                {
                    this.Error = ex.Message;
                }
                finally
                {
                    connection.Close();
                }
            }
            return ds;
        }


        /// <summary>
        /// 取单表数据类型sql语法
        /// </summary>
        /// <param name="strtable">表名</param>
        /// <returns>类型</returns>
        public Hashtable getFieldType(string strtable)
        {

            DbConnection conn = gConection();
            DataTable _DataTable = null;
            IDataReader _dr = null;
            try
            {
                // Overwrites Sql with a query whose "where 1=2" yields no rows but still gives the
                // column schema. KeyInfo adds key and auto-increment details.
                Sql = "select * from " + strtable + " where 1=2";
                DbCommand cd = gCommand(conn);
                conn.Open();
                _dr = cd.ExecuteReader(CommandBehavior.KeyInfo);
                _DataTable = _dr.GetSchemaTable();
                _dr.Close();
            }
            catch
            {
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) { conn.Close(); }
                conn.Dispose();
            }

            Hashtable return_HashTable = new Hashtable();
            if (_DataTable != null)
            {
                int _rowsnumber = _DataTable.Rows.Count;
                for (int i = 0; i < _rowsnumber; i++)
                {
                    string ColumnName = _DataTable.Rows[i]["ColumnName"].ToString();
                    string ColumnType = ((Type)_DataTable.Rows[i]["DataType"]).Name;
                    // Decimal and Numeric columns become "int32". Any other type name keeps its
                    // .NET name, such as "String".
                    ColumnType = (ColumnType == "Decimal" || ColumnType == "Numeric" || ColumnType.IndexOf("int") >= 0) ? "int32" : ColumnType;//因为c#中通常不建议直接用小写.默认这里转换成int32了
                    // An auto-increment column gets an "auto" prefix, so an identity Decimal
                    // column maps to "autoint32".
                    ColumnType = (_DataTable.Columns["IsAutoIncrement"] != null && _DataTable.Rows[i]["IsAutoIncrement"].ToString().ToLower() == "true") ? "auto" + ColumnType : ColumnType;
                    // Keys are lower-cased. Two columns that differ only by case would make Add
                    // throw outside the try block.
                    return_HashTable.Add(ColumnName.ToLower(), ColumnType);
                }
            }

            return return_HashTable;

        }


        #region 得到表或视图结构定义
        /// <summary>
        /// 得到表或视图结构定义
        /// </summary>
        /// <param name="strtable">表名</param>
        /// <returns></returns>
        public DataTable getSchemaTableByName(string strtable)
        {
            DbConnection conn = gConection();
            DataTable _DataTable = null;
            IDataReader _dr = null;
            try
            {
                // Same schema-only query as getFieldType, also replacing Sql. The method returns
                // null when the query fails.
                Sql = "select * from " + strtable + " where 1=2";
                DbCommand cd = gCommand(conn);
                conn.Open();
                _dr = cd.ExecuteReader(CommandBehavior.KeyInfo);
                _DataTable = _dr.GetSchemaTable();
                _dr.Close();
            }
            catch
            {
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) { conn.Close(); }
                conn.Dispose();
            }

            return _DataTable;

        }
        #endregion



        #region 各种方法是获取全局的变量
        /// <summary>
        /// 得到数据库链接
        /// </summary>
        /// <returns></returns>
        private DbConnection gConection()
        {
            // The type code picks the provider class. Types "0" and "1", and any other or null
            // code, fall through to OleDb.
            DbConnection result = null;
            if (curdatatype == "3")
            {
                result = new OracleConnection(GetConnection());
            }
            else if (curdatatype == "2")
            {
                result = new MySqlConnection(GetConnection());
            }
            else if (curdatatype == "4")
            {
                result = new SQLiteConnection(GetConnection());
            }
            else if (curdatatype == "5")
            {
                result = new NpgsqlConnection(GetConnection());
            }
            else
            {
                result = new OleDbConnection(GetConnection());
            }

            return result;
        }
        /// <summary>
        /// 得到数据command对象
        /// </summary>
        /// <returns></returns>
        private DbCommand gCommand(DbConnection connection)
        {
            // The command text is the current Sql, so Sql must be set before this is called. The
            // connection must come from gConection with the same type code.
            DbCommand result = null;
            if (curdatatype == "3")
            {
                result = new OracleCommand(Sql, connection as OracleConnection);
            }
            else if (curdatatype == "2")
            {
                result = new MySqlCommand(Sql, connection as MySqlConnection);
            }
            else if (curdatatype == "4")
            {
                result = new SQLiteCommand(Sql, connection as SQLiteConnection);
            }
            else if (curdatatype == "5")
            {
                result = new NpgsqlCommand(Sql, connection as NpgsqlConnection);
            }
            else
            {
                result = new OleDbCommand(Sql, connection as OleDbConnection);
            }

            return result;
        }

        /// <summary>
        /// 得到数据库数据集配置
        /// </summary>
        /// <returns></returns>
        private DbDataAdapter gDataAdapter(DbConnection connection)
        {
            // Same type dispatch as gCommand, giving a data adapter over the current Sql.
            DbDataAdapter result = null;
            if (curdatatype == "3")
            {
                result = new System.Data.OracleClient.OracleDataAdapter(Sql, connection as System.Data.OracleClient.OracleConnection);
            }
            else if (curdatatype == "2")
            {
                result = new MySql.Data.MySqlClient.MySqlDataAdapter(Sql, connection as MySql.Data.MySqlClient.MySqlConnection);
            }
            else if (curdatatype == "4")
            {
                result = new System.Data.SQLite.SQLiteDataAdapter(Sql, connection as System.Data.SQLite.SQLiteConnection);
            }
            else if (curdatatype == "5")
            {
                result = new Npgsql.NpgsqlDataAdapter(Sql, connection as Npgsql.NpgsqlConnection);
            }
            else
            {
                result = new System.Data.OleDb.OleDbDataAdapter(Sql, connection as System.Data.OleDb.OleDbConnection);
            }

            return result;
        }
        #endregion
        #region 取schemaTable
        /// <summary>
        /// 取schemaTable
        /// </summary>
        /// <returns></returns>
        public string getSchemaTable()
        {
            //oracle中无法实现
            if (curdatatype == "2")
            {
                return GetMySqlSchemaTableName();
            }
            //oracle中无法实现
            else if (curdatatype == "4")
            {
                return GetSqliteSchemaTableName();
            }
            return GetSchemaTableName();//可用于ACCess SQL
        }
        /// <summary>
        /// 使用SQLite特定的方法来获得指定数据库中的所有表
        /// </summary>
        private string GetSqliteSchemaTableName()
        {
            // Inside this method the local StringBuilder named AccessSQL hides the AccessSQL
            // class.
            StringBuilder AccessSQL = new StringBuilder();
            using (SQLiteConnection connection = new SQLiteConnection(GetConnection()))
            {
                try
                {
                    connection.Open();
                    DataSet ds = new DataSet();
                    // Only sqlite_master rows of type 'table' are listed, so views and indexes are
                    // left out.
                    SQLiteDataAdapter sda = new SQLiteDataAdapter("select name from sqlite_master where type='table'", connection);
                    sda.Fill(ds, "sqlite_master");
                    for (int i = 0; i < ds.Tables["sqlite_master"].Rows.Count; i++)
                    {
                        AccessSQL.Append(ds.Tables["sqlite_master"].Rows[i][0].ToString());
                        AccessSQL.Append(",");
                    }
                    return AccessSQL.ToString().TrimEnd(',');
                }
                catch (Exception ex)
                {
                    this.Error = ex.Message;
                }
                finally
                {
                    connection.Close();
                }
            }
            // Reached after an error, and returns the names gathered so far.
            return AccessSQL.ToString().TrimEnd(',');
        }

        /// <summary>
        /// 使用MySql特定的方法来获得指定数据库中的所有表
        /// </summary>
        private string GetMySqlSchemaTableName()
        {
            StringBuilder AccessSQL = new StringBuilder();
            using (DbConnection connection = gConection())
            {
                try
                {
                    //===================
                    connection.Open();
                    DataSet ds = new DataSet();
                    // The database name comes from the open connection. Each row's first column
                    // holds one table name.
                    MySqlDataAdapter sda = new MySqlDataAdapter("SHOW   TABLES   FROM   `" + connection.Database + "`", connection as MySqlConnection);//不要写where Tables_in_database_name NOT LIKE '%~%'因为top1000需要查询系统表于是把该处的视图删除了(这样Access中创建数据需要手工关闭)
                    sda.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    int _rowsnumber = dt.Rows.Count;
                    for (int i = 0; i < _rowsnumber; i++)
                    {
                        DataRow rv = dt.Rows[i];
                        AccessSQL.Append(rv.ItemArray.GetValue(0).ToString());
                        AccessSQL.Append(",");
                    }
                    return AccessSQL.ToString().TrimEnd(',');
                }
                catch (Exception ex)
                {
                    this.Error = ex.Message;
                }
                finally
                {
                    connection.Close();
                }
            }
            return AccessSQL.ToString().TrimEnd(',');
        }

        /// <summary>
        /// 使用OLE 得到access 和SQL SQLITE mysql等数据库的表(）
        /// </summary>
        /// <returns>表名用,连接成的字符串</returns>
        private string GetSchemaTableName()
        {
            //目前仅仅发现在Access中可以调用,sqlServer和MySql都无法调用.
            OleDbConnection con = new OleDbConnection();
            try
            {
                con.ConnectionString = GetConnection();
                con.Open();
                // The fourth restriction value limits the result to rows of type "TABLE".
                DataTable iTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                int iCount = iTable.Rows.Count;
                StringBuilder AccessSQL = new StringBuilder();
                int ind = iTable.Columns.IndexOf("TABLE_NAME");
                for (int i = 0; i < iCount; i++)
                {
                    DataRow rv = iTable.Rows[i];
                    string name = rv.ItemArray.GetValue(ind).ToString();
                    // Names starting with "~" are skipped.
                    if (name.StartsWith("~"))//去掉access数据库中无用的表
                    {
                        continue;
                    }
                    AccessSQL.Append(name);
                    AccessSQL.Append(",");
                }
                return AccessSQL.ToString().TrimEnd(',');
            }
            catch (OleDbException ex)
            {
                // Only OleDbException is caught and turned into an empty result; any other
                // exception propagates.
                this.Error = ex.Message;
                return string.Empty;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

        }

        #endregion

        /// <summary>
        /// Runs once before the class is first used. Which branch applies depends on whether that
        /// first use happens inside a web request.
        /// </summary>
        static AlritiaSQL()
        {
            //=================
            if (HttpContext.Current == null)
            {
                // Uses the executable's folder with a fixed subfolder segment removed, and ends it
                // with exactly one backslash. For example, "C:\app" becomes "C:\app\".
                AppPath = Regex.Replace(Application.StartupPath, @"\\VmDotNet\\v2\.0\.50727|\/VmDotNet\/v2\.0\.50727", "", RegexOptions.IgnoreCase).TrimEnd('\\').TrimEnd('/') + "\\";
            }
            else
            {
                // In a web request, the site's physical root, which GetConnection puts in front of
                // relative data file paths.
                AppPath = HttpContext.Current.Request.PhysicalApplicationPath;
            }

            // Read only by the type "0" branch of GetConnection, which puts it in place of
            // "data\".
            dataPath = ConfigurationManager.AppSettings["datapath"];
            // A static copy of the same setting that the instance field curdatatype starts from.
            datatype = ConfigurationManager.AppSettings["datatype"];//数据库类型
        }

    }
}

/*
 * Resolves a SQL Server connection string for the current request and runs stored procedures with
 * it, returning their results as JSON-like text, plain strings or an open reader. The constr
 * property gets a name or a raw connection string from getRequestDataProvider, which reads a
 * "constring" value from the query string or form. If the sqlhash app setting is present, its
 * decoded value replaces the password in that connection string. Each StoreProcedure method opens
 * a connection, then calls GetProcedureParameter. That method splits a comma-separated argument
 * string, keeping quoted commas, and binds the values by position to the parameters listed in
 * INFORMATION_SCHEMA. The connection must already be open when GetProcedureParameter runs, because
 * it queries that metadata on the same connection.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Web.Security;

namespace Alritia.WebFramework
{
    public static class AlritiaSP
    {
        /// <summary>
        /// Computed on every access, so each use re-reads configuration and the current request;
        /// nothing is cached.
        /// </summary>
        private static string constr
        {
            get
            {  
                // A missing sqlhash setting becomes "", which turns off the password replacement
                // below.
                string hash = ConfigurationManager.AppSettings["sqlhash"] == null ? "" : ConfigurationManager.AppSettings["sqlhash"];

                string dataProvider = getRequestDataProvider();

                string constrStr = "";
                
                // When the resolved value is not a configured connection-string name, it is used
                // as the connection string itself. That value is either the text read from
                // ehaipf_connect or "" when nothing was found, and the hash is cleared so it is
                // never rewritten.
                if (ConfigurationManager.ConnectionStrings[dataProvider] == null)
                {
                    hash = "";

                    constrStr = dataProvider;
                }
                else
                {
                    constrStr = ConfigurationManager.ConnectionStrings[dataProvider].ToString();
                }

                if (hash != "")
                {
                    // sqlhash holds the password as base64 of its UTF-8 bytes.
                    hash = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(hash));

                    // Replaces a Password= or pwd= key (any case), its word-character value and
                    // any trailing semicolons with Password=<decoded>;. For example,
                    // "Server=s;pwd=abc;Database=d" with decoded "x" gives
                    // "Server=s;Password=x;Database=d".
                    constrStr = Regex.Replace(constrStr, @"(Password|pwd)=\w*(;)*", @"Password=" + hash + @";", RegexOptions.IgnoreCase);                   
                }
                return constrStr;
            }
        }

        /// <summary>
        /// Returns either a configured connection-string name or a raw connection string; constr
        /// tells them apart by looking the result up in ConnectionStrings.
        /// </summary>
        private static string getRequestDataProvider()
        {
            System.Web.HttpContext currentHttpContext = System.Web.HttpContext.Current;
            
            // Outside a web request the default name "ConnectionString" is used.
            if (currentHttpContext == null)
            {
                return "ConnectionString";
            }

            // GET reads the query string; any other HTTP method reads the posted form.
            System.Collections.Specialized.NameValueCollection requestHttpPostData = currentHttpContext.Request.HttpMethod == "GET" ? currentHttpContext.Request.QueryString : currentHttpContext.Request.Form;
            
            // An empty collection, an absent key or a whitespace-only value all fall back to the
            // default name.
            if (requestHttpPostData.ToString() == String.Empty || requestHttpPostData["constring"] == null || requestHttpPostData["constring"].Trim() == String.Empty)
            {
                return "ConnectionString";
            }

            string configName = requestHttpPostData["constring"];

            // A value that is not a configured name is treated as a row id into the ehaipf_connect
            // table.
            if (ConfigurationManager.ConnectionStrings[configName] == null)
            {
                string configConstring = "";

                long configId;
                // Non-numeric values return "", which constr then uses as the connection string.
                if (!long.TryParse(configName.Trim(), out configId))
                {
                    return configConstring;
                }

                // Reads the connectionstring column of the row with that id through AlritiaSQL;
                // the two empty strings are passed as they stand.
                AlritiaSQL connectConfig = new AlritiaSQL("select connectionstring from ehaipf_connect where id=" + configId.ToString(), "", "");

                IDataReader connectReader = connectConfig.ExecuteReader();

                // When no row matches, "" is returned.
                if (connectReader != null && connectReader.Read())
                {
                    configConstring = connectReader["connectionstring"].ToString();
                    
                    connectReader.Close();
                }
                return configConstring;
            }
            // A configured name is returned unchanged for constr to look up.
            return configName;            
        }
             
        #region GetReaderValue，由列索引获得列值 ，这个方法保证了数据库中的null 值不会异常
       /// <summary>
        /// GetReaderValue，由列索引获得列值 ，这个方法保证了数据库中的null 值不会异常
       /// </summary>
       /// <param name="reader">DataReader</param>
       /// <param name="i">列索引</param>
        public static string GetReaderValue(IDataReader reader, int i)
        {
             // GetValue(i).ToString() turns DBNull into "", so null columns come back as empty
             // strings; if GetValue throws, GetString is tried instead.
             string strReturn= "";
	        try{
                strReturn=reader.GetValue(i).ToString(); 
	        }
            catch{ 
                strReturn=reader.GetString(i);
	        }      

            return strReturn;	
        }
      #endregion
          
      #region 执行存储过程
      /// <summary>
      /// 执行存储过程,返回json对象
      /// </summary>
        public static string StoreProcedure(string[] p, bool isStaticPublic)
        {
            // 实例化底层数据层对象
            SqlConnection con = new SqlConnection(constr);
            SqlCommand com = new SqlCommand();

            //设置存储过程名称
            com.Connection = con;
            com.CommandType = CommandType.StoredProcedure;
            // p[2] names the procedure, p[3] holds its comma-separated arguments, p[4] picks the
            // mode, and p[1] is passed only to Ehailog.writeLog on failure.
            com.CommandText = p[2];

            // Any p[4] other than "0", "1" or "2" leaves the result empty.
            string back = "";
            // isStaticPublic swaps the comma separator for the single character obtained by
            // URL-decoding "%16". That character then separates both cells and rows.
            char sep = HttpUtility.UrlDecode("%16")[0];
            string separater = isStaticPublic ? sep.ToString() : "," ;
            
            
            try
            {
                // The connection must be open before GetProcedureParameter, which reads parameter
                // metadata over it.
                con.Open();

                //逐个添加存储过程参数
                GetProcedureParameter(p[3] == "" ? new string[] { } : p[3].Split(','), p[2], con, com);

                //执行数据库查询操作
                if (p[4] == "0")							//insert、update、delete操作
                {
                    com.ExecuteNonQuery();
                    // Mode "0" returns the quoted literal "success".
                    back = "\"success\"";
                }
                else if (p[4] == "2")						//select操作
                {
                    back = "[";
                    SqlDataReader reader = com.ExecuteReader();

                    if (reader != null)
                    {
                        do
                        {
                            // back is reset at the start of each result set, so only the last
                            // result set's rows end up in the output.
                            back = "[";
                            while (reader.Read())
                            {
                                back += "[";
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // Each cell is URL-encoded with spaces as %20 instead of +,
                                    // then wrapped in double quotes.
                                    string tValue = GetReaderValue(reader, i);
                                    if (tValue != "null" || tValue != "")
                                        back += "\"" + Regex.Replace(HttpUtility.UrlEncode(tValue), @"\+", "%20") + "\"";
                                    else back += "\"" + tValue + "\"";

                                    // A separator goes between cells but not after the last one;
                                    // every row, however, gets a trailing separator that the trim
                                    // below removes.
                                    if (i != reader.FieldCount - 1) back += separater;
                                }
                                back += "]" + separater;
                            }
                        } while (reader.NextResult());
                        
                    }
                    else
                    {
                        back += "[]";
                    }
                    // Trims trailing commas and then trailing sep characters, so the last row's
                    // separator goes whichever one was used. Example with commas:
                    // [["a","b"],["c"], becomes [["a","b"],["c"] and then gains the closing ].
                    back = back.TrimEnd(',').TrimEnd(sep);
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    back += "]";
                }
                else if (p[4] == "1")						//insert、update、delete操作(返回ID)
                {
                    // Mode "1" reads the procedure's RETURN value through a parameter named @id,
                    // added after the metadata-driven parameters.
                    com.Parameters.Add("@id", SqlDbType.NVarChar);
                    com.Parameters["@id"].Direction = ParameterDirection.ReturnValue;
                    com.ExecuteNonQuery();
                    // The result is a fragment, not a full object. A return value of 5 gives
                    // "","returnValue":"5 ", with a space inside the closing quote.
                    back = "\"\",\"returnValue\":\"" + com.Parameters["@id"].Value.ToString() + " \"";
                }
            }
            catch (Exception ex)
            {
                Ehailog.writeLog(p[1], ex.ToString(), "Exception");
                // Any failure yields the same fragment shape with the URL-encoded exception text
                // under "error".
                back = "\"\",\"error\":\"" + HttpUtility.UrlEncode(ex.ToString()) + "\"";
            }
            finally
            {
                // Runs on success and failure alike, releasing the command and the connection.
                com.Dispose();
                con.Close();
                con.Dispose();
            }
            return back;
        }
        
      /// <summary>
      /// 执行存储过程，返回模板
      /// </summary>
        public static string StoreProcedureGrid(string[] p)
        {
                    // 实例化底层数据层对象
            SqlConnection con = new SqlConnection(constr);
            SqlCommand com = new SqlCommand();

            //设置存储过程名称
            com.Connection = con;
            com.CommandType = CommandType.StoredProcedure;
            // p is read the same way as in StoreProcedure: p[2] is the name, p[3] the arguments
            // and p[1] the log key.
            com.CommandText = p[2];

            string back = "";
            string separater=",";
            
            try
            {
                con.Open();

                //逐个添加存储过程参数
                GetProcedureParameter(p[3] == "" ? new string[] { } : p[3].Split(','), p[2], con, com);

                // The first result set is expected to hold the total count in its first column,
                // and the second to hold the rows.
                SqlDataReader reader = com.ExecuteReader();

                if (reader != null)
                {
                    // Stays "0" when the first result set has no rows.
                    string totalRecords = "0";

                    if (reader.Read())
                    {
                        totalRecords = reader[0].ToString();
                    }

                    //返回数据
                    back = "{\"totalRecords\":\"" + totalRecords + "\"";
                    // The return value is not checked before reading the rows.
                    reader.NextResult();

                    back += ",\"records\":[";

                    while (reader.Read())
                    {
                        back += "[";
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string tValue = GetReaderValue(reader, i);
                            if (tValue != "null" || tValue != "")
                                back += "\"" + Regex.Replace(HttpUtility.UrlEncode(tValue), @"\+", "%20") + "\"";
                            else back += "\"" + tValue + "\"";

                            if (i != reader.FieldCount - 1) back += separater;
                        }
                        back += "]" + separater;
                    }
                    // Drops the comma after the last row. Example:
                    // {"totalRecords":"12","records":[["a","b"],["c","d"]]}.
                    back = back.TrimEnd(',');
                    back += "]}";
                    
                }
                else
                {
                    back += "{\"totalRecords\":\"0\",\"records\":[]}";
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Ehailog.writeLog(p[1], ex.ToString(), "Exception");
                // On failure the caller gets the error fragment, not an object with totalRecords.
                back = "\"\",\"error\":\"" + HttpUtility.UrlEncode(ex.ToString()) + "\"";
            }
            finally
            {
                com.Dispose();
                con.Close();
                con.Dispose();
            }
            return back;
        }

      /// <summary>
      /// 执行存储过程
      /// </summary>
      /// <param name="p">执行执行存储过程的参数</param>
        public static string StoreProcedureExtend(string[] p)
        {
            // 实例化底层数据层对象
            SqlConnection con = new SqlConnection(constr);
            SqlCommand com = new SqlCommand();

            //设置存储过程名称
            com.Connection = con;
            com.CommandType = CommandType.StoredProcedure;
            // Here p[0] is the procedure name and log key, p[1] the arguments and p[2] the mode.
            com.CommandText = p[0];

            string back = "";

            try
            {
                con.Open();

                //逐个添加存储过程参数
                GetProcedureParameter(p[1] == "" ? new string[] { } : p[1].Split(','), p[0], con, com);

                //执行数据库查询操作
                if (p[2] == "0")							//insert、update、delete操作
                {
                    com.ExecuteNonQuery();
                    // Results are unquoted: "success", the return value's text, "error", or "" for
                    // any other mode.
                    back = "success";
                }
                else if (p[2] == "1")						//insert、update、delete操作(返回ID)
                {
                    com.Parameters.Add("@id", SqlDbType.NVarChar);
                    com.Parameters["@id"].Direction = ParameterDirection.ReturnValue;
                    com.ExecuteNonQuery();
                    back = com.Parameters["@id"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Ehailog.writeLog(p[0], ex.ToString(), "Exception");
                // The connection is closed here and again in finally; SqlConnection allows
                // repeated Close calls.
                if (con != null) con.Close();
                back = "error";
            }
            finally
            {
                com.Dispose();
                con.Close();
                con.Dispose();
            }
            return back;
        }

       /// <summary>
      /// 执行存储过程，返回SqlDataReader
      /// </summary>
      /// <param name="p">执行执行存储过程的参数</param>
        public static SqlDataReader StoreProcedureReaderExtend(string[] p)
        {
            //实例化底层数据层对象
            SqlConnection con = new SqlConnection(constr);

            SqlCommand com = new SqlCommand();

            //设置存储过程名称
            com.Connection = con;
            com.CommandType = CommandType.StoredProcedure;
            com.CommandText = p[0];
            SqlDataReader reader;
            try
            {
                con.Open();
                //逐个添加存储过程参数
                GetProcedureParameter(p[1] == "" ? new string[] { } : p[1].Split(','), p[0], con, com);

                //执行数据库查询操作
                reader = com.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Ehailog.writeLog(p[0], ex.ToString(), "Exception");
                if (con != null) con.Close();
                // Any failure returns null, so callers must check for null before reading.
                return null;
            }
            return reader;
        }

        private static void GetProcedureParameter(object[] parameters, string proName, SqlConnection con, SqlCommand com)
        {
            int newParLength = 0;
            // Callers pass a string[], so paraString and parameters are the same array. Cleaned
            // values are written back over its front. Example: "'a,b',5" splits into ["'a", "b'",
            // "5"] and ends as "a,b" and "5", with newParLength = 2.
            string[] paraString = parameters as string[];

            for (int i = 0; i < paraString.Length; i++)
            {
                string s = paraString[i];

                // A piece that opens a quote without closing it, or a lone quote, is joined with
                // the following pieces until one ends with a quote, which restores commas inside
                // quoted values.
                if ((s.StartsWith("'") && !s.EndsWith("'")) || s == "'")
                {
                    if (s == "'")
                    {
                        // A lone "'" already ends with a quote, so the next piece is appended
                        // first or the loop would stop at once.
                        i++;
                        s += "," + paraString[i];
                    }

                    while (!paraString[i].EndsWith("'") || paraString[i] == "")
                    {
                        i++;
                        s += "," + paraString[i];
                    }
                }
                // Strips every leading and trailing single quote, so ''x'' becomes x.
                s = s.Trim('\'');

                // A value containing %27 is URL-decoded in full, so all of its percent escapes are
                // decoded, not just the quotes.
                if (s.IndexOf("%27") >= 0)
                {
                    s = HttpUtility.UrlDecode(s);
                }
                
                // newParLength never exceeds i, so this write only overwrites pieces already
                // consumed.
                parameters[newParLength] = s;
                newParLength++;
            }

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            // Rows come back in declared order, so the nth cleaned argument binds to the nth
            // listed parameter.
            cmd.CommandText = "select * from INFORMATION_SCHEMA.PARAMETERS " + "where SPECIFIC_NAME=@proName order by ORDINAL_POSITION";
            cmd.Parameters.AddWithValue("@proName", proName ?? "");
            SqlDataReader reader = null;
            reader = cmd.ExecuteReader();

            int owner = 0;
            try
            {
                while (reader.Read())
                {
                    // Stops once every supplied argument is bound; the procedure gets no value for
                    // later parameters it declares.
                    if (owner >= newParLength) break;

                    SqlParameter cpar = new SqlParameter();

                    cpar.ParameterName = reader["PARAMETER_NAME"].ToString();
                    // Any mode other than IN becomes Output, and output parameters are never given
                    // a value.
                    cpar.Direction = reader["PARAMETER_MODE"].ToString() == "IN" ? ParameterDirection.Input : ParameterDirection.Output;
                    // The text "null" leaves the parameter's Value unset, as does a position past
                    // the end of the array.
                    object parvalue = parameters.Length <= owner ? null : parameters[owner].ToString() == "null" ? null : parameters[owner];

                    switch (reader["DATA_TYPE"].ToString())
                    {
                        case "int":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToInt32(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.Int;
                            break;
                        // bit values are converted with Convert.ToInt32 and sent as Int, not Bit.
                        case "bit":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToInt32(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.Int;
                            break;
                        case "smallint":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToInt32(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.SmallInt;
                            break;
                        case "varchar":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = parvalue.ToString();
                            }
                            cpar.SqlDbType = SqlDbType.VarChar;
                            break;
                        case "nvarchar":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = parvalue.ToString();
                            }
                            cpar.SqlDbType = SqlDbType.NVarChar;
                            break;
                        case "bigint":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToInt64(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.BigInt;
                            break;
                        case "datetime":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToDateTime(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.DateTime;
                            break;
                        // money receives the argument string unchanged and leaves conversion to
                        // the provider.
                        case "money":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = parvalue;
                            }
                            cpar.SqlDbType = SqlDbType.Money;
                            break;
                        case "float":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = Convert.ToDouble(parvalue);
                            }
                            cpar.SqlDbType = SqlDbType.Float;
                            break;
                        case "char":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = parvalue.ToString();
                            }
                            cpar.SqlDbType = SqlDbType.Char;
                            break;
                        // binary receives the argument string unchanged.
                        case "binary":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = (string)parvalue;
                            }
                            cpar.SqlDbType = SqlDbType.Binary;
                            break;
                        case "text":
                            if (cpar.Direction == ParameterDirection.Input && parvalue != null)
                            {
                                cpar.Value = (string)parvalue;
                            }
                            cpar.SqlDbType = SqlDbType.Text;
                            break;
                    }
                    // owner counts the parameters read so far and indexes the cleaned arguments.
                    owner++;

                    com.Parameters.Add(cpar);
                }
            }
            catch
            {
            }
            finally
            {
                // Conversion errors in the loop are swallowed by the empty catch, leaving only the
                // parameters added before the failure; the metadata reader and command are
                // disposed either way.
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            }
        }

      #endregion 执行存储过程
    }
}

// Replacement for the Jet OLE DB provider (System.Data.OleDb with Provider=Microsoft.Jet.OLEDB.4.0),
// which does not exist here. It opens the database file that the connection string names (same
// path; the Jet password is not used) as an SQLite database through System.Data.SQLite and runs
// the statements there, after translating the Jet syntax that the program's own SQL uses: #date#
// literals, Now()/Date(), Format(), & concatenation, TOP n, "<> null" and "= null", floating-point
// "/", select-list aliases used elsewhere in the same list, ALTER TABLE adding several
// columns, UPDATE of one table joined with another (as UPDATE … FROM), and @@IDENTITY (the
// connection's last inserted row). With "Extended Properties=Excel 8.0" it reads the workbook through NPOI instead, each
// sheet a table [name$] whose first row names the columns. Only the members the program calls
// are here. Types compiled into the program win over System.Data's (warning CS0436).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public enum OleDbType { Char = 129, VarChar = 200, Integer = 3, Double = 5, Date = 7, Boolean = 11, VarWChar = 202, LongVarWChar = 203 }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal SQLiteConnection inner;
        private string connectionString = "";

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        //连接串中 Data Source 所指的文件
        public override string DataSource
        {
            get
            {
                // Backslashes in the path come back as forward slashes here, whereas System.Data
                // returns the Data Source value as written in the connection string.
                Match m = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Trim().Replace('\\', '/') : "";
            }
        }

        public override string Database { get { return DataSource; } }
        /// <summary>
        /// This is a fixed version string whether the connection is open or closed; System.Data
        /// asks the provider and throws InvalidOperationException while the connection is closed.
        /// </summary>
        public override string ServerVersion { get { return "04.00.0000"; } }
        public override ConnectionState State { get { return inner == null ? ConnectionState.Closed : inner.State; } }

        public override void Open()
        {
            if (!File.Exists(DataSource))
            {
                throw new OleDbException("Could not find file '" + DataSource + "'.", null);
            }
            bool excel = Regex.IsMatch(connectionString, @"Extended Properties\s*=\s*""?Excel", RegexOptions.IgnoreCase);
            // An Excel source is copied into an in-memory database, so an INSERT or UPDATE on a
            // sheet table is lost on Close, whereas Jet's Excel driver writes such changes back
            // into the workbook.
            inner = new SQLiteConnection("Data Source=" + (excel ? ":memory:" : DataSource));
            inner.Open();
            if (excel) LoadWorkbook();
            //Jet 允许在另一连接的读取器打开时写入：SQLite 的 WAL 日志同样（最后一个连接关闭时数据写回数据库文件）
            else new SQLiteCommand("PRAGMA journal_mode=WAL", inner).ExecuteNonQuery();
            inner.BindFunction(new SQLiteFunctionAttribute("jetformat", 2, FunctionType.Scalar), new JetFormat());
        }

        //Excel 8.0：每张工作表成为表 [名称$]，第一行是列名，各格按显示的文字
        private void LoadWorkbook()
        {
            NPOI.SS.UserModel.IWorkbook book;
            using (FileStream fs = File.OpenRead(DataSource)) book = NPOI.SS.UserModel.WorkbookFactory.Create(fs);
            NPOI.SS.UserModel.DataFormatter text = new NPOI.SS.UserModel.DataFormatter();
            foreach (NPOI.SS.UserModel.ISheet sheet in book)
            {
                NPOI.SS.UserModel.IRow head = sheet.GetRow(sheet.FirstRowNum);
                if (head == null) continue;
                int width = head.LastCellNum;
                List<string> columns = new List<string>();
                // Every column is declared text, so numbers and dates come back as strings,
                // whereas Jet's Excel driver guesses a type for each column from the rows it
                // samples.
                for (int c = 0; c < width; c++) columns.Add("\"" + text.FormatCellValue(head.GetCell(c)).Replace("\"", "\"\"") + "\" text");
                SQLiteCommand cmd = new SQLiteCommand("create table \"" + sheet.SheetName + "$\" (" + string.Join(",", columns) + ")", inner);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into \"" + sheet.SheetName + "$\" values (" + string.Join(",", columns.ConvertAll(c => "?")) + ")";
                for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(r);
                    if (row == null) continue;
                    cmd.Parameters.Clear();
                    for (int c = 0; c < width; c++) cmd.Parameters.AddWithValue(null, text.FormatCellValue(row.GetCell(c)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Close();
                inner = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // With no open connection this throws NullReferenceException, where System.Data throws
            // InvalidOperationException.
            return new OleDbTransaction(this, inner.BeginTransaction());
        }

        public new OleDbTransaction BeginTransaction() { return (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        public new OleDbCommand CreateCommand() { return new OleDbCommand("", this); }

        //表的列表：TABLE_NAME、TABLE_TYPE
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            // The schema Guid is ignored, and only the fourth restriction (the table type) is
            // applied. The result holds just TABLE_NAME and TABLE_TYPE, whereas System.Data
            // returns the full rowset for the Guid asked for, including TABLE_CATALOG,
            // TABLE_SCHEMA, TABLE_GUID and DESCRIPTION, and honours every restriction.
            DataTable dt = new DataTable("Tables");
            dt.Columns.Add("TABLE_NAME");
            dt.Columns.Add("TABLE_TYPE");
            using (SQLiteCommand cmd = new SQLiteCommand("select name, type from sqlite_master where type in ('table','view') and name not like 'sqlite_%' order by name", inner))
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    string type = r.GetString(1) == "view" ? "VIEW" : "TABLE";
                    if (restrictions == null || restrictions.Length < 4 || restrictions[3] == null || (string)restrictions[3] == type)
                    {
                        dt.Rows.Add(r.GetString(0), type);
                    }
                }
            }
            return dt;
        }

        //Jet 的 Format(值, 格式)，数值按 .NET 的格式串
        private class JetFormat : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return "";
                double d;
                if (double.TryParse(Convert.ToString(args[0], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return d.ToString(Convert.ToString(args[1]), CultureInfo.InvariantCulture);
                }
                // A value that does not parse as a number, a date among them, comes back as its
                // plain text with the format ignored, whereas Jet's Format applies date patterns
                // as well.
                return Convert.ToString(args[0], CultureInfo.InvariantCulture);
            }
        }
    }

    public sealed class OleDbTransaction : DbTransaction
    {
        private readonly OleDbConnection connection;
        internal readonly SQLiteTransaction inner;

        internal OleDbTransaction(OleDbConnection connection, SQLiteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return inner.IsolationLevel; } }
        public override void Commit() { inner.Commit(); }
        public override void Rollback() { inner.Rollback(); }
    }

    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbParameter(string name, OleDbType type)
        {
            ParameterName = name;
            OleDbType = type;
        }

        /// <summary>
        /// OleDbType and DbType are two unrelated stored properties here, whereas System.Data keeps
        /// them in step so that setting one changes the other. Build passes neither the type nor
        /// Size on to SQLite, only the value.
        /// </summary>
        public OleDbType OleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() { }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> list = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter p) { list.Add(p); return p; }
        public OleDbParameter AddWithValue(string name, object value) { return Add(new OleDbParameter(name, value)); }
        public new OleDbParameter this[int index] { get { return list[index]; } }

        public override int Add(object value) { list.Add((OleDbParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { list.Clear(); }
        public override bool Contains(object value) { return list.Contains((OleDbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        public override int Count { get { return list.Count; } }
        public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override int IndexOf(object value) { return list.IndexOf((OleDbParameter)value); }
        public override int IndexOf(string parameterName) { return list.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { list.Insert(index, (OleDbParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override void Remove(object value) { list.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { list.RemoveAt(IndexOf(parameterName)); }
        public override object SyncRoot { get { return list; } }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { list[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { list[IndexOf(parameterName)] = (OleDbParameter)value; }
    }

    public sealed class OleDbCommand : DbCommand
    {
        private OleDbConnection connection;
        private OleDbTransaction transaction;
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { CommandText = ""; }
        public OleDbCommand(string sql) { CommandText = sql; }
        public OleDbCommand(string sql, OleDbConnection connection) { CommandText = sql; this.connection = connection; }
        public OleDbCommand(string sql, OleDbConnection connection, OleDbTransaction transaction) : this(sql, connection) { this.transaction = transaction; }

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout starts at 0 instead of System.Data's 30. Like CommandType, it is stored
        /// but never used, so every command runs as SQL text.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
        public new OleDbTransaction Transaction { get { return transaction; } set { transaction = value; } }
        public new OleDbParameterCollection Parameters { get { return parameters; } }

        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (OleDbTransaction)value; } }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }

        //换成 SQLite 的命令：语句翻译，参数按位置（? 或名称）
        private SQLiteCommand Build()
        {
            if (connection == null || connection.inner == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            SQLiteCommand cmd = new SQLiteCommand(JetSql.Translate(CommandText), connection.inner);
            if (transaction != null)
            {
                cmd.Transaction = transaction.inner;
            }
            foreach (OleDbParameter p in parameters)
            {
                // OLE DB binds parameters strictly by position and ignores their names. Here, a
                // parameter whose name occurs in the translated text (compared without case) is
                // bound by name, and the rest are bound by position. For example, @id under "where
                // id = @id" binds by name, while an unnamed parameter under "where a = ?" binds by
                // position.
                bool named = !string.IsNullOrEmpty(p.ParameterName) && p.ParameterName != "?" && cmd.CommandText.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) >= 0;
                cmd.Parameters.Add(named ? new SQLiteParameter(p.ParameterName, p.Value ?? DBNull.Value) : new SQLiteParameter { Value = p.Value ?? DBNull.Value });
            }
            return cmd;
        }

        private static OleDbException Wrap(SQLiteException e)
        {
            return new OleDbException(e.Message, e);
        }

        public override int ExecuteNonQuery()
        {
            try
            {
                using (SQLiteCommand cmd = Build()) return cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) { throw Wrap(e); }
        }

        public override object ExecuteScalar()
        {
            try
            {
                using (SQLiteCommand cmd = Build()) return cmd.ExecuteScalar();
            }
            catch (SQLiteException e) { throw Wrap(e); }
        }

        public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            try
            {
                return new OleDbDataReader(Build().ExecuteReader(behavior));
            }
            catch (SQLiteException e) { throw Wrap(e); }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
    }

    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly SQLiteDataReader inner;

        internal OleDbDataReader(SQLiteDataReader inner) { this.inner = inner; }

        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override void Close() { inner.Close(); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool NextResult() { return inner.NextResult(); }
        public override bool Read() { return inner.Read(); }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(OleDbCommand selectCommand) { SelectCommand = selectCommand; }
        public OleDbDataAdapter(string sql, OleDbConnection connection) { SelectCommand = new OleDbCommand(sql, connection); }
        public OleDbDataAdapter(string sql, string connectionString) { SelectCommand = new OleDbCommand(sql, new OleDbConnection(connectionString)); }

        public new OleDbCommand SelectCommand
        {
            get { return (OleDbCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }

    /// <summary>
    /// Jet 语句 → SQLite 语句
    /// </summary>
    internal static class JetSql
    {
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|""[^""]*""|#[^#'\r\n]{1,30}#|\[[^\]]*\]|[A-Za-z_\u0080-\uffff][\w\u0080-\uffff]*|\d+(?:\.\d+)?|<>|<=|>=|\s+|.", RegexOptions.Compiled);

        public static string Translate(string sql)
        {
            List<string> t = new List<string>();
            foreach (Match m in Token.Matches(sql ?? ""))
            {
                t.Add(m.Value);
            }
            AddColumns(t);
            UpdateFrom(t);
            for (int i = 0; i < t.Count; i++)
            {
                string w = t[i];
                if (w.Length > 2 && w[0] == '#' && w[w.Length - 1] == '#')
                {
                    DateTime d;
                    string v = w.Substring(1, w.Length - 2);
                    // Date literals become ISO text. SQLite then compares them as strings, which
                    // orders correctly only while stored dates use the same yyyy-MM-dd or
                    // yyyy-MM-dd HH:mm:ss form, whereas Jet compares true date values. A literal
                    // that does not parse stays as its raw text in quotes.
                    t[i] = "'" + (DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss") : v) + "'";
                }
                else if (w == "@" && i + 2 < t.Count && t[i + 1] == "@" && Is(t[i + 2], "identity"))
                {
                    //Jet 的 @@IDENTITY：本连接最后插入的行
                    t[i] = "last_insert_rowid()";
                    t[i + 1] = t[i + 2] = "";
                }
                else if (w == "&")
                {
                    t[i] = "||";
                }
                else if (w == "/")
                {
                    t[i] = "*1.0/";
                }
                else if (w == "+" && ((Prev(t, i) >= 0 && t[Prev(t, i)].StartsWith("'")) || (Next(t, i) >= 0 && t[Next(t, i)].StartsWith("'"))))
                {
                    //文本相加即连接
                    t[i] = "||";
                }
                else if (Is(w, "union"))
                {
                    //Jet 允许 union 前的 order by，SQLite 只允许最后一个
                    int depth = 0;
                    for (int j = i - 1; j >= 0 && !(depth == 0 && Is(t[j], "select")); j--)
                    {
                        depth += t[j] == ")" ? 1 : t[j] == "(" ? -1 : 0;
                        if (depth == 0 && Is(t[j], "order") && Next(t, j) >= 0 && Is(t[Next(t, j)], "by"))
                        {
                            for (int k = j; k < i; k++) t[k] = "";
                            break;
                        }
                    }
                }
                else if (Is(w, "null") && Prev(t, i) >= 0 && (t[Prev(t, i)] == "<>" || t[Prev(t, i)] == "=") && !InSetList(t, i))
                {
                    t[Prev(t, i)] = t[Prev(t, i)] == "<>" ? " is not " : " is ";
                }
                else if ((Is(w, "now") || Is(w, "date")) && Next(t, i) >= 0 && t[Next(t, i)] == "(" && Next(t, Next(t, i)) >= 0 && t[Next(t, Next(t, i))] == ")")
                {
                    int open = Next(t, i), close = Next(t, open);
                    t[i] = Is(w, "now") ? "datetime('now','localtime')" : "date('now','localtime')";
                    t[open] = "";
                    t[close] = "";
                }
                else if (Is(w, "format") && Next(t, i) >= 0 && t[Next(t, i)] == "(")
                {
                    t[i] = "jetformat";
                }
                else if (Is(w, "top") && Prev(t, i) >= 0 && Is(t[Prev(t, i)], "select") && Next(t, i) >= 0 && char.IsDigit(t[Next(t, i)][0]))
                {
                    string n = t[Next(t, i)];
                    t[i] = "";
                    t[Next(t, i)] = "";
                    int end = t.Count;
                    while (end > 0 && (t[end - 1].Trim() == "" || t[end - 1] == ";")) end--;
                    // Jet's TOP n also returns rows tied with the last one on the ORDER BY
                    // columns. LIMIT n returns at most n rows, so any such ties beyond n are
                    // dropped here.
                    t.Insert(end, " limit " + n);
                }
            }
            SubstituteAliases(t);
            NegateTruthInOrderBy(t);
            return string.Concat(t);
        }

        private static bool Is(string token, string word) { return string.Equals(token, word, StringComparison.OrdinalIgnoreCase); }

        //order by 中的比较：Jet 的真是 -1，排在前面（SQLite 的真是 1）
        private static void NegateTruthInOrderBy(List<string> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!Is(t[i], "order") || Next(t, i) < 0 || !Is(t[Next(t, i)], "by")) continue;
                int start = Next(t, i) + 1, depth = 0;
                for (int j = start; j <= t.Count; j++)
                {
                    string w = j < t.Count ? t[j] : ";";
                    if (w == "(") depth++;
                    else if (w == ")") { if (depth == 0) w = ";"; else depth--; }
                    if (depth > 0) continue;
                    bool end = w == "," || w == ";" || Is(w, "limit") || Is(w, "union");
                    if (!end) continue;
                    int last = j - 1;
                    while (last >= start && (t[last].Trim() == "" || Is(t[last], "asc") || Is(t[last], "desc"))) last--;
                    bool compare = false;
                    for (int k = start; k <= last; k++) compare |= t[k] == "=" || t[k] == "<>" || t[k] == "<" || t[k] == ">" || t[k] == "<=" || t[k] == ">=";
                    if (compare)
                    {
                        t[start] = "-(" + t[start];
                        t[last] = t[last] + ")";
                    }
                    start = j + 1;
                    if (w != ",") break;
                }
            }
        }

        //update … set a = null：赋值，不是比较
        private static bool InSetList(List<string> t, int i)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                if (Is(t[j], "set")) return true;
                if (Is(t[j], "where") || Is(t[j], "select") || Is(t[j], "on") || Is(t[j], "having") || Is(t[j], "when")) return false;
            }
            return false;
        }

        private static int Prev(List<string> t, int i)
        {
            for (int j = i - 1; j >= 0; j--) if (t[j].Trim() != "") return j;
            return -1;
        }

        private static int Next(List<string> t, int i)
        {
            for (int j = i + 1; j < t.Count; j++) if (t[j].Trim() != "") return j;
            return -1;
        }

        //alter table T add column a t1, b t2 → 每列一句
        private static void AddColumns(List<string> t)
        {
            int a = Next(t, -1);
            if (a < 0 || !Is(t[a], "alter") || !t.Exists(x => Is(x, "add"))) return;
            int add = t.FindIndex(x => Is(x, "add"));
            string head = string.Concat(t.GetRange(0, add + 1)) + " ";
            int depth = 0;
            for (int i = add + 1; i < t.Count; i++)
            {
                if (t[i] == "(") depth++;
                else if (t[i] == ")") depth--;
                else if (t[i] == "," && depth == 0)
                {
                    t[i] = "; " + head + (Is(t[Next(t, add)], "column") ? "column " : "");
                }
            }
        }

        //多表 update：update T b, (select …) c set b.x = c.x where … → update T as b set x = c.x from (select …) c where …
        private static void UpdateFrom(List<string> t)
        {
            int u = Next(t, -1);
            if (u < 0 || !Is(t[u], "update") || Next(t, u) < 0) return;
            int alias = Next(t, Next(t, u)), comma = alias < 0 ? -1 : Next(t, alias);
            if (comma < 0 || t[comma] != ",") return;
            int set = comma, depth = 0;
            for (; set < t.Count && !(depth == 0 && Is(t[set], "set")); set++) depth += t[set] == "(" ? 1 : t[set] == ")" ? -1 : 0;
            if (set == t.Count) return;
            List<string> from = t.GetRange(comma + 1, set - comma - 1);
            t.RemoveRange(comma, set - comma);
            string a = t[alias];
            t[alias] = "as " + a + " ";
            int where = comma + 1;
            for (depth = 0; where < t.Count && !(depth == 0 && Is(t[where], "where")); where++)
            {
                depth += t[where] == "(" ? 1 : t[where] == ")" ? -1 : 0;
                int p = Prev(t, where), n = Next(t, where);
                if (Is(t[where], a) && n >= 0 && t[n] == "." && (Is(t[p], "set") || t[p] == ","))
                {
                    t[where] = "";
                    t[n] = "";
                }
            }
            from.Insert(0, " from ");
            from.Add(" ");
            t.InsertRange(where, from);
        }

        /// <summary>
        /// Jet 允许在同一选择列表中引用别名（... as a, a*2，也可以在别名之前）：换成别名所代表的表达式；
        /// 第一遍换前面的别名，第二遍换后面的
        /// </summary>
        private static void SubstituteAliases(List<string> t)
        {
            for (int s = 0; s < t.Count; s++)
            {
                if (!Is(t[s], "select")) continue;
                Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, int> aliasItem = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int pass = 0; pass < 2; pass++)
                {
                    int depth = 0, itemStart = s + 1, item = 0;
                    for (int i = s + 1; i < t.Count; i++)
                    {
                        string w = t[i];
                        if (w == "(") depth++;
                        else if (w == ")") { if (depth == 0) break; depth--; }
                        bool end = depth == 0 && (w == "," || Is(w, "from") || Is(w, "union") || w == ";" || i == t.Count - 1);
                        string key = w.Trim('[', ']');
                        if (depth == 0 && !end && i >= itemStart && aliases.Count > 0 && Regex.IsMatch(w, @"^[\[A-Za-z_\u0080-\uffff]") && aliases.ContainsKey(key) && aliasItem[key] != item)
                        {
                            int p = Prev(t, i), n = Next(t, i);
                            bool isAliasDefinition = p >= 0 && Is(t[p], "as");
                            bool qualified = p >= 0 && t[p] == ".";
                            bool call = n >= 0 && t[n] == "(";
                            if (!isAliasDefinition && !qualified && !call)
                            {
                                t[i] = "(" + aliases[key] + ")";
                            }
                        }
                        else if (depth > 0 && aliases.Count > 0 && Regex.IsMatch(w, @"^[\[A-Za-z_\u0080-\uffff]") && aliases.ContainsKey(key) && aliasItem[key] != item && Prev(t, i) >= 0 && t[Prev(t, i)] != "." && !Is(t[Prev(t, i)], "as") && !IsColumnOfInnerQuery(t, i))
                        {
                            t[i] = "(" + aliases[key] + ")";
                        }
                        if (end)
                        {
                            int asAt = -1;
                            for (int j = i - 1; j > itemStart; j--)
                            {
                                if (t[j].Trim() == "") continue;
                                int p = Prev(t, j);
                                if (p >= 0 && Is(t[p], "as")) asAt = p;
                                break;
                            }
                            if (asAt > 0)
                            {
                                string alias = t[Next(t, asAt)].Trim('[', ']');
                                aliases[alias] = string.Concat(t.GetRange(itemStart, asAt - itemStart)).Trim();
                                aliasItem[alias] = item;
                            }
                            itemStart = i + 1;
                            item++;
                            if (Is(w, "from") || Is(w, "union") || w == ";") break;
                        }
                    }
                }
            }
        }

        //子查询中的名字是它自己表中的列，不当作外层的别名（子查询有 from 时）
        private static bool IsColumnOfInnerQuery(List<string> t, int i)
        {
            int depth = 0;
            for (int j = i - 1; j >= 0; j--)
            {
                if (t[j] == ")") depth++;
                else if (t[j] == "(")
                {
                    if (depth == 0)
                    {
                        int n = Next(t, j);
                        return n >= 0 && Is(t[n], "select");
                    }
                    depth--;
                }
            }
            return false;
        }
    }
}

/*
 * Wraps one SQLite connection and builds SQL text for creating tables, inserting, updating and
 * reading by joining the given names, operators and literal values. Every statement goes through
 * ExecuteQuery, which first disposes the previous command and its reader, so only one result is
 * alive at a time. A reader returned by one call must therefore be read fully before the next call
 * on the same helper. CloseConnection releases that last command and then closes the connection.
 */
using System.Text;
using Microsoft.Data.Sqlite;

namespace com.selsatix.phonics.DataBase
{
    //SQLite 数据库操作：DBUtil 给出的列名、运算符和值（已加引号）按原样拼接
    public class DBHelper
    {
        private readonly SqliteConnection _connection;
        private SqliteCommand _command;//上一次的语句和结果，执行下一条前释放，写入随即提交
        private SqliteDataReader _reader;

        /// <summary>
        /// 打开数据库（"data source=路径"），文件不存在时创建
        /// </summary>
        public DBHelper(string connectionString)
        {
            // Pooling is turned off so that Close ends the file connection instead of keeping it
            // in a pool; the builder throws on a malformed connection string.
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString());
            _connection.Open();
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseConnection()
        {
            ReleaseCommand();
            _connection.Close();
        }

        /// <summary>
        /// 建表（已存在则不建）
        /// </summary>
        public void CreateTable(string name, string[] columns, string[] types)
        {
            // columns and types are parallel arrays, so defs[i] is "name type"; a types array
            // shorter than columns throws IndexOutOfRangeException.
            var defs = new string[columns.Length];
            for (var i = 0; i < columns.Length; i++)
            {
                defs[i] = columns[i] + " " + types[i];
            }
            ExecuteQuery("CREATE TABLE IF NOT EXISTS " + name + " (" + string.Join(", ", defs) + ")");
        }

        /// <summary>
        /// 插入一行
        /// </summary>
        public void InsertValues(string table, string[] columns, string[] values)
        {
            ExecuteQuery("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")");
        }

        /// <summary>
        /// 更新 key 列满足条件的行
        /// </summary>
        public void UpdateValues(string table, string[] columns, string[] values, string key, string operation, string value)
        {
            var sets = new string[columns.Length];
            for (var i = 0; i < columns.Length; i++)
            {
                sets[i] = columns[i] + " = " + values[i];
            }
            ExecuteQuery("UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + key + " " + operation + " " + value);
        }

        /// <summary>
        /// 查询列，条件之间为 AND
        /// </summary>
        public SqliteDataReader ReadTable(string table, string[] columns, string[] whereColumns, string[] operations, string[] whereValues)
        {
            var conditions = new string[whereColumns.Length];
            for (var i = 0; i < whereColumns.Length; i++)
            {
                conditions[i] = whereColumns[i] + " " + operations[i] + " " + whereValues[i];
            }
            return ExecuteQuery("SELECT " + string.Join(", ", columns) + " FROM " + table
                + (conditions.Length > 0 ? " WHERE " + string.Join(" AND ", conditions) : ""));
        }

        /// <summary>
        /// Android ContentProvider 式查询：table 可为表名或以表名结尾的 uri；selection 中的 ? 依次换成 selectionArgs（DBUtil 已加引号）
        /// </summary>
        public SqliteDataReader ReadTable(string table, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // The text after the last '/' is the table name, so "a/b/words" gives words; with no
            // '/', LastIndexOf returns -1 and the whole string is used.
            var name = table.Substring(table.LastIndexOf('/') + 1);
            // The table name is double-quoted with any inner quotes doubled, so it is read as one
            // identifier; a null or empty projection selects every column.
            var sql = new StringBuilder("SELECT ")
                .Append(projection == null || projection.Length == 0 ? "*" : string.Join(", ", projection))
                .Append(" FROM \"").Append(name.Replace("\"", "\"\"")).Append('"');
            if (!string.IsNullOrEmpty(selection))
            {
                sql.Append(" WHERE ");
                var index = 0;
                char quote = '\0';
                foreach (var c in selection)
                {
                    // A ? is replaced only outside quoted literals and only while arguments
                    // remain. For example, "a = ? AND b = '?'" with the one argument 'x' gives "a
                    // = 'x' AND b = '?'", and any extra ? marks stay as written.
                    if (quote == '\0' && c == '?' && selectionArgs != null && index < selectionArgs.Length)
                    {
                        sql.Append(selectionArgs[index++]);
                        continue;
                    }
                    // This tracks the open quote character; a doubled '' inside a literal closes
                    // and reopens it, so the state stays right. Inserted arguments are never
                    // scanned, so their quotes do not change the state.
                    if (quote == '\0' && (c == '\'' || c == '"')) quote = c;
                    else if (c == quote) quote = '\0';
                    sql.Append(c);
                }
            }
            if (!string.IsNullOrEmpty(sortOrder))
            {
                sql.Append(" ORDER BY ").Append(sortOrder);
            }
            return ExecuteQuery(sql.ToString());
        }

        /// <summary>
        /// 整表读取
        /// </summary>
        public SqliteDataReader ReadFullTable(string table)
        {
            return ExecuteQuery("SELECT * FROM " + table);
        }

        /// <summary>
        /// 执行 SQL，返回结果
        /// </summary>
        public SqliteDataReader ExecuteQuery(string sql)
        {
            // ExecuteReader also runs INSERT, UPDATE and CREATE statements. The reader is kept so
            // that the next call or CloseConnection can dispose it.
            return _reader = NewCommand(sql).ExecuteReader();
        }

        private SqliteCommand NewCommand(string sql)
        {
            ReleaseCommand();
            _command = _connection.CreateCommand();
            _command.CommandText = sql;
            return _command;
        }

        private void ReleaseCommand()
        {
            if (_command == null) return;
            _reader?.Dispose();
            _command.Dispose();
            _reader = null;
            _command = null;
        }
    }
}

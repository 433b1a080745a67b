/*
 * A lazily created singleton with table-level read, insert, update and delete helpers over the
 * SQLite file db\mydb.db, resolved against the current directory. Insert, update and delete go
 * through execute, which disposes its connection before returning, while ReadTable hands its open
 * connection to the returned reader. ReadTable and DeleteValuesAND build their WHERE text through
 * where. InsertValues and UpdateValues bind every value as @p0, @p1 and so on.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace elteNia.sqlLite
{
    /// <summary>
    /// 本地数据库 db\mydb.db（由 db\base.db 复制而来）
    /// </summary>
    public class SqLiteFactory
    {
        /// <summary>
        /// Created on the first GetInstance call.
        /// </summary>
        private static SqLiteFactory instance;
        private static readonly object locker = new object();

        /// <summary>
        /// Every call opens its own connection. In WAL mode a reader left open by a caller does not
        /// block the next write.
        /// </summary>
        private readonly string connectionString = "Data Source=" + Path.Combine("db", "mydb.db") + ";Journal Mode=Wal";

        private SqLiteFactory()
        {
        }

        public static SqLiteFactory GetInstance()
        {
            // The lock makes concurrent first calls share a single instance.
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new SqLiteFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// 查询。values are SQL literals as the callers give them, joined with AND; extra (order by,
        /// limit) is appended as given. Closing the reader closes its connection.
        /// </summary>
        public SQLiteDataReader ReadTable(string tableName, string[] items, string[] colNames, string[] operations, string[] colValues, string extra)
        {
            // For example, items {"a","b"}, colNames {"id"}, operations {"="} and colValues
            // {"'3'"} on table t give SELECT a, b FROM t WHERE id = '3'.
            string sql = "SELECT " + string.Join(", ", items) + " FROM " + tableName + where(colNames, operations, colValues);
            if (!string.IsNullOrEmpty(extra))
            {
                sql += " " + extra;
            }
            // The caller must close or dispose the reader; until then the connection stays open.
            SQLiteConnection connection = open();
            return new SQLiteCommand(sql, connection).ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// 按列顺序插入一行，所有值作为参数绑定，null 存为空字符串
        /// </summary>
        public int InsertValues(string tableName, string[] values)
        {
            // Values bind to columns in table order, so the array must list every column in order;
            // three values give VALUES (@p0, @p1, @p2).
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = "@p" + i;
            }
            return execute("INSERT INTO " + tableName + " VALUES (" + string.Join(", ", names) + ")", values);
        }

        /// <summary>
        /// 按键更新，所有值作为参数绑定
        /// </summary>
        public int UpdateValues(string tableName, string[] colNames, string[] colValues, string key, string value)
        {
            string[] sets = new string[colNames.Length];
            // One extra slot holds the key value, which is bound last.
            string[] values = new string[colNames.Length + 1];
            for (int i = 0; i < colNames.Length; i++)
            {
                sets[i] = colNames[i] + " = @p" + i;
                values[i] = colValues[i];
            }
            values[colNames.Length] = value;
            // For example, colNames {"a","b"} with key "id" gives UPDATE t SET a = @p0, b = @p1
            // WHERE id = @p2.
            return execute("UPDATE " + tableName + " SET " + string.Join(", ", sets) + " WHERE " + key + " = @p" + colNames.Length, values);
        }

        /// <summary>
        /// 删除满足全部条件的行，values are SQL literals as the callers give them
        /// </summary>
        public int DeleteValuesAND(string tableName, string[] colNames, string[] colValues, string[] operations)
        {
            // An empty value array, so nothing is bound and every condition lives in the SQL text.
            return execute("DELETE FROM " + tableName + where(colNames, operations, colValues), new string[0]);
        }

        private static string where(string[] colNames, string[] operations, string[] colValues)
        {
            // Reads the three arrays by the same index, so operations and colValues need at least
            // as many items as colNames. With no conditions the text ends in a bare WHERE and
            // cannot run, so every call needs at least one.
            string[] conditions = new string[colNames.Length];
            for (int i = 0; i < colNames.Length; i++)
            {
                conditions[i] = colNames[i] + " " + operations[i] + " " + colValues[i];
            }
            return " WHERE " + string.Join(" AND ", conditions);
        }

        private int execute(string sql, string[] values)
        {
            using (SQLiteConnection connection = open())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Null becomes an empty string, so these methods never store NULL.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                }
                // Returns the number of rows changed.
                return command.ExecuteNonQuery();
            }
        }

        private SQLiteConnection open()
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}

/*
 * Stores local data in one SQLite file. Open records the connection string and creates the tables,
 * and every later call opens its own connection, runs one command and disposes both. Models are
 * kept as JSON text keyed by their Id, in a table named after the model type. Such a table must
 * exist, and Open creates one for UserOptions and one for PhoneWindowDataModel.
 */
using Microsoft.Data.Sqlite;

namespace ZalveLix.Foundation
{
    /// <summary>
    /// 本地 SQLite 数据库。模型表按类型名存一行 (Id, json)。
    /// </summary>
    public static class VSQLite
    {
        private static string connectionString;

        /// <summary>
        /// 打开（不存在则创建）数据库文件并建表。
        /// </summary>
        public static void Open(string path)
        {
            // With pooling off, disposing a connection closes the file instead of keeping it open
            // for reuse.
            connectionString = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
            ExecuteNonQuery("""
                create table if not exists tips(id primary key, sync_op);
                create table if not exists paas_grop_control(sessionid primary key, remark);
                create table if not exists UserOptions(Id primary key, json);
                create table if not exists PhoneWindowDataModel(Id primary key, json);
                """);
        }

        private static SqliteCommand Command(SqliteConnection conn, string sql, (string name, object value)[] args)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in args)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        private static SqliteConnection Connect()
        {
            // Calls made before Open fail here with InvalidOperationException.
            var conn = new SqliteConnection(connectionString ?? throw new InvalidOperationException("VSQLite.Open was not called"));
            conn.Open();
            return conn;
        }

        public static int ExecuteNonQuery(string sql, params (string name, object value)[] args)
        {
            using var conn = Connect();
            using var cmd = Command(conn, sql, args);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 第一行第一列；无结果时返回 default。
        /// </summary>
        public static T ExecuteScalar<T>(string sql, params (string name, object value)[] args)
        {
            using var conn = Connect();
            using var cmd = Command(conn, sql, args);
            var value = cmd.ExecuteScalar();
            if (value == null || value is DBNull) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Converts the stored value to T. For example, an integer column read as long comes
            // back as int for ExecuteScalar<int>, and a nullable T converts to its underlying
            // type.
            return (T)Convert.ChangeType(value, type);
        }

        /// <summary>
        /// 按模型的 Id 写入（已有则替换）。
        /// </summary>
        public static void Insert<T>(T model)
        {
            // A missing Id property or a null Id throws.
            object id = typeof(T).GetProperty("Id")?.GetValue(model) ?? throw new ArgumentException($"{typeof(T).Name} has no Id");
            // replace into overwrites any row with the same Id, so saving a model twice keeps one
            // row.
            ExecuteNonQuery($"replace into {typeof(T).Name}(Id, json) values($id, $json)", ("$id", id), ("$json", model.Json()));
        }

        public static Task InsertAsync<T>(T model) => Task.Run(() => Insert(model));

        /// <summary>
        /// 按 Id 读出模型；没有时返回 default。
        /// </summary>
        public static T Select<T, K>(K id)
        {
            // No row gives a null string, which Json<T> turns into default.
            return ExecuteScalar<string>($"select json from {typeof(T).Name} where Id = $id", ("$id", id)).Json<T>();
        }
    }
}

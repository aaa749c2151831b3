// Stand-in for SQLiteSugar (not served here): only the members this program calls, on System.Data.SQLite.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLiteSugar
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class SqlSugarClient : IDisposable
    {
        private readonly SQLiteConnection m_connection;

        public SqlSugarClient(string connectionString)
        {
            m_connection = new SQLiteConnection(connectionString);
            m_connection.Open();
        }

        public bool IsEnableLogEvent { get; set; }
        public Action<string, SQLiteParameter[]> LogEventStarting { get; set; }

        public Queryable<T> Queryable<T>() where T : new() => new Queryable<T>(this);

        public object Insert<T>(T entity, bool isIdentity = true)
        {
            var key = KeyOf(typeof(T));
            var columns = typeof(T).GetProperties().Where(p => !(isIdentity && p == key)).ToList();
            Execute($"INSERT INTO {TableOf(typeof(T))} ({string.Join(", ", columns.Select(c => Quote(c.Name)))}) VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})",
                Parameters(entity, columns));
            return m_connection.LastInsertRowId;
        }

        public int Update<T>(T entity)
        {
            var key = KeyOf(typeof(T));
            var columns = typeof(T).GetProperties().Where(p => p != key);
            return Execute($"UPDATE {TableOf(typeof(T))} SET {string.Join(", ", columns.Select(c => Quote(c.Name) + " = @" + c.Name))} WHERE {Quote(key.Name)} = @{key.Name}",
                Parameters(entity, typeof(T).GetProperties()));
        }

        /// <summary>Updates by primary key when the key has a value and its row exists, else inserts.</summary>
        public void InsertOrUpdate<T>(T entity)
        {
            bool noKey = KeyOf(typeof(T)).GetValue(entity) == null;
            if (noKey || Update(entity) == 0) Insert(entity, noKey);
        }

        public int Delete<T>(T entity)
        {
            var key = KeyOf(typeof(T));
            return Execute($"DELETE FROM {TableOf(typeof(T))} WHERE {Quote(key.Name)} = @key", new SQLiteParameter("@key", key.GetValue(entity)));
        }

        internal SQLiteCommand Command(string sql, params SQLiteParameter[] parameters)
        {
            if (IsEnableLogEvent) LogEventStarting?.Invoke(sql, parameters);
            var command = new SQLiteCommand(sql, m_connection);
            command.Parameters.AddRange(parameters);
            return command;
        }

        private int Execute(string sql, params SQLiteParameter[] parameters)
        {
            using (var command = Command(sql, parameters)) return command.ExecuteNonQuery();
        }

        private static SQLiteParameter[] Parameters<T>(T entity, IEnumerable<PropertyInfo> columns) =>
            columns.Select(c => new SQLiteParameter("@" + c.Name, c.GetValue(entity))).ToArray();

        internal static string Quote(string name) => "\"" + name + "\"";

        internal static string TableOf(Type type) => Quote(type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name);

        private static PropertyInfo KeyOf(Type type) =>
            type.GetProperties().First(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);

        public void Dispose() => m_connection.Dispose();
    }

    public class Queryable<T> where T : new()
    {
        private readonly SqlSugarClient m_client;
        private readonly List<string> m_conditions = new List<string>();
        private readonly List<SQLiteParameter> m_parameters = new List<SQLiteParameter>();

        internal Queryable(SqlSugarClient client) { m_client = client; }

        /// <summary>Adds a condition of the form member == value.</summary>
        public Queryable<T> Where(Expression<Func<T, bool>> expression)
        {
            // Only a single member == value test is accepted here, and anything else throws
            // NotSupportedException; the library translates much wider expressions.
            if (!(expression.Body is BinaryExpression equal && equal.NodeType == ExpressionType.Equal && equal.Left is MemberExpression member))
                throw new NotSupportedException(expression.ToString());
            string name = "@p" + m_parameters.Count;
            m_conditions.Add(SqlSugarClient.Quote(member.Member.Name) + " = " + name);
            m_parameters.Add(new SQLiteParameter(name, Expression.Lambda(equal.Right).Compile().DynamicInvoke()));
            return this;
        }

        public List<T> ToList()
        {
            string where = m_conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", m_conditions);
            var list = new List<T>();
            using (var command = m_client.Command("SELECT * FROM " + SqlSugarClient.TableOf(typeof(T)) + where, m_parameters.ToArray()))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    foreach (var property in typeof(T).GetProperties())
                    {
                        object value = reader[property.Name];
                        if (value is DBNull) continue;
                        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(item, Convert.ChangeType(value, type));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        public T FirstOrDefault() => ToList().FirstOrDefault();
    }
}

/*
 * Opens SqlSugarClient connections to the password-protected SQLite file ua.db in the application
 * base directory, and can re-key that file. Each GetInstance call builds a new client that echoes
 * every SQL statement to the console. ChangePassword updates the static password, so connection
 * strings built after it use the new key.
 */
using SQLiteSugar;
using System;
using System.Data.SQLite;

namespace Easy.OPC.UA.Dao
{
    public class SugarDao
    {

        private static string password = "YOUR_DB_PASSWORD";

        public static string ConnectionString => "DataSource=" + AppDomain.CurrentDomain.BaseDirectory + @"ua.db"+ ";Password=" + password;


        /// <summary>
        /// Private constructor: only the static members are meant to be used.
        /// </summary>
        private SugarDao()
        {
            
        }

        public static SqlSugarClient GetInstance()
        {
            SqlSugarClient db = new SqlSugarClient(ConnectionString);
            db.IsEnableLogEvent = true; //打开SQL执行日志事件            
            db.LogEventStarting = (sql, par) =>
            {
                Console.WriteLine(sql + "\r\n");//输出到控制台               

            };
            return db;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="newPassword"></param>
        public static void ChangePassword(string newPassword)
        {
            SQLiteConnection connection = new SQLiteConnection();
            // 设置连接属性
            connection.ConnectionString = ConnectionString;

            // 打开数据库连接
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                // The original exception is folded into the message text rather than kept as the
                // inner exception.
                throw new Exception("无法连接到数据库!" + ex.Message);
            }
            connection.ChangePassword(newPassword);
            // Reached only if the re-key succeeded, so a failed ChangePassword leaves later
            // connection strings on the old password.
            password = newPassword;
            connection.Close();
        }

    }
}

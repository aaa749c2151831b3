/*
 * Starts the OPC UA server. CreateSchema builds the ua.db tables from schema.sql, and
 * CreateConfiguration allows user name and certificate logins with trust stores under the
 * program's pki folder. Start runs the schema step and then starts SampleServer with the given
 * configuration. Main keeps the server running until Enter is pressed, then stops it.
 */
using Easy.OPC.UA.Dao;
using Easy.OPC.UA.Server;
using Opc.Ua;
using System;
using System.Data.SQLite;
using System.IO;

namespace Easy.OPC.UA
{
    public static class Program
    {
        /// <summary>
        /// 用程序目录下的 schema.sql 创建 ua.db 的表
        /// </summary>
        public static void CreateSchema()
        {
            using (var connection = new SQLiteConnection(SugarDao.ConnectionString))
            {
                connection.Open();
                // The whole schema.sql text runs as one command. Start and every ManagerTests test
                // call this method, so the script also runs against a ua.db that already has its
                // tables.
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 服务配置: 用户名和证书两种登录方式, 证书目录在程序目录下
        /// </summary>
        public static ApplicationConfiguration CreateConfiguration()
        {
            string pki = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pki");
            var configuration = new ApplicationConfiguration();
            // Only user name and certificate tokens get a policy; no policy is added for anonymous
            // logins.
            configuration.ServerConfiguration.UserTokenPolicies.Add(new UserTokenPolicy { TokenType = UserTokenType.UserName });
            configuration.ServerConfiguration.UserTokenPolicies.Add(new UserTokenPolicy { TokenType = UserTokenType.Certificate });
            // Certificates used to sign in users are trusted from pki/trustedUser, and their
            // issuers from pki/issuerUser.
            configuration.SecurityConfiguration.TrustedUserCertificates = new CertificateTrustList { StorePath = Path.Combine(pki, "trustedUser") };
            configuration.SecurityConfiguration.UserIssuerCertificates = new CertificateTrustList { StorePath = Path.Combine(pki, "issuerUser") };
            configuration.SecurityConfiguration.RejectedCertificateStore = new CertificateStoreIdentifier { StorePath = Path.Combine(pki, "rejected") };
            return configuration;
        }

        /// <summary>
        /// 建表并用给定配置启动服务
        /// </summary>
        public static SampleServer Start(ApplicationConfiguration configuration)
        {
            CreateSchema();
            var server = new SampleServer();
            server.Start(configuration);
            return server;
        }

        public static void Main()
        {
            var server = Start(CreateConfiguration());
            Console.WriteLine("按回车键停止服务 (Press Enter to stop)");
            Console.ReadLine();
            server.Stop();
        }
    }
}

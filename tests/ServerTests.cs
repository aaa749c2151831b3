/*
 * Starts SampleServer through Program and checks its log lines, its ServerProperties and its
 * logins. User name and certificate tokens are driven through SessionManager.ActivateSession, and
 * the tests read the status code of the ServiceResultException thrown on rejection. The tests
 * share ua.db, today's log file and the pki folders, and one test rekeys the database, so the
 * assembly attribute runs all tests one after another.
 */
using Easy.OPC.UA.Entity;
using Easy.OPC.UA.Manager;
using Easy.OPC.UA.Server;
using Opc.Ua;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Easy.OPC.UA.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Reads the whole of today's log, so a line written by an earlier test or run also
        /// satisfies the Contains checks.
        /// </summary>
        private static string LogText() =>
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));

        [Fact]
        public void StartsAndStopsWithLogLines()
        {
            var server = Program.Start(Program.CreateConfiguration());
            server.Stop();

            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "ua.db")));
            Assert.Contains("\tOPC UA服务正在启动....\n", LogText());
            Assert.Contains("\topc ua服务正在停止....\n", LogText());
            Assert.Equal("Easy.OPU.UA", server.ServerProperties.ManufacturerName);
            Assert.Equal("Easy UPC UA Server", server.ServerProperties.ProductName);
            var version = typeof(SampleServer).Assembly.GetName().Version;
            // Utils reports on the calling assembly and is kept from inlining, so these values
            // come from the assembly that holds SampleServer.
            Assert.Equal(version.ToString(), server.ServerProperties.SoftwareVersion);
            Assert.Equal(version.Build.ToString(), server.ServerProperties.BuildNumber);
            Assert.Equal(File.GetLastWriteTimeUtc(typeof(SampleServer).Assembly.Location), server.ServerProperties.BuildDate);
        }

        [Fact]
        public void UserNameLoginChecksPasswordAgainstDatabase()
        {
            var sessions = Program.Start(Program.CreateConfiguration()).CurrentInstance.SessionManager;
            string name = "user" + Guid.NewGuid().ToString("N");
            // The user is added after the server starts, so the password is checked against the
            // database at login time.
            new UserManager().Add(new User { Name = name, Password = "secret", Created = DateTime.Now });

            var identity = sessions.ActivateSession(new UserNameIdentityToken { UserName = name, DecryptedPassword = "secret" });
            Assert.Equal(name, identity.DisplayName);
            Assert.Contains("\tUserName验证方式....\n", LogText());
            Assert.Contains("\tUserName Token Accepted: " + name + "\n", LogText());

            var wrong = Assert.Throws<ServiceResultException>(() =>
                sessions.ActivateSession(new UserNameIdentityToken { UserName = name, DecryptedPassword = "wrong" }));
            Assert.Equal(StatusCodes.BadIdentityTokenRejected, wrong.StatusCode);
            Assert.Contains("用户名或密码不正确", wrong.Message);

            // An empty password is rejected with the same code as a wrong one, but with
            // InvalidPassword in the message instead of the Chinese text.
            var empty = Assert.Throws<ServiceResultException>(() =>
                sessions.ActivateSession(new UserNameIdentityToken { UserName = name, DecryptedPassword = "" }));
            Assert.Equal(StatusCodes.BadIdentityTokenRejected, empty.StatusCode);
            Assert.Contains("InvalidPassword", empty.Message);
        }

        internal static X509Certificate2 Certificate(string subject, X509KeyUsageFlags usage)
        {
            // The certificate is self-signed with SHA-256 and valid from yesterday to tomorrow, so
            // neither the SHA-1 check nor its dates reject it. Its key usage extension is marked
            // critical.
            var request = new CertificateRequest(subject, ECDsa.Create(), HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        }

        private static void Trust(ApplicationConfiguration configuration, X509Certificate2 certificate)
        {
            string folder = configuration.SecurityConfiguration.TrustedUserCertificates.StorePath;
            var mgr = new CertificateManager(folder);
            mgr.GetCertificates();
            // The certificate is exported to a .cer in the program folder, then imported as
            // <thumbprint>.der into the trusted folder, where the validator compares thumbprints.
            string file = Path.Combine(AppContext.BaseDirectory, certificate.Thumbprint + ".cer");
            File.WriteAllBytes(file, certificate.Export(X509ContentType.Cert));
            mgr.ImportCert(file, Path.Combine(folder, certificate.Thumbprint + ".der"));
        }

        [Fact]
        public void X509LoginNeedsTrustedSigningCertificate()
        {
            var configuration = Program.CreateConfiguration();
            var sessions = Program.Start(configuration).CurrentInstance.SessionManager;
            var trusted = Certificate("CN=trusted" + Guid.NewGuid().ToString("N"), X509KeyUsageFlags.DigitalSignature);
            var noSigning = Certificate("CN=nosigning", X509KeyUsageFlags.KeyEncipherment);
            Trust(configuration, trusted);
            // noSigning is trusted too, so its failure can only come from its key usage lacking
            // DigitalSignature.
            Trust(configuration, noSigning);

            var identity = sessions.ActivateSession(new X509IdentityToken { Certificate = trusted });
            Assert.Equal(trusted.Subject, identity.DisplayName);
            Assert.Contains("\tX509 Token Accepted: " + trusted.Subject + "\n", LogText());

            var untrusted = Assert.Throws<ServiceResultException>(() =>
                sessions.ActivateSession(new X509IdentityToken { Certificate = Certificate("CN=stranger", X509KeyUsageFlags.DigitalSignature) }));
            // The validator's untrusted error surfaces as BadIdentityTokenRejected, whereas the
            // missing signing usage below gives BadIdentityTokenInvalid.
            Assert.Equal(StatusCodes.BadIdentityTokenRejected, untrusted.StatusCode);
            Assert.Contains("UntrustedCertificate", untrusted.Message);

            var invalid = Assert.Throws<ServiceResultException>(() =>
                sessions.ActivateSession(new X509IdentityToken { Certificate = noSigning }));
            Assert.Equal(StatusCodes.BadIdentityTokenInvalid, invalid.StatusCode);
            Assert.Contains("InvalidCertificate", invalid.Message);
        }
    }
}

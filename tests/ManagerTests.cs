/*
 * Tests the managers against the program's real ua.db and folders. UserManager adds, finds,
 * validates, updates and deletes users, and ConfigManager writes and reads configs. SugarDao
 * rekeys the database, and CertificateManager lists, imports and deletes trusted certificates.
 * NodeClass and Element read their attributes from XML. Names and folders carry a fresh Guid so
 * that rows and files from earlier runs or other tests do not match.
 */
using Easy.OPC.UA.Dao;
using Easy.OPC.UA.Entity;
using Easy.OPC.UA.Manager;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Xunit;

namespace Easy.OPC.UA.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the schema script runs before every test.
        /// </summary>
        public ManagerTests() { Program.CreateSchema(); }

        [Fact]
        public void UsersAreAddedFoundValidatedUpdatedAndDeleted()
        {
            var mgr = new UserManager();
            string a = "a" + Guid.NewGuid().ToString("N"), b = "b" + Guid.NewGuid().ToString("N");
            mgr.Add(new User { Name = a, Password = "pa", Created = new DateTime(2024, 5, 6, 7, 8, 9), Mark = "first" });
            mgr.Add(new User { Name = b, Password = "pb", Created = DateTime.Now });

            Assert.Equal(2, mgr.GetUsers().Count(u => u.Name == a || u.Name == b));
            var found = mgr.GetUser(a, "pa");
            // The stored password must differ from the plain text, yet GetUser with the plain text
            // still finds the row.
            Assert.NotEqual("pa", found.Password);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), found.Created);
            Assert.Equal("first", mgr.GetUser(found.Id).Mark);
            // A wrong password gives null rather than an exception.
            Assert.Null(mgr.GetUser(a, "pb"));
            Assert.True(mgr.Validate(new User { Name = a, Password = "pa" }));
            Assert.False(mgr.Validate(new User { Name = a, Password = "pb" }));

            found.Mark = "changed";
            // Update gets the stored, already transformed password here, and validation with pa
            // must still pass, so an unchanged stored password is kept as it is.
            mgr.Update(found);
            Assert.Equal("changed", mgr.GetUser(found.Id).Mark);
            Assert.True(mgr.Validate(new User { Name = a, Password = "pa" }));
            // A new plain password, pc, is stored transformed on Update and then validates.
            found.Password = "pc";
            mgr.Update(found);
            Assert.NotEqual("pc", mgr.GetUser(found.Id).Password);
            Assert.True(mgr.Validate(new User { Name = a, Password = "pc" }));
            mgr.Delete(found);
            Assert.Null(mgr.GetUser(found.Id));
            Assert.NotNull(mgr.GetUser(b, "pb"));

            Assert.Throws<ArgumentNullException>(() => mgr.Add(null));
            Assert.Throws<ArgumentNullException>(() => mgr.Validate(null));
        }

        [Fact]
        public void ConfigsAreInsertedUpdatedAndRead()
        {
            var mgr = new ConfigManager();
            string key = "k" + Guid.NewGuid().ToString("N");
            // Without an Id, Update adds a row. With the stored Id it changes that row, so one row
            // with value 2 remains for the key.
            mgr.Update(new Config { Key = key, Value = "1" });
            var stored = mgr.GetConfigs().Single(c => c.Key == key);
            mgr.Update(new Config { Id = stored.Id, Key = key, Value = "2" });
            mgr.Update(new List<Config> { new Config { Key = key + "x", Value = "x" }, new Config { Key = key + "y", Value = "y" } });

            Assert.Equal("2", mgr.GetConfigValue(key));
            Assert.Single(mgr.GetConfigs(), c => c.Key == key);
            Assert.Equal("y", mgr.GetConfigValue(key + "y"));
            Assert.Null(mgr.GetConfigValue(key + "missing"));
        }

        [Fact]
        public void ChangePasswordRekeysDatabase()
        {
            var builder = new SQLiteConnectionStringBuilder(SugarDao.ConnectionString);
            string oldPassword = builder.Password;
            // Afterwards the managers must still open ua.db with the new key. A connection using
            // the old password opens but fails on its first query.
            SugarDao.ChangePassword("new key");
            try
            {
                Assert.NotNull(new UserManager().GetUsers());
                using (var connection = new SQLiteConnection(builder.ConnectionString))
                {
                    connection.Open();
                    Assert.Throws<SQLiteException>(() => new SQLiteCommand("SELECT count(*) FROM \"user\"", connection).ExecuteScalar());
                }
            }
            finally
            {
                // Restoring the old password in finally keeps ua.db readable for later tests, even
                // when an assert fails.
                SugarDao.ChangePassword(oldPassword);
            }
            Assert.NotNull(new UserManager().GetUsers());
        }

        [Fact]
        public void TrustedCertificatesAreListedImportedAndDeleted()
        {
            string root = Path.Combine(AppContext.BaseDirectory, "certs" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "trusted");
            var mgr = new CertificateManager(folder);
            Assert.Empty(mgr.GetCertificates());
            Assert.True(Directory.Exists(folder));

            string source = Path.Combine(root, "a.cer");
            File.WriteAllBytes(source, ServerTests.Certificate("CN=a", X509KeyUsageFlags.DigitalSignature).RawData);
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The destination may start with %CommonApplicationData%, which ImportCert must
            // expand. The relative path from that folder to the test folder leads to the same
            // a.der.
            mgr.ImportCert(source, Path.Combine("%CommonApplicationData%", Path.GetRelativePath(common, folder), "a.der"));
            mgr.ImportCert(source, Path.Combine(folder, "b.der"));
            // A file without the .der extension must not be listed.
            File.WriteAllText(Path.Combine(folder, "note.txt"), "not a certificate");

            // The list is sorted by name so the check does not depend on the order in which files
            // are listed.
            var certs = mgr.GetCertificates().OrderBy(c => c.FileName).ToList();
            Assert.Equal(new[] { "a.der", "b.der" }, certs.Select(c => c.FileName));
            Assert.Equal(Path.Combine(folder, "a.der"), certs[0].FullFileName);

            mgr.Delete(certs[0]);
            mgr.Delete("b.der");
            Assert.Empty(mgr.GetCertificates());
        }

        [Fact]
        public void NodeDefinitionsAreReadFromXml()
        {
            var node = new NodeClass();
            node.LoadByXmlElement(XElement.Parse("<Class Name=\"Pump\" Description=\"A pump\" />"));
            Assert.Equal(("Pump", "A pump"), (node.Name, node.Description));

            var full = new Element();
            full.LoadByXmlElement(XElement.Parse("<Element Name=\"Speed\" Description=\"rpm\" DataType=\"Double\" Writable=\"true\" Array=\"false\" DefaultValue=\"1.5\" />"));
            Assert.Equal(("Speed", "rpm", "Double", "true", "false", "1.5"), (full.Name, full.Description, full.DataType, full.Writable, full.Array, full.DefaultValue));

            var bare = new Element();
            bare.LoadByXmlElement(XElement.Parse("<Element Name=\"On\" DataType=\"Boolean\" Writable=\"false\" Array=\"false\" />"));
            // Missing Description and DefaultValue attributes give empty strings, not null.
            Assert.Equal(("", ""), (bare.Description, bare.DefaultValue));
        }
    }
}

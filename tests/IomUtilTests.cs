/*
 * Calls IomUtil against a new SQLite database for each test. The constructor builds that database
 * in a fresh temp folder from the Aras.IOM stub's schema and sample data, then points
 * INNOVATOR_DB_DIR at the folder. Dispose clears the variable and deletes the folder. The class is
 * not in the Host collection, so it leaves the running host's database alone.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;
using Fenromex.SP.Innovator.WebParts.Utils;
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The Innovator rules the web parts rest on, through IomUtil against a fresh sample database</summary>
    public class IomUtilTests : IDisposable
    {
        /// <summary>
        /// Bicycle part id, also used by the other test classes for the home page and the expected
        /// redirects.
        /// </summary>
        internal const string Bicycle = "10000000000000000000000000001000";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public IomUtilTests()
        {
            Directory.CreateDirectory(_folder);
            string stub = Path.Combine(Repository.Root, "stubs", "Aras.IOM");
            Repository.Sql(Database, File.ReadAllText(Path.Combine(stub, "schema.sql")) + File.ReadAllText(Path.Combine(stub, "sample-data.sql")));
            Environment.SetEnvironmentVariable("INNOVATOR_DB_DIR", _folder);
        }

        private string Database
        {
            get { return Path.Combine(_folder, "InnovatorSolutions.db"); }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("INNOVATOR_DB_DIR", null);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Collects every Item under any Result element of the SOAP reply.
        /// </summary>
        private static XmlNodeList Items(string soap)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(soap);
            return doc.SelectNodes("//Result/Item");
        }

        [Fact]
        public void GetPartECOsFindsEveryGenerationOfThePartAndNoOtherPart()
        {
            XmlNodeList ecos = Items(IomUtil.GetPartECOs(Bicycle));

            Assert.Equal(1, ecos.Count);
            Assert.Equal("ECO-0001", ecos[0]["item_number"].InnerText);
        }

        [Fact]
        public void CreatePartECOStoresTheEcoWithItsAffectedItemOwnerAndManager()
        {
            Assert.True(IomUtil.CreatePartECO("10000000000000000000000000003000", "Brass bell", "Corrosion", "Design Engineer"));
            // The same part with the owner "Nobody" is expected to make CreatePartECO return
            // false.
            Assert.False(IomUtil.CreatePartECO("10000000000000000000000000003000", "Silver bell", "Corrosion", "Nobody"));

            XmlNodeList ecos = Items(IomUtil.GetPartECOs("10000000000000000000000000003000"));
            // The reply holds more than one ECO, so the new one is picked among its siblings by
            // its description.
            XmlElement eco = (XmlElement)ecos[0].ParentNode.SelectSingleNode("Item[description='Brass bell']");
            Assert.Equal(2, ecos.Count);
            Assert.Equal("Corrosion", eco["change_reason"].InnerText);
            Assert.Equal("Design Engineer", eco["owned_by_id"].GetAttribute("keyed_name"));
            // The manager is never passed in, yet it must come out as Change Specialist I.
            Assert.Equal("Change Specialist I", eco["managed_by_id"].GetAttribute("keyed_name"));
            Assert.Equal("change", Repository.Sql(Database, "select action from AFFECTED_ITEM B inner join SIMPLE_ECO_AFFECTED_ITEM A on A.related_id = B.id where A.source_id = '" + eco.GetAttribute("id") + "'"));
        }

        [Fact]
        public void AWrongPasswordFailsTheLogin()
        {
            // Sets every user's password to the same value, so the login that GetIomInstance
            // performs must fail with a SecurityException.
            Repository.Sql(Database, "update \"USER\" set password = 'x'");

            Assert.Throws<SecurityException>(() => IomUtil.GetIomInstance());
        }
    }
}

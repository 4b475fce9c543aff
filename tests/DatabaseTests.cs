/*
 * Tests the index database directly through SharePointObjectsDatabase instances from the shared
 * SqlServer fixture. It checks which stored site objects come back for indexing, and how upgrade
 * scripts in the menu feature's folder are chosen and recorded as the version. Dispose clears
 * HttpContext.Current after each test.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the index database as the part stores and upgrades it, on the SQL Server stand-in.</summary>
    public class DatabaseTests : IClassFixture<SqlServer>, IDisposable
    {
        private readonly SqlServer _sql;
        public DatabaseTests(SqlServer sql) { _sql = sql; }
        public void Dispose() { System.Web.HttpContext.Current = null; }

        private SharePointObjectsDatabase NewDatabase() { return _sql.ExampleDatabase(); }

        private static string MenuFeatureFolder
        {
            // Root folder of the installed menu feature, looked up by its definition id; the
            // upgrade scripts are written here.
            get { return SPFarm.Local.FeatureDefinitions[new Guid("A2D3E4E5-34AB-4c2d-8BCE-44271AF94542")].RootDirectory; }
        }

        [Fact]
        public void OnlyIndexedSiteObjectsAreToIndex()
        {
            SharePointObjectsDatabase database = NewDatabase();
            SPSite site = new SPSite("http://localhost/");
            var store = new SiteObjectStore(SPFarm.Local.Id, site.WebApplication.Id, site.ID, site.RootWeb.ID, database);
            var stored = new SiteObject("{0A1B2C3D-0000-0000-0000-000000000001}", "Project Code", SiteObjectType.SiteColumn)
            {
                FarmId = SPFarm.Local.Id, WebApplicationId = site.WebApplication.Id, SiteId = site.ID, WebId = site.RootWeb.ID,
                Index = false, IndexScope = ObjectReferenceScope.SiteCollection, IndexByProperty = IndexByProperty.InternalName, IndexId = "ProjectCode"
            };
            // With Index false the stored object is not returned for indexing. Updating the same
            // object with Index true makes it the one row.
            store.UpdateSiteObject(stored);
            Assert.Equal(0, store.GetIndexObjects().Rows.Count);
            stored.Index = true;
            store.UpdateSiteObject(stored);
            Assert.Equal(1, store.GetIndexObjects().Rows.Count);
        }

        [Fact]
        public void OnlyANewerUpgradeFileIsRunAndItsVersionRecorded()
        {
            SharePointObjectsDatabase database = NewDatabase();
            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_1.sql"), "CREATE TABLE Older (Id int)");
            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_next.sql"), "CREATE TABLE Unparsable (Id int)");
            // Neither the version-1 file nor the one named _next makes an upgrade needed.
            Assert.False(database.NeedsUpgrade);

            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_3.sql"), "CREATE TABLE Newer (Id int)\nGO\nINSERT INTO Newer (Id) VALUES (3)\nGO\n");
            Assert.True(database.NeedsUpgrade);
            database.Upgrade();

            Assert.Equal(3, new VersionInfo(database).DatabaseVersion);
            Assert.False(database.NeedsUpgrade);
            // The Older table was never created, so this insert throws. The insert into Newer
            // works because the version-3 script ran.
            Assert.Throws<SharePointObjectsException>(() => database.RunSQLCommand("INSERT INTO Older (Id) VALUES (1)"));
            database.RunSQLCommand("INSERT INTO Newer (Id) VALUES (4)");
        }
    }
}

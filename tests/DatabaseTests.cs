using System;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the index database as the part creates, reads and upgrades it, on the SQL Server stand-in.</summary>
    public class DatabaseTests : IClassFixture<SqlServer>, IDisposable
    {
        private readonly SqlServer _sql;
        public DatabaseTests(SqlServer sql) { _sql = sql; }
        public void Dispose() { System.Web.HttpContext.Current = null; }

        private SharePointObjectsDatabase NewDatabase() { return _sql.ExampleDatabase(); }

        private static string MenuFeatureFolder
        {
            get { return SPFarm.Local.FeatureDefinitions[new Guid("A2D3E4E5-34AB-4c2d-8BCE-44271AF94542")].RootDirectory; }
        }

        [Fact]
        public void ProvisioningCreatesTheDatabaseAndRecordsVersionOneByTheCurrentUser()
        {
            SharePointObjectsDatabase database = NewDatabase();

            Assert.True(database.Exists);
            Assert.Same(database, SharePointObjectsDatabase.GetDatabase());
            var version = new VersionInfo(database);
            Assert.Equal(1, version.DatabaseVersion);
            Assert.Equal("EXAMPLE\\admin", version.CreatedBy);
            Assert.InRange(version.Created, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(LicensingMode.FullLicense, version.License.LicensingMode);

            database.Unprovision();
            Assert.False(database.Exists);
        }

        [Fact]
        public void ASiteObjectIsStoredAndReadBackAndOnlyIndexedObjectsAreToIndex()
        {
            SharePointObjectsDatabase database = NewDatabase();
            SPSite site = new SPSite("http://localhost/");
            var store = new SiteObjectStore(SPFarm.Local.Id, site.WebApplication.Id, site.ID, site.RootWeb.ID, database);
            var stored = new SiteObject("{0A1B2C3D-0000-0000-0000-000000000001}", "Project Code", SiteObjectType.SiteColumn)
            {
                FarmId = SPFarm.Local.Id, WebApplicationId = site.WebApplication.Id, SiteId = site.ID, WebId = site.RootWeb.ID,
                Index = false, IndexScope = ObjectReferenceScope.SiteCollection, IndexByProperty = IndexByProperty.InternalName, IndexItems = true, IndexId = "ProjectCode"
            };
            store.UpdateSiteObject(stored);
            Assert.Equal(0, store.GetIndexObjects().Rows.Count);
            stored.Index = true;
            store.UpdateSiteObject(stored);

            DataTable table = store.GetSiteObjects(SiteObjectType.SiteColumn);
            var read = new SiteObject();
            store.ReadDataRow(table.Rows.Cast<DataRow>().Single(), read);
            Assert.Equal(stored.Id, read.Id);
            Assert.Equal(site.ID, read.SiteId);
            Assert.True(read.Index);
            Assert.True(read.IndexItems);
            Assert.Equal(ObjectReferenceScope.SiteCollection, read.IndexScope);
            Assert.Equal(IndexByProperty.InternalName, read.IndexByProperty);
            Assert.Equal("ProjectCode", read.IndexId);
            Assert.Null(read.Url);
            Assert.Equal(0, store.GetSiteObjects(SiteObjectType.ContentType).Rows.Count);
            Assert.Equal(1, store.GetIndexObjects().Rows.Count);
        }

        [Fact]
        public void SiteInfoIsSavedAndReadAndSavingOptionsKeepsTheIndexDate()
        {
            SharePointObjectsDatabase database = NewDatabase();
            SPSite site = new SPSite("http://localhost/hr");
            SPWeb hr = site.OpenWeb();
            var info = new SiteInfoStore(site.ID, hr.ID, site.WebApplication.Id, SPFarm.Local.Id, database);
            Assert.False(info.GetInfo());

            SiteInfoStore.IndexComplete(site, hr, database);
            Assert.True(info.GetInfo());
            Assert.Equal("HR", info.Title);
            Assert.Equal("Home", info.SiteCollectionTitle);
            DateTime indexed = info.Indexed;

            new SiteInfoStore(site.ID, hr.ID, site.WebApplication.Id, SPFarm.Local.Id, "Human Resources", hr.Url, "Home", site.Url, database).SaveSiteInfo();
            Assert.True(info.GetInfo());
            Assert.Equal("Human Resources", info.Title);
            Assert.Equal(indexed, info.Indexed);
        }

        [Fact]
        public void OnlyANewerUpgradeFileIsRunAndItsVersionRecorded()
        {
            SharePointObjectsDatabase database = NewDatabase();
            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_1.sql"), "CREATE TABLE Older (Id int)");
            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_next.sql"), "CREATE TABLE Unparsable (Id int)");
            Assert.False(database.NeedsUpgrade);

            File.WriteAllText(Path.Combine(MenuFeatureFolder, "UpgradeDatabase_3.sql"), "CREATE TABLE Newer (Id int)\nGO\nINSERT INTO Newer (Id) VALUES (3)\nGO\n");
            Assert.True(database.NeedsUpgrade);
            database.Upgrade();

            Assert.Equal(3, new VersionInfo(database).DatabaseVersion);
            Assert.False(database.NeedsUpgrade);
            Assert.Throws<SharePointObjectsException>(() => database.RunSQLCommand("INSERT INTO Older (Id) VALUES (1)"));
            database.RunSQLCommand("INSERT INTO Newer (Id) VALUES (4)");
        }
    }
}

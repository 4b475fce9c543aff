/*
 * Walks the database setup page in Central Administration through create, upgrade and delete with
 * the Browser client. The upgrade scripts are written into the installed menu feature folder under
 * the site's folder. After each post the page is fetched again, and its labels and the caption of
 * its action button are read, so each step depends on the state the previous one left.
 */
using System.IO;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the database setup page in Central Administration of the example site.</summary>
    public class DatabaseSetupPageTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite _site;
        public DatabaseSetupPageTests(ExampleSite site) { _site = site; }

        [Fact]
        public void TheSetupPageCreatesUpgradesAndDeletesTheDatabase()
        {
            var browser = new Browser();
            string url = _site.Admin("/_layouts/TALNEDOR/DatabaseSetupPage.aspx");
            Page page = browser.Get(url);
            Assert.Equal("Database does not exist. Click the 'Create' button to create the database.", page.Field("labelStatus"));
            Assert.Equal("Create", page.Field("buttonCreatePage"));

            // Creating answers with a redirect rather than a page, so the state is read with a
            // fresh Get.
            Assert.Equal(302, browser.Post(page, "buttonCreatePage").Status);
            page = browser.Get(url);
            Assert.Equal("Database is up to date. No further action required.", page.Field("labelStatus"));
            Assert.Equal("1", page.Field("labelVersion"));
            Assert.Equal("EXAMPLE\\admin", page.Field("labelCreatedBy"));
            Assert.Equal("FullLicense", page.Field("labelLicenseType"));
            Assert.Equal("SharePoint Objects database", page.Field("labelDatabase"));
            // The database server listens on the port after the site's.
            Assert.Equal("127.0.0.1," + (_site.Port + 1), page.Field("labelServer"));

            string menuFeature = Path.Combine(_site.Folder, "hive", "TEMPLATE", "FEATURES", "TALNEDOR.SharePointObjects.Menu");
            // The version-3 script alters the table that the version-2 script creates, and the
            // upgrade reaches version 3 with the files written in reverse order.
            File.WriteAllText(Path.Combine(menuFeature, "UpgradeDatabase_3.sql"), "ALTER TABLE Notes ADD Author nvarchar(100) NULL\nGO\n");
            File.WriteAllText(Path.Combine(menuFeature, "UpgradeDatabase_2.sql"), "CREATE TABLE Notes (Note nvarchar(100) NULL)\nGO\n");
            page = browser.Get(url);
            Assert.Equal("Upgrade", page.Field("buttonCreatePage"));
            browser.Post(page, "buttonCreatePage");
            page = browser.Get(url);
            Assert.Equal("3", page.Field("labelVersion"));
            Assert.Equal("OK", page.Field("buttonCreatePage"));

            browser.Post(page, "buttonDelete");
            Assert.Equal("Create", browser.Get(url).Field("buttonCreatePage"));
        }
    }
}

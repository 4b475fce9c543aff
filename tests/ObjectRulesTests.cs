/*
 * Tests the rules behind the object pages without a browser. They cover sorting an object list by
 * name in both directions, building a reference from a data row that lacks most columns, and
 * telling the object type from a page's file name. They also build an item's display form link
 * from a list view URL.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the rules the object pages rest on.</summary>
    public class ObjectRulesTests : IClassFixture<SqlServer>, IDisposable
    {
        private readonly SqlServer _sql;
        public ObjectRulesTests(SqlServer sql) { _sql = sql; }
        public void Dispose() { System.Web.HttpContext.Current = null; }

        [Fact]
        public void AnObjectListSortsByNameBothWays()
        {
            SharePointObjectsDatabase database = _sql.ExampleDatabase();
            var site = new SPSite("http://localhost/");
            var list = new ContentTypeList(LicensingMode.FullLicense, site, site.RootWeb, SPFarm.Local.Id, database);
            list.LoadFromWeb(string.Empty, string.Empty);
            string[] names = { "Document", "Folder", "Item", "Project Task", "System" };
            list.Sort("Name", SortDirection.Ascending);
            Assert.Equal(names, list.Items.Select(o => o.Name));
            list.Sort("Name", SortDirection.Descending);
            // Descending order must be the exact reverse of the ascending names.
            Assert.Equal(names.Reverse(), list.Items.Select(o => o.Name));
        }

        [Fact]
        public void AReferenceRowKeepsTheColumnsItHasAndSkipsTheOthers()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Name");
            table.Rows.Add("Documents");
            // Columns missing from the row are skipped without error: Name is read and the
            // reference type stays Unknown.
            var reference = new ObjectReference(table.Rows[0]);
            Assert.Equal("Documents", reference.Name);
            Assert.Equal(ObjectReferenceType.Unknown, reference.ObjectReferenceType);
        }

        [Theory]
        [InlineData("http://host/_layouts/TALNEDOR/sofeaturedefinition.aspx", SiteObjectType.FeatureDefinition)]
        [InlineData("http://host/sub/_layouts/TALNEDOR/SOContentType.aspx?x=1", SiteObjectType.ContentType)]
        [InlineData("http://host/_layouts/TALNEDOR/SOSharePointGroup.aspx", SiteObjectType.SharePointGroup)]
        [InlineData("http://host/_layouts/TALNEDOR/SiteColumnPage.aspx", SiteObjectType.SiteColumn)]
        public void ThePageNameTellsTheObjectType(string url, SiteObjectType type)
        {
            // The file name is matched ignoring case, and a sub-web path or a query string does
            // not change the result.
            Assert.Equal(type, Globals.GetSiteObjectTypeFromUrl(new Uri(url)));
        }

        [Theory]
        [InlineData("http://h/Shared Documents/Forms/AllItems.aspx", "http://h/Shared Documents/Forms/DispForm.aspx?ID=1")]
        [InlineData("http://h/Lists/Tasks/AllItems.aspx", "http://h/Lists/Tasks/DispForm.aspx?ID=1")]
        [InlineData("http://h/Lists/Tasks", "http://h/Lists/Tasks/1_.000")]
        public void AnItemLinksToItsDisplayFormBesideTheView(string viewUrl, string expected)
        {
            TestFarm.Example();
            SPListItem item = new SPSite("http://localhost/").RootWeb.Lists["Tasks"].GetItemById(1);
            // A view page under Forms or directly in the list folder gives DispForm.aspx?ID=<item
            // id> beside it. A view URL with no page gives back the third argument as it was
            // passed.
            Assert.Equal(expected, Globals.GetItemUrl(viewUrl, item, "http://h/Lists/Tasks/1_.000"));
        }
    }
}

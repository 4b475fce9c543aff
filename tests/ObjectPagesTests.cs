/*
 * Exercises the example site's object pages as an administrator would use them. The
 * ObjectPagesSite fixture loads the content type page once before anything is set up. It then
 * creates the index database and activates the indexer, so every test shares one prepared site
 * while that first page keeps the empty state. Tests pick a row by posting the grid's Select
 * command, save it as indexed and run the index. They then read the reference list under its type,
 * search and scope filters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>The example site as an administrator finds it before and after creating the index database and activating the indexer.</summary>
    public sealed class ObjectPagesSite : IDisposable
    {
        /// <summary>
        /// Owned by this fixture and disposed together with it.
        /// </summary>
        public readonly ExampleSite Site = new ExampleSite();
        public readonly Page WithoutDatabase;

        public ObjectPagesSite()
        {
            var browser = new Browser();
            // Captured before the database is created, so it is the only view of the site without
            // one.
            WithoutDatabase = browser.Get(Site.Content("/_layouts/TALNEDOR/socontenttype.aspx"));
            browser.Post(browser.Get(Site.Admin("/_layouts/TALNEDOR/DatabaseSetupPage.aspx")), "buttonCreatePage");
            Site.Host("action=activate&feature=TALNEDOR.SharePointObjects.Indexer&url=" + Site.Content("/"));
        }

        public void Dispose() { Site.Dispose(); }
    }

    /// <summary>003: the object pages (site columns, content types, groups, feature definitions) through the example site.</summary>
    public class ObjectPagesTests : IClassFixture<ObjectPagesSite>
    {
        private readonly ObjectPagesSite _fixture;
        private readonly ExampleSite _site;
        public ObjectPagesTests(ObjectPagesSite fixture) { _fixture = fixture; _site = fixture.Site; }

        private static string[] Names(Page page, string grid)
        {
            // The lazy match stops at the grid's first closing table tag. If the grid is absent,
            // the match is empty and no names are returned.
            Match table = Regex.Match(page.Html, "id=\"" + grid + "_SortGrid_grid\".*?</table>", RegexOptions.Singleline);
            // Left-aligned cells hold the names, read in row order.
            return Regex.Matches(table.Value, "<td align=\"left\">([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static Page Select(Browser browser, Page page, string grid, string name)
        {
            // The row index comes from the page passed in, so the Select postback must be sent
            // from that same page. A name not listed fails the test.
            int row = Array.IndexOf(Names(page, grid), name);
            Assert.True(row >= 0, name + " is not listed");
            return browser.Post(page, null, "__EVENTTARGET", grid + "$SortGrid_grid", "__EVENTARGUMENT", "Select$" + row);
        }

        /// <summary>Selects the object, saves it as indexed with the options given, runs the index and selects it again in the indexed grid.</summary>
        private Page IndexAndSelect(Browser browser, string url, string name, string scope, string indexBy, string indexItems = null)
        {
            Page page = Select(browser, browser.Get(url), "siteObjectGrid", name);
            Assert.Equal(name, page.Field("selectedObject_linkSelectedSiteObject"));
            // After saving, the object must be listed in the indexed grid and no longer in the
            // not-indexed one.
            Assert.Equal(302, browser.Post(page, "selectedObject$buttonSaveOptions", "selectedObject$indexObject", "on", "selectedObject$indexItems", indexItems,
                "selectedObject$selectIndexScope", scope, "selectedObject$selectIndexBy", indexBy).Status);
            page = browser.Get(url);
            Assert.Contains(name, Names(page, "siteObjectGridIndexed"));
            Assert.DoesNotContain(name, Names(page, "siteObjectGrid"));
            if (page.Field("siteInfo_labelIndexed") == "SharePoint Objects Timerjob not installed.")
            {
                // Central Administration has no indexer job of its own: the content web application's job indexes.
                _site.Host("action=runjob&job=TALNEDOR.SharePointObjects.IndexerJob&url=" + _site.Content("/"));
            }
            else
            {
                // Posting the runIndex postback indexes the site from the page itself. The label
                // must then stop saying the site has not been indexed.
                Assert.Equal(302, browser.Post(page, null, "__EVENTTARGET", "siteInfo$runIndex", "__EVENTARGUMENT", "").Status);
                page = browser.Get(url);
                Assert.NotEqual("This site has not been indexed.", page.Field("siteInfo_labelIndexed"));
            }
            // The page is read again after indexing, so the row index matches the grid as it now
            // stands.
            return Select(browser, page, "siteObjectGridIndexed", name);
        }

        [Fact]
        public void APageWithoutADatabaseSaysSoAndListsNothing()
        {
            Assert.Equal("No SharePoint Objects Database found.", _fixture.WithoutDatabase.Field("siteInfo_labelIndexed"));
            Assert.Empty(Names(_fixture.WithoutDatabase, "siteObjectGrid"));
        }

        [Fact]
        public void TheContentTypePageFiltersIndexesAndListsWhereTheTypeIsUsed()
        {
            var browser = new Browser();
            string url = _site.Content("/_layouts/TALNEDOR/socontenttype.aspx");
            Page page = browser.Get(url);
            // The grid lists the five root content types. The group filter narrows them to the
            // custom group, and the search matches names ignoring case, so 'doc' finds Document.
            Assert.Equal(new[] { "Document", "Folder", "Item", "Project Task", "System" }, Names(page, "siteObjectGrid"));
            Assert.Equal(new[] { "Project Task" }, Names(browser.Post(page, null, "siteObjectGrid$selectGroup", "TALNEDOR Content Types"), "siteObjectGrid"));
            Assert.Equal(new[] { "Document" }, Names(browser.Post(page, null, "siteObjectGrid$searchSiteObject", "doc"), "siteObjectGrid"));

            // Indexed by display name at SiteCollection scope with item indexing on. The first
            // view of the reference list counts four uses.
            page = IndexAndSelect(browser, url, "Project Task", "SiteCollection", "DisplayName", "on");
            Assert.Equal("4 SharePoint Objects using content type 'Project Task' in the selected scope.", page.Field("referenceList_labelSelectComment"));
            Assert.Contains(">Launch website</a>", page.Html);

            // Each filter is posted from the same first page. Type ContentTypeList leaves one
            // list, the search 'office' one item, and SiteCollection scope five uses.
            Page lists = browser.Post(page, null, "referenceList$selectReferenceType", "ContentTypeList");
            Assert.Equal("1 SharePoint Objects using content type 'Project Task' in the selected scope.", lists.Field("referenceList_labelSelectComment"));
            Page search = browser.Post(page, null, "referenceList$searchReferences", "office");
            Assert.Equal("1 SharePoint Objects using content type 'Project Task' in the selected scope.", search.Field("referenceList_labelSelectComment"));
            Page site = browser.Post(page, null, "referenceList$selectScope", "SiteCollection");
            Assert.Equal("5 SharePoint Objects using content type 'Project Task' in the selected scope.", site.Field("referenceList_labelSelectComment"));
        }

        [Fact]
        public void TheSiteColumnPageIndexesAColumnByItsInternalName()
        {
            var browser = new Browser();
            // Columns are listed as 'Display name (InternalName)'. Saving again with an empty
            // scope and index-by still answers with a 302.
            Page page = IndexAndSelect(browser, _site.Content("/_layouts/TALNEDOR/SiteColumnPage.aspx"), "Project Code (ProjectCode)", "WebApplication", "InternalName");
            Assert.Equal(302, browser.Post(page, "selectedObject$buttonSaveOptions", "selectedObject$indexObject", "on",
                "selectedObject$selectIndexScope", "", "selectedObject$selectIndexBy", "").Status);
            Page farm = browser.Post(page, null, "referenceList$selectScope", "Farm");
            Assert.Equal("4 SharePoint Objects are using site column 'Project Code (ProjectCode)' in the selected scope.", farm.Field("referenceList_labelSelectComment"));
            // At Farm scope the column has four uses, and the Project Documents list is among
            // them.
            Assert.Contains(">Project Documents</a>", farm.Html);
        }

        [Fact]
        public void TheGroupPageRedirectsSubWebsToTheRootWebAndListsTheGroupsRoleAssignments()
        {
            var browser = new Browser();
            // The group page opened on a sub-web redirects to the root web's page, and the
            // redirect URL has the page name in its own casing.
            Assert.Equal(_site.Content("/_layouts/TALNEDOR/SOSharePointGroup.aspx"), browser.Get(_site.Content("/hr/_layouts/TALNEDOR/sosharepointgroup.aspx")).Location);
            Page page = IndexAndSelect(browser, _site.Content("/_layouts/TALNEDOR/sosharepointgroup.aspx"), "Home Owners", "Farm", "DisplayName");
            Page farm = browser.Post(page, null, "referenceList$selectScope", "Farm");
            Assert.Equal("5 SharePoint Objects using SharePoint group 'Home Owners' in the selected scope.", farm.Field("referenceList_labelSelectComment"));

            // A group name with an ampersand is HTML-encoded both in its link and in the notice
            // that it has no uses in scope or is not indexed.
            Page team = IndexAndSelect(browser, _site.Content("/_layouts/TALNEDOR/sosharepointgroup.aspx"), "R&D Team", "Farm", "DisplayName");
            Assert.Contains(">R&amp;D Team</a>", team.Html);
            Assert.Contains("SharePoint group 'R&amp;D Team' in the selected scope, or it is not indexed.", team.Html);

            // Sorting the not indexed groups keeps the selected one selected.
            Page selected = Select(browser, browser.Get(_site.Content("/_layouts/TALNEDOR/sosharepointgroup.aspx")), "siteObjectGrid", "Home Visitors");
            // The Sort postback is sent from the page with Home Visitors selected. That result is
            // posted once more with no event target before the check that Home Visitors is still
            // checked.
            Page sorted = browser.Post(browser.Post(selected, null, "__EVENTTARGET", "siteObjectGrid$SortGrid_grid", "__EVENTARGUMENT", "Sort$Name"), null);
            Assert.Matches("checked=\"checked\"[^>]*/></td><td align=\"left\">Home Visitors</td>", sorted.Html);
        }

        [Fact]
        public void TheFeatureDefinitionPageWorksOnlyOnCentralAdministration()
        {
            var browser = new Browser();
            Page content = browser.Get(_site.Content("/_layouts/TALNEDOR/sofeaturedefinition.aspx"));
            // On the content web application the page answers 500, and its text says the site is
            // not Central Administration.
            Assert.Equal(500, content.Status);
            Assert.Contains("is not the SharePoint Central Administration site.", content.Html);

            // A feature definition is indexed by id at Farm scope, and one use of it is found.
            Page page = IndexAndSelect(browser, _site.Admin("/_layouts/TALNEDOR/sofeaturedefinition.aspx"), "TALNEDOR SharePoint Objects (Site)", "Farm", "Id");
            Assert.Equal("1 SharePoint Objects using feature definition 'TALNEDOR SharePoint Objects (Site)' in the selected scope.", page.Field("referenceList_labelSelectComment"));
        }
    }
}

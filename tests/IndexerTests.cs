/*
 * Runs the indexer feature and its timer job against the example farm and an index database from
 * the SqlServer fixture. Activating the feature on the content web application installs a job
 * whose schedule comes from the feature definition's properties, and removing the feature deletes
 * it. The job reads the site objects stored as indexed and writes where each is used into the
 * ObjectReferences table. Globals.MatchingScope decides which locations an object covers.
 * Globals.GetReferenceId decides how a column is named in a reference. Both are tested on their
 * own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the indexer feature and job on the example farm, with the index database on the SQL Server stand-in.</summary>
    public class IndexerTests : IClassFixture<SqlServer>, IDisposable
    {
        private const string IndexerFeature = "TALNEDOR.SharePointObjects.Indexer";
        private readonly SqlServer _sql;
        public IndexerTests(SqlServer sql) { _sql = sql; }
        /// <summary>
        /// Clears the static HttpContext.Current after each test, so a context left by one test
        /// does not carry into the next.
        /// </summary>
        public void Dispose() { System.Web.HttpContext.Current = null; }

        /// <summary>
        /// The first web application that is not Central Administration; First throws if there is
        /// none.
        /// </summary>
        private static SPWebApplication Content { get { return SPFarm.Local.WebApplications.First(w => !w.IsAdministrationWebApplication); } }

        /// <summary>
        /// Saves one site object marked for indexing under the farm, web application, site and root
        /// web of the given URL. IndexId is the value that later shows up as the ReferenceID of its
        /// references.
        /// </summary>
        private static void Store(SharePointObjectsDatabase database, string siteUrl, string id, SiteObjectType type, ObjectReferenceScope scope, IndexByProperty by, string indexId, bool items)
        {
            var site = new SPSite(siteUrl);
            SPWeb web = site.OpenWeb();
            new SiteObjectStore(SPFarm.Local.Id, site.WebApplication.Id, site.ID, web.ID, database).UpdateSiteObject(new SiteObject(id, id, type)
            {
                FarmId = SPFarm.Local.Id, WebApplicationId = site.WebApplication.Id, SiteId = site.ID, WebId = web.ID,
                Index = true, IndexScope = scope, IndexByProperty = by, IndexId = indexId, IndexItems = items
            });
        }

        private static string[] References(SharePointObjectsDatabase database)
        {
            DataTable table = database.GetData(new SqlCommand("select ReferenceType, ReferenceID, Name from ObjectReferences"), CommandType.Text);
            // Renders each row as 'TypeName ReferenceID Name' and sorts ordinally, so two runs
            // compare equal whatever order the rows come back in.
            return table.Rows.Cast<DataRow>().Select(r => (ObjectReferenceType)Convert.ToInt32(r["ReferenceType"]) + " " + r["ReferenceID"] + " " + r["Name"]).OrderBy(r => r, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ActivationWithoutADatabaseFailsWithTheCodesMessage()
        {
            // This test uses ExampleFarm rather than ExampleDatabase, and activation then throws
            // with exactly this message.
            _sql.ExampleFarm();
            Exception error = Assert.ThrowsAny<Exception>(() => Content.Features.Add(SPFarm.Local.FeatureDefinitions[IndexerFeature].Id));
            Assert.Equal("SharePoint Objects database not found. Check the deployment manual and setup the database.", error.Message);
        }

        /// <summary>
        /// The schedule kind is matched ignoring case, as HOUR shows. The time sets where the
        /// window starts: daily in the hour from 3:00, weekly on Sunday from 22:15 to 23:00, hourly
        /// from minute 40 to minute 0.
        /// </summary>
        [Theory]
        [InlineData("day", "3:00", "daily between 03:00:00 and 04:00:00")]
        [InlineData("week", "22:15", "weekly between Sun 22:15:00 and Sun 23:00:00")]
        [InlineData("HOUR", "5:40", "hourly between 40 and 0")]
        public void ActivationReplacesTheJobWithTheFeaturesScheduleAndDeactivationDeletesIt(string schedule, string time, string expected)
        {
            _sql.ExampleDatabase();
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[IndexerFeature];
            definition.Properties["TALNEDOR.SharePointObjects.TimerJob.Schedule"].Value = schedule;
            definition.Properties["TALNEDOR.SharePointObjects.TimerJob.Time"].Value = time;

            // Activating, removing and activating again must leave exactly one job, because Single
            // fails on two. Activation therefore does not add a second job.
            Content.Features.Add(definition.Id);
            Content.Features.Remove(definition.Id);
            Content.Features.Add(definition.Id);

            SPJobDefinition job = Content.JobDefinitions.Single();
            Assert.Equal("TALNEDOR.SharePointObjects.IndexerJob", job.Name);
            Assert.Equal(expected, job.Schedule.ToString());
            // Deactivation leaves the web application with no job definitions.
            Content.Features.Remove(definition.Id);
            Assert.Empty(Content.JobDefinitions);
        }

        [Fact]
        public void TheJobRecordsWhereIndexedObjectsAreUsedAndRunningAgainGivesTheSameRows()
        {
            SharePointObjectsDatabase database = _sql.ExampleDatabase();
            Content.Features.Add(SPFarm.Local.FeatureDefinitions[IndexerFeature].Id);
            SPWeb root = new SPSite("http://localhost/").RootWeb;
            SPContentType projectTask = root.ContentTypes["Project Task"];
            SPGroup owners = root.SiteGroups["Home Owners"];
            // Each object uses a different scope and index-by property. The content type is
            // indexed by display name with its items, the column by internal name, and the group
            // by id.
            Store(database, "http://localhost/", projectTask.Id.ToString(), SiteObjectType.ContentType, ObjectReferenceScope.SiteCollection, IndexByProperty.DisplayName, projectTask.Name, true);
            Store(database, "http://localhost/", root.Fields["Project Code"].Id.ToString("B"), SiteObjectType.SiteColumn, ObjectReferenceScope.WebApplication, IndexByProperty.InternalName, "ProjectCode", false);
            Store(database, "http://localhost/", owners.ID.ToString(), SiteObjectType.SharePointGroup, ObjectReferenceScope.Farm, IndexByProperty.Id, owners.ID.ToString(), false);
            // This object is stored under the other web application with Farm scope. Its IndexId,
            // and so its ReferenceID, is the lower-case form of the GUID it was stored with.
            Store(database, "http://127.0.0.1/", "{A2D3E4E5-34AB-4C2D-8BCE-44271AF94542}", SiteObjectType.FeatureDefinition, ObjectReferenceScope.Farm, IndexByProperty.Id, "{a2d3e4e5-34ab-4c2d-8bce-44271af94542}", false);

            Content.JobDefinitions.Single().RunNow();
            string[] references = References(database);

            string group = owners.ID.ToString();
            // Each row reads type, reference id and where the object is used. The content type
            // appears in a list, in three items and as parent of another type. The column appears
            // in two content types and two lists. The group appears in two webs, a list, a folder
            // and an item.
            Assert.Equal(new[]
            {
                "ContentTypeList Project Task Projects",
                "ContentTypeListItem Project Task Launch website",
                "ContentTypeListItem Project Task Move office",
                "ContentTypeListItem Project Task Salary plan",
                "ContentTypeParent Project Task Urgent Project Task",
                "FeatureDefinitionSite {a2d3e4e5-34ab-4c2d-8bce-44271af94542} Site collection 'Home'.",
                "SharePointGroupFolder " + group + " Confidential",
                "SharePointGroupItem " + group + " Salary review",
                "SharePointGroupList " + group + " Policies",
                "SharePointGroupWeb " + group + " HR",
                "SharePointGroupWeb " + group + " Home",
                "SiteColumnContentType ProjectCode Project Task",
                "SiteColumnContentType ProjectCode Urgent Project Task",
                "SiteColumnList ProjectCode Project Documents",
                "SiteColumnList ProjectCode Projects",
            }, references);

            // A second run must give identical rows, so running again does not append duplicate
            // references.
            Content.JobDefinitions.Single().RunNow();
            Assert.Equal(references, References(database));
            SPSite site = new SPSite("http://localhost/hr");
            // The job also records when a site was indexed, here for the hr site, and that time
            // must lie within the last minute.
            var info = new SiteInfoStore(site.ID, site.OpenWeb().ID, Content.Id, SPFarm.Local.Id, database);
            Assert.True(info.GetInfo());
            Assert.InRange(info.Indexed, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        /// <summary>
        /// The object belongs to the root site's web application, site collection and root web.
        /// Farm scope covers any location. WebApplication covers only that web application, and
        /// SiteCollection only that site collection, which includes hr but not team. Web covers
        /// only the root web itself.
        /// </summary>
        [Theory]
        [InlineData(ObjectReferenceScope.Farm, "http://localhost/sites/team", true)]
        [InlineData(ObjectReferenceScope.WebApplication, "http://localhost/sites/team", true)]
        [InlineData(ObjectReferenceScope.WebApplication, "http://127.0.0.1/", false)]
        [InlineData(ObjectReferenceScope.SiteCollection, "http://localhost/hr", true)]
        [InlineData(ObjectReferenceScope.SiteCollection, "http://localhost/sites/team", false)]
        [InlineData(ObjectReferenceScope.Web, "http://localhost/", true)]
        [InlineData(ObjectReferenceScope.Web, "http://localhost/hr", false)]
        public void AnObjectMatchesTheLocationsItsScopeCovers(ObjectReferenceScope scope, string url, bool matches)
        {
            TestFarm.Example();
            SPSite home = new SPSite("http://localhost/");
            var siteObject = new SiteObject("x", "x", SiteObjectType.SiteColumn) { IndexScope = scope, WebApplicationId = home.WebApplication.Id, SiteId = home.ID, WebId = home.RootWeb.ID };
            SPSite site = new SPSite(url);
            Assert.Equal(matches, Globals.MatchingScope(siteObject, site.WebApplication, site, site.OpenWeb()));
        }

        /// <summary>
        /// The reference id is the column's GUID in braces, its internal name or its display name,
        /// according to IndexByProperty.
        /// </summary>
        [Theory]
        [InlineData(IndexByProperty.Id, "{id}")]
        [InlineData(IndexByProperty.InternalName, "ProjectCode")]
        [InlineData(IndexByProperty.DisplayName, "Project Code")]
        public void AColumnIsReferencedByThePropertyItIsIndexedBy(IndexByProperty by, string expected)
        {
            TestFarm.Example();
            SPField field = new SPSite("http://localhost/").RootWeb.Fields["Project Code"];
            Assert.Equal(expected.Replace("{id}", field.Id.ToString("B")), Globals.GetReferenceId(new SiteObject { IndexByProperty = by }, field));
        }
    }
}

/*
 * Runs the Content By Type data source directly in a request on the example farm's News site and
 * checks the rows it returns and the query text it logs. Configuration builds settings for Project
 * Task, sorted by Budget descending, with five fields. Read calls TestFarm for the farm and for a
 * request on the given web's Default.aspx, then loads the settings into Source, which exposes the
 * logged queries. Dispose clears HttpContext.Current after each test.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>004: the Content By Type data source and its configuration, in a request on the example farm's News site.</summary>
    public class ContentByTypeTests : IDisposable
    {
        public void Dispose() { System.Web.HttpContext.Current = null; }

        /// <summary>The data source, with the queries it ran.</summary>
        private class Source : DatasourceContentType
        {
            /// <summary>
            /// Joins the base class's _queryDebug entries with newlines, so a test can search all
            /// the query text the source logged.
            /// </summary>
            public string Queries { get { return string.Join("\n", _queryDebug); } }
        }

        private static DatasourceConfiguration Configuration(string scope, bool descending, string listTemplate)
        {
            var configuration = new DatasourceConfiguration { DatasourceID = GridDatasource.IDDATASOURCECONTENTTYPE, SortBy = "Budget", SortOrder = "desc" };
            configuration.CustomProperties.Add(new CustomProperty("contenttype", "Project Task"));
            configuration.CustomProperties.Add(new CustomProperty("includedescending", descending ? "true" : "false"));
            configuration.CustomProperties.Add(new CustomProperty("scope", scope));
            configuration.CustomProperties.Add(new CustomProperty("listservertemplate", listTemplate));
            foreach (string field in new[] { "Title", "ProjectCode", "Budget", "DueDate", "Author" })
            {
                // Only Author gets a link field, Author_Url, which the data fills with the user
                // display page address.
                configuration.Fields.Add(new FieldReference { Id = field, LinkFieldId = field == "Author" ? "Author_Url" : null });
            }
            return configuration;
        }

        private static Source Read(string webUrl, DatasourceConfiguration configuration)
        {
            TestFarm.Example();
            TestFarm.Request("http://localhost" + webUrl + "/Pages/Default.aspx");
            var source = new Source { Configuration = configuration };
            source.ReadConfiguration(configuration);
            return source;
        }

        /// <summary>
        /// Each case gives the web, scope, include-descending flag, list template (-1 for any),
        /// whether the site feature stays, the expected titles in order and a fragment of the query
        /// log. From the local subweb only scope 2, logged as SiteCollection, finds the three
        /// items. Including descending types matches by a ContentTypeId prefix, and template 101
        /// finds nothing.
        /// </summary>
        [Theory]
        [InlineData("/sites/news", "0", false, "-1", true, "Launch website,Move office,Launch campaign", "<Eq><FieldRef Name=\"ContentType\" /><Value Type=\"Text\">Project Task</Value></Eq>")]
        [InlineData("/sites/news/local", "0", false, "-1", true, "", "Webs: \n")]
        [InlineData("/sites/news/local", "1", false, "-1", true, "", "<Webs Scope=\"Recursive\" />")]
        [InlineData("/sites/news/local", "2", false, "-1", true, "Launch website,Move office,Launch campaign", "<Webs Scope=\"SiteCollection\" />")]
        [InlineData("/sites/news", "2", true, "-1", true, "Launch website,Move office,Launch campaign", "<BeginsWith><FieldRef Name=\"ContentTypeId\" /><Value Type=\"Text\">0x0100A1B2C3D4E5F60718293A4B5C6D7E8F90</Value></BeginsWith>")]
        [InlineData("/sites/news", "2", false, "101", true, "", "<Lists ServerTemplate=\"101\" Hidden=\"FALSE\" MaxListLimit=\"0\"/>")]
        [InlineData("/sites/news", "2", false, "-1", false, "Launch website,Move office,Launch campaign", "WSS QUERY")]
        public void TheQueryFollowsTheScopeTheTypeOptionsAndTheListTemplate(string web, string scope, bool descending, string listTemplate, bool publishing, string titles, string query)
        {
            Source source = Read(web, Configuration(scope, descending, listTemplate));
            if (!publishing)
            {
                // Removing the site feature with this id makes the source take the path it logs as
                // WSS QUERY. This runs after Read, which starts the request that SPContext.Current
                // belongs to.
                SPContext.Current.Site.Features.Remove(new Guid("F6924D36-2FA8-4f0b-B16D-06B7250180FA"));
            }

            DataTable data = source.GetData();

            Assert.Equal(titles, string.Join(",", data.Rows.Cast<DataRow>().Select(r => r["Title"])));
            // A newline is appended so that a fragment ending in one, such as the empty Webs
            // entry, can still match at the very end of the log.
            Assert.Contains(query, source.Queries + "\n");
            Assert.Contains(publishing ? "MOSS QUERY" : "WSS QUERY", source.Queries);
        }

        [Fact]
        public void TheDataIsTypedAndLinksToTheItemsListsWebsAndUsers()
        {
            Source source = Read("/sites/news", Configuration("2", false, "-1"));
            DataRow row = source.GetData().Rows[0];
            // Values keep their field types: Budget is a double, DueDate a DateTime and ID an int,
            // not strings.
            Assert.Equal(1500.0, row["Budget"]);
            Assert.Equal(new DateTime(2026, 12, 31), row["DueDate"]);
            Assert.Equal("Administrator", row["Author"]);
            Assert.Equal(1, row["ID"]);
            string site = SPContext.Current.Site.ID.ToString("B");
            // LinkUrl goes through the redirect page with ItemId first and ends with SiteId and
            // the current page as Source. LinkUrlFolder puts ItemId and Folder=1 after SiteId
            // instead.
            Assert.StartsWith("http://localhost/sites/news/_layouts/talnedor/tstredirect.aspx?ItemId=1&ListId=", row["LinkUrl"].ToString());
            Assert.EndsWith("&SiteId=" + site + "&Source=/sites/news/Pages/Default.aspx", row["LinkUrl"].ToString());
            Assert.EndsWith("&SiteId=" + site + "&ItemId=1&Folder=1", row["LinkUrlFolder"].ToString());
            Assert.Equal("/sites/news/_layouts/userdisp.aspx?ID=1&Source=/sites/news/Pages/Default.aspx", row["Author_Url"].ToString());
            Assert.IsType<Uri>(row["LinkUrlWeb"]);
        }

        [Fact]
        public void AGroupAndSortFieldThatIsGoneLeavesTheDataUngroupedAndUnsorted()
        {
            DatasourceConfiguration configuration = Configuration("2", false, "-1");
            // Both grouping and sorting name a field the data lacks, and GetData still returns all
            // three rows.
            configuration.GroupBy = configuration.SortBy = "RetiredColumn";
            Assert.Equal(3, Read("/sites/news", configuration).GetData().Rows.Count);
        }
    }
}

/*
 * Exercises the SecurityBluePrint walk directly on the example farm, where TestFarm.Example gives
 * each test a fresh hive and farm. Run builds a SecurityBluePrint from a library site URL and end
 * points, runs it on a web and returns the library's default view URL. The tests then find the
 * Blueprints library by its root folder name, take its newest file item by Modified and parse the
 * report XML. The last test edits feature.xml in the hive and activates the feature to check the
 * timer job it creates.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects.SecurityBluePrint;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>002: the blueprint walk and its storage, and the timer job feature, on the example farm.</summary>
    public class SecurityBluePrintTests
    {
        /// <summary>
        /// Single throws unless the web holds exactly one list whose root folder is named
        /// Blueprints.
        /// </summary>
        private static SPList Library(SPWeb web) { return web.Lists.Cast<SPList>().Single(l => l.RootFolder.Name == "Blueprints"); }

        private static SPListItem Newest(SPList library)
        {
            // Items without a file are skipped; the one with the latest Modified value counts as
            // the newest report.
            return library.Items.Where(i => i.File != null).OrderBy(i => (DateTime)i["Modified"]).Last();
        }

        private static XElement Report(SPListItem item) { return XDocument.Load(new MemoryStream(item.File.OpenBinary())).Root; }

        private static string Run(string librarySiteUrl, string endPoints, SPWeb web)
        {
            Thread.Sleep(1100); // report file names hold the time to the second
            // EndPoints is set by the initializer before Run walks the web.
            return new SecurityBluePrint(librarySiteUrl) { EndPoints = endPoints }.Run(web);
        }

        [Fact]
        public void AnUnchangedWebGivesNoChangesAndARoleAssignmentChangeAFullReportAgain()
        {
            TestFarm.Example();
            SPWeb hr = new SPSite("http://localhost/hr").OpenWeb();
            // The title holds &, /, \ and spaces; the file name check below shows "R&D / \Sales"
            // becoming "RDSales" in the name.
            hr.Title = "R&D / \\Sales";

            // With an empty library URL and no end points the report is stored in the walked web
            // itself.
            Assert.Equal("/hr/Blueprints/Forms/AllItems.aspx", Run("", "", hr));
            Assert.Equal("Full Report", Newest(Library(hr))["ReportType"]);
            Assert.StartsWith("SecurityBlueprint__RDSales_", Newest(Library(hr)).File.Name);
            Run("", "", hr);
            Assert.Equal("No Changes", Newest(Library(hr))["ReportType"]);

            // Giving bob Read on the web changes its security, so the next run writes a full
            // report again that lists bob.
            var assignment = new SPRoleAssignment(hr.EnsureUser("EXAMPLE\\bob"));
            assignment.RoleDefinitionBindings.Add(hr.RoleDefinitions["Read"]);
            hr.RoleAssignments.Add(assignment);
            Run("", "", hr);

            SPListItem report = Newest(Library(hr));
            Assert.Equal("Full Report", report["ReportType"]);
            Assert.Contains(Report(report).Descendants("Assignment"), a => (string)a.Attribute("LoginName") == "EXAMPLE\\bob");
        }

        /// <summary>
        /// "projects" and "/Projects" both match the /projects web, so a leading slash and case do
        /// not matter, while the partial name "jects" matches nothing.
        /// </summary>
        [Theory]
        [InlineData("projects", true)]
        [InlineData("/Projects", true)]
        [InlineData("jects", false)]
        public void AnEndPointStopsTheWalkBelowTheWebItEnds(string endPoints, bool stops)
        {
            TestFarm.Example();
            SPWeb root = new SPSite("http://localhost/").RootWeb;
            Run("", endPoints, root);

            XElement projects = Report(Newest(Library(root))).Descendants("Web").Single(w => (string)w.Attribute("ServerRelativeUrl") == "/projects");
            // A stopped web is marked on its AssociatedGroups element and its child web
            // /projects/alpha is left out of the report.
            Assert.Equal(stops, (string)projects.Element("AssociatedGroups").Attribute("BluePrintEndPoint") == "True");
            Assert.Equal(!stops, projects.Descendants("Web").Any(w => (string)w.Attribute("ServerRelativeUrl") == "/projects/alpha"));
        }

        /// <summary>
        /// Empty URL stores in the root web; "projects" in that web; an unknown web name falls back
        /// to the root; an absolute URL of another site collection stores in that collection's root
        /// web, inside a "_" folder of its library.
        /// </summary>
        [Theory]
        [InlineData("", "/", "/Blueprints")]
        [InlineData("projects", "/projects", "/projects/Blueprints")]
        [InlineData("nosuchweb", "/", "/Blueprints")]
        [InlineData("http://localhost/sites/team", "/sites/team", "/sites/team/Blueprints/_")]
        public void TheReportIsStoredInTheWebOrTheSiteCollectionTheLibraryUrlNames(string librarySiteUrl, string storageWeb, string folder)
        {
            TestFarm.Example();
            SPWeb root = new SPSite("http://localhost/").RootWeb;

            string url = Run(librarySiteUrl, "", root);

            SPWeb web = new SPSite("http://localhost" + storageWeb).OpenWeb();
            Assert.Equal(storageWeb, web.ServerRelativeUrl);
            SPListItem report = Newest(Library(web));
            Assert.Equal(Library(web).DefaultViewUrl, url);
            Assert.Equal(folder, report.File.ParentFolder.ServerRelativeUrl);
            // ReportSite names the walked site collection in every case, not the storage site.
            Assert.Equal("http://localhost", report["ReportSite"]);
            // The root Web element of the report lists the site administrators.
            Assert.NotEmpty(Report(report).Element("Web").Element("SiteAdministrators").Elements());
        }

        /// <summary>
        /// "Week" shows the schedule name is matched without case; "hour" 7:45 gives minute 45 to
        /// 0; the unknown "month" and the empty schedule with the unreadable time "x:y" both fall
        /// back to daily 00:00 to 01:00.
        /// </summary>
        [Theory]
        [InlineData("day", "2:30", "daily between 02:30:00 and 03:00:00")]
        [InlineData("Week", "4:15", "weekly between Sun 04:15:00 and Sun 05:00:00")]
        [InlineData("hour", "7:45", "hourly between 45 and 0")]
        [InlineData("month", "", "daily between 00:00:00 and 01:00:00")]
        [InlineData("", "x:y", "daily between 00:00:00 and 01:00:00")]
        public void ActivationReplacesTheJobWithTheScheduleOfTheFeatureAndDeactivationDeletesIt(string schedule, string time, string expected)
        {
            SPFarm farm = TestFarm.Example();
            // Edits this test's fresh hive copy of feature.xml, so other tests keep the file as
            // shipped.
            string folder = Path.Combine(SPHost.HiveFolder, "TEMPLATE", "FEATURES", "TALNEDOR.SharePointObjects.SecurityBluePrint", "feature.xml");
            XDocument feature = XDocument.Load(folder);
            foreach (XElement property in feature.Descendants().Where(e => e.Name.LocalName == "Property"))
            {
                string key = (string)property.Attribute("Key");
                // Keys ending in .Schedule, .Time and .EndPoints get the case values and "hr";
                // every other property is emptied.
                property.SetAttributeValue("Value", key.EndsWith(".Schedule") ? schedule : key.EndsWith(".Time") ? time : key.EndsWith(".EndPoints") ? "hr" : "");
            }
            feature.Save(folder);
            SPWebApplication content = farm.WebApplications.First();
            // The definition is added after the edited file is saved, so it carries the case's
            // properties.
            SPFeatureDefinition definition = farm.FeatureDefinitions.Add("TALNEDOR.SharePointObjects.SecurityBluePrint");

            // Activating again after a deactivation must still leave a single job, which Single
            // below checks.
            content.Features.Add(definition.Id);
            content.Features.Remove(definition.Id);
            content.Features.Add(definition.Id);

            SPJobDefinition job = content.JobDefinitions.Single();
            Assert.Equal("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob", job.Name);
            Assert.Equal(expected, job.Schedule.ToString());
            Assert.Equal("hr", job.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"]);

            // Deactivation deletes the job the activation created.
            content.Features.Remove(definition.Id);
            Assert.Empty(content.JobDefinitions);
        }
    }
}

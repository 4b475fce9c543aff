/*
 * Drives the blueprint feature end to end through the example site over HTTP. A class fixture
 * installs the feature and activates it on the content web application once for every test in the
 * class, so both tests share one site and see each other's reports and saved job settings. Each
 * test uses a fresh Browser to fetch pages, post their forms and follow the redirect Location. A
 * report is found by reading a library view page and fetching the last .xml file it links to.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>The example site with the blueprint feature installed and activated on the content web application.</summary>
    public sealed class BluePrintSite : IDisposable
    {
        /// <summary>
        /// One site per fixture; the feature is installed before it is activated, and activation
        /// names the content root URL.
        /// </summary>
        public readonly ExampleSite Site = new ExampleSite();
        public BluePrintSite()
        {
            Site.Host("action=install&feature=TALNEDOR.SharePointObjects.SecurityBluePrint");
            Site.Host("action=activate&feature=TALNEDOR.SharePointObjects.SecurityBluePrint&url=" + Site.Content("/"));
        }
        /// <summary>
        /// Runs when xUnit disposes the class fixture after all tests of the class.
        /// </summary>
        public void Dispose() { Site.Dispose(); }
    }

    /// <summary>002 through the example site: the blueprint page, the job settings page and the job.</summary>
    public class SecurityBluePrintSiteTests : IClassFixture<BluePrintSite>
    {
        /// <summary>
        /// Used both as the default title the settings page shows and as the job argument of the
        /// runjob host action.
        /// </summary>
        private const string Job = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob";
        private readonly ExampleSite _site;
        public SecurityBluePrintSiteTests(BluePrintSite fixture) { _site = fixture.Site; }

        /// <summary>
        /// Takes the last single-quoted href ending in .xml, so the view's order decides which
        /// report is read; a view with no such link makes the index -1 and throws.
        /// </summary>
        private string Report(Browser browser, string libraryView)
        {
            Page view = browser.Get(_site.Content(libraryView));
            MatchCollection files = Regex.Matches(view.Html, "href='([^']*\\.xml)'");
            return browser.Get(_site.Content(files[files.Count - 1].Groups[1].Value)).Html;
        }

        [Fact]
        public void TheCreatePageWritesAFullReportOfTheWebThenANoChangesReport()
        {
            var browser = new Browser();
            Page page = browser.Get(_site.Content("/hr/_layouts/TALNEDOR/CreateSecurityBluePrint.aspx"));
            Assert.Equal("HR", page.Field("labelCurrentSite"));
            Assert.Equal(_site.Content("/hr"), page.Field("labelUrl"));

            // The create button redirects to the Blueprints library's default view in the same
            // web.
            Page created = browser.Post(page, "buttonCreateBluePrint");
            Assert.Equal("/hr/Blueprints/Forms/AllItems.aspx", created.Location);
            string report = Report(browser, created.Location);
            Assert.Contains("LoginName=\"EXAMPLE\\anna\"", report);
            Assert.Contains("Name=\"Policies\"", report);

            // Report file names carry the time to the second, so without this wait the second
            // report could take the first one's name.
            Thread.Sleep(1100);
            browser.Post(page, "buttonCreateBluePrint");
            // Nothing changed between the two posts, so the second report is of type No Changes.
            Assert.Contains("No Changes", browser.Get(_site.Content(created.Location)).Html);

            Assert.Equal("/hr", browser.Post(page, "buttonCancel").Location);
        }

        [Fact]
        public void TheSettingsPageShowsAndSavesTheJobAndTheJobWritesAReportPerSiteCollection()
        {
            var browser = new Browser();
            Page settings = browser.Get(_site.Admin("/_layouts/TALNEDOR/CreateBluePrintsTimerJob.aspx"));
            // Before any run the status shows N/A, and the form shows the default title and a 2:00
            // time.
            Assert.Equal("Timer job found: last run time=N/A.", settings.Field("labelStatus"));
            Assert.Equal(Job, settings.Field("editTitle"));
            Assert.Equal("2:00", settings.Field("schedulePicker_time"));

            // Arguments after the button come in name/value pairs; the empty library URL and the
            // CRLF-separated end points "projects" and "hr" are saved with the weekly Monday 3:15
            // schedule.
            Page saved = browser.Post(settings, "buttonOK", "editTitle", "Weekly blueprints", "schedulePicker$kind", "weekly",
                "schedulePicker$day", "Monday", "schedulePicker$time", "3:15", "editLibrarySiteUrl", "", "editEndPoints", "projects\r\nhr");
            Assert.Equal("/_admin/applications.aspx", saved.Location);

            // Runs the job at once instead of waiting for its schedule.
            _site.Host("action=runjob&job=" + Job + "&url=" + _site.Content("/"));

            settings = browser.Get(_site.Admin("/_layouts/TALNEDOR/CreateBluePrintsTimerJob.aspx"));
            Assert.StartsWith("Timer job found: last run time=", settings.Field("labelStatus"));
            Assert.DoesNotContain("N/A", settings.Field("labelStatus"));
            Assert.Equal("Weekly blueprints", settings.Field("editTitle"));
            Assert.Equal("weekly", settings.Selected("schedulePicker$kind"));
            Assert.Equal("Monday", settings.Selected("schedulePicker$day"));
            Assert.Equal("projects\r\nhr", settings.Field("editEndPoints"));
            // The root collection's report marks an end point, and the team site collection gets a
            // report in its own library.
            Assert.Contains("BluePrintEndPoint=\"True\"", Report(browser, "/Blueprints/Forms/AllItems.aspx"));
            Assert.Contains("Title=\"Team\"", Report(browser, "/sites/team/Blueprints/Forms/AllItems.aspx"));
        }
    }
}

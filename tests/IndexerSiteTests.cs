/*
 * Walks the Central Administration timer job settings page through the indexer's life. Before the
 * index database exists and the feature is active, the page reports that no job is available.
 * After the database is created and the feature activated, it shows the job with its default title
 * and a 3:00 time. A save with a new title and an hourly schedule redirects to the applications
 * page. The saved values are read back after the job has run once.
 */
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>003: the indexer feature and the timer job settings page through the example site.</summary>
    public class IndexerSiteTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite _site;
        public IndexerSiteTests(ExampleSite site) { _site = site; }

        [Fact]
        public void TheSettingsPageShowsAndSavesTheIndexerJobOnceTheFeatureIsActivated()
        {
            var browser = new Browser();
            string url = _site.Admin("/_layouts/TALNEDOR/TimerJobSettings.aspx");
            Assert.Equal("The timer job is not available in this web application.", browser.Get(url).Field("labelStatus"));

            Page setup = browser.Get(_site.Admin("/_layouts/TALNEDOR/DatabaseSetupPage.aspx"));
            browser.Post(setup, "buttonCreatePage");
            _site.Host("action=activate&feature=TALNEDOR.SharePointObjects.Indexer&url=" + _site.Content("/"));

            Page page = browser.Get(url);
            Assert.Equal("Timer job found: last run time=N/A.", page.Field("labelStatus"));
            Assert.Equal("TALNEDOR.SharePointObjects.IndexerJob", page.Field("editTitle"));
            Assert.Equal("3:00", page.Field("schedulePicker_time"));

            // Schedule kind and time are posted as separate fields, and the time text is shown
            // back exactly as it was posted.
            Page saved = browser.Post(page, "buttonOK", "editTitle", "Nightly index", "schedulePicker$kind", "hourly", "schedulePicker$time", "0:20");
            Assert.Equal("/_admin/applications.aspx", saved.Location);
            _site.Host("action=runjob&job=TALNEDOR.SharePointObjects.IndexerJob&url=" + _site.Content("/"));

            page = browser.Get(url);
            Assert.DoesNotContain("N/A", page.Field("labelStatus"));
            Assert.Equal("Nightly index", page.Field("editTitle"));
            Assert.Equal("hourly", page.Selected("schedulePicker$kind"));
            Assert.Equal("0:20", page.Field("schedulePicker_time"));
        }
    }
}

/*
 * Drives the filter web parts on the example news site's default page through a Browser. Each
 * part's output is read from the rendered HTML. Its editor parts are opened with ?edit=<part> and
 * posted, then the page is reloaded to read the new value. The ExampleSite fixture is created once
 * and shared by every test in the class.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>004: the filter web parts and their editor parts on the example's web part page.</summary>
    public class FilterWebPartsTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite _site;
        public FilterWebPartsTests(ExampleSite site) { _site = site; }

        /// <summary>
        /// Absolute URL of the page on the content web application. Query strings such as ?edit=
        /// and ?design=1 are appended to it.
        /// </summary>
        private string Page { get { return _site.Content("/sites/news/Pages/Default.aspx"); } }

        private static string Sent(Page page, string part)
        {
            // Takes the text of the span with class 'values' inside the element with id
            // values_<part>. A failed match gives an empty string, so a missing part and an empty
            // value look the same.
            return Regex.Match(page.Html, "id=\"values_" + part + "\">[^<]*<span class=\"values\">([^<]*)</span>").Groups[1].Value;
        }

        private static string Select(Page page, string label)
        {
            // Returns the option value behind a visible label, so a test can post what a select
            // list sends for that label. The label is regex-escaped before it goes into the
            // pattern.
            Match option = Regex.Match(page.Html, "<option[^>]*value=\"([^\"]*)\">" + Regex.Escape(label) + "</option>");
            return option.Groups[1].Value;
        }

        /// <summary>Opens the part's editor parts, posts the values given and returns the page shown after OK.</summary>
        private Page Edit(Browser browser, string part, params string[] nameValues)
        {
            // The editor page is fetched first so the post carries its form state. The apply post
            // must answer with a 302 redirect before the page is read again.
            Page editor = browser.Get(Page + "?edit=" + part);
            Assert.Equal(302, browser.Post(editor, "applyEditors", nameValues).Status);
            return browser.Get(Page);
        }

        [Fact]
        public void ThePageColumnFilterSendsTheChosenColumnOfThePage()
        {
            var browser = new Browser();
            Assert.Equal("P-100", Sent(browser.Get(Page), "pageColumn"));
            // The same value appears in the text that links the page filter to the Project tasks
            // part.
            Assert.Equal("P-100", Regex.Match(browser.Get(Page).Html, "Project of this page &rarr; Project tasks: <span class=\"values\">([^<]*)").Groups[1].Value);
            Page editor = browser.Get(Page + "?edit=pageColumn");
            // The select's name is generated, so it is read from the editor page instead of being
            // written into the test.
            string select = Regex.Match(editor.Html, "<select name=\"([^\"]+)\"").Groups[1].Value;
            Page page = Edit(browser, "pageColumn", select, Select(editor, "Name"));
            Assert.Equal("Default.aspx", Sent(page, "pageColumn"));
            page = Edit(browser, "pageColumn", select, Select(editor, "Topics"));
            // A multi-value column is sent as its values joined with '; '.
            Assert.Equal("Launch; Web", Sent(page, "pageColumn"));
        }

        [Fact]
        public void TheUserInfoFilterSendsAFieldOfTheCurrentUserOrOfTheUserAConnectedFilterNames()
        {
            var browser = new Browser();
            Page page = browser.Get(Page);
            Assert.Equal("IT", Sent(page, "userInfoMe"));
            Assert.Equal("bob@example.com", Sent(page, "userInfoByDepartment"));
            // The user field is posted by its internal name, and EMail switches the sent value to
            // the current user's mail address.
            page = Edit(browser, "userInfoMe", "UserInfoFilterEditorPartuserInfoMe$ctl04", "EMail");
            Assert.Equal("admin@example.com", Sent(page, "userInfoMe"));
            // Choosing the placeholder option clears the setting. The part then sends nothing, and
            // in design mode it shows the not-configured notice linking to its own editor.
            page = Edit(browser, "userInfoMe", "UserInfoFilterEditorPartuserInfoMe$ctl04", Select(browser.Get(Page + "?edit=userInfoMe"), "-- Select a field --"));
            Assert.Equal(string.Empty, Sent(page, "userInfoMe"));
            Assert.Contains("This webpart is not yet configured. <a href=\"?edit=userInfoMe\">", browser.Get(Page + "?design=1").Html);
            page = Edit(browser, "userInfoMe", "UserInfoFilterEditorPartuserInfoMe$ctl04", "Title");
            Assert.Equal("Administrator", Sent(page, "userInfoMe"));
        }

        [Fact]
        public void TheWebPropertyFilterSendsTheChosenSitePropertiesFirstAllOrCombined()
        {
            var browser = new Browser();
            Assert.Equal("News / North", Sent(browser.Get(Page), "siteProperties"));
            const string editor = "SelectWebPropertyEditorsiteProperties$";
            // Two properties with SendAll are sent joined by '|'. Switching to SendFirst then
            // sends only the first of them.
            Page page = Edit(browser, "siteProperties", editor + "ctl04", "Department", editor + "ctl12", "Region", editor + "ctl16", "SendAll");
            Assert.Equal("Finance|North", Sent(page, "siteProperties"));
            page = Edit(browser, "siteProperties", editor + "ctl16", "SendFirst");
            Assert.Equal("Finance", Sent(page, "siteProperties"));
        }

        [Fact]
        public void AFilterWithNothingChosenSaysSoInDesignModeOnly()
        {
            var browser = new Browser();
            // Outside design mode an unconfigured part renders no notice. With ?design=1 it links
            // to its tool pane, while a configured part describes what it sends.
            Assert.DoesNotContain("not yet configured", browser.Get(Page).Html);
            Page design = browser.Get(Page + "?design=1");
            Assert.Contains("This webpart is not yet configured. <a href=\"?edit=unconfigured\">Open the tool pane</a>", design.Html);
            Assert.Contains("This filter web part sends the value of property 'EMail' of the current user to connected web parts.", design.Html);
        }
    }
}

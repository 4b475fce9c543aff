/*
 * Drives the Content By Type web part on the running example site through the Browser client.
 * Configure walks the editor dialog as a chain of posts, each built from the page the previous one
 * returned, and then saves. Cells reduces the part's rendered table to decoded, tag-free cell
 * texts for comparison. The three tests share one site per class but each starts its own Browser,
 * and each calls Configure first, because the saved settings stay on the site for whichever test
 * runs next.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>004: the Content By Type web part, its editor dialog and the redirect page on the example site.</summary>
    public class ContentByTypeSiteTests : IClassFixture<ExampleSite>
    {
        /// <summary>
        /// Prefix of the ASP.NET unique names of the dialog body's controls; a posted name is this
        /// plus the control's path, with $ between naming containers.
        /// </summary>
        private const string Body = "ctl00$PlaceHolderDialogBodySection$";
        private readonly ExampleSite _site;
        public ContentByTypeSiteTests(ExampleSite site) { _site = site; }

        private string PageUrl { get { return _site.Content("/sites/news/Pages/Default.aspx"); } }

        /// <summary>
        /// Returns every td text in the part's table in document order. The lazy match ends at the
        /// first &lt;/table&gt; after the part's id, and tags are stripped before decoding, so a
        /// link cell yields its link text and an empty cell an empty string; a cell holding P-200
        /// &amp;amp; P-201 compares as P-200 &amp; P-201.
        /// </summary>
        private static string[] Cells(Page page)
        {
            string part = Regex.Match(page.Html, "id=\"part_contentByType\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(part, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => WebUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "<[^>]+>", string.Empty)).Trim()).ToArray();
        }

        /// <summary>Opens the dialog from the editor part, chooses Project Task and the fields, and saves with the options given (by default: no filter inverse, grouping or paging).</summary>
        private void Configure(Browser browser, params string[] options)
        {
            Page editor = browser.Get(PageUrl + "?edit=contentByType");
            string dialogUrl = Regex.Match(editor.Html, "showModalDialog\\(\"([^\"]*)\"").Groups[1].Value;
            Page dialog = browser.Get(_site.Content(dialogUrl));
            Assert.Equal("Content By Type configuration editor", Regex.Match(dialog.Html, "/> (Content By Type configuration editor)").Groups[1].Value);
            // The select's change is posted as its own postback event. The type is then chosen on
            // the page this returns, and the field checkboxes are read from the page returned for
            // the type.
            dialog = browser.Post(dialog, null, "__EVENTTARGET", Body + "contentTypeConfiguration$selectContentTypeGroup", "__EVENTARGUMENT", "", Body + "contentTypeConfiguration$selectContentTypeGroup", "TALNEDOR Content Types");
            dialog = browser.Post(dialog, null, "__EVENTTARGET", Body + "contentTypeConfiguration$selectContentType", "__EVENTARGUMENT", "", Body + "contentTypeConfiguration$selectContentType", "Project Task");
            var values = new System.Collections.Generic.List<string>();
            foreach (string field in new[] { "Title", "ProjectCode", "Budget", "DueDate", "Team", "Website" })
            {
                // Finds the checkbox whose value is the field name and keeps its generated name,
                // which ends in selectFields$ and an index, so the field is posted checked
                // wherever it sits in the list.
                string name = Regex.Match(dialog.Html, "name=\"([^\"]*selectFields\\$\\d+)\" value=\"" + field + "\"").Groups[1].Value;
                values.Add(name);
                values.Add(field);
            }
            // Defaults are scope 2, Title as item link, Budget descending, no grouping (-1) and
            // page size 0. The null values make Browser.Post drop both checkboxes, so they post
            // unchecked.
            values.AddRange(new[] { Body + "contentTypeConfiguration$selectScope", "2", Body + "fieldsConfiguration$selectItemLink", "Title",
                Body + "gridConfiguration$selectSortBy", "Budget", Body + "gridConfiguration$selectSortOrder", "desc",
                Body + "contentTypeConfiguration$cbkFilterInverse", null, Body + "gridConfiguration$selectGroupBy", "-1",
                Body + "gridConfiguration$editPageSize", "0", Body + "gridConfiguration$cbkCustomPaging", null });
            // Post applies pairs in order, so an option naming the same control replaces its
            // default.
            values.AddRange(options);
            Page saved = browser.Post(dialog, "ctl00$OkButton", values.ToArray());
            Assert.Contains("ConfigurationSaved();", saved.Html);
        }

        [Fact]
        public void TheDialogSavesTheConfigurationAndThePartShowsTheItemsTheConnectedFilterSelectsGrouped()
        {
            var browser = new Browser();
            Configure(browser);
            Page page = browser.Get(PageUrl);
            // Two rows of six cells, with the higher Budget first; a row without a website keeps
            // an empty last cell.
            Assert.Equal(new[] { "Launch website", "P-100", "$1,500.00", "12/31/2026", "Web team", "Launch site", "Launch campaign", "P-100", "$300.50", "01/15/2027", "Marketing", "" }, Cells(page));
            string link = Regex.Match(page.Html, "<a href=\"([^\"]*tstredirect.aspx[^\"]*)\">Launch website</a>").Groups[1].Value;
            Assert.Equal("/sites/news/Lists/Projects/DispForm.aspx?ID=1&Source=%2fsites%2fnews%2fPages%2fDefault.aspx", browser.Get(WebUtility.HtmlDecode(link)).Location);
            link = Regex.Match(page.Html, "<a href=\"([^\"]*tstredirect.aspx[^\"]*)\">Web team</a>").Groups[1].Value;
            // This link is server-relative, so the site's host and port go in front before it is
            // followed.
            Assert.Equal("/sites/news/Lists/Teams/DispForm.aspx?ID=2&Source=%2fsites%2fnews%2fPages%2fDefault.aspx", browser.Get(_site.Content(WebUtility.HtmlDecode(link))).Location);

            Configure(browser, Body + "contentTypeConfiguration$cbkFilterInverse", "on", Body + "gridConfiguration$selectGroupBy", "ProjectCode");
            page = browser.Get(PageUrl);
            Assert.Equal(new[] { "Project Code: P-200 & P-201", "Move office", "P-200 & P-201", "$800.00", "02/01/2027", "", "" }, Cells(page));
            Assert.Contains(">P-200 &amp; P-201</td>", page.Html);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThePartPagesItsRowsWithTheGridOrTheDataSource(bool customPaging)
        {
            var browser = new Browser();
            string[] paging = { Body + "gridConfiguration$editPageSize", "1", Body + "gridConfiguration$cbkCustomPaging", "on" };
            // A page size of 1, either alone or with the custom paging box checked too, so both
            // ways of paging are covered.
            Configure(browser, paging.Take(customPaging ? 4 : 2).ToArray());
            Page page = browser.Get(PageUrl);
            Assert.Equal(new[] { "Launch website", "P-100", "$1,500.00", "12/31/2026", "Web team", "Launch site" }, Cells(page).Take(6));
            // The pager's quotes are HTML-encoded as &#39;. Group 1 captures the event target and
            // group 2 the argument Page$2, and both are posted back to reach the second page.
            Match pager = Regex.Match(page.Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;(Page\\$2)&#39;\\)");
            page = browser.Post(page, null, "__EVENTTARGET", pager.Groups[1].Value, "__EVENTARGUMENT", pager.Groups[2].Value);
            Assert.Equal(new[] { "Launch campaign", "P-100", "$300.50", "01/15/2027", "Marketing", "" }, Cells(page).Take(6));
        }

        [Fact]
        public void TheRedirectPageSendsLinksToTheSiteWebListFolderOrGivenUrl()
        {
            var browser = new Browser();
            Configure(browser);
            string item = WebUtility.HtmlDecode(Regex.Match(browser.Get(PageUrl).Html, "href=\"([^\"]*tstredirect.aspx[^\"]*)\">Launch website</a>").Groups[1].Value);
            string redirect = item.Substring(0, item.IndexOf('?') + 1);
            // Joins the link's ListId, WebId and SiteId pairs in that order, e.g.
            // ListId=a&WebId=b&SiteId=c. web drops ListId, and the first check below drops WebId
            // too.
            string ids = string.Join("&", new[] { "ListId", "WebId", "SiteId" }.Select(name => Regex.Match(item, name + "=[^&]*").Value));
            string web = ids.Substring(ids.IndexOf("WebId"));
            Assert.Equal(_site.Content("/sites/news"), browser.Get(redirect + web.Substring(web.IndexOf("SiteId"))).Location);
            Assert.Equal(_site.Content("/sites/news"), browser.Get(redirect + web).Location);
            // Site or web ids lead to the web's absolute address, and adding the list id leads to
            // the list's view as a server-relative path. ItemId with Folder=1 leads to the list
            // folder.
            Assert.Equal("/sites/news/Lists/Projects/AllItems.aspx", browser.Get(redirect + ids).Location);
            Assert.Equal(_site.Content("/sites/news/Lists/Projects"), browser.Get(redirect + ids + "&ItemId=1&Folder=1").Location);
            Assert.Equal(_site.Content("/sites/news/x.aspx"), browser.Get(redirect + "GoTo=" + WebUtility.UrlEncode(_site.Content("/sites/news/x.aspx?ID="))).Location);
        }
    }
}

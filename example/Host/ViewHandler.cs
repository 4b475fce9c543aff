// The example's stand-in for SharePoint's own pages of a web: a URL that is no file of the site
// (a web, a list's view or form, a document) is shown from the farm: a web lists its lists and
// sub-webs, a list view its items with their columns, a document its content.
using System;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;

namespace Example.Host
{
    /// <summary>
    /// Rewrites requests for paths with no file or folder on disk to the host's own pages, keeping
    /// the original path for the request module.
    /// </summary>
    public class ViewModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string path = context.Request.Path;
                // The host folders are matched anywhere in the path, ignoring case.
                bool hostFolder = new[] { "/_layouts/", "/_admin/", "/_controltemplates/" }.Any(f => path.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
                // && binds tighter than ||, so "/" is always rewritten even though it exists as a
                // folder, while host folders are never rewritten.
                if (!hostFolder && !File.Exists(context.Request.PhysicalPath) && !Directory.Exists(context.Request.PhysicalPath) || path == "/")
                {
                    SPListItem page = SPContext.Current.ListItem;
                    // A page counts as a web part page when it is an .aspx file whose UTF-8
                    // content starts with "<WebParts" after leading whitespace.
                    bool webPartPage = page != null && page.File != null && page.File.Name.EndsWith(".aspx") && System.Text.Encoding.UTF8.GetString(page.File.OpenBinary()).TrimStart().StartsWith("<WebParts");
                    // The request module shows the farm URL again once the page is chosen, as on SharePoint.
                    context.Items[SPRequestModule.OriginalPathKey] = path;
                    // The query string is carried over so that, for example, ?edit= still reaches
                    // the web part page.
                    context.RewritePath(webPartPage ? "/_admin/webparts.aspx" : "/_admin/view.ashx", string.Empty, context.Request.QueryString.ToString(), false);
                }
            };
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Renders the context's document, list or web as a bare HTML page.
    /// </summary>
    public class ViewHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            SPContext sp = SPContext.Current;
            HttpResponse response = context.Response;
            // A document is sent as raw bytes: .xml files as text/xml, anything else as
            // text/plain.
            if (sp.ListItem != null && sp.ListItem.File != null)
            {
                response.ContentType = sp.ListItem.File.Name.EndsWith(".xml") ? "text/xml" : "text/plain";
                response.BinaryWrite(sp.ListItem.File.OpenBinary());
                return;
            }
            // Every farm text passes through h; Convert.ToString turns null into an empty string
            // before encoding.
            Func<object, string> h = o => HttpUtility.HtmlEncode(Convert.ToString(o));
            response.Write("<html><head><title>" + h(sp.List != null ? sp.List.Title : sp.Web.Title) + "</title></head><body>");
            response.Write(string.Format("<p><a href='{0}'>{1}</a> (signed in as {2})</p>", sp.Web.Url, h(sp.Web.Title), h(sp.Web.CurrentUser.LoginName)));
            if (sp.List == null)
            {
                response.Write("<h1>" + h(sp.Web.Title) + "</h1><h2>Lists</h2><ul>");
                // Hidden lists are left out.
                foreach (SPList list in sp.Web.Lists.Cast<SPList>().Where(l => !l.Hidden))
                {
                    response.Write(string.Format("<li><a href='{0}'>{1}</a> ({2} items)</li>", list.DefaultViewUrl, h(list.Title), list.ItemCount));
                }
                response.Write("</ul><h2>Sites</h2><ul>");
                foreach (SPWeb web in sp.Web.Webs)
                {
                    response.Write(string.Format("<li><a href='{0}'>{1}</a></li>", web.ServerRelativeUrl, h(web.Title)));
                }
                response.Write("</ul>");
            }
            else
            {
                SPField[] fields = sp.List.Fields.Cast<SPField>().Where(f => !f.Hidden).ToArray();
                response.Write("<h1>" + h(sp.List.Title) + "</h1><table border='1'><tr>");
                foreach (SPField field in fields)
                {
                    response.Write("<th>" + h(field.Title) + "</th>");
                }
                response.Write("</tr>");
                // ID holds comma-separated item IDs. When it is absent or empty, the first entry
                // is empty and every item is listed; "3,5" lists items 3 and 5.
                string[] ids = (context.Request["ID"] ?? string.Empty).Split(',');
                foreach (SPListItem item in sp.List.Items.Where(i => ids[0] == string.Empty || ids.Contains(i.ID.ToString())))
                {
                    response.Write("<tr>");
                    foreach (SPField field in fields)
                    {
                        string text = h(item.GetFormattedValue(field.InternalName));
                        // The file name column links to the document itself.
                        if (field.InternalName == "FileLeafRef" && item.File != null)
                        {
                            text = string.Format("<a href='{0}'>{1}</a>", item.File.ServerRelativeUrl, text);
                        }
                        response.Write("<td>" + text + "</td>");
                    }
                    response.Write("</tr>");
                }
                response.Write("</table>");
            }
            response.Write("</body></html>");
        }
    }
}

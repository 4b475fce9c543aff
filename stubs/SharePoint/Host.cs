// Stand-in for the SharePoint host around the object model: its settings (hive folder, signed-in
// user), the farm it serves (read from a farm XML file), the request context, the request module
// that maps /<web>/_layouts/ to /_layouts/, and SPUtility.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The host's settings, from the application's appSettings unless a caller sets them.</summary>
    public static class SPHost
    {
        private static string _hiveFolder;
        private static string _currentUserLogin;
        private static string _sqlServer;

        /// <summary>The folder that stands for SharePoint's setup folder (the "14" hive): appSetting SharePoint.Hive, relative to the application.</summary>
        public static string HiveFolder
        {
            get { return _hiveFolder ?? (_hiveFolder = FromApplication(ConfigurationManager.AppSettings["SharePoint.Hive"])); }
            set { _hiveFolder = value; }
        }

        /// <summary>The farm's database server (the SQL Server stand-in), as "host,port": appSetting SharePoint.SqlServer.</summary>
        public static string SqlServer
        {
            get { return _sqlServer ?? (_sqlServer = ConfigurationManager.AppSettings["SharePoint.SqlServer"]); }
            set { _sqlServer = value; }
        }

        /// <summary>The login of the signed-in user (sign-in stand-in): appSetting SharePoint.CurrentUser.</summary>
        public static string CurrentUserLogin
        {
            get { return _currentUserLogin ?? (_currentUserLogin = ConfigurationManager.AppSettings["SharePoint.CurrentUser"]); }
            set { _currentUserLogin = value; }
        }

        private static string FromApplication(string path)
        {
            return path == null ? null : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }

        /// <summary>
        /// Builds the farm described by a farm XML file and makes it SPFarm.Local. Web application
        /// URLs without a port get the port given (the one the host serves on).
        /// </summary>
        public static SPFarm LoadFarm(string farmXmlPath, int port)
        {
            XElement farmElement = XDocument.Load(farmXmlPath).Root;
            var farm = new SPFarm { Name = (string)farmElement.Attribute("name") ?? "SharePoint_Config" };
            SPFarm.Local = farm;
            var databaseServer = new SPDatabaseServiceInstance();
            var contentService = new SPWebService { DefaultDatabaseInstance = databaseServer };
            var adminService = new SPWebService { DefaultDatabaseInstance = databaseServer };
            farm.Services.Add(contentService);
            foreach (XElement app in farmElement.Elements())
            {
                bool admin = app.Name.LocalName == "AdministrationWebApplication";
                if (!admin && app.Name.LocalName != "WebApplication")
                {
                    continue;
                }
                var uri = new UriBuilder((string)app.Attribute("url"));
                if (uri.Uri.IsDefaultPort && port > 0)
                {
                    uri.Port = port;
                }
                SPWebApplication webApplication = admin ? new SPAdministrationWebApplication(uri.Uri.ToString()) : new SPWebApplication(uri.Uri.ToString());
                webApplication.Name = (string)app.Attribute("name");
                webApplication.ApplicationPool.Username = (string)app.Attribute("appPoolUser");
                webApplication.WebService = admin ? adminService : contentService;
                webApplication.WebService.WebApplications.Add(webApplication);
                farm.WebApplications.Add(webApplication);
                foreach (XElement siteElement in app.Elements("Site"))
                {
                    SPSite site = webApplication.Sites.Add((string)siteElement.Attribute("url"), (string)siteElement.Attribute("title"), (string)siteElement.Attribute("owner"));
                    SPFarmXml.LoadSite(site, siteElement);
                }
            }
            foreach (XElement feature in farmElement.Elements("Feature"))
            {
                SPFarmXml.LoadFeature(farm, feature);
            }
            return farm;
        }

        /// <summary>The feature collection of the scope at the URL: the farm, the web application, the site collection or the web.</summary>
        public static SPFeatureCollection FeaturesAt(SPFeatureScope scope, string url)
        {
            switch (scope)
            {
                case SPFeatureScope.Farm: return SPWebService.AdministrationService.Features;
                case SPFeatureScope.WebApplication: return SPFarm.Local.FindWebApplication(new Uri(url)).Features;
                case SPFeatureScope.Site: return new SPSite(url).Features;
                default: return new SPSite(url).OpenWeb().Features;
            }
        }
    }

    /// <summary>The request's SharePoint context: the web whose URL is the longest prefix of the path before /_layouts/.</summary>
    public class SPContext
    {
        internal const string RequestUrlKey = "SPRequestUrl";

        private SPContext(SPSite site, SPWeb web, string path)
        {
            Site = site;
            Web = web;
            List = web.Lists.Cast<SPList>().Where(l => SPUrl.IsUnder(path, l.RootFolder.ServerRelativeUrl))
                .OrderByDescending(l => l.RootFolder.ServerRelativeUrl.Length).FirstOrDefault();
            if (List != null)
            {
                ListItem = List.Items.FirstOrDefault(i => i.File != null && string.Equals(i.File.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null || SPFarm.Local == null)
                {
                    return null;
                }
                var context = http.Items["SPContext"] as SPContext;
                if (context == null)
                {
                    Uri url = http.Items[RequestUrlKey] as Uri ?? http.Request.Url;
                    string path = Uri.UnescapeDataString(url.AbsolutePath);
                    int layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
                    string webPath = layouts >= 0 ? path.Substring(0, layouts) : path;
                    SPSite site = new SPSite(url.GetLeftPart(UriPartial.Authority) + (webPath.Length == 0 ? "/" : webPath));
                    context = new SPContext(site, site.OpenWeb(), path);
                    http.Items["SPContext"] = context;
                }
                return context;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem ListItem { get; private set; }
        public SPFeatureCollection SiteFeatures { get { return Site.Features; } }
        public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(); } }
        public SPFeatureCollection WebFeatures { get { return Web.Features; } }
    }

    public class SPRegionalSettings
    {
        public bool IsRightToLeft { get { return false; } }
    }

    /// <summary>
    /// The host's request module: loads the farm on the first request (appSetting SharePoint.Farm),
    /// keeps the requested URL for SPContext, serves /<web>/_layouts/... from /_layouts/... and
    /// signs the request in as the configured user.
    /// </summary>
    public class SPRequestModule : IHttpModule
    {
        private static readonly object FarmLock = new object();
        /// <summary>Key in HttpContext.Items of the requested path that a module rewrote; the request shows it again once its handler is chosen.</summary>
        public const string OriginalPathKey = "SPOriginalPath";

        public void Init(HttpApplication application)
        {
            application.PostMapRequestHandler += OnPostMapRequestHandler;
            application.BeginRequest += OnBeginRequest;
            application.PostAuthenticateRequest += (sender, e) => SignIn(((HttpApplication)sender).Context);
        }

        private static void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            lock (FarmLock)
            {
                if (SPFarm.Local == null)
                {
                    SPHost.LoadFarm(context.Server.MapPath(ConfigurationManager.AppSettings["SharePoint.Farm"]), context.Request.Url.Port);
                }
            }
            context.Items[SPContext.RequestUrlKey] = context.Request.Url;
            SignIn(context);
            string path = context.Request.Path;
            foreach (string folder in new[] { "/_layouts/", "/_controltemplates/" })
            {
                int index = path.IndexOf(folder, StringComparison.OrdinalIgnoreCase);
                if (index > 0)
                {
                    context.Items[OriginalPathKey] = path;
                    context.RewritePath(path.Substring(index), string.Empty, context.Request.QueryString.ToString(), false);
                    break;
                }
            }
        }

        /// <summary>Once the page for /_layouts/... is chosen, the request shows the web's own URL again (Request.Url, Path), as on SharePoint.</summary>
        private static void OnPostMapRequestHandler(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            var original = context.Items[OriginalPathKey] as string;
            if (original != null)
            {
                context.RewritePath(original, string.Empty, context.Request.QueryString.ToString(), false);
            }
        }

        private static void SignIn(HttpContext context)
        {
            context.User = new GenericPrincipal(new GenericIdentity(SPHost.CurrentUserLogin ?? string.Empty, "Windows"), new string[0]);
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, Static = 16, DoNotEncodeUrl = 32, DoNotEndResponse = 64, RelativeToLocalizedLayoutsPage = 128 }

    public static class SPUtility
    {
        /// <summary>A path under the host's hive folder; backslashes in the relative path become this system's separators.</summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            return Path.Combine(SPHost.HiveFolder, strSubdir.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        /// <summary>Redirects the response; a relative URL is taken relative to the current web's _layouts folder.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            if (!url.Contains("://") && !url.StartsWith("/"))
            {
                url = SPContext.Current.Web.Url.TrimEnd('/') + "/_layouts/" + url;
            }
            context.Response.Redirect(url, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>True when the posted form carries the page's form digest (see FormDigest).</summary>
        public static bool ValidateFormDigest()
        {
            return HttpContext.Current.Request.Form[Microsoft.SharePoint.WebControls.FormDigest.FieldName] == Microsoft.SharePoint.WebControls.FormDigest.Expected;
        }

        /// <summary>The URL up to its last slash.</summary>
        public static string GetUrlDirectory(string url)
        {
            int index = url.LastIndexOf('/');
            return index < 0 ? url : url.Substring(0, index);
        }
    }
}

// Stand-in for SharePoint's site collections and webs: an in-memory tree of webs with their
// lists, fields, content types, features, users, groups and permissions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>A handle on a site collection; every handle of the same collection shares its state.</summary>
    public class SPSite : IDisposable
    {
        internal class SiteState
        {
            internal SiteState(SPWebApplication webApplication, string serverRelativeUrl)
            {
                Id = Guid.NewGuid();
                WebApplication = webApplication;
                ServerRelativeUrl = serverRelativeUrl;
                Users = new SPUserCollection();
                Groups = new SPGroupCollection();
                Features = new SPFeatureCollection(null);
                LastSecurityModifiedDate = DateTime.Now;
                ApplicationRightsMask = SPBasePermissions.FullMask;
            }
            internal Guid Id;
            internal SPWebApplication WebApplication;
            internal string ServerRelativeUrl;
            internal SPWeb RootWeb;
            internal SPUserCollection Users;
            internal SPGroupCollection Groups;
            internal SPFeatureCollection Features;
            internal DateTime LastSecurityModifiedDate;
            internal SPBasePermissions ApplicationRightsMask;
            internal bool IISAllowsAnonymous;
            private int _lastPrincipalId;
            internal int NextPrincipalId() { return ++_lastPrincipalId; }
        }

        internal readonly SiteState State;
        private readonly string _openUrl;

        internal SPSite(SiteState state)
        {
            State = state;
            State.Groups.Site = this;
            State.Features = new SPFeatureCollection(this);
        }

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            SPWebApplication webApplication = SPFarm.Local.FindWebApplication(uri);
            SPSite site = webApplication == null ? null : webApplication.Sites
                .Where(s => SPUrl.IsUnder(uri.AbsolutePath, s.ServerRelativeUrl))
                .OrderByDescending(s => s.ServerRelativeUrl.Length).FirstOrDefault();
            if (site == null)
            {
                throw new FileNotFoundException(string.Format("The site {0} could not be found in the Web application.", requestUrl));
            }
            State = site.State;
            _openUrl = Uri.UnescapeDataString(uri.AbsolutePath);
        }

        public SPSite(Guid id)
        {
            SPSite site = SPFarm.Local.AllSites.FirstOrDefault(s => s.ID == id);
            if (site == null)
            {
                throw new FileNotFoundException(string.Format("The site with the id {0} could not be found.", id));
            }
            State = site.State;
        }

        public Guid ID { get { return State.Id; } }
        public string ServerRelativeUrl { get { return State.ServerRelativeUrl; } }
        public string Url { get { return MakeFullUrl(ServerRelativeUrl).TrimEnd('/'); } }
        public SPWebApplication WebApplication { get { return State.WebApplication; } }
        public SPWeb RootWeb { get { return State.RootWeb; } }
        public SPFeatureCollection Features { get { return State.Features; } }
        public SPBasePermissions ApplicationRightsMask { get { return State.ApplicationRightsMask; } }
        public bool IISAllowsAnonymous { get { return State.IISAllowsAnonymous; } }
        /// <summary>
        /// Always false here, whereas SharePoint's SPSite reports true when the handle was opened
        /// with a user token; no constructor here takes a token.
        /// </summary>
        public bool Impersonating { get { return false; } }
        public DateTime LastSecurityModifiedDate { get { return State.LastSecurityModifiedDate; } }
        public SPUser SystemAccount { get { return new SPUser { ID = 1073741823, LoginName = "SHAREPOINT\\system", Name = "System Account" }; } }
        public SPUser Owner { get { return State.Users.FirstOrDefault(u => u.IsSiteAdmin); } }

        /// <summary>Every web of the site collection, the root web first.</summary>
        public SPWebCollection AllWebs { get { return new SPWebCollection(RootWeb.Descendants()); } }

        public string MakeFullUrl(string strUrl)
        {
            if (strUrl.Contains("://"))
            {
                return strUrl;
            }
            return WebApplication.Url + strUrl;
        }

        /// <summary>The web the handle was opened on (the deepest web whose URL starts the requested URL), else the root web.</summary>
        public SPWeb OpenWeb()
        {
            if (_openUrl == null)
            {
                return RootWeb;
            }
            return RootWeb.Descendants().Where(w => SPUrl.IsUnder(_openUrl, w.ServerRelativeUrl))
                .OrderByDescending(w => w.ServerRelativeUrl.Length).First();
        }

        /// <summary>The web at a URL relative to the site collection (or server-relative); a web with Exists false when there is none.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string url = strUrl.StartsWith("/") ? strUrl : SPUrl.Combine(ServerRelativeUrl, strUrl);
            url = url.Length > 1 ? url.TrimEnd('/') : url;
            return RootWeb.Descendants().FirstOrDefault(w => string.Equals(w.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase))
                ?? new SPWeb(this, url);
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            SPWeb web = RootWeb.Descendants().FirstOrDefault(w => w.ID == gWebId);
            if (web == null)
            {
                throw new FileNotFoundException(string.Format("The web with the id {0} could not be found.", gWebId));
            }
            return web;
        }

        /// <summary>
        /// Does nothing, because every handle only points at the shared SiteState. SharePoint's
        /// Dispose releases the handle's resources, but a disposed handle here still works.
        /// </summary>
        public void Dispose() { }
        public override string ToString() { return Url; }
    }

    public partial class SPWeb : SPSecurableObject, IDisposable
    {
        public enum WebAnonymousState { Disabled, Enabled, On }

        private readonly SPSite _site;
        private readonly SPWeb _parent;
        private SPRoleDefinitionCollection _roleDefinitions;

        internal SPWeb(SPSite site, SPWeb parent, string serverRelativeUrl, string title)
        {
            _site = site;
            _parent = parent;
            ID = Guid.NewGuid();
            ServerRelativeUrl = serverRelativeUrl;
            Title = title;
            Exists = true;
            Webs = new SPWebCollection(new List<SPWeb>()) { ParentWeb = this };
            Lists = new SPListCollection(this);
            Fields = new SPFieldCollection(this, null);
            ContentTypes = new SPContentTypeCollection(this, null);
            Features = new SPFeatureCollection(this);
            Properties = new SPPropertyBag();
            AllProperties = new Hashtable();
            AssociatedGroups = new List<SPGroup>();
            Locale = CultureInfo.GetCultureInfo(1033);
            RequestAccessEmail = string.Empty;
            // Every web, root or sub-web, reports the STS template here. In SharePoint,
            // WebTemplate names the template the web was actually created from.
            WebTemplate = "STS";
            if (parent == null)
            {
                _roleDefinitions = new SPRoleDefinitionCollection();
                Fields.AddBuiltIn();
                SPContentType system = ContentTypes.Add("0x", "System", null);
                SPContentType item = ContentTypes.Add("0x01", "Item", system);
                item.FieldLinks.Add(new SPFieldLink(Fields["Title"]));
                ContentTypes.Add("0x0101", "Document", item).FieldLinks.Add(new SPFieldLink(Fields["FileLeafRef"]));
                ContentTypes.Add("0x0120", "Folder", item);
            }
        }

        /// <summary>A web that does not exist, as OpenWeb answers for an unknown URL.</summary>
        internal SPWeb(SPSite site, string serverRelativeUrl) : this(site, null, serverRelativeUrl, string.Empty)
        {
            Exists = false;
        }

        public Guid ID { get; internal set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Name { get { return ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); } }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return _site.MakeFullUrl(ServerRelativeUrl).TrimEnd('/'); } }
        public bool Exists { get; private set; }
        public SPSite Site { get { return _site; } }
        public SPWeb ParentWeb { get { return _parent; } }
        public SPWebCollection Webs { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPFeatureCollection Features { get; private set; }
        public SPPropertyBag Properties { get; private set; }
        public Hashtable AllProperties { get; private set; }
        public CultureInfo Locale { get; set; }
        public uint Language { get { return (uint)Locale.LCID; } }
        /// <summary>
        /// The first site collection administrator found stands in as the author of every web.
        /// SharePoint's Author is the user who created that particular web.
        /// </summary>
        public SPUser Author { get { return _site.Owner; } }
        /// <summary>
        /// Always derived from the web's own URL and read-only here. SharePoint's MasterUrl can be
        /// set and returns the master page the web is configured to use.
        /// </summary>
        public string MasterUrl { get { return SPUrl.Combine(ServerRelativeUrl, "_catalogs/masterpage/default.master"); } }
        public string PortalName { get; set; }
        public string PortalUrl { get; set; }
        public string WebTemplate { get; internal set; }
        public bool UserIsSiteAdmin { get { return CurrentUser.IsSiteAdmin; } }
        /// <summary>
        /// Only site collection administrators count as web administrators here. SharePoint also
        /// answers true for users who have administrative rights on the web without being site
        /// collection administrators.
        /// </summary>
        public bool UserIsWebAdmin { get { return CurrentUser.IsSiteAdmin; } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPBasePermissions AnonymousPermMask64 { get; set; }
        public WebAnonymousState AnonymousState { get; set; }
        public string RequestAccessEmail { get; set; }
        public bool RequestAccessEnabled { get { return !string.IsNullOrEmpty(RequestAccessEmail); } }
        public SPGroup AssociatedOwnerGroup { get; set; }
        public SPGroup AssociatedMemberGroup { get; set; }
        public SPGroup AssociatedVisitorGroup { get; set; }
        public List<SPGroup> AssociatedGroups { get; private set; }

        public SPGroupCollection SiteGroups { get { return _site.State.Groups; } }
        public SPUserCollection SiteUsers { get { return _site.State.Users; } }

        public SPUserCollection SiteAdministrators
        {
            get
            {
                var admins = new SPUserCollection();
                foreach (SPUser user in SiteUsers.Where(u => u.IsSiteAdmin))
                {
                    admins.Add(user);
                }
                return admins;
            }
        }

        /// <summary>The signed-in user of the request (a login from the host's settings), added to the site collection on first use.</summary>
        public SPUser CurrentUser { get { return EnsureUser(SPHost.CurrentUserLogin); } }

        public SPUser EnsureUser(string logonName)
        {
            SPUser user = SiteUsers.FirstOrDefault(u => string.Equals(u.LoginName, logonName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                string name = logonName.Substring(logonName.LastIndexOf('\\') + 1);
                user = new SPUser { ID = _site.State.NextPrincipalId(), LoginName = logonName, Name = name };
                user.Groups = new SPGroupCollection { Site = _site };
                SiteUsers.Add(user);
                SPList userInfo = SiteUserInfoList;
                if (userInfo != null)
                {
                    SPListItem item = userInfo.Items.AddWithId(user.ID);
                    item["Title"] = user.Name;
                    item["Name"] = user.LoginName;
                    item.Update();
                }
            }
            return user;
        }

        /// <summary>The hidden User Information List of the site collection (on its root web), when the farm has one.</summary>
        public SPList SiteUserInfoList
        {
            get { return _site.RootWeb.Lists.Cast<SPList>().FirstOrDefault(l => l.RootFolder.Name == "users" && l.Hidden); }
        }

        public bool HasUniqueRoleDefinitions { get { return _roleDefinitions != null; } }

        public SPRoleDefinitionCollection RoleDefinitions
        {
            get { return _roleDefinitions ?? _parent.RoleDefinitions; }
        }

        public void BreakRoleDefinitionInheritance()
        {
            if (_roleDefinitions == null)
            {
                _roleDefinitions = new SPRoleDefinitionCollection();
                _roleDefinitions.Items.AddRange(_parent.RoleDefinitions);
            }
        }

        internal override SPSecurableObject SecurityParent { get { return _parent; } }
        internal override SPSite SecuritySite { get { return _site; } }

        /// <summary>This web and every web below it, depth first.</summary>
        internal IEnumerable<SPWeb> Descendants()
        {
            yield return this;
            foreach (SPWeb web in Webs)
            {
                foreach (SPWeb descendant in web.Descendants())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>The web and its parents' fields (SharePoint's available site columns).</summary>
        public SPFieldCollection AvailableFields
        {
            get { return _parent == null ? Fields : Fields.Merged(_parent.AvailableFields); }
        }

        public SPContentTypeCollection AvailableContentTypes
        {
            get { return _parent == null ? ContentTypes : ContentTypes.Merged(_parent.AvailableContentTypes); }
        }

        /// <summary>The list templates the web offers: one per list template type.</summary>
        public SPListTemplateCollection ListTemplates
        {
            get
            {
                var templates = new SPListTemplateCollection();
                templates.AddRange(Enum.GetValues(typeof(SPListTemplateType)).Cast<SPListTemplateType>().Where(t => t > 0).Select(t => new SPListTemplate(t)));
                return templates;
            }
        }

        /// <summary>The web part manager of the page file at the URL (server-relative or full).</summary>
        public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string strUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            string path = strUrl.Contains("://") ? new Uri(strUrl).AbsolutePath : strUrl;
            SPFile file = Lists.SelectMany(l => l.Items).Select(i => i.File).FirstOrDefault(f => f != null && string.Equals(f.ServerRelativeUrl, Uri.UnescapeDataString(path), StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                throw new FileNotFoundException(string.Format("The page {0} is not in web {1}.", strUrl, Url));
            }
            return new WebPartPages.SPLimitedWebPartManager(file, this);
        }

        /// <summary>
        /// Does nothing, because changes to the web's properties take effect in memory at once.
        /// SharePoint's Update writes them to the content database, and without that call they are
        /// lost.
        /// </summary>
        public void Update() { }
        public void Dispose() { }
        public override string ToString() { return Url; }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly List<SPWeb> _webs;
        internal SPWebCollection(IEnumerable<SPWeb> webs) { _webs = webs.ToList(); }
        internal SPWeb ParentWeb { get; set; }

        public int Count { get { return _webs.Count; } }
        public SPWeb this[int index] { get { return _webs[index]; } }
        public SPWeb this[Guid id] { get { return _webs.First(w => w.ID == id); } }
        public SPWeb this[string name]
        {
            get { return _webs.First(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(w.ServerRelativeUrl, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>Creates a sub-web that inherits its parent's permissions and permission levels.</summary>
        public SPWeb Add(string strWebUrl, string strTitle)
        {
            var web = new SPWeb(ParentWeb.Site, ParentWeb, SPUrl.Combine(ParentWeb.ServerRelativeUrl, strWebUrl), strTitle);
            _webs.Add(web);
            return web;
        }

        public IEnumerator<SPWeb> GetEnumerator() { return _webs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        /// <summary>
        /// Does nothing, because values set in the bag are kept in memory at once. SharePoint's
        /// SPPropertyBag.Update is what persists them.
        /// </summary>
        public void Update() { }
    }

    /// <summary>Server-relative URL helpers of this stand-in.</summary>
    internal static class SPUrl
    {
        internal static string Combine(string parent, string child)
        {
            return parent.TrimEnd('/') + "/" + child.TrimStart('/');
        }

        /// <summary>True when path is the web URL itself or lies below it ("/" holds everything).</summary>
        internal static bool IsUnder(string path, string webUrl)
        {
            if (webUrl == "/")
            {
                return true;
            }
            return path.Equals(webUrl, StringComparison.OrdinalIgnoreCase) || path.StartsWith(webUrl + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}

// Stand-in for SharePoint's farm administration object model (Microsoft.SharePoint.Administration):
// an in-memory farm of web applications, site collections, feature definitions and timer jobs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        private Guid _id = Guid.NewGuid();
        public virtual Guid Id { get { return _id; } internal set { _id = value; } }
        public virtual string Name { get; set; }
        public virtual string DisplayName { get { return Name; } }
        /// <summary>
        /// These base methods have empty bodies, so Update and Delete store or remove nothing
        /// unless a subclass overrides them. In SharePoint they write the object to, or remove it
        /// from, the farm's configuration database.
        /// </summary>
        public virtual void Update() { }
        public virtual void Provision() { }
        public virtual void Unprovision() { }
        public virtual void Delete() { }
    }

    public class SPFarm : SPPersistedObject
    {
        /// <summary>
        /// Local is settable here and stays null until the host assigns it, so calls that go
        /// through it, such as SPWebApplication.Lookup, throw NullReferenceException before then.
        /// In SharePoint it has only a getter and returns the farm the server belongs to.
        /// </summary>
        public static SPFarm Local { get; set; }

        public SPFarm()
        {
            WebApplications = new List<SPWebApplication>();
            FeatureDefinitions = new SPFeatureDefinitionCollection();
            Services = new SPServiceCollection();
        }

        public List<SPWebApplication> WebApplications { get; private set; }
        public SPFeatureDefinitionCollection FeatureDefinitions { get; private set; }
        public SPServiceCollection Services { get; private set; }

        /// <summary>The web application whose host and port match the URL (port ignored when the application has none).</summary>
        internal SPWebApplication FindWebApplication(Uri uri)
        {
            return WebApplications.FirstOrDefault(w => string.Equals(w.Uri.Host, uri.Host, StringComparison.OrdinalIgnoreCase) && w.Uri.Port == uri.Port)
                ?? WebApplications.FirstOrDefault(w => string.Equals(w.Uri.Host, uri.Host, StringComparison.OrdinalIgnoreCase));
        }

        internal IEnumerable<SPSite> AllSites
        {
            get { return WebApplications.SelectMany(w => w.Sites.Cast<SPSite>()); }
        }
    }

    public class SPService : SPPersistedObject
    {
        public SPFarm Farm { get { return SPFarm.Local; } }
    }

    public class SPServer : SPPersistedObject
    {
        public string Address { get { return Name; } }
    }

    public class SPServiceCollection : IEnumerable<SPService>
    {
        private readonly List<SPService> _services = new List<SPService>();
        public T GetValue<T>() where T : SPService
        {
            return _services.OfType<T>().FirstOrDefault();
        }
        public T GetValue<T>(string name) where T : SPService
        {
            return _services.OfType<T>().FirstOrDefault(s => s.Name == name);
        }
        internal void Add(SPService service) { _services.Add(service); }
        public IEnumerator<SPService> GetEnumerator() { return _services.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPWebService : SPService
    {
        public SPWebService()
        {
            WebApplications = new List<SPWebApplication>();
            Features = new SPFeatureCollection(this);
        }

        /// <summary>On the administration service: the farm's activated features.</summary>
        public SPFeatureCollection Features { get; private set; }
        public static SPWebService AdministrationService { get { return SPAdministrationWebApplication.Local.WebService; } }
        public List<SPWebApplication> WebApplications { get; private set; }
        public SPDatabaseServiceInstance DefaultDatabaseInstance { get; internal set; }

        /// <summary>Copies application content (layouts, resources) to this server: nothing to copy here.</summary>
        public void ApplyApplicationContentToLocalServer() { }
    }

    public class SPApplicationPool : SPPersistedObject
    {
        public string Username { get; set; }
    }

    public class SPWebApplication : SPPersistedObject
    {
        public SPWebApplication(string url)
        {
            Uri = new Uri(url.TrimEnd('/') + "/");
            Sites = new SPSiteCollection(this);
            JobDefinitions = new SPJobDefinitionCollection();
            Features = new SPFeatureCollection(this);
            ApplicationPool = new SPApplicationPool();
        }

        internal Uri Uri { get; set; }
        public SPFarm Farm { get { return SPFarm.Local; } }
        public SPSiteCollection Sites { get; private set; }
        public SPJobDefinitionCollection JobDefinitions { get; private set; }
        public SPFeatureCollection Features { get; private set; }
        public SPApplicationPool ApplicationPool { get; private set; }
        public SPWebService WebService { get; internal set; }
        public virtual bool IsAdministrationWebApplication { get { return false; } }
        public string Url { get { return Uri.GetLeftPart(UriPartial.Authority); } }

        /// <summary>
        /// SharePoint resolves the URL through alternate access mappings. This stub instead matches
        /// host and port first and then falls back to host alone, so a URL with an unknown port
        /// still finds an application on the same host.
        /// </summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            return SPFarm.Local.FindWebApplication(requestUri);
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        public SPAdministrationWebApplication(string url) : base(url) { }
        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.WebApplications.OfType<SPAdministrationWebApplication>().FirstOrDefault(); }
        }
        public override bool IsAdministrationWebApplication { get { return true; } }
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly List<SPSite> _sites = new List<SPSite>();
        private readonly SPWebApplication _webApplication;
        internal SPSiteCollection(SPWebApplication webApplication) { _webApplication = webApplication; }

        public int Count { get { return _sites.Count; } }
        public SPSite this[int index] { get { return _sites[index]; } }
        public SPSite this[string serverRelativeUrl]
        {
            get { return _sites.First(s => string.Equals(s.ServerRelativeUrl, serverRelativeUrl, StringComparison.OrdinalIgnoreCase)); }
        }
        public SPWebApplication WebApplication { get { return _webApplication; } }

        /// <summary>Creates a site collection with its root web at the server-relative URL.</summary>
        public SPSite Add(string serverRelativeUrl, string title, string ownerLogin)
        {
            var site = new SPSite(new SPSite.SiteState(_webApplication, serverRelativeUrl));
            _sites.Add(site);
            site.State.RootWeb = new SPWeb(site, null, serverRelativeUrl, title);
            if (!string.IsNullOrEmpty(ownerLogin))
            {
                SPUser owner = site.State.RootWeb.EnsureUser(ownerLogin);
                owner.IsSiteAdmin = true;
            }
            return site;
        }

        public IEnumerator<SPSite> GetEnumerator() { return _sites.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

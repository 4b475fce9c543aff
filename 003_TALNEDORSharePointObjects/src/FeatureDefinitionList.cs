/*
 * Lists every feature definition installed in the local farm as site objects, but only when the
 * current request runs on the Central Administration site. Both load overrides first check
 * IsCentralAdmin. They then walk SPFarm.Local.FeatureDefinitions and add one SiteObject per
 * definition, keyed by its braced Id, named "DisplayName (Scope)" and grouped by scope. The
 * filtered overload keeps only definitions whose scope matches groupFilter and whose display name
 * contains nameSearch.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
    class FeatureDefinitionList: SiteObjectList
    {
        public FeatureDefinitionList(LicensingMode licensingMode, SPSite site, SPWeb web, Guid farmID, SharePointObjectsDatabase database) : base(licensingMode, site, web, farmID, database) { }

        /// <summary>
        /// Compares the URL of the first site of the Central Administration web application with
        /// the current context web URL, ignoring case. It returns true on a match and throws
        /// otherwise, so it never yields false and a mismatch aborts the load.
        /// </summary>
        private bool IsCentralAdmin
        {
            get
            {
                bool result = true;

                // The site taken from the collection is disposed by the using block once its Url
                // has been read.
                using (SPSite site = SPAdministrationWebApplication.Local.Sites[0])
                {
                    result = string.Compare(site.Url, SPContext.Current.Web.Url, true) == 0;
                }

                if (!result)
                    throw new Exception(string.Format("The web site at url {0} is not the SharePoint Central Administration site.", SPContext.Current.Web.Url));

                return true;
            }
        }

        protected override void doLoadFromWeb()
        {
            if (IsCentralAdmin)
            {
                SiteObject siteObject;
                foreach (SPFeatureDefinition featureDefinition in SPFarm.Local.FeatureDefinitions)
                {
                    // The "B" format gives the GUID in braces, and FeatureDefinitionWebReferences
                    // looks definitions up in the same form. A definition named "My Feature" with
                    // scope Web is listed as "My Feature (Web)".
                    siteObject = new SiteObject(featureDefinition.Id.ToString("B"), string.Format("{0} ({1})", featureDefinition.DisplayName, featureDefinition.Scope.ToString()), SiteObjectType.FeatureDefinition);
                    siteObject.Group = featureDefinition.Scope.ToString();
                    this.Add(siteObject);
                }
            }
        }

        protected override void doLoadFromWeb(string groupFilter, string nameSearch)
        {
            if (IsCentralAdmin)
            {
                SiteObject siteObject;
                foreach (SPFeatureDefinition featureDefinition in SPFarm.Local.FeatureDefinitions)
                {
                    // A null or empty filter keeps every scope; otherwise the scope name must
                    // equal groupFilter ignoring case, so "web" matches Web.
                    if (string.IsNullOrEmpty(groupFilter) || string.Compare(featureDefinition.Scope.ToString(), groupFilter, true) == 0)
                    {
                        // Lower-casing both sides makes this a case-insensitive substring match; a
                        // null or empty nameSearch keeps every definition.
                        if (string.IsNullOrEmpty(nameSearch) || featureDefinition.DisplayName.ToLower().Contains(nameSearch.ToLower()))
                        {
                            siteObject = new SiteObject(featureDefinition.Id.ToString("B"), string.Format("{0} ({1})", featureDefinition.DisplayName, featureDefinition.Scope.ToString()), SiteObjectType.FeatureDefinition);
                            siteObject.Group = featureDefinition.Scope.ToString();
                            this.Add(siteObject);
                        }
                    }
                }
            }
        }

        public override SiteObjectType SiteObjectType
        {
            get
            {
                return SiteObjectType.FeatureDefinition;
            }
        }
    }
}

/*
 * Collects, for one web, references to the feature definitions that are activated on it and marked
 * for indexing. Add walks the web's activated features and looks each one up in the given site
 * object list by its braced definition id. It keeps only those with Index set whose scope
 * Globals.MatchingScope accepts for this web application, site and web. Each kept feature becomes
 * an ObjectReference that points at the web's ManageFeatures.aspx page.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Linq;

namespace TALNEDOR.SharePointObjects
{
    class FeatureDefinitionWebReferences: ObjectReferenceList
    {
        public FeatureDefinitionWebReferences(LicensingMode licensingMode): base(licensingMode) { }

        public override ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.FeatureDefinitionWeb; }
        }

        internal void Add(SiteObjectList objects, SPWeb web, SPSite site, SPWebApplication webApplication)
        {
            SiteObject siteObject;
            string refId;
            ObjectReference reference;

            foreach (SPFeature feature in web.Features)
            {
                // The braced "B" form is needed here because FeatureDefinitionList stores ids that
                // way; GetItemById compares them ignoring case.
                siteObject = objects.GetItemById(feature.DefinitionId.ToString("B"));

                if (siteObject != null && siteObject.Index)
                {
                    if (Globals.MatchingScope(siteObject, webApplication, site, web))
                    {
                        refId = Globals.GetReferenceId(siteObject, feature);

                        reference = new ObjectReference(web.ID.ToString("B"), web.Title, refId, ObjectReferenceType);
                        reference.Url = string.Format("{0}/_layouts/ManageFeatures.aspx", web.Url);
                        reference.SiteTitle = web.Title;
                        reference.SiteUrl = web.Url;
                        reference.ListTitle = string.Empty;
                        reference.ListUrl = string.Empty;

                        this.Add(reference);
                    }
                }
            }
        }
    }
}

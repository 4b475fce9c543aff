/*
 * Collects references from activated site collection features to feature definitions flagged for
 * indexing. Add walks the features of the given site collection, looks each definition up in the
 * object list and records a FeatureDefinitionSite reference for those that match.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
    class FeatureDefinitionSiteReferences : ObjectReferenceList
    {
        public FeatureDefinitionSiteReferences(LicensingMode licensingMode)
            : base(licensingMode)
        {
        }

        public override ObjectReferenceType ObjectReferenceType
        {
            get
            {
                return TALNEDOR.SharePointObjects.ObjectReferenceType.FeatureDefinitionSite;
            }
        }

        internal void Add(SiteObjectList objects, SPWeb web, SPSite site, SPWebApplication webApplication)
        {
            foreach (SPFeature feature in site.Features)
            {
                // The definition id is formatted with braces ("B" format), so the lookup key is
                // the braced form of the GUID.
                SiteObject selected = objects.GetItemById(feature.DefinitionId.ToString("B"));

                // Unknown definitions, objects not marked for indexing and objects outside the
                // scope checked by Globals.MatchingScope are skipped.
                if (selected != null && selected.Index && Globals.MatchingScope(selected, webApplication, site, web))
                {
                    String referenceId = Globals.GetReferenceId(selected, feature);
                    ObjectReference siteReference = new ObjectReference(
                        site.ID.ToString("B"),
                        String.Format("Site collection '{0}'.", web.Title),
                        referenceId,
                        TALNEDOR.SharePointObjects.ObjectReferenceType.FeatureDefinitionSite);

                    siteReference.Url = String.Format("{0}/_layouts/ManageFeatures.aspx?Scope=Site", web.Url);
                    siteReference.SiteTitle = web.Title;
                    siteReference.SiteUrl = web.Url;
                    // The reference belongs to the site collection rather than a list, so the list
                    // fields are left empty.
                    siteReference.ListTitle = String.Empty;
                    siteReference.ListUrl = String.Empty;

                    Add(siteReference);
                }
            }
        }
    }
}

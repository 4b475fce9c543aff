/*
 * Collects the feature activations of one web application whose definitions are indexed site
 * objects that also pass Globals.MatchingScope for that application. Add reads the Central
 * Administration URL from the first site of the local administration web application and then
 * walks the web application's own features. Each feature that is kept becomes a reference owned by
 * the web application, named after it and linking to its features page. The Url carries the
 * application id as the WebApplicationId query value, and the site and list fields are left empty.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects {
    internal class FeatureDefinitionWebApplicationReferences : ObjectReferenceList
    {

        public FeatureDefinitionWebApplicationReferences(LicensingMode licensingMode) : base(licensingMode)
        {
        }

        public override ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.FeatureDefinitionWebApplication; }
        }

        internal void Add(SiteObjectList objects, SPWebApplication webApplication)
        {
            var centralAdminUrl = string.Empty;
            var adminApplication = SPAdministrationWebApplication.Local;
            // The site is opened only to read its URL, and it is disposed when the using block
            // ends.
            using (var allWebs = adminApplication.Sites[0])
                centralAdminUrl = allWebs.Url;
            foreach (var feature in webApplication.Features)
            {
                var item = objects.GetItemById(feature.DefinitionId.ToString("B"));
                // Unlike the farm list, this one also drops items whose scope does not match this
                // web application.
                if (item == null || !item.Index || !Globals.MatchingScope(item, webApplication)) continue;
                var referenceId = Globals.GetReferenceId(item, feature);
                var objectReference = new ObjectReference(webApplication.Id.ToString("B"), webApplication.Name,
                                                          referenceId, ObjectReferenceType.FeatureDefinitionWebApplication);
                objectReference.Url = string.Format("{0}/_admin/ManageWebAppFeatures.aspx?WebApplicationId={1}",
                                                    centralAdminUrl, webApplication.Id);
                objectReference.SiteTitle = string.Empty;
                objectReference.SiteUrl = string.Empty;
                objectReference.ListTitle = string.Empty;
                objectReference.ListUrl = string.Empty;
                Add(objectReference);
            }
        }
    }
}

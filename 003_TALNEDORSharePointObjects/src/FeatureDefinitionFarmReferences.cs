/*
 * Collects farm-level feature activations whose definitions are indexed site objects, and records
 * each one as a reference owned by the farm. Add first reads the Central Administration URL from
 * the local administration web application. It then walks that application's web service features
 * and looks up each definition by its braced GUID. Features with no indexed item are skipped, and
 * every other feature becomes a reference that links to the farm features page, with its site and
 * list fields left empty.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects {
    internal class FeatureDefinitionFarmReferences : ObjectReferenceList
    {
         public FeatureDefinitionFarmReferences(LicensingMode licensingMode) : base(licensingMode)
         {
         }

         public override ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.FeatureDefinitionFarm; }
        }

        internal void Add(SiteObjectList objects, SPFarm farm)
        {
            var centralAdminUrl = string.Empty;
            var adminApplication = SPAdministrationWebApplication.Local;
            // Sites[0] is opened only to read its URL, and the using block disposes it right
            // after.
            using (var allWebs = adminApplication.Sites[0])
                centralAdminUrl = allWebs.Url;
            var webService = SPAdministrationWebApplication.Local.WebService;
            foreach (var feature in webService.Features)
            {
                // The "B" format gives the GUID in braces, which is the id form passed to
                // GetItemById.
                var item = objects.GetItemById(feature.DefinitionId.ToString("B"));
                if (item == null || !item.Index) continue;
                var referenceId = Globals.GetReferenceId(item, feature);
                var objectReference = new ObjectReference(farm.Id.ToString("B"), farm.DisplayName,
                                                          referenceId, ObjectReferenceType.FeatureDefinitionFarm);
                objectReference.Url = string.Format("{0}/_admin/ManageFarmFeatures.aspx", centralAdminUrl);
                objectReference.SiteTitle = string.Empty;
                objectReference.SiteUrl = string.Empty;
                objectReference.ListTitle = string.Empty;
                objectReference.ListUrl = string.Empty;
                Add(objectReference);
            }
        }
    }
}

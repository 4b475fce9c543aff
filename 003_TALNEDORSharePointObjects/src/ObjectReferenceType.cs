/*
 * Kinds of object reference; the farm and web application feature reference lists return
 * FeatureDefinitionFarm and FeatureDefinitionWebApplication from their ObjectReferenceType
 * property.
 */
namespace TALNEDOR.SharePointObjects {
    public enum ObjectReferenceType {
        Unknown = 0,
        ContentTypeList = 1,
        ContentTypeListItem = 2,
        SiteColumnList = 3,
        SiteColumnListItem = 4,
        SiteColumnContentType = 5,
        ContentTypeParent = 6,
        SharePointGroupWeb = 7,
        SharePointGroupList = 8,
        SharePointGroupFolder = 9,
        SharePointGroupItem = 10,
        FeatureDefinitionFarm = 11,
        FeatureDefinitionWebApplication = 12,
        FeatureDefinitionSite = 13,
        FeatureDefinitionWeb = 14
    }
}

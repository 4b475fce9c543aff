/*
 * Site object categories, with All as the zero value.
 */
namespace TALNEDOR.SharePointObjects {
    public enum SiteObjectType {
        All = 0,
        ContentType = 1,
        SiteColumn = 2,
        SharePointGroup = 3,
        FeatureDefinition = 4
    }
}

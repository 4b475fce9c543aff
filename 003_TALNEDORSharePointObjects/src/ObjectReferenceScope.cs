/*
 * Reference scope levels, from web up to farm.
 */
namespace TALNEDOR.SharePointObjects {
    public enum ObjectReferenceScope {
        Web = 0,
        SiteCollection = 1,
        WebApplication = 2,
        Farm = 3
    }
}

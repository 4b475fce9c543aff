/*
 * Selects which group property becomes a site object's IndexId.
 */
namespace TALNEDOR.SharePointObjects {
    public enum IndexByProperty {
        Id = 0,
        InternalName = 1,
        DisplayName = 2
    }
}

/*
 * Licensing states that the page reads from VersionInfo.License and passes to its lists.
 */
namespace TALNEDOR.SharePointObjects {
    public enum LicensingMode {
        None = 0,
        Demo = 1,
        Expired = 2,
        FullLicense = 3,
        Unknown = 4
    }
}

/*
 * Holds three internal string constants that share one dotted prefix; the second and third are the
 * first with a suffix added, so all three differ.
 */
namespace TALNEDOR.SharePointObjects.SecurityBluePrint
{
    internal static class Globals
    {
        internal const string SECURITYBLUEPRINTJOBNAME = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob";
        internal const string SECURITYBLUEPRINTLIBRARYSITEURL = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl";
        internal const string SECURITYBLUEPRINTENDPOINTS = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints";
    }
}

using System.Diagnostics;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// Writes the part's messages and errors to System.Diagnostics.Trace, prefixed with where they
    /// come from.
    /// </summary>
    internal static class TraceProvider
    {
        internal static void WriteMessage(string message, string location)
        {
            Trace.WriteLine(string.Format("TALNEDOR.SharePointObjects.{0}: {1}", location, message));
        }

        internal static void WriteError(string message, string location)
        {
            Trace.WriteLine(string.Format("ERROR: TALNEDOR.SharePointObjects.{0}: {1}", location, message));
        }
    }
}

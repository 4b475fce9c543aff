using System;
using System.Diagnostics;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// Writes the part's messages and errors to System.Diagnostics.Trace, prefixed with where they
    /// come from. Tracing must never break the caller, so a failing listener is ignored.
    /// </summary>
    internal static class TraceProvider
    {
        internal static void WriteMessage(string message, string location)
        {
            Write(string.Format("TALNEDOR.SharePointObjects.{0}: {1}", location, message));
        }

        internal static void WriteError(string message, string location)
        {
            Write(string.Format("ERROR: TALNEDOR.SharePointObjects.{0}: {1}", location, message));
        }

        private static void Write(string line)
        {
            try
            {
                Trace.WriteLine(line);
            }
            catch (Exception)
            {
            }
        }
    }
}

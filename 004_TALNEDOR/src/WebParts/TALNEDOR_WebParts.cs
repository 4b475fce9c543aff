/*
 * Exposes the four pager button texts from the embedded TALNEDOR_WebParts resources, looked up
 * again in the current UI culture on each access.
 */
using System.Globalization;
using System.Resources;

namespace TALNEDOR.WebParts
{
    /// <summary>Strongly typed access to the web parts' texts in TALNEDOR_WebParts.resx.</summary>
    internal static class TALNEDOR_WebParts
    {
        /// <summary>
        /// The base name must match the embedded resource's namespace-qualified name, or GetString
        /// throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager Resources = new ResourceManager("TALNEDOR.WebParts.TALNEDOR_WebParts", typeof(TALNEDOR_WebParts).Assembly);

        internal static string NextButtonText { get { return Resources.GetString("NextButtonText", CultureInfo.CurrentUICulture); } }
        internal static string PreviousButtonText { get { return Resources.GetString("PreviousButtonText", CultureInfo.CurrentUICulture); } }
        internal static string FirstButtonText { get { return Resources.GetString("FirstButtonText", CultureInfo.CurrentUICulture); } }
        internal static string LastButtonText { get { return Resources.GetString("LastButtonText", CultureInfo.CurrentUICulture); } }
    }
}

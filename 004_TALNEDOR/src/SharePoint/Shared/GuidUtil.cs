using System;
using System.Text.RegularExpressions;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Provides a Regular Expression-based GUID parser.
    /// </summary>
    public class GuidUtil
    {
        public static bool GuidTryParse(string s, out Guid result)
        {
            // A null argument throws instead of returning false.
            if (s == null) throw new ArgumentNullException("s");

            // Accepts 32 bare hex digits, the dashed form optionally in braces or parentheses, or
            // the hex-array form with braces; text this accepts that is still no Guid gives false.
            string lowerInvariant = "^[A-Fa-f0-9]{32}$|" + "^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|" + "^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$";
            Regex regGuid = new Regex(lowerInvariant);
            Match match = regGuid.Match(s);
            
            if (match.Success)
            {
                return Guid.TryParse(s, out result);
            }
            else
            {
                // On failure the result is Guid.Empty, so callers must check the return value.
                result = Guid.Empty;
                return false;
            }
        }
    }
}

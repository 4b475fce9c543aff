using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal.WebControls;
using System.Text.RegularExpressions;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// SharePoint specific file field
    /// </summary>
    public class WSSFieldFile : FieldFile
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WSSFieldFile() : base() { }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param Name="Id"></param>
        public WSSFieldFile(string Id) : base(Id) { }

        /// <param name="value">Value as a native type.</param>
        /// <returns>Value formatted for display.</returns>
        public override object GetTypedValue(object value)
        {
            if (value == null)
                return null;

            // Removes only a leading numeric prefix and its ";#", e.g. "12;#Docs/a.pdf" becomes
            // "Docs/a.pdf"; a value without that prefix is returned unchanged.
            return Regex.Replace(value.ToString(), @"^[0-9]+;#", "");
        }
    }
}

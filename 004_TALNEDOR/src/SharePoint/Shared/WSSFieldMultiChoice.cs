using System;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Class to inherit from Field for Multichoice.
    /// </summary>
    public class WSSFieldMultiChoice : Field
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WSSFieldMultiChoice() : base() { }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param name="Id"></param>
        public WSSFieldMultiChoice(string Id) : base(Id) { }

        /// <param name="value">Value as a native type</param>
        /// <returns>Value formatted for display.</returns>
        public override object GetTypedValue(object value)
        {
            // A null value stays null rather than becoming an empty string, so callers can tell a
            // missing value from an empty one.
            if (value == null)
                return null;

            return ConvertMultiChoiceToValue(value.ToString());
        }

        /// <summary>
        /// Convert values stored in the item to displayable value
        /// </summary>
        /// <param name="value">Value to convert to displayable value</param>
        /// <returns>Formatted value</returns>
        private static string ConvertMultiChoiceToValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            else
            {
                // Stored multi-choice values are wrapped in ";#" delimiters, e.g. ";#Red;#Blue;#",
                // and the outer ones are removed first so the replace below gives "Red; Blue" with
                // no leading or trailing separator.
                if (value.StartsWith(";#")) value = value.Substring(2);
                if (value.EndsWith(";#")) value = value.Substring(0, value.Length - 2);
                return value.Replace(";#", "; ");
            }
        }
    }
}

/*
 * Defines field wrappers for person and lookup columns. FieldUser marks a field as a Person field
 * with a User filter. WSSFieldUser and WSSFieldLookup turn raw SharePoint values into plain
 * display text. Their three typed-value overrides share one conversion: a value collection is
 * joined from its LookupValue entries with ";#". Any other value is converted with ToString, and a
 * leading numeric "id;#" prefix is stripped from it. A null input returns null.
 */
using Microsoft.SharePoint;
using System;
using System.Text.RegularExpressions;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldUser : Field
    {
        public FieldUser()
        { }

        public FieldUser(string Id) : base(Id) { }

        /// <summary>
        /// Reports this column to Field consumers as a Person field rather than a generic one.
        /// </summary>
        public override FieldType FieldType
        {
            get
            {
                return FieldType.Person;
            }
        }

        public override FilterType FilterType
        {
            get { return FilterType.User; }
        }
    }
    /// <summary>
    /// Converts SPFieldUserValue collections and raw user value strings into display text.
    /// </summary>
    public class WSSFieldUser : FieldUser
    {
        public WSSFieldUser() { }
        public WSSFieldUser(string Id) : base(Id) { }

        /// <summary>
        /// The regex is anchored at the start and removes only the first prefix. For example,
        /// "12;#Sales" becomes "Sales", while "12;#A;#13;#B" becomes "A;#13;#B". A value without
        /// digits followed by ";#" at the start is returned unchanged.
        /// </summary>
        private string Escape(string value)
        {
            return Regex.Replace(value, "^[0-9]+;#", "");
        }

        private string EscapeValues(object value)
        {
            if (value is SPFieldUserValueCollection)
            {
                // v starts as null, so an empty collection returns null rather than an empty
                // string.
                string v = null;
                SPFieldUserValueCollection uvc = value as SPFieldUserValueCollection;
                for (int i = 0; i < uvc.Count; i++)
                {
                    v += uvc[i].LookupValue;
                    // The separator goes between entries only. For values "A" and "B" the loop
                    // produces "A;#B", with no trailing ";#".
                    if (i < uvc.Count - 1)
                        v += ";#";
                }
                return v;
            }
            return Escape(value.ToString());
        }

        /// <summary>
        /// GetTypedValue, GetTypedValueAsString and GetTypedValueFormatted all return the same
        /// escaped string.
        /// </summary>
        public override object GetTypedValue(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }

        public override string GetTypedValueAsString(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }

        public override string GetTypedValueFormatted(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }
    }
    /// <summary>
    /// Same conversion as WSSFieldUser, applied to SPFieldLookupValueCollection and raw lookup
    /// strings.
    /// </summary>
    public class WSSFieldLookup : FieldLookup
    {
        public WSSFieldLookup() { }
        public WSSFieldLookup(string Id) : base(Id) { }

        private string Escape(string value)
        {
            return Regex.Replace(value, "^[0-9]+;#", "");
        }

        private string EscapeValues(object value)
        {
            // Joins each LookupValue with ";#", and returns null for an empty collection.
            if (value is SPFieldLookupValueCollection)
            {
                string v = null;
                SPFieldLookupValueCollection lvc = value as SPFieldLookupValueCollection;
                for (int i = 0; i < lvc.Count; i++)
                {
                    v += lvc[i].LookupValue;
                    if (i < lvc.Count - 1)
                        v += ";#";
                }
                return v;
            }
            return Escape(value.ToString());
        }

        public override object GetTypedValue(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }

        public override string GetTypedValueAsString(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }

        public override string GetTypedValueFormatted(object value)
        {
            if (value == null) return null;
            return EscapeValues(value);
        }
    }
}

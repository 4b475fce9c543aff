using System;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// DateTime field base class.
    /// </summary>
    public class FieldDateTime : Field
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FieldDateTime() : base() { }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param Name="Id"></param>
        public FieldDateTime(string Id) : base(Id) { }

        /// <summary>
        /// Type of field.
        /// </summary>
        public override FieldType FieldType
        {
            get { return FieldType.DateTime; }
        }

        /// <summary>
        /// DataType of field
        /// </summary>
        public override Type DataType
        {
            get { return typeof(DateTime); }
        }

        /// <param name="value">Value as a native type</param>
        /// <returns>Typed object value</returns>
        public override object GetTypedValue(object value)
        {
            if (value == null)
                return null;

            DateTime date;

            // Parsing uses the current culture, so the same text can yield different dates on
            // servers with different regional settings; unparseable text gives null, not an
            // exception.
            if (DateTime.TryParse(value.ToString(), out date))
                return date;
            else
                return null;
        }

        /// <summary>
        /// Field type for filter compare
        /// </summary>
        public override FilterType FilterType
        {
            get { return TALNEDOR.SharePoint.Shared.FilterType.DateTime; }
        }

        /// <summary>
        /// Get filter formatted version of value.
        /// </summary>
        /// <param name="value">Value of filter to Format.</param>
        /// <returns>Filter formatted version of value.</returns>
        internal override string GetFilterValue(string value)
        {
            DateTime date;

            // Text that does not parse yields an empty string, never a default date.
            if (DateTime.TryParse(value, out date))
                return CreateISO8601DateStringFromSystemDateString(date);
            else
                return string.Empty;
        }

        /// <summary>
        /// Create the ISO 8601 Datestring
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string CreateISO8601DateStringFromSystemDateString(DateTime dateTime)
        {
            // Parts are zero-padded: 5 March 2024 gives "2024-03-05".
            return string.Format("{0:0000}-{1:00}-{2:00}", dateTime.Year, dateTime.Month, dateTime.Day);
        }
    }
}

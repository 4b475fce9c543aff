/*
 * Wraps a SharePoint date-time column so its values can be shown as text in the current web's
 * locale. The constructor taking the column keeps it and copies its id. DataFormatString picks a
 * general or short-date pattern from the column's display format, and GetTypedValueFormatted
 * reduces that composite pattern to a plain format string. Without a stored column, both
 * formatting methods return null.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal.WebControls;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// SharePoint DateTime column
    /// </summary>
    public class WSSFieldDateTime : FieldDateTime, IDataFormatting
    {
        #region Internal Field holder
        /// <summary>
        /// Set only by the column constructor; the other constructors leave it null, so formatting
        /// returns null and DataFormatString returns an empty string.
        /// </summary>
        private SPFieldDateTime _field;
        #endregion      

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public WSSFieldDateTime() : base() { }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param Name="Id"></param>
        public WSSFieldDateTime(string Id) : base(Id) { }

        /// <summary>
        /// Constructor with field
        /// </summary>
        /// <param Name="SPfield"></param>
        public WSSFieldDateTime(SPFieldDateTime field)
        {
            this.Id = field.Id.ToString();
            this._field = field;
        }
        #endregion

        #region Field Methods
        /// <param name="value">Value as native datatype</param>
        /// <returns>Value formatted as plain string specific to local datetime format</returns>
        public override string GetTypedValueAsString(object value)
        {
            if (value == null || this._field == null)
                return null;

            // The value is cast directly, so it must already be a DateTime, such as a result of
            // GetTypedValue.
            return ((DateTime)value).ToString(SPContext.Current.Web.Locale);
        }

        /// <param name="value">Value as native datatype.</param>
        /// <returns>Value formatted as.</returns>
        public override string GetTypedValueFormatted(object value)
        {
            if (value == null || this._field == null)
                return null;

            if (this is IDataFormatting)
            {
                string format = ((IDataFormatting)this).DataFormatString;
                // For "{0:g}" the colon sits at index 2, the text after it is "g}", and removing
                // the brace leaves the format "g".
                if (format.IndexOf(":") > 0)
                {
                    format = ((IDataFormatting)this).DataFormatString.Substring(format.IndexOf(":") + 1);
                    format = format.Replace("}", string.Empty);
                }
                return ((DateTime)value).ToString(format, SPContext.Current.Web.Locale);

            }
            else
            {
                return ((DateTime)value).ToString(SPContext.Current.Web.Locale);
            }
        }
        #endregion

        #region Interface methods
        #region IDataFormatting Members

        /// <summary>
        /// DataFormatString value
        /// </summary>
        string IDataFormatting.DataFormatString
        {
            get 
            {
                if (this._field == null)
                    return string.Empty;

                // Any other display format, such as date only, gives the short-date pattern.
                if (this._field.DisplayFormat == SPDateTimeFieldFormatType.DateTime)
                    return "{0:g}";
                else
                    return "{0:d}";
            }
        }
        #endregion
        #endregion
    }
}

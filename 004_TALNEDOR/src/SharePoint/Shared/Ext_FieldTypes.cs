/*
 * Defines the boolean, number and currency field types used by the shared field layer, each
 * reporting a FieldType, the .NET type of its values and the FilterType used when filtering on it.
 * WSSFieldBoolean adds the conversions for booleans stored as "1" and "0" text: GetTypedValue
 * turns the stored text into a bool, and GetTypedValueAsString writes it back in the same
 * encoding. FieldNumber parses raw values into doubles. FieldCurrency only declares its types
 * here.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using TALNEDOR.WebParts.Shared.WebControls;
using System.Globalization;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldBoolean : Field
    {
        public FieldBoolean()
        {

        }

        public FieldBoolean(string Id)
            : base(Id)
        {

        }

        public override FieldType FieldType
        {
            get
            {
                return FieldType.Boolean;
            }
        }

        public override Type DataType
        {
            get
            {
                return typeof(bool);
            }
        }

        public override FilterType FilterType
        {
            get
            {
                return FilterType.Boolean;
            }
        }
    }

    public class WSSFieldBoolean : FieldBoolean
    {
        public WSSFieldBoolean()
        {

        }

        public WSSFieldBoolean(string Id)
            : base(Id)
        {

        }

        /// <summary>
        /// Returns true when the value reads "1", otherwise false; a null value is returned as null.
        /// </summary>
        public override object GetTypedValue(object value)
        {
            if (value == null) return null;
            return (!string.IsNullOrEmpty(value.ToString()) && value.ToString() == "1");
        }

        /// <summary>
        /// Expects a boxed bool, such as the one GetTypedValue returns; true becomes "1" and false
        /// "0", so the result reads back through GetTypedValue to the same value.
        /// </summary>
        public override string GetTypedValueAsString(object value)
        {
            if (value == null) return null;
            return ((bool)value) ? "1" : "0";
        }

        /// <summary>
        /// Uses the fixed culture 1033 so the text does not depend on the request culture; a bool
        /// formats as "True" or "False".
        /// </summary>
        public override string GetTypedValueFormatted(object value)
        {
            if (value == null) return null;
            return ((bool)value).ToString(new CultureInfo(1033));
        }
    }

    public class FieldNumber : Field
    {
        public FieldNumber()
        {

        }

        public FieldNumber(string Id)
            : base(Id)
        {

        }

        public override FieldType FieldType
        {
            get
            {
                return FieldType.Number;
            }
        }

        public override Type DataType
        {
            get
            {
                return typeof(double);
            }
        }

        /// <summary>
        /// Parses with the current thread culture, so under culture 1033 "12.5" gives 12.5. Text
        /// that does not parse, such as "abc", gives null instead of throwing.
        /// </summary>
        public override object GetTypedValue(object value)
        {
            if (value == null) return null;

            double val;
            if (double.TryParse(value.ToString(), out val)) return val;
            else return null;
        }
                
        public override FilterType FilterType
        {
            get
            {
                return FilterType.Number;
            }
        }
    }

    public class FieldCurrency : Field
    {
        public FieldCurrency()
        {

        }

        public FieldCurrency(string Id)
            : base(Id)
        {

        }

        public override FieldType FieldType
        {
            get
            {
                return FieldType.Currency;
            }
        }

        public override Type DataType
        {
            get
            {
                return typeof(double);
            }
        }

        public override FilterType FilterType
        {
            get
            {
                return FilterType.Currency;
            }
        }
    }
}

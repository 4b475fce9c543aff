/*
 * Wraps a SharePoint calculated field and converts its raw values according to the field's output
 * type. Each value method first strips everything up to the first ";#" separator, then parses
 * dates, booleans and numbers. GetTypedValue returns typed objects, GetTypedValueFormatted applies
 * DataFormatString in the currency locale, and GetTypedValueAsString writes culture 1033 strings.
 * Numbers are always parsed with culture 1033. Without a wrapped SPFieldCalculated, from the
 * parameterless or Id constructors, the value methods return null and the type properties fall
 * back to string or text.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using System.Globalization;

namespace TALNEDOR.SharePoint.Shared
{
    public class WSSFieldCalculated : FieldCalculated, IDataFormatting
    {
        /// <summary>
        /// Null when built from the parameterless or Id constructors; every member then takes its
        /// fallback branch.
        /// </summary>
        SPFieldCalculated _field;

        public WSSFieldCalculated()
        {
        }
        public WSSFieldCalculated(string Id)
            : base(Id)
        {
        }
        public WSSFieldCalculated(SPFieldCalculated field)
            : base(field.Id.ToString())
        {
            _field = field;
        }

        public int CurrencyLocaleId
	    {
		    get 
		    {
                // Without a wrapped field the locale is 0, though the formatting method never
                // reaches it in that case because it returns null first.
                if (_field != null)
                    return _field.CurrencyLocaleId;
                else
                    return 0;
            }
	    }

        public override object GetTypedValue(object value)
        {
            if (value == null || _field == null)
                return null;

            string inputValue = value.ToString();
            // Only a separator after position 0 is stripped: "float;#12.5" becomes "12.5", while a
            // value starting with ";#" is kept whole.
            if (inputValue.IndexOf(";#") > 0)
                inputValue = inputValue.Substring(inputValue.IndexOf(";#") + 2);

            switch (_field.OutputType)
            {
                case SPFieldType.Text:
                case SPFieldType.Note:
                    return inputValue; 
                case SPFieldType.DateTime:
                    DateTime date;
                    // Dates here parse with the current culture, unlike the formatting methods
                    // below, which use 1033; an unparseable date gives null rather than an
                    // exception.
                    if (DateTime.TryParse(inputValue, out date))
                        return date;
                    return null;
                case SPFieldType.Boolean:
                    // Only the exact text "1" is true; "0", "True", "yes" or an empty string all
                    // give false.
                    if ((string.IsNullOrEmpty(inputValue) || inputValue != "1"))
                        return false;
                    else
                        return true;
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    double number;
                    // NumberStyles.Any with culture 1033 reads "1,234.50" as 1234.5 and also
                    // accepts a currency symbol; a failed parse gives null.
                    if (double.TryParse(inputValue, NumberStyles.Any, new CultureInfo(1033), out number))
                        return number;
                    return null;
            }
            // Any other output type returns the stripped text unchanged.
            return inputValue;
        }

        public override string GetTypedValueFormatted(object value)
	    {
            if (value == null || _field == null)
                return null;

            string inputValue = value.ToString();
            if (inputValue.IndexOf(";#") > 0)
                inputValue = inputValue.Substring(inputValue.IndexOf(";#") + 2);

		    // This class implements IDataFormatting, so df is never null; the final return is only
		    // reached when a case breaks after a failed parse.
		    IDataFormatting df = this as IDataFormatting;
            if (df != null)
            {
                string formatString = df.DataFormatString;
                // Reduces a composite format such as "{0:g}" to the bare "g" that ToString
                // expects; an empty DataFormatString stays empty, which ToString treats as the
                // general format.
                if (formatString.IndexOf(":") > 0)
                {
                    formatString = df.DataFormatString.Substring(formatString.IndexOf(":") + 1);
                    formatString = formatString.Replace("}", string.Empty);
                }

                switch (_field.OutputType)
                {
                    case SPFieldType.DateTime:
                        DateTime date;
                        // Input is read as US English and written in the currency locale, so
                        // "3/4/2010" is taken as March 4 whatever the server culture.
                        if (DateTime.TryParse(inputValue, new CultureInfo(1033), DateTimeStyles.None, out date))
                            return date.ToString(formatString, new CultureInfo(CurrencyLocaleId));
                        break;
                    case SPFieldType.Boolean:
                        bool boolean = (string.IsNullOrEmpty(inputValue) || inputValue != "1") ? false : true;
                        // bool.ToString ignores the provider, so this always yields "True" or
                        // "False".
                        return boolean.ToString(new CultureInfo(CurrencyLocaleId));

                    case SPFieldType.Number:
                    case SPFieldType.Currency:
                        double number;
                        if (double.TryParse(inputValue, NumberStyles.Any, new CultureInfo(1033), out number))
                            return number.ToString(formatString, new CultureInfo(CurrencyLocaleId));
                        break;
                    default:
                        // Compares the unstripped value, so an output of exactly "float;#0" gives
                        // null instead of "0".
                        if (value.ToString().ToLower() == "float;#0") 
                            return null;
                        return inputValue;
                }
            }
            // A date or number that fails to parse falls through to here and comes back as the
            // stripped raw text.
            return inputValue;
    	}

        public override string GetTypedValueAsString(object value)
	    {
            if (value == null || _field == null)
                return null;

            string inputValue = value.ToString();
            if (inputValue.IndexOf(";#") > 0)
                inputValue = inputValue.Substring(inputValue.IndexOf(";#") + 2);

            IDataFormatting df = this as IDataFormatting;
            if (df != null)
            {
                switch (_field.OutputType)
                {
                    case SPFieldType.DateTime:
                        DateTime date;
                        // Reading and writing both use culture 1033, so the string is the same on
                        // any server, e.g. "3/4/2010 12:00:00 AM".
                        if (DateTime.TryParse(inputValue, new CultureInfo(1033), DateTimeStyles.None, out date))
                            return date.ToString(new CultureInfo(1033));
                        break;
                    case SPFieldType.Boolean:
                        Boolean boolean = (string.IsNullOrEmpty(inputValue) || inputValue != "1") ? false : true;
                        // Booleans come out as "1" or "0", the same form the parsers above accept
                        // as input.
                        if (boolean)
                            return "1";
                        else
                            return "0";
                    case SPFieldType.Number:
                    case SPFieldType.Currency:
                        double number;
                        if (double.TryParse(inputValue, NumberStyles.Any, new CultureInfo(1033), out number))
                            return number.ToString(new CultureInfo(1033));
                        break;
                    default:
                        if (value.ToString().ToLower() == "float;#0") 
                            return null;
                        return inputValue;
                }
            }
            return inputValue;
    	}

        /// <summary>
        /// Note maps to String like Text, and any unlisted output type also falls back to String.
        /// </summary>
        public override FieldType OutputFieldType
        {
            get 
            {
                if (_field == null)
                    return FieldType.String;
                switch (_field.OutputType)
                {
                    case SPFieldType.Text:
                    case SPFieldType.Note:
                        return FieldType.String;
                    case SPFieldType.DateTime:
                        return FieldType.DateTime;
                    case SPFieldType.Boolean:
                        return FieldType.Boolean;
                    case SPFieldType.Number:
                        return FieldType.Number;
                    case SPFieldType.Currency:
                        return FieldType.Currency;
                }
                return FieldType.String;
            }
        }

        public override Type DataType
        {
            get 
            {
                if (_field == null)
                    return typeof(string);
                switch (_field.OutputType)
                {
                    case SPFieldType.DateTime:
                        return typeof(DateTime);
                    case SPFieldType.Boolean:
                        return typeof(bool);
                    case SPFieldType.Number:
                    case SPFieldType.Currency:
                        return typeof(double);
                    default:
                        return typeof(string);
                }
            }
        }

        public override FilterType FilterType
        {
            get 
            {
                // Unlike OutputFieldType, Note and other unlisted output types give Unknown here
                // rather than Text.
                if (_field == null)
                    return FilterType.Text;
                switch (_field.OutputType)
                {
                    case SPFieldType.DateTime:
                        return FilterType.DateTime;
                    case SPFieldType.Boolean:
                        return FilterType.Boolean;
                    case SPFieldType.Number:
                        return FilterType.Number;
                    case SPFieldType.Currency:
                        return FilterType.Currency;
                    case SPFieldType.Text:
                        return FilterType.Text;
                }
                return FilterType.Unknown;
            }
        }

        internal override string GetFilterValue(string value)
        {
            if (_field == null)
                return value;
            switch (_field.OutputType)
            {
                case SPFieldType.DateTime:
                    DateTime d;
                    // Dates become an ISO 8601 string through FieldDateTime; an unparseable date
                    // gives an empty filter value, not the raw text. Other output types pass
                    // through.
                    if (DateTime.TryParse(value, out d))
                        return FieldDateTime.CreateISO8601DateStringFromSystemDateString(d);
                    else
                        return string.Empty;
            }
            return value;
        }

        public string DataFormatString
	    {
		    get
		    {
                if (_field == null)
                    return string.Empty;
                switch (_field.OutputType)
                {
                    case SPFieldType.DateTime:
                        // Only the DateTime format keeps the time with "{0:g}"; a date-only field
                        // gets the short date "{0:d}".
                        if (_field.DateFormat == SPDateTimeFieldFormatType.DateTime)
                            return "{0:g}";
   
                        //Date only
                        return "{0:d}";
                    case SPFieldType.Currency:
                        // Currency and number formats come from the WSSFieldCurrency and
                        // WSSFieldNumber helpers, using this field's display settings.
                        return WSSFieldCurrency.GetFormatString(_field.DisplayFormat);
                    case SPFieldType.Number:
                        return WSSFieldNumber.GetFormatString(_field.ShowAsPercentage, _field.DisplayFormat);
                    default:
                        return string.Empty;
                }
		    }
	    }
    }
}

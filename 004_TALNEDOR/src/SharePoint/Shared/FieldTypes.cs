/*
 * Field wrappers that bind SharePoint columns to the grid's typing and formatting rules. The
 * general lookup, calculated and URL classes only override the field type, data type and filter
 * kind they report. The WSS classes are built from an SPField and copy its display settings, which
 * their DataFormatString and GetTypedValueFormatted use to turn a raw value into shown text.
 * Hyperlink values share SplitValue with the grid's hyperlink column, so both read "url,
 * description" the same way.
 */
using System;
using System.Globalization;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldLookup : Field
    {
        public FieldLookup() { }
        public FieldLookup(string Id) : base(Id) { }

        public override FieldType FieldType
        {
            get { return FieldType.Lookup; }
        }

        public override FilterType FilterType
        {
            get { return FilterType.Lookup; }
        }
    }

    public class FieldCalculated : Field
    {
        public FieldCalculated() { }
        public FieldCalculated(string Id) : base(Id) { }

        public override FieldType FieldType
        {
            get { return FieldType.Calculated; }
        }

        /// <summary>The type of the calculated result.</summary>
        public virtual FieldType OutputFieldType
        {
            get { return FieldType.String; }
        }
    }

    /// <summary>Internal link field: holds the URL of an item, list, folder, web, user or lookup.</summary>
    [Serializable]
    public class FieldUrl : Field
    {
        public FieldUrl() { }
        public FieldUrl(string Id) : base(Id) { }

        public override FieldType FieldType
        {
            get { return FieldType.Url; }
        }

        public override Type DataType
        {
            get { return typeof(Uri); }
        }

        public override FilterType FilterType
        {
            // Link fields report Unknown, which FiltersToCAML compares as Text.
            get { return FilterType.Unknown; }
        }
    }

    public class WSSFieldNumber : FieldNumber, IDataFormatting
    {
        private readonly bool _showAsPercentage;
        private readonly SPNumberFormatTypes _displayFormat;

        /// <summary>A counter (ID) field: whole numbers.</summary>
        public WSSFieldNumber(SPField field) : base(field.Id.ToString())
        {
            // A plain SPField here is a counter, so it is shown with no decimals and never as a
            // percentage.
            _displayFormat = SPNumberFormatTypes.NoDecimal;
        }

        public WSSFieldNumber(SPFieldNumber field) : base(field.Id.ToString())
        {
            _showAsPercentage = field.ShowAsPercentage;
            _displayFormat = field.DisplayFormat;
        }

        /// <summary>A composite format: "{0:N2}", "{0:P0}", or "{0}" for automatic decimals.</summary>
        public static string GetFormatString(bool showAsPercentage, SPNumberFormatTypes displayFormat)
        {
            // SPNumberFormatTypes counts Automatic as 0 and NoDecimal as 1, so subtracting one
            // gives the number of decimals: TwoDecimals becomes "2", giving "{0:N2}", or "{0:P2}"
            // as a percentage.
            string decimals = displayFormat == SPNumberFormatTypes.Automatic ? string.Empty : ((int)displayFormat - 1).ToString(CultureInfo.InvariantCulture);
            if (showAsPercentage)
            {
                // With automatic decimals the percentage format is "{0:P}", which uses the
                // culture's default number of decimals.
                return "{0:P" + decimals + "}";
            }
            return displayFormat == SPNumberFormatTypes.Automatic ? "{0}" : "{0:N" + decimals + "}";
        }

        public string DataFormatString
        {
            get { return GetFormatString(_showAsPercentage, _displayFormat); }
        }

        public override string GetTypedValueFormatted(object value)
        {
            object number = GetTypedValue(value);
            // Formats with the current web's locale when there is a SharePoint context, and
            // otherwise with the thread's culture; a null typed value shows as null.
            return number == null ? null : string.Format(SPContext.Current == null ? CultureInfo.CurrentCulture : SPContext.Current.Web.Locale, DataFormatString, number);
        }
    }

    public class WSSFieldCurrency : FieldCurrency, IDataFormatting
    {
        private readonly SPNumberFormatTypes _displayFormat;

        public WSSFieldCurrency(SPFieldCurrency field) : base(field.Id.ToString())
        {
            CurrencyLocaleId = field.CurrencyLocaleId;
            _displayFormat = field.DisplayFormat;
        }

        public int CurrencyLocaleId { get; private set; }

        /// <summary>A plain .NET currency format: "C2", or "C" for automatic decimals.</summary>
        public static string GetFormatString(SPNumberFormatTypes displayFormat)
        {
            return displayFormat == SPNumberFormatTypes.Automatic ? "C" : "C" + ((int)displayFormat - 1).ToString(CultureInfo.InvariantCulture);
        }

        public string DataFormatString
        {
            get { return GetFormatString(_displayFormat); }
        }

        public override object GetTypedValue(object value)
        {
            double number;
            // Parses with the invariant culture and any number style, so "1,234.50" gives 1234.5;
            // null, or text that does not parse, gives null instead of throwing.
            if (value == null || !double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            return number;
        }

        public override string GetTypedValueFormatted(object value)
        {
            object number = GetTypedValue(value);
            // The currency's own locale, not the page's, picks the symbol and separators, and "C2"
            // gives two decimals.
            return number == null ? null : ((double)number).ToString(DataFormatString, new CultureInfo(CurrencyLocaleId));
        }
    }

    public class WSSFieldHyperlink : FieldHyperlink
    {
        /// <summary>A URL field; one shown as a picture renders as an image.</summary>
        public WSSFieldHyperlink(SPFieldUrl field) : base(field.Id.ToString(), field.DisplayFormat == SPUrlFieldFormatType.Image)
        {
        }

        /// <summary>A URL value "url, description" as its URL and its description, or its URL twice when it has none.</summary>
        public static string[] SplitValue(string value)
        {
            string[] parts = value.Split(new[] { ", " }, 2, StringSplitOptions.None);
            return new[] { parts[0], parts.Length > 1 && parts[1].Length > 0 ? parts[1] : parts[0] };
        }

        /// <summary>A URL value shows as its description, or its URL when it has none.</summary>
        public override string GetTypedValueFormatted(object value)
        {
            return value == null ? null : SplitValue(value.ToString())[1];
        }
    }

    public class WSSFieldText : FieldText
    {
        public WSSFieldText(SPFieldText field) : base(field.Id.ToString())
        {
        }
    }

    public class WSSFieldCustom : FieldCustom
    {
        public WSSFieldCustom(SPField field) : base(field.Id.ToString())
        {
        }
    }
}

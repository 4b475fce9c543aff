using System;
using System.Globalization;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Base of every field wrapper: a column of the grid and of the data source, with the rules to
    /// type, format and filter its values. The base treats values as text.
    /// </summary>
    [Serializable]
    public class Field : IIdentifiable<string>
    {
        private CustomProperties _properties = new CustomProperties();

        public Field()
        {
        }

        public Field(string id)
        {
            Id = id;
        }

        /// <summary>Key of the field in Fields: the internal name once FieldFactory has made it.</summary>
        public string Id { get; set; }

        /// <summary>The SharePoint field id in braces ("B"), or a name for fields that have none.</summary>
        public string InternalId { get; set; }

        /// <summary>Internal name, also the name of the field's column in the typed data.</summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>Id of the internal link field that holds this field's URL, if any.</summary>
        public string LinkFieldId { get; set; }

        /// <summary>True for fields the data source adds itself (links); they are not queried.</summary>
        public bool IsInternal { get; set; }

        public CustomProperties Properties
        {
            get { return _properties; }
        }

        /// <summary>The column of the query result that holds the value; queries name columns after internal names.</summary>
        public string DatasetId
        {
            get { return Name; }
        }

        public virtual FieldType FieldType
        {
            get { return FieldType.String; }
        }

        public virtual Type DataType
        {
            get { return typeof(string); }
        }

        public virtual FilterType FilterType
        {
            get { return FilterType.Text; }
        }

        /// <summary>The value as an object of DataType.</summary>
        public virtual object GetTypedValue(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The typed value as culture-neutral text.</summary>
        public virtual string GetTypedValueAsString(object value)
        {
            object typed = GetTypedValue(value);
            return typed == null ? null : Convert.ToString(typed, CultureInfo.InvariantCulture);
        }

        /// <summary>The typed value as it is shown.</summary>
        public virtual string GetTypedValueFormatted(object value)
        {
            object typed = GetTypedValue(value);
            return typed == null ? null : typed.ToString();
        }

        /// <summary>The value as a CAML filter compares it.</summary>
        internal virtual string GetFilterValue(string value)
        {
            return value;
        }

        /// <summary>True for a real field id; null, empty and the "-1" of an unselected list are none.</summary>
        public static bool IsFieldId(string id)
        {
            return !string.IsNullOrEmpty(id) && id != "-1";
        }
    }
}

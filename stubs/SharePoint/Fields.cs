// Stand-in for SharePoint's fields (site and list columns) and content types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8,
        Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15, GridChoice = 16,
        Calculated = 17, File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22, ModStat = 23,
        Error = 24, ContentTypeId = 25
    }

    public class SPField
    {
        internal SPField(SPFieldType type, string internalName, string title)
        {
            Id = Guid.NewGuid();
            Type = type;
            InternalName = internalName;
            Title = title;
            Group = "Custom Columns";
        }

        public Guid Id { get; internal set; }
        public string InternalName { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public SPFieldType Type { get; private set; }
        public virtual string TypeAsString { get { return Type.ToString(); } }
        public bool Hidden { get; set; }
        public SPList ParentList { get; internal set; }

        /// <summary>The value as text: lookups and users by their text part ("1;#Name" gives "Name").</summary>
        public virtual string GetFieldValueAsText(object value)
        {
            string text = Convert.ToString(value);
            int separator = text.IndexOf(";#");
            // Only the first id is dropped. A multi-value lookup "1;#A;#2;#B" gives "A; 2; B"
            // here, where SharePoint gives "A; B". Text in any field type that holds ";#" is
            // rewritten the same way, not only lookups and users.
            return separator >= 0 ? text.Substring(separator + 2).Replace(";#", "; ") : text;
        }

        /// <summary>
        /// A no-op: field changes take effect in memory at once, whereas SharePoint's Update writes
        /// them to the content database.
        /// </summary>
        public void Update() { }
        public override string ToString() { return Title; }

        /// <summary>The list's own copy of a site column: the same id and names.</summary>
        internal SPField CopyFor(SPList list)
        {
            var copy = (SPField)MemberwiseClone();
            copy.ParentList = list;
            return copy;
        }

        /// <summary>Makes a field of the type's class.</summary>
        internal static SPField Create(SPFieldType type, string internalName, string title)
        {
            switch (type)
            {
                case SPFieldType.Text: return new SPFieldText(internalName, title);
                case SPFieldType.Number: return new SPFieldNumber(type, internalName, title);
                case SPFieldType.Currency: return new SPFieldCurrency(internalName, title);
                case SPFieldType.DateTime: return new SPFieldDateTime(internalName, title);
                case SPFieldType.Calculated: return new SPFieldCalculated(internalName, title);
                case SPFieldType.URL: return new SPFieldUrl(internalName, title);
                case SPFieldType.Lookup: return new SPFieldLookup(type, internalName, title);
                case SPFieldType.User: return new SPFieldLookup(type, internalName, title);
                default: return new SPField(type, internalName, title);
            }
        }
    }

    public enum SPNumberFormatTypes { Automatic, NoDecimal, OneDecimal, TwoDecimals, ThreeDecimals, FourDecimals, FiveDecimals }
    public enum SPDateTimeFieldFormatType { DateOnly, DateTime }
    public enum SPUrlFieldFormatType { Hyperlink, Image }

    public class SPFieldText : SPField
    {
        internal SPFieldText(string internalName, string title) : base(SPFieldType.Text, internalName, title) { }
        public int MaxLength { get; set; }
    }

    public class SPFieldNumber : SPField
    {
        internal SPFieldNumber(SPFieldType type, string internalName, string title) : base(type, internalName, title) { }
        public SPNumberFormatTypes DisplayFormat { get; set; }
        public bool ShowAsPercentage { get; set; }
    }

    public class SPFieldCurrency : SPFieldNumber
    {
        internal SPFieldCurrency(string internalName, string title) : base(SPFieldType.Currency, internalName, title) { CurrencyLocaleId = 1033; }
        public int CurrencyLocaleId { get; set; }
    }

    public class SPFieldDateTime : SPField
    {
        internal SPFieldDateTime(string internalName, string title) : base(SPFieldType.DateTime, internalName, title) { }
        public SPDateTimeFieldFormatType DisplayFormat { get; set; }
    }

    public class SPFieldCalculated : SPField
    {
        internal SPFieldCalculated(string internalName, string title) : base(SPFieldType.Calculated, internalName, title) { CurrencyLocaleId = 1033; OutputType = SPFieldType.Text; }
        public SPFieldType OutputType { get; set; }
        public int CurrencyLocaleId { get; set; }
        public SPDateTimeFieldFormatType DateFormat { get; set; }
        public SPNumberFormatTypes DisplayFormat { get; set; }
        public bool ShowAsPercentage { get; set; }
    }

    public class SPFieldUrl : SPField
    {
        internal SPFieldUrl(string internalName, string title) : base(SPFieldType.URL, internalName, title) { }
        public SPUrlFieldFormatType DisplayFormat { get; set; }
    }

    /// <summary>A lookup (or user) field: values are "id;#text".</summary>
    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(SPFieldType type, string internalName, string title) : base(type, internalName, title) { LookupList = string.Empty; }
        public string LookupList { get; set; }
        public Guid LookupWebId { get; set; }
    }

    public class SPFieldLookupValue
    {
        public SPFieldLookupValue(int lookupId, string lookupValue) { LookupId = lookupId; LookupValue = lookupValue; }
        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }
        public override string ToString() { return LookupId + ";#" + LookupValue; }
    }

    public class SPFieldUserValue : SPFieldLookupValue
    {
        /// <summary>
        /// The web is ignored, so no user is resolved from it, unlike SharePoint's
        /// SPFieldUserValue, which resolves its User through the web.
        /// </summary>
        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue) { }
    }

    /// <summary>Values of a multi-value lookup: "1;#A;#2;#B".</summary>
    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection() { }
        public SPFieldLookupValueCollection(string fieldValue) { AddRange(Parse(fieldValue).Select(p => new SPFieldLookupValue(p.Key, p.Value))); }

        internal static IEnumerable<KeyValuePair<int, string>> Parse(string fieldValue)
        {
            string[] parts = (fieldValue ?? string.Empty).Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                yield return new KeyValuePair<int, string>(int.Parse(parts[i]), parts[i + 1]);
            }
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection() { }
        public SPFieldUserValueCollection(SPWeb web, string fieldValue) { AddRange(SPFieldLookupValueCollection.Parse(fieldValue).Select(p => new SPFieldUserValue(web, p.Key, p.Value))); }
    }

    public class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly List<SPField> _fields = new List<SPField>();
        private readonly SPList _list;
        internal SPFieldCollection(SPWeb web, SPList list) { Web = web; _list = list; }
        internal SPWeb Web { get; private set; }

        public int Count { get { return _fields.Count; } }
        public SPField this[int index] { get { return _fields[index]; } }
        public SPField this[Guid id]
        {
            get
            {
                SPField field = _fields.FirstOrDefault(f => f.Id == id);
                if (field == null)
                {
                    throw new ArgumentException(string.Format("Value does not fall within the expected range. Field {0} not found.", id));
                }
                return field;
            }
        }

        /// <summary>A field by display name, else by internal name.</summary>
        public SPField this[string displayName]
        {
            get
            {
                // Falls back to the internal name through GetField, whereas SharePoint's string
                // indexer matches the display name only.
                SPField field = GetField(displayName);
                if (field == null)
                {
                    throw new ArgumentException(string.Format("Value does not fall within the expected range. Field {0} not found.", displayName));
                }
                return field;
            }
        }

        public SPField GetField(string strName)
        {
            return _fields.FirstOrDefault(f => f.Title == strName) ?? _fields.FirstOrDefault(f => string.Equals(f.InternalName, strName, StringComparison.OrdinalIgnoreCase));
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = _fields.FirstOrDefault(f => f.InternalName == strName);
            if (field == null)
            {
                throw new ArgumentException(string.Format("Field with internal name {0} not found.", strName));
            }
            return field;
        }

        public bool ContainsField(string strName) { return GetField(strName) != null; }
        public bool Contains(Guid id) { return _fields.Any(f => f.Id == id); }

        /// <summary>Adds a field named after the display name (spaces encoded) and returns its internal name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            // bRequired is ignored, and only spaces are encoded: "Due Date" becomes
            // "Due_x0020_Date". SharePoint also encodes other special characters and shortens
            // internal names to 32 characters.
            string internalName = strDisplayName.Replace(" ", "_x0020_");
            if (ContainsField(internalName))
            {
                throw new SPException(string.Format("A duplicate field name \"{0}\" was found.", internalName));
            }
            SPField field = SPField.Create(type, internalName, strDisplayName);
            Add(field);
            return internalName;
        }

        /// <summary>Adds a field object; in a list, a site column keeps its id.</summary>
        public string Add(SPField field)
        {
            if (_list != null)
            {
                field.ParentList = _list;
            }
            _fields.Add(field);
            return field.InternalName;
        }

        public void Delete(string strName) { _fields.Remove(this[strName]); }

        /// <summary>SharePoint's own columns: the root web's site columns and every list's, with the same ids.</summary>
        internal void AddBuiltIn()
        {
            AddBuiltIn(SPFieldType.Counter, "ID", "ID", false);
            AddBuiltIn(SPFieldType.Text, "Title", "Title", false);
            AddBuiltIn(SPFieldType.Computed, "ContentType", "Content Type", false);
            AddBuiltIn(SPFieldType.ContentTypeId, "ContentTypeId", "Content Type ID", true);
            AddBuiltIn(SPFieldType.DateTime, "Modified", "Modified", false);
            AddBuiltIn(SPFieldType.DateTime, "Created", "Created", false);
            AddBuiltIn(SPFieldType.User, "Author", "Created By", false);
            AddBuiltIn(SPFieldType.User, "Editor", "Modified By", false);
            AddBuiltIn(SPFieldType.File, "FileLeafRef", "Name", _list == null || _list.BaseType != SPBaseType.DocumentLibrary);
            AddBuiltIn(SPFieldType.ModStat, "_ModerationStatus", "Approval Status", true);
        }

        private void AddBuiltIn(SPFieldType type, string internalName, string title, bool hidden)
        {
            SPField field = SPField.Create(type, internalName, title);
            field.Hidden = hidden;
            field.Group = "_Hidden";
            // Ids are the MD5 hash of the internal name, so every collection gets the same id for
            // a given built-in column, but these are not SharePoint's fixed built-in field ids.
            field.Id = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(internalName)));
            Add(field);
        }

        /// <summary>This collection followed by the parent's fields that it does not hold.</summary>
        internal SPFieldCollection Merged(SPFieldCollection parent)
        {
            var merged = new SPFieldCollection(Web, null);
            merged._fields.AddRange(_fields);
            merged._fields.AddRange(parent._fields.Where(f => !_fields.Any(o => o.Id == f.Id)));
            return merged;
        }

        public IEnumerator<SPField> GetEnumerator() { return _fields.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPContentType
    {
        internal SPContentType(SPContentTypeId id, string name, SPContentType parent, SPWeb web, SPList list)
        {
            Id = id;
            Name = name;
            Parent = parent ?? this;
            ParentWeb = web;
            ParentList = list;
            Group = parent == null ? "_Hidden" : parent.Group;
            FieldLinks = new SPFieldLinkCollection();
            if (parent != null && parent != this)
            {
                foreach (SPFieldLink link in parent.FieldLinks)
                {
                    FieldLinks.Add(link);
                }
            }
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }

        /// <summary>The content type this one derives from (a list's copy derives from the site content type); System is its own parent.</summary>
        public SPContentType Parent { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPList ParentList { get; private set; }
        public SPFieldLinkCollection FieldLinks { get; private set; }

        /// <summary>The fields the field links name, from the list or the web's available fields.</summary>
        public SPFieldCollection Fields
        {
            get
            {
                var fields = new SPFieldCollection(ParentWeb, null);
                SPFieldCollection source = ParentList != null ? ParentList.Fields : ParentWeb.AvailableFields;
                foreach (SPFieldLink link in FieldLinks)
                {
                    if (source.Contains(link.Id))
                    {
                        fields.Add(source[link.Id]);
                    }
                }
                return fields;
            }
        }

        /// <summary>
        /// A no-op, unlike SharePoint's Update, which saves the content type to the database.
        /// </summary>
        public void Update() { }
        public override string ToString() { return Name; }
    }

    public class SPFieldLink
    {
        public SPFieldLink(SPField field) { Id = field.Id; Name = field.InternalName; }
        public Guid Id { get; private set; }
        public string Name { get; private set; }
    }

    public class SPFieldLinkCollection : IEnumerable<SPFieldLink>
    {
        private readonly List<SPFieldLink> _links = new List<SPFieldLink>();
        public int Count { get { return _links.Count; } }
        public SPFieldLink this[int index] { get { return _links[index]; } }
        public SPFieldLink this[Guid id] { get { return _links.FirstOrDefault(l => l.Id == id); } }
        public void Add(SPFieldLink link) { if (this[link.Id] == null) _links.Add(link); }
        public IEnumerator<SPFieldLink> GetEnumerator() { return _links.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct SPContentTypeId
    {
        private readonly string _id;
        public SPContentTypeId(string id) { _id = id.ToUpperInvariant().Replace("0X", "0x"); }
        public static readonly SPContentTypeId Empty = new SPContentTypeId("0x");
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return string.Equals(a._id, b._id, StringComparison.OrdinalIgnoreCase); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is SPContentTypeId && this == (SPContentTypeId)obj; }
        public override int GetHashCode() { return (_id ?? string.Empty).ToUpperInvariant().GetHashCode(); }
        public override string ToString() { return _id; }
    }

    public class SPContentTypeCollection : IEnumerable<SPContentType>
    {
        private readonly List<SPContentType> _contentTypes = new List<SPContentType>();
        private readonly SPWeb _web;
        private readonly SPList _list;
        internal SPContentTypeCollection(SPWeb web, SPList list) { _web = web; _list = list; }

        public int Count { get { return _contentTypes.Count; } }
        public SPContentType this[int index] { get { return _contentTypes[index]; } }
        public SPContentType this[string name] { get { return _contentTypes.FirstOrDefault(c => c.Name == name); } }
        public SPContentType this[SPContentTypeId id] { get { return _contentTypes.FirstOrDefault(c => c.Id == id); } }

        /// <summary>Adds a content type derived from the one given: to a web with the id given, to a list as the list's copy.</summary>
        internal SPContentType Add(string id, string name, SPContentType parent)
        {
            var contentType = new SPContentType(new SPContentTypeId(id ?? parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()), name, parent, _web, _list);
            _contentTypes.Add(contentType);
            return contentType;
        }

        /// <summary>Adds a site content type to a list: the list gets a copy whose parent is the site content type, and its fields.</summary>
        public SPContentType Add(SPContentType contentType)
        {
            SPContentType copy = Add(null, contentType.Name, contentType);
            foreach (SPField field in contentType.Fields)
            {
                if (!_list.Fields.Contains(field.Id))
                {
                    _list.Fields.Add(field.CopyFor(_list));
                }
            }
            return copy;
        }

        internal SPContentTypeCollection Merged(SPContentTypeCollection parent)
        {
            var merged = new SPContentTypeCollection(_web, null);
            merged._contentTypes.AddRange(_contentTypes);
            merged._contentTypes.AddRange(parent._contentTypes.Where(c => !_contentTypes.Any(o => o.Id == c.Id)));
            return merged;
        }

        public IEnumerator<SPContentType> GetEnumerator() { return _contentTypes.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

// Stand-in for SharePoint's CAML query engine: evaluates a query's Where and OrderBy against
// items whose values a getter answers by field internal name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static class Caml
    {
        /// <summary>Filters by the query's Where, sorts by its OrderBy and keeps at most rowLimit rows (0 = all).</summary>
        internal static IEnumerable<T> Apply<T>(IEnumerable<T> items, string query, int rowLimit, Func<T, string, object> getValue)
        {
            XElement root = XElement.Parse("<Query>" + (query ?? string.Empty) + "</Query>");
            XElement where = root.Element("Where");
            IEnumerable<T> result = items;
            if (where != null && where.HasElements)
            {
                XElement condition = where.Elements().First();
                result = result.Where(i => Matches(condition, name => getValue(i, name)));
            }
            XElement orderBy = root.Element("OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<T> ordered = null;
                foreach (XElement fieldRef in orderBy.Elements("FieldRef"))
                {
                    string name = (string)fieldRef.Attribute("Name") ?? (string)fieldRef.Attribute("ID");
                    bool descending = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<T, object> key = i => SortKey(getValue(i, name));
                    ordered = ordered == null
                        ? (descending ? result.OrderByDescending(key, Comparer.Instance) : result.OrderBy(key, Comparer.Instance))
                        : (descending ? ordered.ThenByDescending(key, Comparer.Instance) : ordered.ThenBy(key, Comparer.Instance));
                }
                if (ordered != null)
                {
                    result = ordered;
                }
            }
            return rowLimit > 0 ? result.Take(rowLimit) : result;
        }

        internal static bool Matches(XElement condition, Func<string, object> getValue)
        {
            string op = condition.Name.LocalName;
            if (op == "And")
            {
                return condition.Elements().All(c => Matches(c, getValue));
            }
            if (op == "Or")
            {
                return condition.Elements().Any(c => Matches(c, getValue));
            }
            XElement fieldRef = condition.Element("FieldRef");
            bool lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            object itemValue = Normalize(getValue((string)fieldRef.Attribute("Name") ?? (string)fieldRef.Attribute("ID")), lookupId);
            bool isEmpty = itemValue == null || (itemValue is string && (string)itemValue == string.Empty);
            switch (op)
            {
                case "IsNull": return isEmpty;
                case "IsNotNull": return !isEmpty;
                case "In":
                    return condition.Element("Values").Elements("Value").Any(v => Compare(itemValue, v) == 0);
            }
            XElement valueElement = condition.Element("Value");
            if (isEmpty)
            {
                return op == "Neq" && !string.IsNullOrEmpty(valueElement.Value);
            }
            switch (op)
            {
                case "Eq": return Compare(itemValue, valueElement) == 0;
                case "Neq": return Compare(itemValue, valueElement) != 0;
                case "Gt": return Compare(itemValue, valueElement) > 0;
                case "Geq": return Compare(itemValue, valueElement) >= 0;
                case "Lt": return Compare(itemValue, valueElement) < 0;
                case "Leq": return Compare(itemValue, valueElement) <= 0;
                case "Contains": return Convert.ToString(itemValue, CultureInfo.InvariantCulture).IndexOf(valueElement.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return Convert.ToString(itemValue, CultureInfo.InvariantCulture).StartsWith(valueElement.Value, StringComparison.OrdinalIgnoreCase);
                // SharePoint's CAML also has elements such as Membership, DateRangesOverlap and
                // Includes. Here they go the way of any unknown element: they reach this throw, or
                // give false earlier when the item's field is empty.
                default: throw new SPException(string.Format("Cannot complete this action. Unknown query element <{0}>.", op));
            }
        }

        /// <summary>Lookup and user values ("12;#Name") compare by their text, or by their id with LookupId='TRUE'.</summary>
        private static object Normalize(object value, bool lookupId)
        {
            string text = value as string;
            if (text != null && text.Contains(";#"))
            {
                string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
                return lookupId ? parts[0] : parts[1];
            }
            return value;
        }

        private static int Compare(object itemValue, XElement valueElement)
        {
            string type = (string)valueElement.Attribute("Type") ?? "Text";
            string text = valueElement.Value;
            switch (type)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                case "ModStat":
                    return Convert.ToDouble(itemValue, CultureInfo.InvariantCulture).CompareTo(double.Parse(text, CultureInfo.InvariantCulture));
                case "DateTime":
                    // SharePoint applies the Today element's OffsetDays attribute to the date, but
                    // this stub ignores it, so <Today OffsetDays='-7'/> compares against today
                    // itself.
                    DateTime date = valueElement.Element("Today") != null ? DateTime.Today : DateTime.Parse(text, CultureInfo.InvariantCulture);
                    DateTime itemDate = Convert.ToDateTime(itemValue, CultureInfo.InvariantCulture);
                    return string.Equals((string)valueElement.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase)
                        ? itemDate.CompareTo(date) : itemDate.Date.CompareTo(date.Date);
                case "Boolean":
                    bool itemBool = itemValue is bool ? (bool)itemValue : Convert.ToString(itemValue) == "1" || string.Equals(Convert.ToString(itemValue), "true", StringComparison.OrdinalIgnoreCase);
                    return itemBool.CompareTo(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
                default:
                    return string.Compare(Convert.ToString(itemValue, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static object SortKey(object value)
        {
            return Normalize(value, false);
        }

        private class Comparer : IComparer<object>
        {
            internal static readonly Comparer Instance = new Comparer();
            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }
                if (x.GetType() == y.GetType() && x is IComparable)
                {
                    return ((IComparable)x).CompareTo(y);
                }
                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

/*
 * Builds the CAML condition for a query's Where from filters that connected web parts supply.
 * GetCAML turns each usable value of a filter into one comparison through Condition, which takes
 * the element from Element and the value type from ValueType. Join then nests these two at a time:
 * first by the filter's own operand, then all filters by And. Values, comparisons and filters that
 * yield nothing are dropped at each level, so the result may be a single bare comparison or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace TALNEDOR.SharePoint.Shared.Datasource
{
    /// <summary>Turns filters into one CAML condition for a query's Where.</summary>
    public static class FiltersToCAML
    {
        /// <summary>
        /// One element: the filters joined by And, each filter's values joined by its operand;
        /// an empty string when no filter has a value.
        /// </summary>
        public static string GetCAML(Filters filters)
        {
            var conditions = new List<string>();
            if (filters != null)
            {
                foreach (Filter filter in filters)
                {
                    // Null values and comparisons that come back empty are skipped before joining;
                    // for example, a filter with operand Or and the values "a" and "b" gives
                    // <Or><Eq>…a…</Eq><Eq>…b…</Eq></Or>.
                    string condition = Join(filter.FilterOperand == FilterOperand.Or ? "Or" : "And",
                        filter.FilterValues.Where(v => v != null && v.Value != null).Select(v => Condition(filter, v.Value.ToString())).Where(c => c.Length > 0).ToList());
                    if (condition.Length > 0)
                    {
                        conditions.Add(condition);
                    }
                }
            }
            return Join("And", conditions);
        }

        /// <summary>CAML joins two conditions at a time, so more are nested: A, B, C gives And(A, And(B, C)).</summary>
        private static string Join(string operand, IList<string> conditions)
        {
            if (conditions.Count == 0)
            {
                return string.Empty;
            }
            // Starts from the last condition and wraps leftward, so a single condition comes back
            // with no wrapper and two give <And>AB</And>.
            string result = conditions[conditions.Count - 1];
            for (int i = conditions.Count - 2; i >= 0; i--)
            {
                result = string.Format("<{0}>{1}{2}</{0}>", operand, conditions[i], result);
            }
            return result;
        }

        private static string Condition(Filter filter, string value)
        {
            string element = Element(filter.FilterOperator);
            // An operator with no CAML element, or a filter with no field, gives an empty string,
            // which GetCAML drops.
            if (element == null || filter.Field == null)
            {
                return string.Empty;
            }
            // SecurityElement.Escape turns characters such as < and & into entities after the
            // field has shaped the value, so the value stays text inside the Value element.
            return string.Format("<{0}><FieldRef Name=\"{1}\" /><Value Type=\"{2}\">{3}</Value></{0}>",
                element, filter.Field.Name, ValueType(filter.Field.FilterType), SecurityElement.Escape(filter.Field.GetFilterValue(value)));
        }

        private static string Element(FilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                case FilterOperator.Equals: return "Eq";
                case FilterOperator.NotEqual: return "Neq";
                // CAML has no EndsWith or Like comparison, so both fall back to Contains, which
                // matches more items than the operator asks for.
                case FilterOperator.Contains:
                case FilterOperator.EndsWith:
                case FilterOperator.Like: return "Contains";
                case FilterOperator.BeginsWith: return "BeginsWith";
                case FilterOperator.Bigger: return "Gt";
                case FilterOperator.BiggerOrEqual: return "Geq";
                case FilterOperator.Smaller: return "Lt";
                case FilterOperator.SmallerOrEqual: return "Leq";
                default: return null;
            }
        }

        private static string ValueType(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.User: return "User";
                case FilterType.Lookup: return "Lookup";
                case FilterType.Boolean: return "Boolean";
                case FilterType.Number: return "Number";
                case FilterType.Currency: return "Currency";
                case FilterType.DateTime: return "DateTime";
                // Any other type, such as the Unknown of link fields, is compared as Text.
                default: return "Text";
            }
        }
    }
}

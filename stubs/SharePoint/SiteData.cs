// Stand-in for SharePoint's cross-site query (SPSiteDataQuery, SPWeb.GetSiteData): the items of
// the lists and webs the query names that its CAML selects, as a table of text values.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPSiteDataQuery
    {
        public string Lists { get; set; }
        public string ViewFields { get; set; }
        public string Query { get; set; }
        public string Webs { get; set; }
        public uint RowLimit { get; set; }
    }

    public partial class SPWeb
    {
        private static readonly string[] ComputedColumns = { "FileRef", "ID", "ContentType", "ContentTypeId", "FileLeafRef", "FileDirRef" };

        /// <summary>
        /// The items of the query's webs (this web, Recursive: and below, SiteCollection: the whole
        /// site collection) and lists (by BaseType or ServerTemplate; not hidden ones; not lists
        /// lacking a view field), selected and sorted by its CAML: columns ListId, WebId and the view
        /// fields by internal name, values as text.
        /// </summary>
        public DataTable GetSiteData(SPSiteDataQuery query)
        {
            string scope = string.IsNullOrEmpty(query.Webs) ? null : (string)XElement.Parse(query.Webs).Attribute("Scope");
            IEnumerable<SPWeb> webs = scope == "SiteCollection" ? Site.RootWeb.Descendants() : scope == "Recursive" ? Descendants() : new[] { this };
            XElement lists = XElement.Parse(string.IsNullOrEmpty(query.Lists) ? "<Lists />" : query.Lists);
            string[] fieldRefs = XElement.Parse("<ViewFields>" + query.ViewFields + "</ViewFields>").Elements("FieldRef")
                .Select(f => (string)f.Attribute("Name") ?? (string)f.Attribute("ID")).ToArray();

            var table = new DataTable();
            table.Columns.Add("ListId");
            table.Columns.Add("WebId");
            var items = new List<SPListItem>();
            var columns = new Dictionary<string, string>();
            foreach (SPList list in webs.SelectMany(w => w.Lists).Where(l => Selected(l, lists)))
            {
                SPField[] fields = fieldRefs.Select(r => list.Fields.GetField(r) ?? (IsGuid(r) && list.Fields.Contains(new Guid(r)) ? list.Fields[new Guid(r)] : null)).ToArray();
                if (fields.Where((f, i) => f == null && !ComputedColumns.Contains(fieldRefs[i])).Any())
                {
                    continue;
                }
                for (int i = 0; i < fieldRefs.Length; i++)
                {
                    columns[fieldRefs[i]] = fields[i] == null ? fieldRefs[i] : fields[i].InternalName;
                }
                items.AddRange(list.Items);
            }
            foreach (string column in columns.Values.Distinct().Where(c => !table.Columns.Contains(c)))
            {
                table.Columns.Add(column);
            }
            foreach (SPListItem item in Caml.Apply(items, query.Query, (int)query.RowLimit, (i, name) => i[name]))
            {
                DataRow row = table.NewRow();
                row["ListId"] = item.ParentList.ID.ToString("B").ToUpperInvariant();
                row["WebId"] = item.ParentList.ParentWeb.ID.ToString("B").ToUpperInvariant();
                foreach (KeyValuePair<string, string> column in columns)
                {
                    row[column.Value] = Text(item, column.Value);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static bool Selected(SPList list, XElement lists)
        {
            if ((string)lists.Attribute("Hidden") != "TRUE" && list.Hidden)
            {
                return false;
            }
            string template = (string)lists.Attribute("ServerTemplate");
            string baseType = (string)lists.Attribute("BaseType");
            return template != null ? ((int)list.BaseTemplate).ToString(CultureInfo.InvariantCulture) == template
                : baseType == null || ((int)list.BaseType).ToString(CultureInfo.InvariantCulture) == baseType;
        }

        private static bool IsGuid(string text)
        {
            Guid id;
            return Guid.TryParse(text, out id);
        }

        /// <summary>A value as the query returns it: dates "yyyy-MM-dd HH:mm:ss", yes/no "1"/"0", numbers invariant, files "id;#path".</summary>
        private static string Text(SPListItem item, string name)
        {
            if (name == "FileRef")
            {
                return item.ID + ";#" + ((string)item["FileRef"]).TrimStart('/');
            }
            object value = item[name];
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

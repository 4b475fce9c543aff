/*
 * Static helpers that find SharePoint lists and turn their items into key/display pairs. GetList
 * resolves a list either by a bare name in the current web or by a server-relative path ending in
 * the list name. GetListItems runs a recursive CAML query for two fields, sorted by the display
 * field and optionally restricted by an IFilterValues. GetCAML builds that restriction through the
 * shared Filter classes and FiltersToCAML. GetStyleFolder finds a TALNEDOR subfolder in the root
 * web's Style Library.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing;
using TALNEDOR.SharePoint.Shared.Datasource;

namespace TALNEDOR.WebParts
{
    public static class ListSupport
    {
        public static SPList GetList(string url)
        {
            string myUrl = System.Web.HttpUtility.UrlDecode(url);
            // A value with no slash is matched against the current web's lists, comparing the root
            // folder name before the title, both case-insensitively; the first match wins.
            if (!myUrl.Contains("/"))
            {
                // Maybe its just a list inside this site.
                {
                    foreach (SPList list in SPContext.Current.Web.Lists)
                    {
                        if (String.Compare(list.RootFolder.Name, myUrl, true) == 0)
                        {
                            return list;
                        }
                        if (String.Compare(list.Title, myUrl, true) == 0)
                        {
                            return list;
                        }
                    }
                }
            }
            else
            {
                // For example, "sites/hr/Tasks" becomes "/sites/hr/Tasks", which gives listName
                // "Tasks" and webUrl "/sites/hr".
                if (!myUrl.StartsWith("/")) { myUrl = "/" + myUrl; }
                string listName = myUrl.Substring(myUrl.LastIndexOf(@"/") + 1);
                string webUrl = myUrl.Substring(0, myUrl.LastIndexOf(@"/"));
                string siteUrl = SPContext.Current.Site.Url;
                if (SPContext.Current.Site.ServerRelativeUrl != "/") { siteUrl = SPContext.Current.Site.Url.ToLower().Replace(SPContext.Current.Site.ServerRelativeUrl.ToLower(), string.Empty); }

                // A list that is found keeps its web and site open for the caller; they are
                // disposed only when no list matches.
                SPSite site = new SPSite(string.Format("{0}{1}", siteUrl, webUrl));
                SPWeb web = site.OpenWeb();
                foreach (SPList list in web.Lists)
                {
                    if (String.Compare(list.RootFolder.Name, listName, true) == 0)
                    {
                        return list;
                    }
                    if (String.Compare(list.Title, listName, true) == 0)
                    {
                        return list;
                    }
                }
                web.Dispose();
                site.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list when the list is null, lacks either field, lacks the filter field,
        /// or when the filter produces no CAML. A filter with no name or no values is ignored, and
        /// the query then runs without it.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GetListItems(SPList itemList, string displayField, string valueField, IFilterValues filterValues, uint rowLimit)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            if (itemList != null && itemList.Fields.ContainsField(displayField) && itemList.Fields.ContainsField(valueField))
            {
                SPQuery query = new SPQuery();
                query.ViewFields = string.Format("<FieldRef Name=\"{0}\" /><FieldRef Name=\"{1}\" />", displayField, valueField);
                // Recursive scope includes items stored in subfolders.
                query.ViewAttributes = "Scope=\"Recursive\"";
                string whereClause = string.Empty;
                if (filterValues != null && !string.IsNullOrEmpty(filterValues.ParameterName) && filterValues.ParameterValues != null && filterValues.ParameterValues.Count > 0)
                {
                    if (itemList.Fields.ContainsField(filterValues.ParameterName))
                    {
                        whereClause = GetCAML(itemList, filterValues.ParameterName, filterValues.ParameterValues);
                        // An empty clause returns no items instead of falling back to an
                        // unfiltered query.
                        if (string.IsNullOrEmpty(whereClause))
                        {
                            return result;
                        }
                        whereClause = string.Format("<Where>{0}</Where>", whereClause);
                    }
                    else
                    {
                        return result;
                    }
                }
                // The query reads "<Where>...</Where><OrderBy>...</OrderBy>", or only the OrderBy
                // when there is no filter, so items come back in ascending order of the display
                // field.
                query.Query = string.Format("{0}<OrderBy><FieldRef Name=\"{1}\" Ascending=\"TRUE\"/></OrderBy>", whereClause, displayField);
                // Zero leaves the query without a row limit.
                if (rowLimit != 0)
                {
                    query.RowLimit = rowLimit;
                }
                SPListItemCollection items = itemList.GetItems(query);
                foreach (SPListItem item in items)
                {
                    // Items are skipped when either field is null or either converted string is
                    // empty. Each pair is keyed by the value field, with the display text as its
                    // value.
                    if (item[displayField] != null && item[valueField] != null)
                    {
                        string displayValue = GetDisplayValue(item, displayField);
                        string fieldValue = GetFieldValue(item, valueField);
                        if (!string.IsNullOrEmpty(fieldValue) && !string.IsNullOrEmpty(displayValue))
                        {
                            result.Add(new KeyValuePair<string, string>(fieldValue, displayValue));
                        }
                    }
                }
                return result;
            }
            else
                return result;
        }

        /// <summary>
        /// Builds a single filter on the field that joins each non-empty value with Or; for
        /// example, values "A", "" and "B" give a filter on A or B. FiltersToCAML produces the CAML
        /// text.
        /// </summary>
        internal static string GetCAML(SPList itemList, string fieldName, System.Collections.ObjectModel.ReadOnlyCollection<string> filterValues)
        {
            SPField field = itemList.Fields[fieldName];
            TALNEDOR.SharePoint.Shared.Field talnedorField = TALNEDOR.SharePoint.Shared.FieldFactory.GetField(field);
            TALNEDOR.SharePoint.Shared.Filters filters = new TALNEDOR.SharePoint.Shared.Filters();
            TALNEDOR.SharePoint.Shared.Filter filter = new TALNEDOR.SharePoint.Shared.Filter(talnedorField);
            filter.FilterOperand = TALNEDOR.SharePoint.Shared.FilterOperand.Or;
            foreach (string value in filterValues)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    filter.FilterValues.Add(new TALNEDOR.SharePoint.Shared.FilterValue(value));
                }
            }
            filters.Add(filter);
            return FiltersToCAML.GetCAML(filters);
        }

        /// <summary>
        /// GetDisplayValue and GetFieldValue differ only in the conversion: formatted text for
        /// display, and the plain string form for the key.
        /// </summary>
        private static string GetDisplayValue(SPListItem item, string fieldName)
        {
            SPField field = item.ParentList.Fields.GetFieldByInternalName(fieldName);
            TALNEDOR.SharePoint.Shared.Field talnedorField = TALNEDOR.SharePoint.Shared.FieldFactory.GetField(field);
            return talnedorField.GetTypedValueFormatted(item[fieldName]);
        }

        private static string GetFieldValue(SPListItem item, string fieldName)
        {
            SPField field = item.ParentList.Fields.GetFieldByInternalName(fieldName);
            TALNEDOR.SharePoint.Shared.Field talnedorField = TALNEDOR.SharePoint.Shared.FieldFactory.GetField(field);
            return talnedorField.GetTypedValueAsString(item[fieldName]);
        }

        /// <summary>
        /// Scans the root web's document libraries for one whose root folder is named "Style
        /// Library" and returns its "TALNEDOR" subfolder, matching case-insensitively. Returns null
        /// when the site is null or nothing matches.
        /// </summary>
        internal static SPFolder GetStyleFolder(SPSite site)
        {
            if (site == null) return null;

            // RootWeb belongs to the site and stays open with the folder it returns.
            SPWeb rootWeb = site.RootWeb;
            foreach (SPList list in rootWeb.Lists)
            {
                if (list is SPDocumentLibrary && String.Compare(list.RootFolder.Name, "Style Library", true) == 0)
                {
                    SPDocumentLibrary styleLibrary = list as SPDocumentLibrary;
                    foreach (SPFolder folder in styleLibrary.RootFolder.SubFolders)
                    {
                        if (String.Compare(folder.Name, "TALNEDOR", true) == 0)
                        {
                            return folder;
                        }
                    }
                }
            }

            // Fallback
            return null;
        }
    }
}

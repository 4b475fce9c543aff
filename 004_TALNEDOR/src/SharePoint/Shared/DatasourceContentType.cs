using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing;
#if WSS
using MSP = Microsoft.SharePoint;
using MSPU = Microsoft.SharePoint.Utilities;
using MSPWC = Microsoft.SharePoint.WebControls;
#endif
using System.Xml.Serialization;
using System.IO;
using TALNEDOR.SharePoint.Shared.Datasource;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Represents a custom list datasource
    /// </summary>
    public class DatasourceContentType : GridDatasource
    {
        const string DisplayFormUrl = @"_layouts/talnedor/tstredirect.aspx?ItemId={0}&ListId={1}&WebId={2}&SiteId={3}&Source={4}";
        const string ListUrl = @"_layouts/talnedor/tstredirect.aspx?ListId={0}&WebId={1}&SiteId={2}";
        const string FolderUrl = @"_layouts/talnedor/tstredirect.aspx?ListId={0}&WebId={1}&SiteId={2}&ItemId={3}&Folder=1";
        const string WebUrl = @"_layouts/talnedor/tstredirect.aspx?WebId={0}&SiteId={1}";
        const string UserLinkUrl = @"_layouts/userdisp.aspx?ID={0}&Source={1}";

        private string _contentTypeName;
        private SPWeb _web;
        private SPContentType _contentType;
        private SPBaseType _baseType = SPBaseType.UnspecifiedBaseType;
        private bool _includeDescending;
        private ContentByTypeScope _scope;
        private string _listServerTemplate;


        /// <summary>
        /// Constructor
        /// </summary>
        public DatasourceContentType() : base()
        {
            this.Id = IDDATASOURCECONTENTTYPE;
        }

        private SPContentType ContentType
        {
            get
            {
                if (_contentType == null && !string.IsNullOrEmpty(_contentTypeName))
                {
                    _contentType = Web.AvailableContentTypes[_contentTypeName];
                }
                else if (string.Compare(_contentType.Name, _contentTypeName, true) != 0)
                {
                    _contentType = Web.AvailableContentTypes[_contentTypeName];
                }
                return _contentType;
            }
        }

        public SPWeb Web
        {
            get
            {
                if (_web == null) return SPContext.Current.Web;
                return _web;
            }
            set
            {
                _web = value;
            }
        }

        public string ContentTypeName
        {
            get
            {
                if (string.IsNullOrEmpty(_contentTypeName)) ReadConfiguration(this.Configuration);
                return _contentTypeName;
            }
            set
            {
                if (_contentTypeName != value)
                {
                    _contentTypeName = value;
                    _baseType = GetBaseType(_contentTypeName);

                    _contentType = null;
                }
            }
        }

        public ContentByTypeScope Scope
        {
            get
            {
                return _scope;
            }
            set
            {
                _scope = value;
            }
        }

        public string ListServerTemplate
        {
            get
            {
                return _listServerTemplate;
            }
            set
            {
                _listServerTemplate = value;
            }

        }

        public static bool IsWSS
        {
            get
            {
                Guid pubId = new Guid("F6924D36-2FA8-4f0b-B16D-06B7250180FA");
                foreach (SPFeature feature in SPContext.Current.SiteFeatures)
                {
                    if (feature.DefinitionId == pubId) return false;
                }
                return true;
            }
        }

        private IEnumerable<Field> AddSharePointField(SPField field)
        {
            if (field == null)
            {
                throw new Exception("AddSharePointField : field cannot be null.");
            }

            Field curField = FieldFactory.GetField(field);
            yield return curField;

            switch (field.Type)
            {
                case SPFieldType.Lookup:
                    SPFieldLookup lookup = (SPFieldLookup)field;

                    FieldUrl newLookupField = new FieldUrl(GetLinkFieldName(curField));
                    newLookupField.Name = newLookupField.Id;
                    newLookupField.DisplayName = string.Format("{0} Link (*)", curField.DisplayName);
                    newLookupField.IsInternal = true;
                    newLookupField.Properties.Add(new CustomProperty("ListId", lookup.LookupList));
                    newLookupField.Properties.Add(new CustomProperty("WebId", lookup.LookupWebId.ToString("B")));

                    curField.LinkFieldId = newLookupField.Id;
                    yield return newLookupField;
                    break;
                case SPFieldType.User:
                    FieldUrl newUserField = new FieldUrl(GetLinkFieldName(curField));
                    newUserField.Name = newUserField.Id;
                    newUserField.DisplayName = string.Format("{0} Link (*)", curField.DisplayName);
                    newUserField.IsInternal = true;
                    curField.LinkFieldId = newUserField.Id;
                    yield return newUserField;
                    break;
                case SPFieldType.File:
                    FieldUrl newFileField = new FieldUrl(GetLinkFieldName(curField));
                    newFileField.Name = newFileField.Id;
                    newFileField.DisplayName = string.Format("{0} Link (*)", curField.DisplayName);
                    newFileField.IsInternal = true;
                    curField.LinkFieldId = newFileField.Id;
                    yield return newFileField;
                    break;
                case SPFieldType.Note:
                case SPFieldType.Invalid:
                case SPFieldType.Attachments:
                case SPFieldType.Recurrence:
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads fields available on the data source.
        /// </summary>
        /// <returns>Returns columns as Field objects.</returns>
        protected override IEnumerable<Field> LoadFields()
        {
            if (string.IsNullOrEmpty(ContentTypeName) || ContentTypeName == "-1") yield break;
            if (ContentType == null) yield break;

            FieldUrl linkField = new FieldUrl("LinkUrl");
            linkField.Name = "LinkUrl";
            linkField.DisplayName = "Link to item (*)";
            linkField.IsInternal = true;
            yield return linkField;

            FieldUrl linkListField = new FieldUrl("LinkUrlList");
            linkListField.Name = "LinkUrlList";
            linkListField.DisplayName = "Link to list (*)";
            linkListField.IsInternal = true;
            yield return linkListField;

            FieldUrl linkFolderField = new FieldUrl("LinkUrlFolder");
            linkFolderField.Name = "LinkUrlFolder";
            linkFolderField.DisplayName = "Link to folder (*)";
            linkFolderField.IsInternal = true;
            yield return linkFolderField;

            FieldUrl linkWebField = new FieldUrl("LinkUrlWeb");
            linkWebField.Name = "LinkUrlWeb";
            linkWebField.DisplayName = "Link to web (*)";
            linkWebField.IsInternal = true;
            yield return linkWebField;

            for (int i = 0; i < ContentType.FieldLinks.Count; i++)
            {
                SPField field = Web.AvailableFields[ContentType.FieldLinks[i].Id];
                if (!field.Hidden && field.Type != SPFieldType.Computed)
                {
                    foreach (Field curField in AddSharePointField(field))
                    {
                        yield return curField;
                    }
                }
            }

            foreach (Field curField in GetDefaultField("Modified"))
            {
                yield return curField;
            }

            foreach (Field curField in GetDefaultField("Editor"))
            {
                yield return curField;
            }

            foreach (Field curField in GetDefaultField("Created"))
            {
                yield return curField;
            }

            foreach (Field curField in GetDefaultField("Author"))
            {
                yield return curField;
            }

            foreach (Field curField in GetDefaultField("ID"))
            {
                yield return curField;
            }

            foreach (Field curField in GetDefaultField("_ModerationStatus"))
            {
                yield return curField;
            }

        }
        #region GetDefaultField
        private IEnumerable<Field> GetDefaultField(string name)
        {
            // we cannot use SPWeb.AvailableFields[name] because sometimes (in 2010) this causes an exception to be thrown
            for (int i=0; i < Web.AvailableFields.Count; i++)
            {
                try
                {
                    SPField field = Web.AvailableFields[i];
                    if (string.Compare(field.InternalName, name, true) == 0)
                    {
                        return AddSharePointField(field);
                    }
                }
                catch (KeyNotFoundException)
                {
                    //this is normal, table collection shows fields from other list
                }
            }
            return new Field[0];
        }
        #endregion



        /// <summary>
        /// Produces data to use
        /// </summary>
        /// <returns>Returns data as DataTable object</returns>
        public override DataTable GetData()
        {
            if (string.IsNullOrEmpty(this.ContentTypeName) || this.ContentTypeName == "-1") return new DataTable();
            if (ContentType == null) throw new DataSourceException(string.Format("Content type with name {0} could not be found.", ContentTypeName));
            if (_baseType == SPBaseType.UnspecifiedBaseType) return new DataTable();

            if (Configuration == null || Configuration.Fields.Count == 0) return new DataTable();

            DataTable dt = null;
          
            if (IsWSS)
            {
                dt = GetWSSQueryResults();
            }
            else
            {
                dt = GetMOSSQueryResults();
            }
            
            return GetTypedData(dt);
        }

        /// <summary>
        /// Queries a site collection using WSS' SPSiteDataQuery
        /// </summary>
        /// <returns></returns>
        private DataTable GetWSSQueryResults()
        {
            string andStart = string.Empty;
            string andEnd = string.Empty;

            string filters = GetFilters(out andStart, out andEnd);

            SPSiteDataQuery query = new SPSiteDataQuery();
            query.Lists = GetLists();
            query.ViewFields = GetViewFields();
            query.Query = GetQuery(filters, andStart, andEnd);
            query.RowLimit = GetRowLimit();
            query.Webs = GetWebs();

            DataTable dt = Web.GetSiteData(query);

            _queryDebug.Add(string.Format("WSS QUERY - results:{0}", dt.Rows.Count.ToString()));
            _queryDebug.Add(string.Format("ViewFields: {0}", query.ViewFields));
            _queryDebug.Add(string.Format("Lists: {0}", query.Lists));
            _queryDebug.Add(string.Format("Query: {0}", query.Query));
            _queryDebug.Add(string.Format("Webs: {0}", query.Webs));
            _queryDebug.Add(string.Format("RowLimit: {0}", query.RowLimit.ToString()));

            return dt;
        }


        /// <summary>
        /// Queries a site collection using MOSS' CrossListQueryInfo
        /// </summary>
        /// <returns></returns>
        private DataTable GetMOSSQueryResults()
        {
            CrossListQueryInfo queryInfo = new CrossListQueryInfo();
            queryInfo.RowLimit = GetRowLimit();
            queryInfo.WebUrl = GetWebUrl();

            string andStart = string.Empty;
            string andEnd = string.Empty;

            string filters = GetFilters(out andStart, out andEnd);

            queryInfo.Query = GetQuery(filters, andStart, andEnd);
            
            queryInfo.Lists = GetLists();
            queryInfo.Webs = GetWebs();
            queryInfo.ViewFields = GetViewFields();

            CrossListQueryCache query = new CrossListQueryCache(queryInfo);
            DataTable dt = query.GetSiteData(SPContext.Current.Site);

            

            _queryDebug.Add(string.Format("MOSS QUERY - results:{0}", dt.Rows.Count.ToString()));
            _queryDebug.Add(string.Format("ViewFields: {0}", queryInfo.ViewFields));            
            _queryDebug.Add(string.Format("Lists: {0}", queryInfo.Lists));
            _queryDebug.Add(string.Format("Query: {0}", queryInfo.Query));
            _queryDebug.Add(string.Format("Webs: {0}", queryInfo.Webs));
            _queryDebug.Add(string.Format("WebUrl: {0}", queryInfo.WebUrl));
            _queryDebug.Add(string.Format("RowLimit: {0}", queryInfo.RowLimit.ToString()));

            return dt;
        }

        /// <summary>
        /// Constructs the CAML Query
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="andStart"></param>
        /// <param name="andEnd"></param>
        /// <returns></returns>
        protected virtual string GetQuery(string filters, string andStart, string andEnd)
        {
            string query = GetWhere( filters, andStart, andEnd);
            query += GetOrderBy();
            query += GetGroupBy();
            return query;
        }

        /// <summary>
        /// Constructs the ViewFields CAML snippet
        /// </summary>
        /// <returns></returns>
        protected string GetViewFields()
        {
            string viewFields = string.Empty;
            foreach (FieldReference r in Configuration.Fields)
            {
                if (Fields.Contains(r.Id))
                {
                    Field field = Fields[r.Id];

                    if (!field.IsInternal)
                        viewFields += AddViewField(viewFields, field.InternalId);

                    if (Field.IsFieldId(r.LinkFieldId))
                    {
                        if (Fields.Contains(r.LinkFieldId))
                        {
                            Field linkField = Fields[r.LinkFieldId];

                            if (linkField.IsInternal)
                            {
                                Field realField = Fields.GetFirstFieldWithName(GetDataFieldName(linkField));
                                if (realField != null && !realField.IsInternal)
                                {
                                    viewFields += AddViewField(viewFields, realField.InternalId);
                                }
                            }
                            else
                            {
                                viewFields += AddViewField(viewFields, linkField.InternalId);
                            }
                        }
                    }
                }
            }
            viewFields += AddViewField(viewFields, "FileRef");
            viewFields += AddViewField(viewFields, "ID");

            if (Field.IsFieldId(Configuration.GroupBy) && Fields.Contains(Configuration.GroupBy))
                viewFields += AddViewField(viewFields, Fields[Configuration.GroupBy].InternalId);

            if (Field.IsFieldId(Configuration.SortBy) && Fields.Contains(Configuration.SortBy))
                viewFields += AddViewField(viewFields, Fields[Configuration.SortBy].InternalId);

            return viewFields;
        }
        /// <summary>
        /// Constructs the OrderBy CAML snippet
        /// </summary>
        /// <returns></returns>
        protected string GetOrderBy()
        {
            string orderBy = string.Empty;
            string groupBy = string.Empty;

            if (Field.IsFieldId(Configuration.GroupBy) && Fields.Contains(Configuration.GroupBy))
            {
                Guid fieldId = Guid.Empty;
                if (GuidUtil.GuidTryParse(Fields[Configuration.GroupBy].InternalId, out fieldId))
                {
                    groupBy = string.Format(@"<FieldRef ID=""{0}"" />", fieldId.ToString("B"));
                }
                else
                {
                    groupBy = string.Format(@"<FieldRef Name=""{0}"" />", Fields[Configuration.GroupBy].Name);
                }
            }

            if (Field.IsFieldId(Configuration.SortBy) && Fields.Contains(Configuration.SortBy))
            {
                string ascending = string.Empty;
                if (Configuration.SortOrder.ToLower() == "desc")
                {
                    ascending += @"Ascending=""FALSE""";
                }

                Guid fieldId = Guid.Empty;
                if (GuidUtil.GuidTryParse(Fields[Configuration.SortBy].InternalId, out fieldId))
                {
                    orderBy = string.Format(@"<FieldRef ID=""{0}"" {1}/>", fieldId.ToString("B"), ascending);
                }
                else
                {
                    orderBy = string.Format(@"<FieldRef Name=""{0}"" {1}/>", Fields[Configuration.SortBy].Name, ascending);
                }
            }
            return string.Format(@"<OrderBy>{0}{1}</OrderBy>", groupBy, orderBy);
        }

        /// <summary>
        /// Currently not in use, reserved for future use - groupby handled in dataset
        /// </summary>
        /// <returns></returns>
        protected string GetGroupBy()
        {
            return string.Empty;
        }

        /// <summary>
        /// Constructs the Webs CAML snippet
        /// </summary>
        /// <returns></returns>
        private string GetWebs()
        {
            switch (Scope)
            {
                case ContentByTypeScope.CurrentWeb:
                    return string.Empty;
                case ContentByTypeScope.CurrentWebAndBelow:
                    return @"<Webs Scope=""Recursive"" />";
                case ContentByTypeScope.SiteCollection:
                    return @"<Webs Scope=""SiteCollection"" />";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Constructs the Lists CAML snippet
        /// </summary>
        /// <returns></returns>
        private string GetLists()
        {
            if (string.IsNullOrEmpty(ListServerTemplate) || ListServerTemplate == "-1") return String.Format(@"<Lists BaseType=""{0}"" Hidden=""FALSE"" MaxListLimit=""0""/>", ((int)_baseType).ToString());

            return String.Format(@"<Lists ServerTemplate=""{0}"" Hidden=""FALSE"" MaxListLimit=""0""/>", ListServerTemplate);
        }

        /// <summary>
        /// Constructs the Where CAML snippet
        /// </summary>
        /// <returns></returns>
        private string GetWhere(string filters, string andStart, string andEnd)
        {
            string where = string.Empty;

            if (_includeDescending)
            {
                where = string.Format(@"<Where>{2}<BeginsWith><FieldRef Name=""ContentTypeId"" /><Value Type=""Text"">{0}</Value></BeginsWith>{1}{3}</Where>", ContentType.Id, filters, andStart, andEnd);
            }
            else
            {
                where = string.Format(@"<Where>{2}<Eq><FieldRef Name=""ContentType"" /><Value Type=""Text"">{0}</Value></Eq>{1}{3}</Where>", ContentType.Name, filters, andStart, andEnd);
            }

            return where;
        }

        private string GetFilters(out string andStart, out string andEnd)
        {
            string filters = string.Empty;
            andEnd = string.Empty;
            andStart = string.Empty;
            filters = FiltersToCAML.GetCAML(Configuration.Filters);
            if (!string.IsNullOrEmpty(filters))
            {
                andStart = "<And>";
                andEnd = "</And>";
            }
            return filters;
        }

        /// <summary>
        /// returns the URL for the current web or the content site
        /// </summary>
        /// <returns></returns>
        private string GetWebUrl()
        {
            if (Scope == ContentByTypeScope.SiteCollection) return SPContext.Current.Site.ServerRelativeUrl;
            return Web.ServerRelativeUrl;
        }

        /// <summary>
        /// Returns the rowlimit value, from the MaximumItems
        /// </summary>
        /// <returns></returns>
        private uint GetRowLimit()
        {
            if (Configuration.MaximumItems > 0) return ((uint)Configuration.MaximumItems);
            return uint.MaxValue;
        }

        /// <summary>
        /// Adds a view field
        /// </summary>
        /// <param name="viewFields"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private string AddViewField(string viewFields, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            else
            {
                Guid fieldId = Guid.Empty;
                string viewField = string.Empty;
                if (GuidUtil.GuidTryParse(name, out fieldId))
                {
                    viewField = string.Format(@"<FieldRef ID=""{0}"" />", fieldId.ToString("B"));
                }
                else
                {
                    viewField = string.Format(@"<FieldRef Name=""{0}"" />", name);
                }

                if (string.IsNullOrEmpty(viewFields) || !viewFields.Contains(viewField))
                {
                    return viewField;
                }
            }
            return string.Empty;
        }
  

        /// <summary>
        /// Converts the data retrieved from the database to the	
        /// correct data type for the report data source
        /// </summary>
        /// <param name="table">The data from the database</param>
        /// <returns>Returns custom data</returns>
        protected DataTable GetTypedData(DataTable table)
        {
            DataTable dt = new DataTable();
            // Add shadow columns...
            foreach (Field field in Fields)
            {
                if (field.IsInternal && !dt.Columns.Contains(field.Name))
                {
                    //if this field has no linkfieldId in the config and it does have one in the Fields collection, we have a shadow field and should not add it.
                    bool isShadowField = false;

                    foreach (FieldReference reference in Configuration.Fields)
                    {
                        if (string.Compare(reference.LinkFieldId, field.Id, true) == 0)
                        {
                            isShadowField = true;
                            break;
                        }
                    }
                    if (isShadowField) dt.Columns.Add(field.Name, field.DataType);
                }
            }

            foreach (FieldReference r in Configuration.Fields)
            {
                if (Fields.Contains(r.Id))
                {
                    Field field = Fields[r.Id];
                    if (!dt.Columns.Contains(field.Name))
                    {
                        dt.Columns.Add(field.Name, field.DataType);
                    }
                }
            }

            if (Field.IsFieldId(Configuration.GroupBy) && Fields.Contains(Configuration.GroupBy) && !dt.Columns.Contains(Fields[Configuration.GroupBy].Name))
            {
                dt.Columns.Add(Fields[Configuration.GroupBy].Name, Fields[Configuration.GroupBy].DataType);
            }

            if (Field.IsFieldId(Configuration.SortBy) && Fields.Contains(Configuration.SortBy) && !dt.Columns.Contains(Fields[Configuration.SortBy].Name))
            {
                dt.Columns.Add(Fields[Configuration.SortBy].Name, Fields[Configuration.SortBy].DataType);
            }

            if (!dt.Columns.Contains("SiteId"))
            {
                dt.Columns.Add("SiteId", typeof(string));
            }

            if (!dt.Columns.Contains("WebId"))
            {
                dt.Columns.Add("WebId", typeof(string));
            }

            if (!dt.Columns.Contains("ListId"))
            {
                dt.Columns.Add("ListId", typeof(string));
            }
            if (!dt.Columns.Contains("ID"))
            {
                dt.Columns.Add("ID", typeof(int));
            }

            if (!dt.Columns.Contains(DisplayLinkId))
            {
                dt.Columns.Add(DisplayLinkId, typeof(System.Uri));
            }

            if (!dt.Columns.Contains(DisplayListLinkId))
            {
                dt.Columns.Add(DisplayListLinkId, typeof(System.Uri));
            }

            if (!dt.Columns.Contains(DisplayFolderLinkId))
            {
                dt.Columns.Add(DisplayFolderLinkId, typeof(System.Uri));
            }

            if (!dt.Columns.Contains(DisplayWebLinkId))
            {
                dt.Columns.Add(DisplayWebLinkId, typeof(System.Uri));
            }

            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = dt.NewRow();

                Guid listId = new Guid(row["ListId"].ToString());
                Guid webId = new Guid(row["WebId"].ToString());

                newRow[DisplayLinkId] = new Uri(string.Format("{0}/{1}", SPContext.Current.Site.Url, string.Format(DisplayFormUrl, row["ID"], listId.ToString("B"), webId.ToString("B"), SPContext.Current.Site.ID.ToString("B"),HttpContext.Current.Request.Url.AbsolutePath)));
                newRow[DisplayListLinkId] = new Uri(string.Format("{0}/{1}", SPContext.Current.Site.Url, string.Format(ListUrl, listId.ToString("B"), webId.ToString("B"), SPContext.Current.Site.ID.ToString("B"))));
                newRow[DisplayFolderLinkId] = new Uri(string.Format("{0}/{1}", SPContext.Current.Site.Url, string.Format(FolderUrl, listId.ToString("B"), webId.ToString("B"), SPContext.Current.Site.ID.ToString("B"), row["ID"])));
                newRow[DisplayWebLinkId] = new Uri(string.Format("{0}/{1}", SPContext.Current.Site.Url, string.Format(WebUrl, webId.ToString("B"), SPContext.Current.Site.ID.ToString("B"))));
                newRow["SiteId"] = SPContext.Current.Site.ID.ToString("B");
                newRow["WebId"] = webId.ToString("B");
                newRow["ListId"] = listId.ToString("B");
                newRow["ID"] = row["ID"];
                foreach (DataColumn col in dt.Columns)
                {
                    if (newRow[col.ColumnName].GetType() == typeof(System.DBNull))
                    {
                        SetFieldValue(Fields.GetFirstFieldWithName(col.ColumnName), newRow, row);
                    }
                }

                dt.Rows.Add(newRow);
            }



            return dt;
        }

        private void SetFieldValue(Field field, DataRow newRow, DataRow row)
        {
            // is it a shadow field? if yes set the original field value or the link URL which is stored in the shadow field
            if (!field.IsInternal)
            {
                object val = row[field.DatasetId];

                if (!string.IsNullOrEmpty(val.ToString()))
                {
                    newRow[field.Name] = field.GetTypedValue(val);
                }
            }
            else
            {
                string dataFieldName = GetDataFieldName(field);
                if (!string.IsNullOrEmpty(dataFieldName))
                {
                    Field dataField = Fields.GetFirstFieldWithName(dataFieldName);

                    object val = dataField != null ? row[dataField.DatasetId] : null;

                    if (dataField != null && val != null)
                    {
                        switch (dataField.FieldType)
                        {
                            case TALNEDOR.SharePoint.Shared.FieldType.Person:
                                newRow[field.Name] = GetLinkForUser(val.ToString());
                                break;
                            case TALNEDOR.SharePoint.Shared.FieldType.Lookup:
                                newRow[field.Name] = GetLinkForLookup(val.ToString(), field);
                                break;
                            case TALNEDOR.SharePoint.Shared.FieldType.File:
                                newRow[field.Name] = GetLinkForFile(row["FileRef"].ToString());
                                break;
                            case TALNEDOR.SharePoint.Shared.FieldType.PersonMulti:
                                break;
                        }
                    }
                }
            }
        }

        private static string GetLinkFieldName(Field field)
        {
            if (field == null)
            {
                return string.Empty;
            }
            else
            {
                return string.Format("{0}_Url", field.Name);
            }
        }

        private static Uri GetLinkForUser(string userLink)
        {
            if (string.IsNullOrEmpty(userLink))
            {
                return null;
            }
            else if (userLink.IndexOf(";#") > 0)
            {
                string id = userLink.Substring(0, userLink.IndexOf(";#"));
                string baseUrl = SPContext.Current.Site.ServerRelativeUrl;
                if (baseUrl == "/") baseUrl = string.Empty;
                return new Uri(string.Format("{0}/{1}", baseUrl, string.Format(UserLinkUrl, id, HttpContext.Current.Request.Url.AbsolutePath)), UriKind.Relative);
            }
            else
            {
                throw new DataSourceException(string.Format("{0} is not a valid SharePoint link value", userLink));
            }
        }
        private static Uri GetLinkForFile(string fileLink)
        {
            if (string.IsNullOrEmpty(fileLink))
            {
                return null;
            }
            else if (fileLink.IndexOf(";#") > 0)
            {
                return new Uri(SPContext.Current.Site.MakeFullUrl("/" + StripID(fileLink)));
            }
            else
            {
                throw new DataSourceException(string.Format("{0} is not a valid SharePoint file value", fileLink));
            }
        }

        private static Uri GetLinkForLookup(string lookupLink, Field field)
        {
            if (field == null)
            {
                throw new DataSourceException("GetLinkForLookup: field parameter cannot be null.");
            }
            if (string.IsNullOrEmpty(lookupLink))
            {
                return null;
            }
            if (lookupLink.IndexOf(";#") == 0)
            {
                throw new DataSourceException(string.Format("GetLinkForLookup: {0} is not a valid SharePoint link value", lookupLink));
            }
            string lookupListId = field.Properties["ListId"].Value;
            string lookupWebId = field.Properties["WebId"].Value;
            if (string.IsNullOrEmpty(lookupListId) || string.IsNullOrEmpty(lookupWebId)) return new Uri(SPContext.Current.Site.Url);

            string itemId = lookupLink.Substring(0, lookupLink.IndexOf(";#"));
            string baseUrl = SPContext.Current.Site.ServerRelativeUrl;
            if (baseUrl == "/") baseUrl = string.Empty;
            return new Uri(string.Format("{0}/{1}", baseUrl, string.Format(DisplayFormUrl, itemId, lookupListId, lookupWebId, SPContext.Current.Site.ID.ToString("B"),HttpContext.Current.Request.Url.AbsolutePath)), UriKind.Relative);
        }

        private SPBaseType GetBaseType(string contentTypeName)
        {
            if (string.IsNullOrEmpty(contentTypeName) || ContentType == null) return SPBaseType.UnspecifiedBaseType;
            if (ContentType.Id.ToString().ToLower().StartsWith("0x0101"))
            {
                return SPBaseType.DocumentLibrary;
            }
            else if (ContentType.Id.ToString().ToLower().StartsWith("0x0103"))
            {
                return SPBaseType.Issue;
            }
            else if (ContentType.Id.ToString().ToLower().StartsWith("0x012002"))
            {
                return SPBaseType.DiscussionBoard;
            }
            else
            {
                return SPBaseType.GenericList;
            }
        }


        /// <summary>
        /// Configures the data source
        /// </summary>
        /// <param name="configuration"></param>
        public override void ReadConfiguration(DatasourceConfiguration configuration)
        {
            if (configuration != null)
            {
                if (configuration.CustomProperties.Contains(IDDATASOURCECONTENTTYPE))
                {
                    _contentTypeName = configuration.CustomProperties[IDDATASOURCECONTENTTYPE].Value;
                    _baseType = GetBaseType(_contentTypeName);
                }
                if (configuration.CustomProperties.Contains("includedescending"))
                    _includeDescending = configuration.CustomProperties["includedescending"].Value.ToLower()=="true";
                if (configuration.CustomProperties.Contains("scope"))
                {
                    int i = 0;
                    if (!string.IsNullOrEmpty(configuration.CustomProperties["scope"].Value) && int.TryParse(configuration.CustomProperties["scope"].Value, out i))
                        _scope = (ContentByTypeScope)i;
                }
                if (configuration.CustomProperties.Contains("listservertemplate"))
                    _listServerTemplate = configuration.CustomProperties["listservertemplate"].Value;
            }
        }

        private static string StripID(string value)
        {
            if (value == null) return null;
            return Regex.Replace(value, "^[0-9]+;#", "");
        }

        private static string GetDataFieldName(Field field)
        {
            if (field == null || !field.IsInternal || !field.Name.EndsWith("_Url"))
            {
                return string.Empty;
            }
            else
            {
                return field.Name.Replace("_Url", string.Empty);
            }
        }
    }
}

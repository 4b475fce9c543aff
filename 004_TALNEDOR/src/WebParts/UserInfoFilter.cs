/*
 * Filter web part that reads one column of a user's entry in the site user info list and sends
 * that value to connected web parts. The value is offered both as a default value and as a filter
 * value. With no incoming filter, the entry is the current user's. When a filter provider is
 * connected through SetFilter, the first non-empty incoming value selects the entry instead. The
 * cell is turned into text by the Field wrapper from FieldFactory. Outside page design mode the
 * part is hidden.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using System.ComponentModel;
using Microsoft.SharePoint;
using System.Collections.ObjectModel;
using TALNEDOR.SharePoint.Shared;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design.Serialization;

namespace TALNEDOR.WebParts
{
    /// <summary>
    /// Both provider endpoints return this instance. Each read of DefaultValue or ParameterValues
    /// recomputes the value through UserValue.
    /// </summary>
    [ViewStateModeById]
    public class UserInfoFilter : Microsoft.SharePoint.WebPartPages.WebPart, IWebEditable, ITransformableFilterValues, IDefaultFilterValue
    {
        /// <summary>
        /// Set by SetFilter, and null while no filter provider is connected. UserValue checks it to
        /// choose between the current user and a query.
        /// </summary>
        private IFilterValues _filterValues;
        /// <summary>
        /// When set, RenderContents prints its message after the description.
        /// </summary>
        private Exception _exception = null;

        /// <summary>
        /// Internal name of the user info list column to send. It is used for
        /// GetFieldByInternalName, as the item indexer key and in ViewFields. It is hidden from the
        /// generic property grid and edited through UserInfoFilterEditorPart.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public string UserInfoField { get; set; }

        #region Connection Providers/Consumers

        [ConnectionProvider("default value", "UniqueIDForUserInfoDefaultValueConnection", AllowsMultipleConnections = true)]
        public IDefaultFilterValue SetDefaultValueConnection()
        {
            return this;
        }

        [ConnectionProvider("filter value", "UniqueIDForUserInfoFilterValueConnection", AllowsMultipleConnections = true)]
        public ITransformableFilterValues SetFilterConnection()
        {
            return this;
        }

        /// <summary>
        /// Accepts at most one filter provider. It offers every non-hidden user info field, named
        /// by its Title, as a parameter that accepts single, multiple and all values.
        /// </summary>
        [ConnectionConsumer("filter", "UniqueIDForUserInfoFilterConsumer", AllowsMultipleConnections = false)]
        public void SetFilter(IFilterValues filterValues)
        {
            _filterValues = filterValues;
            // Needs an SPContext. If the web has no user info list, or filterValues is null, only
            // the reference is stored and no parameters are offered.
            SPList siteUserInfoList = SPContext.Current.Web.SiteUserInfoList;

            if (siteUserInfoList != null)
            {
                if (filterValues != null)
                {
                    List<ConsumerParameter> consumerParameters = new List<ConsumerParameter>();
                    foreach (SPField field in siteUserInfoList.Fields)
                    {
                        if (!field.Hidden)
                        {
                            consumerParameters.Add(new ConsumerParameter(field.Title, ConsumerParameterCapabilities.SupportsSingleValue | ConsumerParameterCapabilities.SupportsMultipleValues | ConsumerParameterCapabilities.SupportsAllValue));
                        }
                    }

                    filterValues.SetConsumerParameters(new ReadOnlyCollection<ConsumerParameter>(consumerParameters));
                }
            }
        }
        #endregion

        /// <summary>
        /// When HideWebPart is true, the part is hidden and its chrome removed. The rendered text
        /// is therefore seen only while the page is being designed.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (HideWebPart)
            {
                Hidden = true;
                ChromeType = PartChromeType.None;
            }
        }

        private bool HideWebPart
        {
            // True when a WebPartManager exists and its display mode does not allow page design,
            // as in browse mode.
            get { return (WebPartManager != null && !WebPartManager.DisplayMode.AllowPageDesign); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            // An empty UserInfoField renders the configure prompt instead of the description.
            if (string.IsNullOrEmpty(UserInfoField))
            {
                writer.WriteLine(BaseDataWebPart.GetOpenToolPaneText("This webpart is not yet configured", ID));
            }
            else
            {
                writer.WriteLine(string.Format("This filter web part sends the value of property '{0}' of the current user to connected web parts.", UserInfoField));
            }
            if (_exception != null)
            {
                writer.WriteLine("Error: " + _exception.Message);
            }
        }

        #region IEditable

        /// <summary>
        /// Keeps every editor part from the base class, then adds the editor for this part's
        /// settings, keyed by its ID.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            List<EditorPart> editors = new List<EditorPart>();
            EditorPartCollection baseEditors = base.CreateEditorParts();
            foreach (EditorPart ep in baseEditors)
                editors.Add(ep);
            editors.Add(new UserInfoFilterEditorPart(ID));
            return new EditorPartCollection(editors);
        }

        /// <summary>
        /// Returning this makes the editor parts read and write this part's properties.
        /// </summary>
        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }

        #endregion
        #region IDefaultFilterValue
        /// <summary>
        /// Same value as the single entry of ParameterValues, but returned as null instead of an
        /// empty collection.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return UserValue;
            }
        }

        /// <summary>
        /// Returns null when UserInfoField is empty, when no matching user item is found, or when
        /// the item's cell is null.
        /// </summary>
        private string UserValue
        {
            get
            {
                if (string.IsNullOrEmpty(UserInfoField)) return null;
                var siteUserInfoList = SPContext.Current.Web.SiteUserInfoList;
                var field = siteUserInfoList.Fields.GetFieldByInternalName(UserInfoField);
                SPListItem item;
                Field talnedorField;

                // With no connected filter or no chosen parameter, the current user's own entry is
                // used.
                if (_filterValues == null || string.IsNullOrEmpty(_filterValues.ParameterName))
                {
                    // The current user's member ID is used as the item ID in the user info list;
                    // an anonymous user has none, so no value is sent.
                    if (SPContext.Current.Web.CurrentUser == null) return null;
                    item = siteUserInfoList.Items.GetItemById(SPContext.Current.Web.CurrentUser.ID);
                    // A null cell falls through to the final return null.
                    if (item[UserInfoField] != null)
                    {
                        // The wrapper decides the text. A user or lookup column value such as
                        // "12;#Sales" comes out as "Sales".
                        talnedorField = FieldFactory.GetField(field);
                        return talnedorField.GetTypedValueAsString(item[UserInfoField]);
                    }
                }
                else
                {
                    if (_filterValues.ParameterValues == null) return null;
                    SPQuery query = new SPQuery();
                    // Limits the query to the one column whose value is returned.
                    query.ViewFields = string.Format("<FieldRef Name=\"{0}\" />", UserInfoField);
                    string firstValue = string.Empty;
                    // Takes the first non-empty incoming value and ignores the rest. For example,
                    // [null, "", "x", "y"] gives "x". If every value is empty, firstValue stays
                    // empty and null is returned.
                    foreach (string v in _filterValues.ParameterValues)
                    {
                        if (!string.IsNullOrEmpty(v))
                        {
                            firstValue = v;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(firstValue))
                    {
                        // Indexed by ParameterName, which matches the field Titles offered in
                        // SetFilter, so the lookup is by display name.
                        SPField filterField = siteUserInfoList.Fields[_filterValues.ParameterName];
                        // Compares the filter column to the value as Text, whatever the column's
                        // type. SecurityElement.Escape turns characters such as < and & into XML
                        // entities, so the value cannot break the CAML markup.
                        query.Query = string.Format("<Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq></Where>", filterField.InternalName, System.Security.SecurityElement.Escape(firstValue));
                        SPListItemCollection items = siteUserInfoList.GetItems(query);
                        // If several users match, only the first returned item is used.
                        if (items.Count > 0)
                        {
                            item = items[0];
                            if (item[UserInfoField] != null)
                            {
                                talnedorField = FieldFactory.GetField(field);
                                return talnedorField.GetTypedValueAsString(item[UserInfoField]);
                            }
                        }
                    }
                }
                return null;
            }
        }
        #endregion

        #region ITransformableFilterValues

        public bool AllowAllValue
        {
            get { return false; }
        }

        public bool AllowEmptyValue
        {
            get { return false; }
        }

        /// <summary>
        /// Multiple values are allowed, but ParameterValues never holds more than one.
        /// </summary>
        public bool AllowMultipleValues
        {
            get { return true; }
        }

        public string ParameterName
        {
            get { return "FilterValue"; }
        }

        /// <summary>
        /// Always returns a collection, never null. It holds one entry when UserValue is non-empty
        /// and is empty otherwise.
        /// </summary>
        public ReadOnlyCollection<string> ParameterValues
        {
            get
            {
                List<string> values = new List<string>();

                string userValue = UserValue;
                if (!string.IsNullOrEmpty(userValue))
                {
                    values.Add(userValue);
                }
                return new ReadOnlyCollection<string>(values);
            }
        }

        #endregion

    }
}

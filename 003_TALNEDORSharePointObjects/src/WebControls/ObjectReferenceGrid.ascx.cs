/*
 * A user control that lists where a selected site object is referenced, in a paged, sortable and
 * filterable grid. The host passes the selection through GetReferenceInfo, which stores it in view
 * state so later postbacks keep it. CreateChildControls defines the grid columns, a pager and an
 * ObjectDataSource whose SelectData runs on this same control instance. OnPreRender binds the
 * grid, so SelectData reads the scope, reference type and search text from the inputs, fetches
 * rows from the reference store and sets the summary label. The grid's filter is saved in view
 * state so sorting keeps it, and a clear-filter postback drops it.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace TALNEDOR.SharePointObjects.WebControls
{
    public partial class ObjectReferenceGrid : UserControl
    {
        #region Constants

        /// <summary>
        /// Rows per grid page; the pager shows the rows from SelectData 50 at a time.
        /// </summary>
        private const int ObjectReferencePageSize = 50;
        /// <summary>
        /// Most reference rows requested from the store. A result of exactly this many rows gets a
        /// note that the list is full.
        /// </summary>
        private const int MaxObjectReferenceCount = 4000;


        #endregion Constants

        #region Fields (Private)

        /// <summary>
        /// Set by the host. GetReferenceInfo does nothing while it is null, and SelectData passes
        /// it to the version info and the reference store.
        /// </summary>
        private SharePointObjectsDatabase _database;
        private ObjectDataSource _filterableDatasource;

        #endregion Fields (Private)

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            // Runs on every load, but SetupSearch fills the search inputs only on the first
            // request; on postbacks their items come back from view state.
            SetupSearch();
        }


        #region Properties (Public)

        internal string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }

        #endregion Properties (Public)

        #region Properties (Private)

        /// <summary>
        /// ID of the object last passed to GetReferenceInfo, used to tell when the selection
        /// changed; it is null until the first selection.
        /// </summary>
        private string CurrentSelectedObjectId
        {
            get
            {
                if (ViewState["CurrentSelectedObject"] == null)
                {
                    return null;
                }

                return (string) ViewState["CurrentSelectedObject"];
            }
            set { ViewState["CurrentSelectedObject"] = value; }
        }

        /// <summary>
        /// Index ID of the selected object; while it is null, SelectData returns no data.
        /// </summary>
        private string CurrentSelectedIndexId
        {
            get
            {
                if (ViewState["CurrentSelectedIndexId"] == null)
                {
                    return null;
                }

                return (string) ViewState["CurrentSelectedIndexId"];
            }
            set
            {
                ViewState["CurrentSelectedIndexId"] = value;
            }
        }


        private string CurrentSiteObjectName
        {
            get
            {
                if (ViewState["CurrentSiteObjectName"] == null)
                {
                    return null;
                }

                return (string)ViewState["CurrentSiteObjectName"];
            }
            set { ViewState["CurrentSiteObjectName"] = value; }
        }

        /// <summary>
        /// Falls back to All when nothing was selected. All matches no case in SetReferenceComment,
        /// so the label is then left unchanged.
        /// </summary>
        private SiteObjectType CurrentSiteObjectType
        {
            get
            {
                if (ViewState["CurrentSiteObjectType"] == null)
                {
                    return SiteObjectType.All;
                }

                return (SiteObjectType)ViewState["CurrentSiteObjectType"];
            }
            set { ViewState["CurrentSiteObjectType"] = value; }
        }

        #endregion Properties (Private)

        #region Properties

        public SharePointObjectsDatabase Database
        {
            get { return _database; }
            set { _database = value; }
        }

        #endregion Properties

        #region Methods (Protected)

        /// <summary>
        /// Must be overriden to setup the grid
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Columns are defined before the data source is attached. SetupReferences also hides
            // the grid until OnPreRender binds it.
            SetupReferences();

            _filterableDatasource = new ObjectDataSource();
            _filterableDatasource.ID = string.Format("SODataSource_{0}", ID);
            Controls.Add(_filterableDatasource);

            // Setting up the pager
            SPGridViewPager pager = new SPGridViewPager();
            pager.ID = string.Format("SOPager_{0}", ID);
            pager.GridViewId = gridReferences.Grid.ID;
            Controls.Add(pager);  
            
            _filterableDatasource.SelectMethod = "SelectData";

            // The data source finds SelectData by name on this control's type. The ObjectCreating
            // handler then hands it this instance, so SelectData sees this request's inputs and
            // view state rather than a fresh object's.
            _filterableDatasource.TypeName = GetType().AssemblyQualifiedName;
            _filterableDatasource.ObjectCreating += _filterableDatasource_ObjectCreating;

            gridReferences.Grid.DataSourceID = _filterableDatasource.ID;
            gridReferences.EnableViewState = true;

            // Filters take the form field = 'value'; e.g. picking "Team Site" in the Site column
            // gives SiteTitle = 'Team Site'.
            gridReferences.Grid.FilteredDataSourcePropertyFormat = "{1} = '{0}'";    

            // These two handlers work as a pair: Filtering saves each applied filter to view
            // state, and Sorting restores it when the data source has none.
            gridReferences.Grid.Sorting += _grid_Sorting;
            _filterableDatasource.Filtering += _filterableDatasource_Filtering;

            // Show the pager
            pager.Visible = true;
        }

        protected sealed override void LoadViewState(Object savedState)
        {
            base.LoadViewState(savedState);

            // Search for the Event Argument to see if it requests clearing the filter
            if (Context.Request.Form["__EVENTARGUMENT"] != null && Context.Request.Form["__EVENTARGUMENT"].EndsWith("__ClearFilter__"))
            {
                ViewState.Remove("FilterExpression");
            }
        }

        /// <summary>
        /// Add logic to keep filter in place while sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _grid_Sorting(object sender, GridViewSortEventArgs e)
        {
            if (ViewState["FilterExpression"] != null)
            {
                string strFilterExpression = (string)ViewState["FilterExpression"];
                // Only an empty data source filter is replaced, so a filter already set in this
                // request wins over the saved one.
                if (string.IsNullOrEmpty(_filterableDatasource.FilterExpression))
                {
                    // Apply the filter
                    _filterableDatasource.FilterExpression = strFilterExpression;
                }
            }   
        }

        void _filterableDatasource_Filtering(object sender, ObjectDataSourceFilteringEventArgs e)
        {
            // Saves the expression the view is about to apply; an empty expression replaces the
            // previously saved one.
            ViewState["FilterExpression"] = ((ObjectDataSourceView)sender).FilterExpression;
        }

        void _filterableDatasource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Gives the data source this control instead of letting it construct a new instance of
            // the type.
            e.ObjectInstance = this;
        }

        private void SetupSearch()
        {
            if (!Page.IsPostBack)
            {
                // setup defaults
                selectReferenceType.AutoPostBack = true;
                
                // selectScope
                selectScope.AutoPostBack = true;
                // The empty-valued placeholder makes SelectData fall back to the farm scope; Web
                // is preselected as the default.
                selectScope.Items.Add(new ListItem("-- Select a search scope --", string.Empty));
                ListItem cmbItem = new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Web), ObjectReferenceScope.Web.ToString());
                cmbItem.Selected = true;
                selectScope.Items.Add(cmbItem);
                selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.SiteCollection), ObjectReferenceScope.SiteCollection.ToString()));
                selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.WebApplication), ObjectReferenceScope.WebApplication.ToString()));
                selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Farm), ObjectReferenceScope.Farm.ToString()));            

                searchReferences.AutoPostBack = true;
                // Caps the search text at the shared name search length.
                searchReferences.MaxLength = Globals.NAMESEARCHLENGTH;
            }
        }

        /// <summary>
        /// Rebuilds the reference type choices for the object's type, starting with an empty
        /// placeholder that SelectData reads as Unknown. Object types not in the switch get only
        /// the placeholder.
        /// </summary>
        private void SetupReferenceTypes(SiteObject selectedObject)
        {
            // search reference type
            selectReferenceType.Items.Clear();
            selectReferenceType.Items.Add(new ListItem("-- Select a reference type --", string.Empty));
            switch (selectedObject.SiteObjectType)
            {
                case SiteObjectType.ContentType:
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.ContentTypeList), ObjectReferenceType.ContentTypeList.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.ContentTypeListItem), ObjectReferenceType.ContentTypeListItem.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.ContentTypeParent), ObjectReferenceType.ContentTypeParent.ToString()));
                    break;
                case SiteObjectType.FeatureDefinition:
                    // Fixed
                    selectScope.SelectedValue = ObjectReferenceScope.Farm.ToString();

                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.FeatureDefinitionFarm), ObjectReferenceType.FeatureDefinitionFarm.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.FeatureDefinitionWebApplication), ObjectReferenceType.FeatureDefinitionWebApplication.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.FeatureDefinitionSite), ObjectReferenceType.FeatureDefinitionSite.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.FeatureDefinitionWeb), ObjectReferenceType.FeatureDefinitionWeb.ToString()));
                    break;
                case SiteObjectType.SharePointGroup:
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SharePointGroupWeb), ObjectReferenceType.SharePointGroupWeb.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SharePointGroupList), ObjectReferenceType.SharePointGroupList.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SharePointGroupFolder), ObjectReferenceType.SharePointGroupFolder.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SharePointGroupItem), ObjectReferenceType.SharePointGroupItem.ToString()));
                    break;
                case SiteObjectType.SiteColumn:
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SiteColumnContentType), ObjectReferenceType.SiteColumnContentType.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SiteColumnList), ObjectReferenceType.SiteColumnList.ToString()));
                    selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.SiteColumnListItem), ObjectReferenceType.SiteColumnListItem.ToString()));
                    break;
            }
        }

        private void SetupReferences()
        {
            gridReferences.Grid.Columns.Clear();
            // Collects each column's filterable data field, in column order and comma-separated,
            // for the filter settings at the end.
            string strDataFields = string.Empty;
            gridReferences.Grid.AllowPaging = true;
            gridReferences.Grid.PageSize = ObjectReferencePageSize;
            gridReferences.Grid.Columns.Clear();

            HyperLinkField colName = new HyperLinkField();
            colName.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            colName.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            colName.DataNavigateUrlFields = new string[] {"Url"};
            colName.DataNavigateUrlFormatString = "{0}";
            colName.SortExpression = "Name";
            colName.DataTextField = "Name";
            colName.HeaderText = "Name";
            colName.Target = "_blank";
            // The Name column adds only a comma, so its filter slot stays empty.
            strDataFields += ",";
            gridReferences.Grid.Columns.Add(colName);

           BoundField colObjectType = new BoundField();
            colObjectType.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            colObjectType.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            colObjectType.SortExpression = "ReferenceTypeDescription";
            colObjectType.DataField = "ReferenceTypeDescription";
            colObjectType.HeaderText = "Object type";
            colObjectType.HtmlEncode = false;
            strDataFields += "ReferenceTypeDescription" + ",";
            gridReferences.Grid.Columns.Add(colObjectType);

            HyperLinkField colSite = new HyperLinkField();
            colSite.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            colSite.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            colSite.DataNavigateUrlFields = new string[] { "SiteUrl" };
            colSite.DataNavigateUrlFormatString = "{0}";
            colSite.SortExpression = "SiteTitle";
            colSite.DataTextField = "SiteTitle";
            colSite.Target = "_blank";
            colSite.HeaderText = "Site";
            strDataFields += "SiteTitle" + ",";
            gridReferences.Grid.Columns.Add(colSite);

            HyperLinkField colList = new HyperLinkField();
            colList.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            colList.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            colList.DataNavigateUrlFields = new string[] { "ListUrl" };
            colList.DataNavigateUrlFormatString = "{0}";
            colList.SortExpression = "ListTitle";
            colList.DataTextField = "ListTitle";
            colList.Target = "_blank";
            colList.HeaderText = "List";
            strDataFields += "ListTitle";
            gridReferences.Grid.Columns.Add(colList);

            gridReferences.Visible = false;
            
            gridReferences.Grid.AllowFiltering = true;
            // Trace: after the four columns the string is
            // ",ReferenceTypeDescription,SiteTitle,ListTitle". TrimEnd removes only trailing
            // commas, so the empty leading slot stays and lines up with the Name column.
            gridReferences.Grid.FilterDataFields = strDataFields.TrimEnd(',');
            // The grid writes the chosen filter into the data source's FilterExpression property,
            // which the Filtering handler then saves.
            gridReferences.Grid.FilteredDataSourcePropertyName = "FilterExpression";
        }

        #endregion Methods (Protected)

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Binding in PreRender runs after load and postback events, so SelectData sees this
            // request's selection and input changes. The grid hidden by SetupReferences is shown
            // only after the binding.
            gridReferences.DataBind();
            gridReferences.Visible = true;
        }

        internal void GetReferenceInfo(SiteObject selected, LicensingMode licensingMode)
        {
            if (Database != null && selected != null && selected.IndexId != null)
            {
                // setup reference type combo when the selection changes
                if (CurrentSelectedObjectId == null || string.Compare(selected.Id, CurrentSelectedObjectId) != 0)
                {
                    SetupReferenceTypes(selected);
                }

                // All four values go to view state, so SelectData and SetReferenceComment can use
                // them on later postbacks without another call.
                CurrentSelectedObjectId = selected.Id;
                CurrentSelectedIndexId = selected.IndexId;
                CurrentSiteObjectType = selected.SiteObjectType;
                CurrentSiteObjectName = selected.Name;
            }
        }

        public DataTable SelectData()
        {
            if (CurrentSelectedIndexId == null)
            {
                return null;
            }

            DataTable referenceTbl;


            // An empty reference type becomes Unknown and an empty scope becomes Farm. Any other
            // value is parsed back from the enum name stored as the list item value.
            ObjectReferenceType selectedReferenceType = ObjectReferenceType.Unknown;
            if (selectReferenceType.SelectedValue != string.Empty)
            {
                selectedReferenceType = (ObjectReferenceType)Enum.Parse(typeof(ObjectReferenceType), selectReferenceType.SelectedValue);
            }

            ObjectReferenceScope selectedScope = ObjectReferenceScope.Farm;
            if (selectScope.SelectedValue != string.Empty)
            {
                selectedScope = (ObjectReferenceScope)Enum.Parse(typeof(ObjectReferenceScope), selectScope.SelectedValue);
            }

            VersionInfo versionInfo = new VersionInfo(Database);
            // The licensing mode comes from the database's version info, and the store is tied to
            // the current site collection and web from SPContext.
            ObjectReferenceStore referenceStore = new ObjectReferenceStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID, versionInfo.License.LicensingMode, Database);
            ObjectReferenceSelection referenceSelection = new ObjectReferenceSelection(selectedScope, selectedReferenceType, CurrentSelectedIndexId, searchReferences.Text);
            // Passes the selection and the cap of MaxObjectReferenceCount rows. If the store
            // returns null, SelectData returns null and leaves the comment label unchanged.
            referenceTbl = referenceStore.GetObjectReferencesAsTable(referenceSelection, true, MaxObjectReferenceCount);

            if (referenceTbl != null)
            {
                SetReferenceComment(referenceTbl);
                return referenceTbl;
            }

            return null;
        }

        private void SetReferenceComment(DataTable referenceObjects)
        {
            // The name is HTML-encoded because it is inserted into the label text, which the label
            // renders as is.
            string objectName = System.Web.HttpUtility.HtmlEncode(CurrentSiteObjectName);
            // Null or empty results give a not-found message; otherwise the message shows the row
            // count. For example, 12 rows for content type "Invoice" reads "12 SharePoint Objects
            // using content type 'Invoice' in the selected scope."
            if (referenceObjects == null || referenceObjects.Rows.Count == 0)
            {
                switch (CurrentSiteObjectType)
                {
                    case SiteObjectType.ContentType:
                        labelSelectComment.Text = string.Format("No SharePoint Objects are using content type '{0}' in the selected scope, or it is not indexed.", objectName);
                        break;
                    case SiteObjectType.FeatureDefinition:
                        labelSelectComment.Text = string.Format("No SharePoint Objects are using feature definition '{0}' in the selected scope, or it is not indexed.", objectName);
                        break;
                    case SiteObjectType.SharePointGroup:
                        labelSelectComment.Text = string.Format("No SharePoint Objects are using SharePoint group '{0}' in the selected scope, or it is not indexed.", objectName);
                        break;
                    case SiteObjectType.SiteColumn:
                        labelSelectComment.Text = string.Format("No SharePoint Objects are using site column '{0}' in the selected scope, or it is not indexed.", objectName);
                        break;
                }
            }
            else
            {
                switch (CurrentSiteObjectType)
                {
                    case SiteObjectType.ContentType:
                        labelSelectComment.Text = string.Format("{1} SharePoint Objects using content type '{0}' in the selected scope.", objectName, referenceObjects.Rows.Count);
                        break;
                    case SiteObjectType.FeatureDefinition:
                        labelSelectComment.Text = string.Format("{1} SharePoint Objects using feature definition '{0}' in the selected scope.", objectName, referenceObjects.Rows.Count);
                        break;
                    case SiteObjectType.SharePointGroup:
                        labelSelectComment.Text = string.Format("{1} SharePoint Objects using SharePoint group '{0}' in the selected scope.", objectName, referenceObjects.Rows.Count);
                        break;
                    case SiteObjectType.SiteColumn:
                        labelSelectComment.Text = string.Format("{1} SharePoint Objects are using site column '{0}' in the selected scope.", objectName, referenceObjects.Rows.Count);
                        break;
                }

                // Exactly 4000 rows means the cap was reached, so more references may exist than
                // are listed.
                if (referenceObjects.Rows.Count == MaxObjectReferenceCount)
                {
                    labelSelectComment.Text += " The list contains the maximum number of items.";
                }
            }
        }
    }
}

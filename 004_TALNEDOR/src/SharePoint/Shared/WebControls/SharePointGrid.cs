/*
 * Builds an SPGridView from a GridDatasource and its DatasourceConfiguration, deriving columns,
 * paging, grouping and sort order from the configuration. Values from connected filter providers
 * are turned into filters on that configuration. OnInit applies paging and grouping,
 * CreateChildControls builds the columns, and OnPreRender adds provider filters; in custom paging
 * mode it also fetches the data into a sorted DataView and binds it. Sorting events only record
 * column and direction in view state, and SetGroupAndSort later reads them. An exception caught in
 * OnPreRender is kept and rendered as an encoded message in place of the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using TALNEDOR.WebParts;

namespace TALNEDOR.SharePoint.Shared.WebControls
{
    public class SharePointGrid : SPGridView
    {
        /// <summary>
        /// Built only on the custom paging path of OnPreRender; its Sort is the expression from
        /// SetGroupAndSort.
        /// </summary>
        private DataView _view;
        /// <summary>
        /// Set by OnPreRender when loading fails; Render then writes the message instead of the
        /// grid.
        /// </summary>
        private Exception _exception;
        private GridDatasource _datasource;
        private DatasourceConfiguration _configuration;
        private List<IFilterValues> _filterProviders;

        /// <summary>
        /// Starts false on each new instance and is set only by the Sorting handler, so
        /// SetGroupAndSort takes the clicked column from view state instead of the configured
        /// SortBy.
        /// </summary>
        private bool _customSort = false;
        /// <summary>
        /// DataView sort string built by SetGroupAndSort, e.g. "Region ASC, Title desc"; empty when
        /// neither grouping nor sorting applies.
        /// </summary>
        private string _sortExpression;

        public SharePointGrid(GridDatasource datasource, DatasourceConfiguration configuration)
            : base()
        {
            _filterProviders = new List<IFilterValues>();
            _datasource = datasource;
            _configuration = configuration;
        }

        public GridDatasource GridDatasource
        {
            get
            {
                return _datasource;
            }
            set
            {
                // Replacing the data source rebuilds paging, grouping and columns against the
                // current configuration.
                _datasource = value;
                ResetConfiguration();
            }
        }

        public DatasourceConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
                // The data source is pointed at the same configuration object the grid uses; with
                // no data source only the grid's settings are rebuilt.
                if (_datasource != null)
                {
                    _datasource.Configuration = _configuration;
                }
                ResetConfiguration();
            }
        }

        /// <summary>
        /// Each step overwrites the settings from earlier calls, and SetColumns clears existing
        /// columns first, so this can be called whenever the source or configuration changes.
        /// </summary>
        private void ResetConfiguration()
        {
            SetPaging();
            SetGroupAndSort();
            SetColumns();
        }
        protected override void CreateChildControls()
        {
            // Columns are built here as well as in ResetConfiguration; RowDataBound is hooked so
            // header cells can get the filter image.
            SetColumns();

            this.RowDataBound += new GridViewRowEventHandler(SharePointGrid_RowDataBound);
        }

        /// <summary>
        /// Works on the header row only. When FilterFieldName is set, it finds the first column
        /// whose SortExpression equals it and adds a placeholder with the header text and an image.
        /// SetColumns sets SortExpression to the field name on every column type except the
        /// Hyperlink template column, so that column is never matched.
        /// </summary>
        void SharePointGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (sender == null) return;
            if (e.Row.RowType == DataControlRowType.Header)
            {
                //intilise a reference to the current Spgridview
                SPGridView grid = sender as SPGridView;
                //check to see if the FilterFieldName property has been set
                if (string.IsNullOrEmpty(grid.FilterFieldName))
                {
                    return;
                }
                //Loop throught all the columns on the gridview
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    DataControlField col = grid.Columns[i];
                    //check to see if the filtered field is visible
                    if (col.SortExpression == grid.FilterFieldName)
                    {
                        //creat the image
                        Image imgFilter = new Image();
                        imgFilter.ImageUrl = "/_layouts/images/filter.gif";
                        imgFilter.Style[HtmlTextWriterStyle.MarginLeft] = "2px";
                        //creat a place holder to hold the exsisting header text and the new image
                        Literal lt = new Literal();
                        lt.Text = col.HeaderText;
                        PlaceHolder ph = new PlaceHolder();
                        ph.Controls.Add(lt);
                        ph.Controls.Add(imgFilter);
                        //add the place holder to the header cell
                        e.Row.Cells[i].Controls[0].Controls.Add(ph);
                        break;
                    }
                }
            }
        }

        protected override void OnInit(EventArgs args)
        {
            this.EnableViewState = true;
            this.AutoGenerateColumns = false;
            this.Width = Unit.Percentage(100);
            //allow sorting
             this.AllowSorting = true;
            //Attach the Sorting Event
             this.Sorting += new GridViewSortEventHandler(SharePointGrid_Sorting);

            if (this.GridDatasource != null && Configuration.Fields.Count > 0)
            {
                if (Configuration != null)
                {
                    SetPaging();

                    SetGroupAndSort();
                }
            }
            
            base.OnInit(args);
        }

        /// <summary>
        /// A PageSize of 0 or less turns paging off. Otherwise the position, button count, button
        /// texts from TALNEDOR_WebParts and mode are copied. Text modes clear all four image URLs,
        /// and image modes set the URLs their buttons use.
        /// </summary>
        private void SetPaging()
        {
            if (Configuration.PageSize > 0)
            {
                this.PagerSettings.Position = Configuration.PagerPosition;
                // A count of 0 or less keeps the pager's existing button count.
                if (Configuration.PageButtonCount > 0)
                    this.PagerSettings.PageButtonCount = Configuration.PageButtonCount;
                this.PagerSettings.NextPageText = TALNEDOR_WebParts.NextButtonText;
                this.PagerSettings.PreviousPageText = TALNEDOR_WebParts.PreviousButtonText;
                this.PagerSettings.FirstPageText = TALNEDOR_WebParts.FirstButtonText;
                this.PagerSettings.LastPageText = TALNEDOR_WebParts.LastButtonText;
                // A PagerMode not listed here leaves Mode and the image URLs as they were.
                switch (Configuration.PagerMode)
                {
                    case DatasourceConfiguration.GridPagerMode.NextPreviousButtons:
                        this.PagerSettings.Mode = PagerButtons.NextPrevious;
                        this.PagerSettings.NextPageImageUrl = string.Empty;
                        this.PagerSettings.LastPageImageUrl = string.Empty;
                        this.PagerSettings.PreviousPageImageUrl = string.Empty;
                        this.PagerSettings.FirstPageImageUrl = string.Empty;
                        break;
                    case DatasourceConfiguration.GridPagerMode.NextPreviousFirstLastButtons:
                        this.PagerSettings.Mode = PagerButtons.NextPreviousFirstLast;
                        this.PagerSettings.NextPageImageUrl = string.Empty;
                        this.PagerSettings.LastPageImageUrl = string.Empty;
                        this.PagerSettings.PreviousPageImageUrl = string.Empty;
                        this.PagerSettings.FirstPageImageUrl = string.Empty;
                        break;
                    case DatasourceConfiguration.GridPagerMode.NextPreviousFirstLastImages:
                        this.PagerSettings.Mode = PagerButtons.NextPreviousFirstLast;
                        this.PagerSettings.NextPageImageUrl = "/_layouts/images/ewr020.gif";
                        this.PagerSettings.LastPageImageUrl = "/_layouts/images/ewr021.gif";
                        this.PagerSettings.PreviousPageImageUrl = "/_layouts/images/ewr019.gif";
                        this.PagerSettings.FirstPageImageUrl = "/_layouts/images/ewr018.gif";
                        break;
                    case DatasourceConfiguration.GridPagerMode.NextPreviousImages:
                        this.PagerSettings.Mode = PagerButtons.NextPrevious;
                        this.PagerSettings.NextPageImageUrl = "/_layouts/images/ewr020.gif";
                        this.PagerSettings.LastPageImageUrl = string.Empty;
                        this.PagerSettings.PreviousPageImageUrl = "/_layouts/images/ewr019.gif";
                        this.PagerSettings.FirstPageImageUrl = string.Empty;
                        break;
                    case DatasourceConfiguration.GridPagerMode.NumericButtons:
                        this.PagerSettings.Mode = PagerButtons.Numeric;
                        this.PagerSettings.NextPageImageUrl = string.Empty;
                        this.PagerSettings.LastPageImageUrl = string.Empty;
                        this.PagerSettings.PreviousPageImageUrl = string.Empty;
                        this.PagerSettings.FirstPageImageUrl = string.Empty;
                        break;
                    case DatasourceConfiguration.GridPagerMode.NumericFirstLastButtons:
                        this.PagerSettings.Mode = PagerButtons.NumericFirstLast;
                        this.PagerSettings.NextPageImageUrl = string.Empty;
                        this.PagerSettings.LastPageImageUrl = string.Empty;
                        this.PagerSettings.PreviousPageImageUrl = string.Empty;
                        this.PagerSettings.FirstPageImageUrl = string.Empty;
                        break;
                }
                
                this.PageSize = Configuration.PageSize;
                this.AllowPaging = true;

                // In custom paging mode the grid handles page changes itself: the handler stores
                // the new index and rebinds.
                if (Configuration.CustomPaging)
                {
                    this.PageIndexChanging += new GridViewPageEventHandler(SharePointGrid_PageIndexChanging);
                }
            }
            else
            {
                this.AllowPaging = false;
            }
        }

        /// <summary>
        /// Rebuilds Columns from Configuration.Fields in order, skipping references whose Id the
        /// data source lacks. A reference with a usable link field becomes a link column; otherwise
        /// the column type follows the field type. Alongside, it builds a comma list for
        /// FilterDataFields with one slot per added column: the field name when the field has a
        /// filter type, empty otherwise. Slot positions therefore match column positions.
        /// </summary>
        private void SetColumns()
        {
            string filterDataFields = string.Empty;
            // Without a data source the existing columns are left untouched.
            if (this.GridDatasource == null) return;
            this.Columns.Clear();
            
            foreach (FieldReference fieldReference in Configuration.Fields)
            {
                if (this.GridDatasource.Fields.Contains(fieldReference.Id))
                {
                    Field field = this.GridDatasource.Fields[fieldReference.Id];
                    // A link column needs LinkFieldId to be a valid field id that also exists in
                    // the data source; the link field supplies the URL and this field the text.
                    if (Field.IsFieldId(fieldReference.LinkFieldId) && this.GridDatasource.Fields.Contains(fieldReference.LinkFieldId))
                    {
                        Field linkField = this.GridDatasource.Fields[fieldReference.LinkFieldId];
                        // When the link field is the configured ItemMenu field, an SPMenuField
                        // gives the cell the item menu, using a template id derived from ClientID
                        // and passing web, site, list and item ids as tokens. Any other link field
                        // becomes a plain HyperLinkField.
                        if (linkField.Id == Configuration.ItemMenu)
                        {
                            SPMenuField mField = new SPMenuField();
                            if (!string.IsNullOrEmpty(fieldReference.DisplayName)) mField.HeaderText = fieldReference.DisplayName;
                            else mField.HeaderText = field.DisplayName;
                            mField.TextFields = field.Name;
                            mField.MenuTemplateId = this.ClientID + "_ItemMenu";
                            mField.NavigateUrlFields = linkField.Name;
                            mField.NavigateUrlFormat = "{0}";
                            mField.TokenNameAndValueFields = "webid=WebId,siteid=SiteId,listid=ListId,id=ID";
                            mField.SortExpression = field.Name;
                            this.Columns.Add(mField);
                        }
                        else
                        {
                            HyperLinkField lField = new HyperLinkField();
                            lField.DataNavigateUrlFormatString = "{0}";
                            lField.DataTextField = field.Name;
                            lField.DataNavigateUrlFields = new string[] { linkField.Name };
                            if (!string.IsNullOrEmpty(fieldReference.DisplayName)) lField.HeaderText = fieldReference.DisplayName;
                            else lField.HeaderText = field.DisplayName;
                            lField.SortExpression = field.Name;
                            // Opens in a new window when either the global setting or this
                            // reference asks for it.
                            if (Configuration.OpenAllLinksInNewWindows || fieldReference.OpenInNewWindow) lField.Target = "_blank";
                            lField.NavigateUrl = "";
                            this.Columns.Add(lField);
                        }
                    }
                    else
                    {
                        switch (field.FieldType)
                        {
                            case FieldType.Boolean:
                                AddBooleanColumn(field, fieldReference);
                                break;
                            case FieldType.Calculated:
                                // Calculated fields are shown by their output type: Boolean and
                                // Currency get the matching template column, everything else a
                                // bound column. The currency locale is read through
                                // WSSFieldCalculated.
                                switch (((FieldCalculated)field).OutputFieldType)
                                {
                                    case FieldType.Boolean:
                                        AddBooleanColumn(field, fieldReference);
                                        break;
                                    case FieldType.Currency:
                                        AddCurrencyColumn(field, ((WSSFieldCalculated)field).CurrencyLocaleId, fieldReference);
                                        break;
                                    default:
                                        AddDefaultColumn(field, fieldReference);
                                        break;
                                }
                                break;
                            case FieldType.Currency:
                                WSSFieldCurrency currencyField = field as WSSFieldCurrency;
                                // A currency field of another subtype passes locale 0, which
                                // AddCurrencyColumn treats as no locale.
                                if (currencyField != null) AddCurrencyColumn(field, currencyField.CurrencyLocaleId, fieldReference);
                                else AddCurrencyColumn(field, 0, fieldReference);
                                break;
                            case FieldType.Hyperlink:
                                TemplateField templCol = new TemplateField();
                                templCol.HeaderStyle.HorizontalAlign = GetHorizontalAlign(field);
                                templCol.ItemStyle.HorizontalAlign = GetHorizontalAlign(field);
                                // RenderAsImage comes only from WSSFieldHyperlink; other hyperlink
                                // fields pass false. No SortExpression is set on this column.
                                WSSFieldHyperlink hField = field as WSSFieldHyperlink;
                                if (hField == null) templCol.ItemTemplate = new HyperlinkColumn(field.Name, false);
                                else templCol.ItemTemplate = new HyperlinkColumn(field.Name, hField.RenderAsImage);
                                if (!string.IsNullOrEmpty(fieldReference.DisplayName)) templCol.HeaderText = fieldReference.DisplayName;
                                else templCol.HeaderText = field.DisplayName;
                                this.Columns.Add(templCol);
                                break;
                            case FieldType.Picture:
                            default:
                                AddDefaultColumn(field, fieldReference);
                                break;
                        }
                    }
                    // Example: Title (filterable), Amount (FilterType.Unknown), Status
                    // (filterable) build "Title,,Status,", and the TrimEnd below makes it
                    // "Title,,Status".
                    if (field.FilterType != FilterType.Unknown)
                    {
                        filterDataFields = filterDataFields + field.Name + ",";
                    }
                    else
                    {
                        filterDataFields = filterDataFields + ",";
                    }
                }
            }
            // Grid-side filtering is switched on only without custom paging. FilterExpression
            // names the data source property that receives the filter.
            if (!Configuration.CustomPaging)
            {
                
                this.AllowFiltering = true;
                this.FilterDataFields = filterDataFields.TrimEnd(',');
                this.FilteredDataSourcePropertyName = "FilterExpression";
            }
        }

        /// <summary>
        /// Uses the field's DataFormatString when the field implements IDataFormatting, else an
        /// empty format. A locale id above 0 goes to the CurrencyColumn constructor that takes a
        /// locale; otherwise the one without it is used.
        /// </summary>
        private void AddCurrencyColumn(Field field, int currencyLocaleId, FieldReference fieldRef)
        {
            TemplateField currencyColumn = new TemplateField();
            currencyColumn.HeaderStyle.HorizontalAlign = GetHorizontalAlign(field);
            currencyColumn.ItemStyle.HorizontalAlign = GetHorizontalAlign(field);
            string formattingstring = string.Empty;
            IDataFormatting dataFormatting = field as IDataFormatting;
            if (dataFormatting != null)
            {
                formattingstring = dataFormatting.DataFormatString;
            }
            if (currencyLocaleId > 0) currencyColumn.ItemTemplate = new CurrencyColumn(field.Name, currencyLocaleId, formattingstring);
            else currencyColumn.ItemTemplate = new CurrencyColumn(field.Name, formattingstring);
            if (!string.IsNullOrEmpty(fieldRef.DisplayName)) currencyColumn.HeaderText = fieldRef.DisplayName;
            else currencyColumn.HeaderText = field.DisplayName;
            currencyColumn.SortExpression = field.Name;
            this.Columns.Add(currencyColumn);
        }

        /// <summary>
        /// A plain bound column with HTML encoding on, so cell text is encoded on output; the
        /// field's format string is applied when it provides one.
        /// </summary>
        private void AddDefaultColumn(Field field, FieldReference fieldRef)
        {
            BoundField defaultColumn = new BoundField();
            defaultColumn.HeaderStyle.HorizontalAlign = GetHorizontalAlign(field);
            defaultColumn.ItemStyle.HorizontalAlign = GetHorizontalAlign(field);
            defaultColumn.DataField = field.Name;
            if (!string.IsNullOrEmpty(fieldRef.DisplayName)) defaultColumn.HeaderText = fieldRef.DisplayName;
            else defaultColumn.HeaderText = field.DisplayName;
            defaultColumn.SortExpression = field.Name;
            IDataFormatting dataformatfield = field as IDataFormatting;
            if(dataformatfield!=null)
            {
                defaultColumn.DataFormatString = dataformatfield.DataFormatString;
            }
            defaultColumn.HtmlEncode = true;
            this.Columns.Add(defaultColumn);
        }

        /// <summary>
        /// Values are rendered through the BooleanColumn item template.
        /// </summary>
        private void AddBooleanColumn(Field field, FieldReference fieldRef)
        {
            TemplateField booleanColumn = new TemplateField();
            booleanColumn.HeaderStyle.HorizontalAlign = GetHorizontalAlign(field);
            booleanColumn.ItemStyle.HorizontalAlign = GetHorizontalAlign(field);
            booleanColumn.ItemTemplate = new BooleanColumn(field.Name);
            if (!string.IsNullOrEmpty(fieldRef.DisplayName)) booleanColumn.HeaderText = fieldRef.DisplayName;
            else booleanColumn.HeaderText = field.DisplayName;
            booleanColumn.SortExpression = field.Name;
            this.Columns.Add(booleanColumn);
        }

        /// <summary>
        /// Numbers and currency are right-aligned; other types follow the reading direction of the
        /// current web's regional settings, e.g. Right for a right-to-left language. This needs a
        /// current SPContext.
        /// </summary>
        private HorizontalAlign GetHorizontalAlign(Field field)
        {
            switch (field.FieldType)
            {
                case FieldType.Number:
                case FieldType.Currency:
                    return HorizontalAlign.Right;
                default:
                    if (SPContext.Current.RegionalSettings.IsRightToLeft)
                    {
                        return HorizontalAlign.Right;
                    }
                    else
                    {
                        return HorizontalAlign.Left;
                    }
            }
        }

        /// <summary>
        /// Attached only in custom paging mode; stores the requested page index and rebinds.
        /// </summary>
        void SharePointGrid_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            this.PageIndex = e.NewPageIndex;
            this.DataBind();
        }

        /// <summary>
        /// Toggles direction when the same column is clicked again. A first click on Title stores
        /// Title/asc, a second stores Title/desc, and a click on another column starts at asc. The
        /// page goes back to 0, and _customSort makes the next SetGroupAndSort use these values. No
        /// data is sorted here.
        /// </summary>
        void SharePointGrid_Sorting(object sender, GridViewSortEventArgs e)
        {
            string prevSortExpression = "";
            if (this.ViewState["SortExpression"] != null)
                prevSortExpression = this.ViewState["SortExpression"].ToString();
            string prevSortDirection = "asc";
            if (this.ViewState["SortDirection"] != null)
                prevSortDirection = this.ViewState["SortDirection"].ToString();
            string sortDirection = "asc";

            //If we are sorting by same column, sort in reverse order
            if (e.SortExpression == prevSortExpression)
                sortDirection = prevSortDirection == "asc" ? "desc" : "asc";
            

            this.ViewState["SortExpression"] = e.SortExpression;
            this.ViewState["SortDirection"] = sortDirection;
            this.PageIndex = 0;

            _customSort = true;
        }

        /// <summary>
        /// True only when a data source exists and some provider has a parameter name and at least
        /// one value. JustSearchOnQuery uses it to skip loading data until a filter value is
        /// supplied.
        /// </summary>
        public bool HasQuery
        { 
            get {

                if (this.GridDatasource == null) return false;
                if (FilterProviders.Count > 0)
                {
                    foreach (IFilterValues provider in FilterProviders)
                    {
                        if (!string.IsNullOrEmpty(provider.ParameterName) && provider.ParameterValues != null && provider.ParameterValues.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            } 
        }

        /// <summary>
        /// Without custom paging, only provider filters are added. With custom paging, the sort is
        /// rebuilt if a header was clicked and filters are added. Unless JustSearchOnQuery is set
        /// with no provider values, the data is then fetched, sorted in a DataView and bound. Any
        /// exception is stored for Render instead of propagating.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (this.GridDatasource != null)
            {
                try
                {
                    if (!this.Configuration.CustomPaging)
                    {
                        SetFilters();
                    }
                    else
                    {
                        // Without a header click this request, the expression from an earlier
                        // SetGroupAndSort call stays.
                        if (_customSort) 
                            SetGroupAndSort();
                        SetFilters();
                        if (!this.Configuration.JustSearchOnQuery || HasQuery)
                        {
                            _view = new DataView(this.GridDatasource.GetData());
                            _view.Sort = _sortExpression;
                            this.DataSource = _view;
                            //remove pager template since it is manully funneled down to be able to pass parameters
                            if (this.AllowPaging)
                                this.PagerTemplate = null;
                            this.DataBind();
                        }

                    }
                }
                catch (Exception ex)
                {
                    _exception = ex;
                }
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// For each provider that has values, every data source field whose display name equals the
        /// provider's parameter name gets one filter holding all the provider's values; the filter
        /// uses NotEqual when FilterInverse is set. Example: a Region provider with North and South
        /// yields one Filter on the Region field with two FilterValues. The filter is added only if
        /// Configuration.Filters doesn't already contain that field id, so an earlier filter on the
        /// field stays.
        /// </summary>
        public void SetFilters()
        {
            if (FilterProviders.Count > 0)
            {
                foreach (IFilterValues provider in FilterProviders)
                {
                    if (provider != null && provider.ParameterValues != null && this.GridDatasource.Fields.GetFieldsWithDisplayName(provider.ParameterName) != null)
                    {
                        foreach (Field field in this.GridDatasource.Fields.GetFieldsWithDisplayName(provider.ParameterName))
                        {
                            Filter filter = new Filter(field);
                            if (this.Configuration.FilterInverse)
                            {
                                filter.FilterOperator = FilterOperator.NotEqual;
                            }
                            foreach (string value in provider.ParameterValues)
                            {
                                filter.FilterValues.Add(new FilterValue(value));
                            }
                            if (!this.Configuration.Filters.Contains(field.Id))
                            {
                                this.Configuration.Filters.Add(filter);
                            }
                        }
                    }
                }            
            }
        }

        /// <summary>
        /// Grouping is on when GroupBy is a valid id in the data source, and the group field then
        /// leads the sort ascending. The rest comes from the clicked column when _customSort is
        /// set, else from SortBy and SortOrder. Example: GroupBy Region, SortBy Title and SortOrder
        /// DESC give "Region ASC, Title DESC"; without SortBy it is "Region ASC".
        /// </summary>
        private void SetGroupAndSort()
        {
            if (this.GridDatasource == null) return;

            if (Field.IsFieldId(Configuration.GroupBy) && this.GridDatasource.Fields.Contains(Configuration.GroupBy))
            {
                this.AllowGrouping = true;
                this.AllowGroupCollapse = true;
                this.GroupField = this.GridDatasource.Fields[Configuration.GroupBy].Name;
                this.GroupFieldDisplayName = this.GridDatasource.Fields[Configuration.GroupBy].DisplayName;
                this.DisplayGroupFieldName = !(Configuration.HideGroupFieldName);
            }
            else
            {
                this.AllowGrouping = false;
                this.AllowGroupCollapse = false;
                this.GroupField = string.Empty;
                this.GroupFieldDisplayName = string.Empty;
            }
            _sortExpression = string.Empty;
            string groupSortExpression = string.Empty;
            if (Field.IsFieldId(Configuration.GroupBy) && this.GridDatasource.Fields.Contains(Configuration.GroupBy))
            {
                Field groupField = this.GridDatasource.Fields[Configuration.GroupBy];
                groupSortExpression = string.Format("{0} ASC", groupField.Name);
            }
            // If _customSort is set but view state holds no column name, _sortExpression stays
            // empty and even the group sort is dropped.
            if (_customSort)
            {
                if (this.ViewState["SortExpression"] != null)
                {
                    string sortFieldToSet = this.ViewState["SortExpression"].ToString();
                    string sortDirection = "asc";
                    if (this.ViewState["SortDirection"] != null)
                        sortDirection = this.ViewState["SortDirection"].ToString();
                    //check if the field actually exists or if this is an undefined sort
                    if (!string.IsNullOrEmpty(sortFieldToSet))
                    {
                        if (!string.IsNullOrEmpty(groupSortExpression)) groupSortExpression += ", ";
                        _sortExpression = string.Format("{2}{0} {1}", sortFieldToSet, sortDirection, groupSortExpression);
                    }
                }
            }
            else
            {
                if (Field.IsFieldId(Configuration.SortBy) && this.GridDatasource.Fields.Contains(Configuration.SortBy))
                {
                    Field sortField = this.GridDatasource.Fields[Configuration.SortBy];
                    if (!string.IsNullOrEmpty(groupSortExpression)) groupSortExpression += ", ";
                    _sortExpression = string.Format("{2}{0} {1}", sortField.Name, Configuration.SortOrder, groupSortExpression);
                }
                else
                {
                    _sortExpression = groupSortExpression;
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (_exception != null)
            {
                // The page gets the encoded messages; the exception types and stack traces go to
                // the trace log.
                writer.WriteLine(string.Format("Error while loading the data: {0}<br>", HttpUtility.HtmlEncode(_exception.Message)));
                System.Diagnostics.Trace.WriteLine(string.Format("Exception: {0}", _exception.GetType().FullName));
                System.Diagnostics.Trace.WriteLine(string.Format("Stack trace: {0}", _exception.StackTrace));
                if (_exception.InnerException != null)
                {
                    writer.WriteLine(string.Format("Inner exception: {0}<br>", HttpUtility.HtmlEncode(_exception.InnerException.Message)));
                    System.Diagnostics.Trace.WriteLine(string.Format("Inner exception: {0}", _exception.InnerException.GetType().FullName));
                    System.Diagnostics.Trace.WriteLine(string.Format("Inner exception stack trace: {0}", _exception.InnerException.StackTrace));
                }
            }
            else
            {
                // The grid itself renders only when no error was stored.
                base.Render(writer);
            }
        }

        /// <summary>
        /// Set from outside the grid; HasQuery and SetFilters read it on each request.
        /// </summary>
        public List<IFilterValues> FilterProviders
        {
            get { return _filterProviders; }
            set { _filterProviders = value; }
        }
    }
}

/*
 * Wraps an SPGridView as a server control and keeps the sort column, sort direction and a selected
 * key in the control's own view state, because the grid's view state is switched off. The grid is
 * built lazily. Reading Grid forces CreateChildControls, which reads DisableSorting, so that flag
 * has to be set before the first read. With sorting enabled, header clicks only update the stored
 * expression and direction and clear the selection; reordering the data is left to whoever binds
 * it. With sorting disabled, the header of the filtered column gets a filter icon instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace TALNEDOR.SharePointObjects.WebControls
{
    public class SortGrid : WebControl
    {
        #region Private fields

        private SPGridView _grid;

        #endregion Private fields

        #region Constructors

        public SortGrid()
        { }

        #endregion Constructors

        #region CreateChildControls

        protected override void CreateChildControls()
        {
            _grid = new SPGridView();
            _grid.AutoGenerateColumns = false;
            _grid.AllowSorting = true;
            _grid.EnableViewState = false;
            // For example, a control with ID "Fields" gets an inner grid with ID
            // "SortGrid_Fields".
            _grid.ID = "SortGrid_" + this.ID;
            _grid.Width = Unit.Percentage(100);
            // The two handlers exclude each other: the filter icon is added only when sorting is
            // disabled.
            if (!DisableSorting)
            {
                _grid.Sorting += new GridViewSortEventHandler(SortGrid_Sorting);
            }
            else
            {
                _grid.RowDataBound += new GridViewRowEventHandler(SharePointGrid_RowDataBound);
            }
            Controls.Add(_grid);

            base.CreateChildControls();
        }

        #endregion CreateChildControls

        #region Public properties

        public bool DisableSorting { get; set; }

        public SPGridView Grid
        {
            get
            {
                EnsureChildControls();
                return _grid;
            }
        }

        public String GridSortExpression
        {
            get
            {
                if (ViewState["SortExpression"] != null)
                {
                    return ViewState["SortExpression"].ToString();
                }
                return String.Empty;
            }
            set
            {
                ViewState["SortExpression"] = value;
            }
        }

        public SortDirection GridSortDirection
        {
            get
            {
                if (ViewState["SortDirection"] != null)
                {
                    return (SortDirection)ViewState["SortDirection"];
                }
                return SortDirection.Ascending;
            }
            set
            {
                ViewState["SortDirection"] = value;
            }
        }

        public string SelectedKey
        {
            get
            {
                if (ViewState["SelectedKey"] != null)
                {
                    return ViewState["SelectedKey"].ToString();
                }
                return String.Empty;
            }
            set
            {
                ViewState["SelectedKey"] = value;
            }
        }

        #endregion Public properties

        #region Events

        private void SortGrid_Sorting(object sender, GridViewSortEventArgs e)
        {
            string expression = GridSortExpression;
            SortDirection direction = GridSortDirection;
            SortDirection newDirection = SortDirection.Ascending;

            // Clicking the stored column again flips the direction, and any other column starts
            // Ascending; for example, clicking Title twice gives Ascending, then Descending.
            if (e.SortExpression == expression)
            {
                newDirection = (((direction == SortDirection.Ascending) ? SortDirection.Descending : SortDirection.Ascending));
            }

            GridSortExpression = e.SortExpression;
            GridSortDirection = newDirection;
            // Clears the selection so that no row stays selected under the new order.
            Grid.SelectedIndex = -1;
        }

        private void SharePointGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (sender == null || e.Row.RowType != DataControlRowType.Header)
            {
                return;
            }
            var grid = sender as SPGridView;
            // Without an active filter field no icon is added.
            if (string.IsNullOrEmpty(grid.FilterFieldName))
            {
                return;
            }
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                var col = grid.Columns[i];
                // Only the first column whose sort expression equals the filter field gets the
                // icon.
                if (col.SortExpression == grid.FilterFieldName)
                {
                    var imgFilter = new Image();
                    imgFilter.ImageUrl = "/_layouts/images/filter.gif";
                    imgFilter.Style[HtmlTextWriterStyle.MarginLeft] = "2px";

                    var literal = new Literal();
                    literal.Text = col.HeaderText;

                    var place = new PlaceHolder();
                    place.Controls.Add(literal);
                    place.Controls.Add(imgFilter);
                    // Places the header text and the icon inside the header cell's first child
                    // control, which must exist.
                    e.Row.Cells[i].Controls[0].Controls.Add(place);
                    return;
                }
            }
        }

        #endregion Events
    }
}

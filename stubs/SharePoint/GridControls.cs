// Stand-in for SharePoint's grid and form controls (Microsoft.SharePoint.WebControls): SPGridView
// as an ASP.NET GridView with SharePoint's filter and grouping settings, its pager, and the input
// form section, in plain form.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPGridView : GridView
    {
        public bool AllowFiltering { get; set; }
        public string FilterDataFields { get; set; }
        public string FilteredDataSourcePropertyName { get; set; }
        public string FilteredDataSourcePropertyFormat { get; set; }
        public bool AllowGrouping { get; set; }
        public bool AllowGroupCollapse { get; set; }
        public string GroupField { get; set; }
        public string GroupFieldDisplayName { get; set; }
        public bool DisplayGroupFieldName { get; set; }

        /// <summary>
        /// Mono's ObjectDataSource hands a select method's null result on as one null row, where
        /// ASP.NET shows an empty grid; the grid binds no rows then, as ASP.NET does.
        /// </summary>
        protected override void PerformDataBinding(System.Collections.IEnumerable data)
        {
            var items = data == null ? null : data.Cast<object>().ToList();
            base.PerformDataBinding(items != null && items.Count == 1 && items[0] == null ? new object[0] : data);
        }

        private object _lastGroup;

        /// <summary>With grouping on, a heading row ("name: value") goes before the first row of each group of GroupField values.</summary>
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            if (!AllowGrouping || string.IsNullOrEmpty(GroupField) || e.Row.RowType != DataControlRowType.DataRow)
            {
                return;
            }
            object group = System.Web.UI.DataBinder.Eval(e.Row.DataItem, GroupField);
            if (e.Row.RowIndex > 0 && Equals(group, _lastGroup))
            {
                return;
            }
            _lastGroup = group;
            var heading = new GridViewRow(-1, -1, DataControlRowType.Separator, DataControlRowState.Normal) { CssClass = "ms-gb" };
            heading.Cells.Add(new TableCell
            {
                ColumnSpan = Columns.Count,
                Text = System.Web.HttpUtility.HtmlEncode((DisplayGroupFieldName ? GroupFieldDisplayName + ": " : string.Empty) + Convert.ToString(group))
            });
            var table = (Table)e.Row.Parent;
            table.Rows.AddAt(table.Rows.GetRowIndex(e.Row), heading);
        }

        /// <summary>
        /// Mono hands control state back by the order grids registered for it, which differs
        /// between requests when a grid is shown later; state is taken only by the grid it
        /// belongs to.
        /// </summary>
        protected override object SaveControlState()
        {
            return new Pair(UniqueID, base.SaveControlState());
        }

        protected override void LoadControlState(object savedState)
        {
            var state = savedState as Pair;
            if (state != null && (string)state.First == UniqueID)
            {
                base.LoadControlState(state.Second);
            }
        }

        /// <summary>The data field the grid is filtered on (kept in view state), or empty.</summary>
        public string FilterFieldName
        {
            get { return (string)ViewState["FilterFieldName"] ?? string.Empty; }
            set { ViewState["FilterFieldName"] = value; }
        }
    }

    /// <summary>A pager shown apart from the grid it pages (GridViewId).</summary>
    public class SPGridViewPager : Control
    {
        public string GridViewId { get; set; }
    }

    /// <summary>A titled section of an input form; its content is the controls inside it.</summary>
    public class InputFormSection : Panel
    {
        public string Title { get; set; }
        public string Description { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<h3>" + System.Web.HttpUtility.HtmlEncode(Title) + "</h3>");
            if (!string.IsNullOrEmpty(Description))
            {
                writer.Write("<p>" + System.Web.HttpUtility.HtmlEncode(Description) + "</p>");
            }
            base.RenderContents(writer);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A column of links with an item menu; the stand-in shows the link (text and URL fields) without the menu.</summary>
    public class SPMenuField : HyperLinkField
    {
        public string TextFields { get { return DataTextField; } set { DataTextField = value; } }
        public string NavigateUrlFields { get { return string.Join(",", DataNavigateUrlFields); } set { DataNavigateUrlFields = value.Split(','); } }
        public string NavigateUrlFormat { get { return DataNavigateUrlFormatString; } set { DataNavigateUrlFormatString = value; } }
        public string MenuTemplateId { get; set; }
        public string TokenNameAndValueFields { get; set; }
    }

    /// <summary>The code-behind of the dialog master page (dialog.master): its OK button and help key.</summary>
    public class DialogMaster : MasterPage
    {
        public Button OkButton;
        public string HelpKey { get; set; }
    }

    /// <summary>The hidden form digest field of a page, which SPUtility.ValidateFormDigest checks on postback.</summary>
    public class FormDigest : Control
    {
        internal const string FieldName = "__REQUESTDIGEST";

        internal static string Expected
        {
            get { return SPContext.Current.Web.ID.ToString("N") + SPContext.Current.Site.ID.ToString("N"); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"{0}\" id=\"{0}\" value=\"{1}\" />", FieldName, Expected);
        }
    }
}

/*
 * Moves the grid's settings between CurrentConfiguration and the tool pane's controls.
 * ReadConfiguration fills the controls from the configuration and offers the data source's
 * non-internal fields for grouping and sorting, and WriteConfiguration parses the controls back
 * into the configuration. Clear empties only the two field lists, and OnPreRender treats an empty
 * group-by list as the signal to run ReadConfiguration again, which resets every control, not just
 * the field lists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    /// <summary>The grid's paging, grouping, sorting and links.</summary>
    public class GridConfiguration : ConfigurationControl
    {
        protected TextBox editPageSize;
        protected DropDownList selectPagerMode;
        protected TextBox editMaximumItems;
        protected DropDownList selectGroupBy;
        protected DropDownList selectSortBy;
        protected DropDownList selectSortOrder;
        protected CheckBox cbkCustomPaging;
        protected CheckBox cbkOpenLinksInNewWindow;

        public void ReadConfiguration()
        {
            // Datasource supplies the field lists, so without either object the controls keep
            // whatever they already show.
            if (Datasource == null || CurrentConfiguration == null)
            {
                return;
            }
            editPageSize.Text = CurrentConfiguration.PageSize.ToString(CultureInfo.InvariantCulture);
            editMaximumItems.Text = CurrentConfiguration.MaximumItems.ToString(CultureInfo.InvariantCulture);
            // Clearing first keeps repeated reads from piling up duplicate pager modes.
            selectPagerMode.Items.Clear();
            foreach (string mode in Enum.GetNames(typeof(DatasourceConfiguration.GridPagerMode)))
            {
                selectPagerMode.Items.Add(new ListItem(mode) { Selected = mode == CurrentConfiguration.PagerMode.ToString() });
            }
            // Internal fields are never offered, so grouping and sorting can only pick visible
            // fields.
            Field[] fields = Datasource.Fields.Cast<Field>().Where(f => !f.IsInternal).ToArray();
            FillFields(selectGroupBy, fields, CurrentConfiguration.GroupBy);
            FillFields(selectSortBy, fields, CurrentConfiguration.SortBy);
            // Any stored value other than "desc", including null or "DESC", is shown as ascending.
            selectSortOrder.SelectedValue = CurrentConfiguration.SortOrder == "desc" ? "desc" : "asc";
            cbkCustomPaging.Checked = CurrentConfiguration.CustomPaging;
            cbkOpenLinksInNewWindow.Checked = CurrentConfiguration.OpenAllLinksInNewWindows;
        }

        /// <summary>
        /// A leading "-- None --" item with value "-1" comes first, then one item per field keyed
        /// by its Id. When selected matches no Id, no item is marked, and the drop-down falls back
        /// to its first item, "-- None --".
        /// </summary>
        private static void FillFields(DropDownList list, Field[] fields, string selected)
        {
            list.Items.Clear();
            list.Items.Add(new ListItem("-- None --", "-1"));
            foreach (Field field in fields)
            {
                list.Items.Add(new ListItem(field.DisplayName, field.Id) { Selected = field.Id == selected });
            }
        }

        public void WriteConfiguration()
        {
            if (CurrentConfiguration == null)
            {
                return;
            }
            int number;
            // Empty or non-numeric text is stored as 0. For example, "abc" or "" gives PageSize 0.
            CurrentConfiguration.PageSize = int.TryParse(editPageSize.Text, out number) ? number : 0;
            CurrentConfiguration.MaximumItems = int.TryParse(editMaximumItems.Text, out number) ? number : 0;
            // An empty value means the pager list has no selection, so the stored mode is kept
            // rather than parsing an empty name.
            if (selectPagerMode.SelectedValue.Length > 0)
            {
                CurrentConfiguration.PagerMode = (DatasourceConfiguration.GridPagerMode)Enum.Parse(typeof(DatasourceConfiguration.GridPagerMode), selectPagerMode.SelectedValue);
            }
            // Choosing "-- None --" stores "-1", not null or an empty string.
            CurrentConfiguration.GroupBy = selectGroupBy.SelectedValue;
            CurrentConfiguration.SortBy = selectSortBy.SelectedValue;
            CurrentConfiguration.SortOrder = selectSortOrder.SelectedValue;
            CurrentConfiguration.CustomPaging = cbkCustomPaging.Checked;
            CurrentConfiguration.OpenAllLinksInNewWindows = cbkOpenLinksInNewWindow.Checked;
        }

        /// <summary>Offers the data source's fields again once a new content type has cleared them.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Only Clear empties this list outside ReadConfiguration, so this refill runs after
            // Clear or before the first read.
            if (selectGroupBy.Items.Count == 0)
            {
                ReadConfiguration();
            }
        }

        public void Clear()
        {
            selectGroupBy.Items.Clear();
            selectSortBy.Items.Clear();
        }
    }
}

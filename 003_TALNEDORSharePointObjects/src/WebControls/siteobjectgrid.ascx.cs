/*
 * Renders a SortGrid of site objects with a select column, a name column that is not HTML-encoded
 * and an indexed-flag column, plus group, search and help rows shown according to their flags.
 * ShowIndexed has to be set before SiteObjectList, whose setter binds the grid to either the
 * indexed or the non-indexed items. OnLoad configures the grid and raises
 * SelectedSiteObjectChanged for the grid's current key. A new row selection raises it again, and
 * OnPreRender sorts, binds, raises it once more and restores the selected row index after sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
namespace TALNEDOR.SharePointObjects.WebControls
{
    /// <summary>
    /// Web control to display all site objects in a grid with search and group filters
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:SiteObjectGrid runat=server></{0}:SiteObjectGrid>")]
    public class SiteObjectGrid : UserControl
    {
        protected SortGrid grid;

        protected SortGrid gridIndexed;

        protected DropDownList selectGroup;

        protected TextBox searchSiteObject;

        protected Label labelHelp;

        protected Label labelTitle;

        protected TableRow rowGroup;

        protected TableRow rowSearch;

        protected TableRow rowHelp;

        private SiteObjectList _list;
        private bool _hasGroups;
        private bool _hasSearch;
        private bool _hasHelp;

        internal delegate void SelectedSiteObjectChangedHandler(SiteObject siteObject);
        internal event SelectedSiteObjectChangedHandler SelectedSiteObjectChanged;

        internal SiteObjectList SiteObjectList
        {
            get
            {
                return _list;
            }
            // The data source is chosen at assignment time. Changing ShowIndexed afterwards does
            // not rebind, and if the grid control does not exist yet only the list is stored.
            set
            {
                _list = value;
                if (grid != null)
                {
                    if (this.ShowIndexed)
                    {
                        this.grid.Grid.DataSource = _list.IndexedItems;
                    }
                    else
                    {
                        this.grid.Grid.DataSource = _list.ItemsNotIndexed;
                    }
                }
            }
        }

        internal DropDownList SelectGroup
        {
            get { return this.selectGroup; }
        }

        internal TextBox SearchSiteObject
        {
            get { return this.searchSiteObject; }
        }

        /// <summary>
        /// Decides which half of the list the grid binds to; it is read only in the SiteObjectList
        /// setter.
        /// </summary>
        internal bool ShowIndexed { get; set; }

        /// <summary>
        /// Raises the Load event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Keys rows by the Id property, so SelectedDataKey holds the site object id used to
            // look the object up again.
            this.grid.Grid.DataKeyNames = new[] { "Id" };
            this.grid.Grid.AutoGenerateColumns = false;
            this.grid.Grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);

            CreateColumns();

            if (this.grid.GridSortExpression == string.Empty)
            {
                this.grid.GridSortExpression = "Name";
            }

            this.selectGroup.AutoPostBack = true;
            this.searchSiteObject.AutoPostBack = true;
            // Raises SelectedSiteObjectChanged if the grid already holds a selected key that
            // matches an item in the list.
            SetSelectedItem();
        }

        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.grid.Grid.SelectedIndex != -1)
            {
                string oldSelectedKey = this.grid.SelectedKey;
                this.grid.SelectedKey = this.grid.Grid.SelectedDataKey.Value.ToString();
                // Raises the event only for a non-empty key that differs from the previous one;
                // selecting the same row again does nothing here.
                if (this.grid.SelectedKey != string.Empty && string.Compare(oldSelectedKey, this.grid.SelectedKey) != 0)
                {
                    SetSelectedItem();
                }
            }
        }

        private void SetSelectedItem()
        {
            // Does nothing before a list is assigned or when the key matches no item, so no
            // handler receives null.
            if (this.SiteObjectList == null) return;
            SiteObject siteObject = this.SiteObjectList.GetItemById(this.grid.SelectedKey);
            if (siteObject != null)
            {
                OnSelectedSiteObjectChanged(siteObject);
            }
        }

        private void OnSelectedSiteObjectChanged(SiteObject selected)
        {
            // Skips the call when nobody has subscribed.
            if (SelectedSiteObjectChanged != null)
            {
                SelectedSiteObjectChanged(selected);
            }
        }

        /// <summary>
        /// Raises the PreRender event
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            rowGroup.Visible = this.HasGroups;
            rowSearch.Visible = this.HasSearch;
            rowHelp.Visible = this.HasHelp;

            // Row visibility is applied first, so the group, search and help rows follow their
            // flags even when no list is set.
            if (this.SiteObjectList == null) return;
            this.SiteObjectList.Sort(this.grid.GridSortExpression, this.grid.GridSortDirection);
            this.grid.DataBind();

            if (this.grid.SelectedKey != string.Empty)
            {
                // Raises SelectedSiteObjectChanged again for the kept key, so handlers see the
                // selection even on requests where it did not change.
                SetSelectedItem();
                if (this.grid.Grid.SelectedIndex == -1)
                {
                    // sorting didn't preserve selected index, so manually do it, in the indexed or
                    // not indexed items the grid is bound to
                    List<SiteObject> boundItems = (List<SiteObject>)this.grid.Grid.DataSource;
                    // Assumes the data source is a List<SiteObject>. It selects the row whose Id
                    // equals the key ignoring case; for example, a key now at position 4 after a
                    // descending sort gets SelectedIndex 4. With no match the index stays -1.
                    for (int i = 0; i < boundItems.Count; i++)
                    {
                        if (string.Compare(boundItems[i].Id, this.grid.SelectedKey, true) == 0)
                        {
                            this.grid.Grid.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            // Hides the drop-down when it has no items, even if the group row is shown.
            selectGroup.Visible = selectGroup.Items.Count > 0;
        }

        private void CreateColumns()
        {
            // Clears first so that each call, one per load, rebuilds exactly three columns instead
            // of appending more.
            this.grid.Grid.Columns.Clear();

            TemplateField select = new TemplateField();
            select.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            select.ItemTemplate = new RowSelectColumn();
            select.HeaderText = string.Empty;
            select.ItemStyle.Width = 20;
            this.grid.Grid.Columns.Add(select);

            BoundField name = new BoundField();
            name.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            name.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            name.DataField = "Name";
            name.HeaderText = "Name";
            name.SortExpression = "Name";
            name.HtmlEncode = false; // let title contain html
            this.grid.Grid.Columns.Add(name);

            TemplateField isIndexedColumn = new TemplateField();
            isIndexedColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            isIndexedColumn.ItemTemplate = new IsIndexedColumn();
            isIndexedColumn.HeaderText = "Indexed";
            isIndexedColumn.ItemStyle.Width = 20;
            this.grid.Grid.Columns.Add(isIndexedColumn);
        }

        internal string Title
        {
            get { return this.labelTitle.Text; }
            set { this.labelTitle.Text = value; }
        }

        internal string HelpText
        {
            get { return this.labelHelp.Text; }
            set { this.labelHelp.Text = value; }
        }

        internal bool HasGroups
        {
            get { return _hasGroups; }
            set { _hasGroups = value; }
        }

        internal bool HasSearch
        {
            get { return _hasSearch; }
            set { _hasSearch = value; }
        }

        internal bool HasHelp
        {
            get { return _hasHelp; }
            set { _hasHelp = value; }
        }

    }

}

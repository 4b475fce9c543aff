/*
 * Edits a WebPropertyFilter in the tool pane. CreateChildControls lays out a table with three
 * sortable property lists, a radio list of FilterMultipleValueHandling names and a separator box.
 * SyncChanges fills the lists from the current web, its parent and the site's root web, selecting
 * the names the part has stored, and ApplyChanges writes the choices back. GetValueForProperty
 * turns a stored name into that site's value. An exception during SyncChanges is kept and shown at
 * render time instead of breaking the page.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;
using TALNEDOR.WebParts.Shared.WebControls;

namespace TALNEDOR.WebParts
{
    #region SelectWebPropertyEditor
    /// <summary>
    /// Tool pane part of the web property filter: the property of the current, parent and root site
    /// to send (a fixed site property or a key of the site's property bag), and how several values
    /// are sent.
    /// </summary>
    internal class SelectWebPropertyEditor : EditorPart
    {
        /// <summary>
        /// Set by SyncChanges and written out by RenderContents above the editor's controls.
        /// </summary>
        private Exception _error;
        private SortDropDownList _selectCurrent;
        private SortDropDownList _selectParent;
        private SortDropDownList _selectRoot;
        private RadioButtonList _selectHandling;
        private TextBox _editSeparator;

        public SelectWebPropertyEditor(string webPartID)
        {
            // The part's ID is appended so several editors on one page get distinct control IDs.
            ID = "SelectWebPropertyEditor" + webPartID;
            Title = "Web Property Filter Options";
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            HtmlTable table = new HtmlTable();
            table.CellPadding = 5;
            table.CellSpacing = 3;
            Controls.Add(table);
            _selectCurrent = AddRow(table, "Property of the current site");
            _selectParent = AddRow(table, "Property of the parent site");
            _selectRoot = AddRow(table, "Property of the root site");
            _selectHandling = new RadioButtonList();
            // Each radio item's text and value are the enum name, which lets ApplyChanges turn the
            // selection back with Enum.Parse.
            foreach (string handling in Enum.GetNames(typeof(FilterMultipleValueHandling)))
            {
                _selectHandling.Items.Add(handling);
            }
            AddCell(table, "When several properties have a value", _selectHandling);
            _editSeparator = new TextBox();
            AddCell(table, "Separator of combined values", _editSeparator);
        }

        /// <summary>
        /// Adds one table row per control, with its label on a line above it.
        /// </summary>
        private static void AddCell(HtmlTable table, string label, Control control)
        {
            HtmlTableRow row = new HtmlTableRow();
            table.Controls.Add(row);
            HtmlTableCell cell = new HtmlTableCell();
            row.Controls.Add(cell);
            cell.Controls.Add(new Label { Text = label });
            cell.Controls.Add(new LiteralControl("<br />"));
            cell.Controls.Add(control);
        }

        private static SortDropDownList AddRow(HtmlTable table, string label)
        {
            SortDropDownList select = new SortDropDownList();
            AddCell(table, label, select);
            return select;
        }

        /// <summary>The fixed properties and the property bag keys of the web, or none when the web is null.</summary>
        private static void PopulateProperties(DropDownList select, SPWeb web, string selected)
        {
            select.Items.Clear();
            // The empty value stands for "no property"; choosing it makes ApplyChanges store an
            // empty string.
            select.Items.Add(new ListItem("-- Select a property --", string.Empty));
            if (web != null)
            {
                foreach (string name in Enum.GetNames(typeof(FixedWebProperties)))
                {
                    select.Items.Add(new ListItem(name, name));
                }
                // A bag key that is already listed, for example one equal to a FixedWebProperties
                // name, is not added again, so it is offered once as the fixed property.
                // GetValueForProperty then also resolves it as the fixed property.
                foreach (DictionaryEntry property in web.AllProperties)
                {
                    string key = property.Key.ToString();
                    if (select.Items.FindByValue(key) == null)
                    {
                        select.Items.Add(new ListItem(key + " (property bag)", key));
                    }
                }
            }
            // A stored name that is no longer offered, such as a removed bag key, leaves no item
            // explicitly selected rather than throwing.
            if (select.Items.FindByValue(selected ?? string.Empty) != null)
            {
                select.SelectedValue = selected ?? string.Empty;
            }
        }

        public override void SyncChanges()
        {
            // SyncChanges can run before the child controls exist, and the lists must be created
            // before they are filled.
            EnsureChildControls();
            WebPropertyFilter myWebpart = WebPartToEdit as WebPropertyFilter;
            if (myWebpart != null)
            {
                try
                {
                    SPWeb web = SPContext.Current.Web;
                    PopulateProperties(_selectCurrent, web, myWebpart.CurrentSiteProperty);
                    // A root web's ParentWeb is null, so that list then offers only the "-- Select
                    // a property --" entry.
                    PopulateProperties(_selectParent, web.ParentWeb, myWebpart.ParentSiteProperty);
                    PopulateProperties(_selectRoot, SPContext.Current.Site.RootWeb, myWebpart.RootSiteProperty);
                    _selectHandling.SelectedValue = myWebpart.MultipleValueHandling.ToString();
                    _editSeparator.Text = myWebpart.ValueSeparator;
                }
                catch (Exception ex)
                {
                    // Any failure while reading the sites is kept for RenderContents, and the
                    // remaining controls keep their previous content.
                    _error = ex;
                }
            }
        }

        public override bool ApplyChanges()
        {
            EnsureChildControls();
            WebPropertyFilter myWebpart = WebPartToEdit as WebPropertyFilter;
            if (myWebpart != null)
            {
                myWebpart.CurrentSiteProperty = _selectCurrent.SelectedValue;
                myWebpart.ParentSiteProperty = _selectParent.SelectedValue;
                myWebpart.RootSiteProperty = _selectRoot.SelectedValue;
                // With no radio button chosen, the part keeps its previous handling.
                if (!string.IsNullOrEmpty(_selectHandling.SelectedValue))
                {
                    myWebpart.MultipleValueHandling = (FilterMultipleValueHandling)Enum.Parse(typeof(FilterMultipleValueHandling), _selectHandling.SelectedValue);
                }
                myWebpart.ValueSeparator = _editSeparator.Text;
            }
            // Always reports success; a part of another type is left unchanged.
            return true;
        }

        /// <summary>
        /// The value of a site property: one of FixedWebProperties, else the key of the site's
        /// property bag; null when the site has no such value.
        /// </summary>
        public static string GetValueForProperty(string property, SPWeb web)
        {
            if (string.IsNullOrEmpty(property) || web == null)
            {
                return null;
            }
            // Enum.IsDefined is case-sensitive, so "title" is looked up as a property bag key,
            // while "Title" returns web.Title.
            if (!Enum.IsDefined(typeof(FixedWebProperties), property))
            {
                object value = web.AllProperties[property];
                return value == null ? null : value.ToString();
            }
            switch ((FixedWebProperties)Enum.Parse(typeof(FixedWebProperties), property))
            {
                case FixedWebProperties.AssociatedMemberGroup: return web.AssociatedMemberGroup == null ? null : web.AssociatedMemberGroup.Name;
                case FixedWebProperties.AssociatedOwnerGroup: return web.AssociatedOwnerGroup == null ? null : web.AssociatedOwnerGroup.Name;
                case FixedWebProperties.AssociatedVisitorGroup: return web.AssociatedVisitorGroup == null ? null : web.AssociatedVisitorGroup.Name;
                case FixedWebProperties.Author: return web.Author == null ? null : web.Author.Name;
                case FixedWebProperties.CurrentUser: return web.CurrentUser.Name;
                // Language is the numeric locale ID as text, for example "1033".
                case FixedWebProperties.Language: return web.Language.ToString();
                case FixedWebProperties.LocaleLCID: return web.Locale.LCID.ToString();
                case FixedWebProperties.LocaleName: return web.Locale.Name;
                case FixedWebProperties.MasterUrl: return web.MasterUrl;
                case FixedWebProperties.Name: return web.Name;
                case FixedWebProperties.PortalName: return web.PortalName;
                case FixedWebProperties.PortalUrl: return web.PortalUrl;
                case FixedWebProperties.RequestAccessEmail: return web.RequestAccessEmail;
                case FixedWebProperties.Title: return web.Title;
                case FixedWebProperties.Url: return web.Url;
                // Booleans come out as "True" or "False".
                case FixedWebProperties.UserIsSiteAdmin: return web.UserIsSiteAdmin.ToString();
                case FixedWebProperties.UserIsWebAdmin: return web.UserIsWebAdmin.ToString();
                case FixedWebProperties.WebTemplate: return web.WebTemplate;
                // Every FixedWebProperties member not named above gets the site collection owner's
                // name.
                default: return web.Site.Owner == null ? null : web.Site.Owner.Name;
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_error != null)
            {
                // The stored error's message is written before the base content, once per render.
                writer.WriteLine(string.Format("<strong>Error:</strong> {0}.", _error.Message));
            }
            base.RenderContents(writer);
        }
    }
    #endregion
}

/*
 * An editor part that lets a user pick one visible field of the site's user information list for a
 * UserInfoFilter web part. CreateChildControls builds a one-cell table holding a label and a
 * sorting drop-down. SyncChanges fills the drop-down from the web part's current setting, and
 * ApplyChanges writes the selected internal name back. RenderContents shows any exception caught
 * during the sync above the controls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using TALNEDOR.WebParts.Shared.WebControls;
using System.Security.Principal;
using System.Web.Security;

namespace TALNEDOR.WebParts
{
    #region EditorPart
    //--------------------------------
    // EditorPart for UserInfoFilter
    //--------------------------------
    [ViewStateModeById]
    internal class UserInfoFilterEditorPart : EditorPart
    {
        private Exception _error;
        private SortDropDownList _selectField;

        public UserInfoFilterEditorPart(string webPartID)
        {
            // Suffixing the web part ID keeps the editor's ID distinct for each edited web part.
            ID = "UserInfoFilterEditorPart" + webPartID;
            Title = "User Info Filter Options";
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            //create html table to look like the normal tool pane
            HtmlTable table = new HtmlTable();
            table.CellPadding = 5;
            table.CellSpacing = 3;
            Controls.Add(table);

            HtmlTableRow row;
            HtmlTableCell cell;

            row = new HtmlTableRow();
            table.Controls.Add(row);

            cell = new HtmlTableCell();
            row.Controls.Add(cell);

            Label lblSelectField = new Label();
            lblSelectField.Text = "Select a field";
            cell.Controls.Add(lblSelectField);
            cell.Controls.Add(new LiteralControl("<br />"));

            _selectField = new SortDropDownList();
            cell.Controls.Add(_selectField);
        }

        /// <summary>
        /// The first entry has an empty value, so applying with no choice stores an empty field
        /// name. Hidden fields are left out, and each entry shows "Title (InternalName)".
        /// </summary>
        private void PopulateFields(string selectedUserInfoField)
        {
            SPList userInfoList = SPContext.Current.Web.SiteUserInfoList;

            System.Boolean foundSelection = false;
            _selectField.Items.Clear();
            _selectField.Items.Add(new ListItem("-- Select a field --", string.Empty));
            ListItem listItem;
            foreach (SPField field in userInfoList.Fields)
            {
                if (!field.Hidden)
                {
                    listItem = new ListItem(string.Format("{0} ({1})", field.Title, field.InternalName), field.InternalName);

                    if (field.InternalName.Equals(selectedUserInfoField, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foundSelection = true;
                    }

                    _selectField.Items.Add(listItem);
                }
            }
            // The saved value is selected only while it is still among the listed fields;
            // otherwise the placeholder stays first and selected.
            if (foundSelection)
            {
                _selectField.SelectedValue = selectedUserInfoField;
            }
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            UserInfoFilter myWebpart = WebPartToEdit as UserInfoFilter;
            if (myWebpart != null)
            {
                // Any failure while filling the drop-down is kept in _error and shown by
                // RenderContents instead of breaking the page.
                try
                {
                    _selectField.SelectedValue = myWebpart.UserInfoField;
                    PopulateFields(myWebpart.UserInfoField);
                }
                catch (Exception ex)
                {
                    _error = ex;
                }
            }
        }

         public override bool ApplyChanges()
        {
            EnsureChildControls();
            UserInfoFilter myWebpart = WebPartToEdit as UserInfoFilter;
            if (myWebpart != null)
            {
                 // Stores the selected internal name, which is empty when the placeholder is
                 // selected; true is returned in every case.
                 myWebpart.UserInfoField = _selectField.SelectedValue;
            }

            return true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_error != null)
            {
                writer.WriteLine(string.Format("<strong>Error:</strong> {0}.", _error.Message));
            }
            base.RenderContents(writer);
        }
    }
    #endregion
}

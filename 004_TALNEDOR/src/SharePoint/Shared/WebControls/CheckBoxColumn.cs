/*
 * GridView template that puts one CheckBox in each row. Without a bool column name, the box is
 * left enabled for the user to tick. With one, the box is disabled and set during data binding
 * from that column of the row's DataRowView. The box is checked only when the value reads "true"
 * in any letter case.
 */
using System;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI;

namespace TALNEDOR.SharePoint.Shared.WebControls
{
    public class CheckBoxColumn : ITemplate
    {
        private string _boolField;

        public CheckBoxColumn(string boolFieldName)
        {
            _boolField = boolFieldName;
        }

        /// <summary>
        /// Every row gets the same control ID. Each GridViewRow is its own naming container, so the
        /// ID is unique within that row.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                CheckBox select = new CheckBox();
                select.ID = "SelectSelectedField";
                // Enabled only when no column was given, so checkboxes that mirror data cannot be
                // edited.
                select.Enabled = (string.IsNullOrEmpty(_boolField));
                select.DataBinding += new EventHandler(select_DataBinding);
                container.Controls.Add(select);
            }
        }

        private void select_DataBinding(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (!string.IsNullOrEmpty(_boolField))
            {
                // The casts require a GridViewRow naming container and a DataRowView data item,
                // which means a DataTable or DataView source. Other sources make the casts throw.
                GridViewRow row = (GridViewRow)cb.NamingContainer;
                string value = ((DataRowView)row.DataItem)[_boolField].ToString();
                // ToString on the cell is compared, so "True" and "TRUE" check the box while "1"
                // or "yes" do not.
                cb.Checked = value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            }

        }
    }
}

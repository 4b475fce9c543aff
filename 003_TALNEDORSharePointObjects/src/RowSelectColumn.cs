/*
 * Supplies a grid column template that puts one radio button in each row and checks the button of
 * the currently selected row. Its click is wired to the grid's Select postback, so choosing a
 * button selects that row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePointObjects
{
    public class RowSelectColumn : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                var myControl = new RadioButton();
                myControl.EnableViewState = false;
                myControl.DataBinding += new EventHandler(select_DataBinding);
                container.Controls.Add(myControl);
            }
        }

        private void select_DataBinding(object sender, System.EventArgs e)
        {
            RadioButton myControl = (RadioButton)sender;
            GridViewRow container = (GridViewRow)myControl.NamingContainer;
            // Assumes that the row's naming container is the GridView itself.
            GridView grid = (GridView)container.NamingContainer;
            // For example, row 3 produces the postback argument "Select$3", which GridView handles
            // as selecting that row.
            string index = container.RowIndex.ToString();
            myControl.Attributes.Add(
                "onClick",
                string.Format(
                    "javascript:{0}",
                    grid.Page.ClientScript.GetPostBackEventReference(
                        grid,
                        string.Format("Select${0}", index, true))));
            myControl.Checked = (grid.SelectedIndex == container.RowIndex);
        }
    }
}

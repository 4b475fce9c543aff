/*
 * Supplies a grid column template that shows a read-only check box in each row, ticked from the
 * Index flag of the SiteObject bound to that row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePointObjects
{
    public class IsIndexedColumn : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                var myControl = new CheckBox();
                myControl.Enabled = false;
                myControl.DataBinding += new EventHandler(check_DataBinding);
                container.Controls.Add(myControl);
            }
        }

        /// <summary>
        /// Runs when the row binds and expects a GridViewRow container whose DataItem is a
        /// SiteObject; the casts throw otherwise.
        /// </summary>
        private void check_DataBinding(object sender, System.EventArgs e)
        {
            CheckBox myControl = (CheckBox)sender;
            GridViewRow container = (GridViewRow)myControl.NamingContainer;
            SiteObject so = (SiteObject)container.DataItem;
            myControl.Checked = so.Index;
        }
    }
}

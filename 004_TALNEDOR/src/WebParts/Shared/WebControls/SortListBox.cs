/*
 * ListBox that re-sorts its items with ListItemHelper.SortListItems at PreRender, after the base
 * PreRender runs.
 */
using System;

namespace TALNEDOR.WebParts.Shared.WebControls
{
    public class SortListBox : System.Web.UI.WebControls.ListBox
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ListItemHelper.SortListItems(Items, false);
        }
    }
}

using System;

namespace TALNEDOR.WebParts.Shared.WebControls
{
    /// <summary>A drop-down list that shows its items sorted by text.</summary>
    public class SortDropDownList : System.Web.UI.WebControls.DropDownList
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ListItemHelper.SortListItems(Items, false);
        }
    }
}

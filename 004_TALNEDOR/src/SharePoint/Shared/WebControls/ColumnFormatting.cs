/*
 * Renders a grid column of URL values as a template. Each row gets one HyperLink or Image, which
 * is filled during data binding from the row's DataRowView through WSSFieldHyperlink.SplitValue.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePoint.Shared.WebControls
{
    /// <summary>A URL value ("url, description") as a link, or as an image for picture fields.</summary>
    public class HyperlinkColumn : ITemplate
    {
        string _fieldName;
        bool _renderAsImage;

        public HyperlinkColumn(string fieldName, bool renderAsImage)
        {
            _fieldName = fieldName;
            _renderAsImage = renderAsImage;
        }

        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                Control link = _renderAsImage ? (Control)new Image() : new HyperLink();
                link.ID = "HyperlinkField_" + _fieldName;
                link.DataBinding += new EventHandler(link_DataBinding);
                container.Controls.Add(link);
            }
        }

        private void link_DataBinding(object sender, EventArgs e)
        {
            Control target = (Control)sender;
            // The control's naming container must be a GridViewRow whose data item is a
            // DataRowView, or these casts throw.
            GridViewRow row = (GridViewRow)target.NamingContainer;
            object value = ((DataRowView)row.DataItem)[_fieldName];
            // Null, DBNull and empty values hide the control instead of showing an empty link.
            target.Visible = Convert.ToString(value).Length > 0;
            if (!target.Visible)
            {
                return;
            }
            string[] parts = WSSFieldHyperlink.SplitValue(value.ToString());
            if (_renderAsImage)
            {
                ((Image)target).ImageUrl = parts[0];
                ((Image)target).AlternateText = parts[1];
            }
            else
            {
                ((HyperLink)target).NavigateUrl = parts[0];
                ((HyperLink)target).Text = parts[1];
            }
        }
    }
}

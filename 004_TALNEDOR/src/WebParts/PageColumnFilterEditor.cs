/*
 * An editor part for PageColumnFilter that lists the visible fields of the current page's list,
 * sorted by title, in a drop-down whose item values are field IDs in braced "B" form. SyncChanges
 * selects the stored PageFieldID when it is listed, and ApplyChanges parses the selection back
 * into a Guid on the web part. On WSS the drop-down is never built, so both methods leave the web
 * part alone. Without a context list the drop-down holds only the prompt.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using TALNEDOR.SharePoint.Shared;
using Microsoft.SharePoint;

namespace TALNEDOR.WebParts
{
    class PageColumnFilterEditor : EditorPart
    {
        private DropDownList _selectField = null;

        public PageColumnFilterEditor(string webPartID)
        {
            // The web part ID is part of the control ID, so each filter's editor part gets its own
            // ID on the page.
            this.ID = String.Format("SelectListFieldEditor_{0}", webPartID);
            this.Title = "Page Column Filter options";
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            HtmlTable table = new HtmlTable();

            table.CellPadding = 5;
            table.CellSpacing = 3;

            Controls.Add(table);

            HtmlTableRow rowFieldName = new HtmlTableRow();
            table.Controls.Add(rowFieldName);
            HtmlTableCell cellFieldName = new HtmlTableCell();
            rowFieldName.Controls.Add(cellFieldName);

            // Returns before the drop-down is created, so _selectField stays null and ApplyChanges
            // and SyncChanges do nothing.
            if (DatasourceContentType.IsWSS)
            {
                Label label = new Label();
                label.Text = "This filter web part can only be used in publishing sites of Microsoft Office SharePoint Server.";
                cellFieldName.Controls.Add(label);
                return;
            }
            _selectField = new DropDownList();
            // The prompt carries Guid.Empty, so applying it stores Guid.Empty as PageFieldID.
            _selectField.Items.Add(new ListItem("-- Please select a field --", Guid.Empty.ToString("B")));

            //Get fieldcollection from SPContext (page)
            if (SPContext.Current.List != null)
            {
 
                Label label = new Label();
                label.Text = String.Format("<strong>{0}</strong>: select a field", SPContext.Current.List.Title);
                cellFieldName.Controls.Add(label);
                cellFieldName.Controls.Add(new LiteralControl("<br>"));

                List<KeyValuePair<Guid,string>> fieldCollection = new List<KeyValuePair<Guid,string>>();
                for (int i = 0; i < SPContext.Current.List.Fields.Count; i++)
                {
                    Microsoft.SharePoint.SPField field = SPContext.Current.List.Fields[i];

                    // Hidden fields are left out of the choices.
                    if (!field.Hidden)
                    {
                        fieldCollection.Add(new KeyValuePair<Guid, string>(field.Id, field.Title));
                    }
                }
                // Sorted by title using the current culture's string comparison.
                fieldCollection.Sort(delegate(KeyValuePair<Guid, string> x, KeyValuePair<Guid, string> y)
                {
                    return x.Value.CompareTo(y.Value);
                });

                for (int i = 0; i < fieldCollection.Count; i++)
                {
                    // Skips any empty ID, so only the prompt carries Guid.Empty.
                    if (fieldCollection[i].Key != Guid.Empty)
                    {
                        _selectField.Items.Add(new ListItem(fieldCollection[i].Value, fieldCollection[i].Key.ToString("B")));
                    }
                }
            }
            cellFieldName.Controls.Add(_selectField);

            HtmlTableRow rowInfo = new HtmlTableRow();
            table.Controls.Add(rowInfo);
            HtmlTableCell cellInfo = new HtmlTableCell();
            rowInfo.Controls.Add(cellInfo);

            Label labelInformation = new Label();
            labelInformation.Text = "Select one of the fields of the Pages library in the list above. The value of this field for the page containing this web part will be sent as the filter value.";
            cellInfo.Controls.Add(labelInformation);
        }

        public override bool ApplyChanges()
        {
            if (_selectField != null)
            {
                PageColumnFilter webPart = this.WebPartToEdit as PageColumnFilter;
                // new Guid accepts the braced "B" strings that the items carry.
                webPart.PageFieldID = new Guid(_selectField.SelectedValue);
            }
            return true;
        }

        public override void SyncChanges()
        {
            // Builds the controls first if needed, so _selectField is set before it is read.
            this.EnsureChildControls();
            if (_selectField != null)
            {
                PageColumnFilter webPart = this.WebPartToEdit as PageColumnFilter;
                // A hidden or deleted field is not in the list, so the prompt stays selected for it.
                if (_selectField.Items.FindByValue(webPart.PageFieldID.ToString("B")) != null)
                    _selectField.SelectedValue = webPart.PageFieldID.ToString("B");
            }
        }

    }
}

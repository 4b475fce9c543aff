/*
 * A connectable filter web part that takes the value of a chosen field from the current page's
 * list item and offers it to connected web parts through GetValue. The field is picked by ID in
 * PageColumnFilterEditor and looked up through the content-type datasource. In new or edit form
 * mode, or when the lookup fails, a red label is shown instead and the filter value stays unset.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Xml.Serialization;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;


using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    /// <summary>
    /// Filter webpart to filter a listview webpart using the value of a field on the page where the filter webpart appears.
    /// </summary>
    public class PageColumnFilter : ConnectableWebPart
    {
        private const string DefaultTitle = "TALNEDOR Page column filter";
        private const string PageFieldIDAttribute = "PageFieldID";
        private const int MaximumStringLenght = 200;

        public PageColumnFilter()
        {
            this.ExportMode = WebPartExportMode.All;
        }

        /// <summary>
        /// Hidden from the property pane; set through PageColumnFilterEditor, and Guid.Empty until
        /// a field is chosen.
        /// </summary>
        [Browsable(false)]
        public Guid PageFieldID
        {
            get;
            set;
        }

        private object _filterValue = null;

        /// <summary>
        /// Null until CreateChildControls has run in display mode or SetParameters has been called.
        /// </summary>
        public override object GetValue()
        {
            if (_filterValue != null)
                return _filterValue;
            return _filterValue;
        }

        public override void SetParameters(object value)
        {
            _filterValue = value;
        }

        protected override void CreateChildControls()
        {
            // New and Edit form modes show a notice and leave the filter value null.
            if (SPContext.Current.FormContext.FormMode == SPControlMode.New ||
                SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
            {
                Label l = new Label();
                l.ForeColor = System.Drawing.Color.Red;
                l.Text = String.Format("The {0} web part does not display in edit mode.", Title);
                Controls.Add(l);
                return;
            }
            try
            {
                SPWeb web = Web;
                DatasourceContentType contentType = DatasourceContentType.GetDatasource();
                contentType.Web = web;
                // A failed lookup or a missing list item ends in the catch, which shows the
                // exception message in red.
                Field field = contentType.Fields.Get(PageFieldID.ToString());
                // The display-formatted value of the page's item is sent, not its raw stored
                // value.
                _filterValue = SPContext.Current.ListItem.GetFormattedValue(field.Name);
            }
            catch (Exception ex)
            {
                Label l = new Label();
                l.ForeColor = System.Drawing.Color.Red;
                l.Text = ex.Message;
                Controls.Add(l);
            }
        }

        protected override void RenderWebPart(HtmlTextWriter writer)
        {
            base.RenderWebPart(writer);
        }

        public override EditorPartCollection CreateEditorParts()
        {
            List<EditorPart> tmpList = new List<EditorPart>();
            // The page-field picker is added after the base editor parts.
            tmpList.Add(new PageColumnFilterEditor(ID));

            EditorPartCollection editorPartCollection =
                new EditorPartCollection(base.CreateEditorParts(), tmpList);

            return editorPartCollection;
        }
    }
}

/*
 * Filter web part that sends the value of one field of the current page's list item to connected
 * web parts. The field is chosen by ID or by internal name, both kept as shared personalization,
 * and the ID takes precedence. PageField finds the field in the current list, GetRawFilterValues
 * formats the item's value through a Field built by FieldFactory, and DesignTimeHtml reports which
 * of these steps fails. Outside a zone the part shows only in page design mode. It also adds its
 * own editor part to the base editors.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Portal.WebControls;
using Microsoft.SharePoint;
using System.ComponentModel;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    public class PageColumnFilter : ContextFilterWebPart, IWebEditable
    {
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public Guid PageFieldID { get; set; }
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public string PageFieldName { get; set; }

        /// <summary>
        /// Checks in order: whether DatasourceContentType.IsWSS is set, whether a field is
        /// configured, and whether it resolves in the current list. The error text names whichever
        /// identifier was used for the lookup.
        /// </summary>
        protected override string DesignTimeHtml
        {
            get
            {
                if (DatasourceContentType.IsWSS)
                {
                    return "This filter web part can only be used in publishing sites of Microsoft Office SharePoint Server.";
                }
                else
                {
                    if (PageFieldID == Guid.Empty && string.IsNullOrEmpty(PageFieldName))
                    {
                        return "Please select a field.";
                    }
                    else
                    {
                        if (PageField != null)
                        {
                            return string.Format("This webpart sends the value of the page field '{0}' to connected webparts.", PageField.Title);
                        }
                        else
                        {
                            if (PageFieldID != Guid.Empty)
                            {
                                // Format "B" writes the GUID in braces.
                                return string.Format("Field with the current ID could not be found in this list ({0}).", PageFieldID.ToString("B"));
                            }
                            else
                            {
                                return string.Format("Field with the current internal name could not be found in this list ({0}).", PageFieldName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looked up again on each access in SPContext.Current.List; null when there is no current
        /// list or no match. When an ID is set, the name is ignored even if the ID matches nothing.
        /// </summary>
        SPField PageField
        {
            get
            {
                if (SPContext.Current.List != null)
                {
                    if (PageFieldID != Guid.Empty)
                    {
                        foreach (SPField f in SPContext.Current.List.Fields)
                        {
                            if (f.Id == PageFieldID) return f;
                        }
                    }
                    else if (!string.IsNullOrEmpty(PageFieldName))
                    {
                        foreach (SPField f in SPContext.Current.List.Fields)
                        {
                            // Internal names are compared case-insensitively.
                            if (string.Compare(f.InternalName, PageFieldName, true) == 0) return f;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a single formatted value read from the item by field ID, or null when the page
        /// has no list item or the field does not resolve.
        /// </summary>
        protected override string[] GetRawFilterValues()
        {
            SPListItem li = SPContext.Current.ListItem;
            if (li != null && PageField != null)
            {
                Field f = FieldFactory.GetField(PageField);
                return new string[] { f.GetTypedValueFormatted(li[PageField.Id]) };
            }
            else return null;
        }

        /// <summary>
        /// Needs the base check plus either an ID or an internal name; whether the field exists is
        /// not checked here.
        /// </summary>
        public override bool FilterConfigured
        {
            get
            {
                if (!base.FilterConfigured) return false;
                return (PageFieldID != Guid.Empty || !string.IsNullOrEmpty(PageFieldName));
            }
        }

        /// <summary>
        /// With a WebPartManager present, the part is never hidden outside a zone; inside a zone it
        /// is hidden unless the display mode allows page design. The setter only reaches the
        /// getter's result when there is no manager.
        /// </summary>
        [Browsable(false)]
        public override bool Hidden
        {
            get
            {
                if (WebPartManager == null)
                {
                    return base.Hidden;
                }
                else
                {
                    if (Zone == null) return false;
                    return (!WebPartManager.DisplayMode.AllowPageDesign);
                }
            }
            set
            {
                base.Hidden = value;
            }
        }

        /// <summary>
        /// Mirrors Hidden: in a zone it always reports visible, and outside one only in page design
        /// mode.
        /// </summary>
        [Browsable(false)]
        public override bool Visible
        {
            get
            {
                if (WebPartManager == null)
                {
                    return base.Visible;
                }
                else
                {
                    if (Zone != null) return true;

                    return WebPartManager.DisplayMode.AllowPageDesign;
                }
            }
            set
            {
                base.Visible = value;
            }
        }


        #region IWebEditable Members
        /// <summary>
        /// Keeps every editor part from the base and appends PageColumnFilterEditor, which is given
        /// this part's ID.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            List<EditorPart> editors = new List<EditorPart>();

            EditorPartCollection baseEditorParts = base.CreateEditorParts();

            foreach (EditorPart editor in baseEditorParts)
            {
                editors.Add(editor);
            }

            editors.Add(new PageColumnFilterEditor(this.ID));
            return new EditorPartCollection(editors);
        }

        /// <summary>
        /// The editor parts edit properties of this web part itself.
        /// </summary>
        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }

        #endregion
    }
}

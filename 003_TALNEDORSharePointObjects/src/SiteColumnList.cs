/*
 * Fills a SiteObjectList with the fields of the current web, each as a SiteColumn SiteObject keyed
 * by its id in braced GUID form. One load takes every field under its internal name. The other
 * keeps only fields matching a group and a title search, adds the group and an edit-page URL, and
 * shows the internal name next to titles that differ from it. IsSiteColumn tells whether a field's
 * id is among the web's available fields.
 */
using System;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePointObjects
{
    internal class SiteColumnList : SiteObjectList
    {
        #region Constructors

        public SiteColumnList(LicensingMode licensingMode, SPSite site, SPWeb web, Guid farmID, 
            SharePointObjectsDatabase database)
            : base(licensingMode, site, web, farmID, database)
        { }

        #endregion Constructors

        #region Protected methods

        protected override void doLoadFromWeb()
        {
            foreach (SPField field in this.Web.Fields)
            {
                var so = new SiteObject(
                        field.Id.ToString("B"),
                        field.InternalName,
                        SiteObjectType.SiteColumn);
                this.Add(so);
            }
        }

        protected override void doLoadFromWeb(string groupFilter, string nameSearch)
        {
            foreach (SPField field in this.Web.Fields)
            {
                // The group must match exactly, ignoring case; an empty filter keeps every group.
                if (string.IsNullOrEmpty(groupFilter) || (String.Compare(field.Group, groupFilter, true) == 0))
                {
                    // Case-insensitive substring match on the display title, not on the internal
                    // name.
                    if (string.IsNullOrEmpty(nameSearch) || field.Title.ToLower().Contains(nameSearch.ToLower()))
                    {
                        string title = field.Title;
                        // For example, title "Due Date" with internal name "DueDate" becomes "Due
                        // Date (DueDate)"; titles equal to the name, ignoring case, stay as they
                        // are.
                        if (string.Compare(title, field.InternalName, true) != 0)
                        {
                            title += string.Format(" ({0})", field.InternalName);
                        }
                        var so = new SiteObject(
                                field.Id.ToString("B"),
                                title,
                                SiteObjectType.SiteColumn);
                        so.Group = field.Group;
                        so.Url = string.Format("{0}/_layouts/fldedit.aspx?field={1}", this.Web.Url, field.InternalName);  
                        this.Add(so);
                    }
                }
            }
        }

        public override SiteObjectType SiteObjectType
        {
            get
            {
                return SiteObjectType.SiteColumn;
            }
        }

        #endregion Protected methods

        #region Helper methods

        internal static bool IsSiteColumn(SPWeb web, SPField listField)
        {
            // Linear scan comparing ids, so it returns true only if the field is one of the web's
            // available fields.
            foreach(SPField siteCol in web.AvailableFields)
            {
                if (siteCol.Id == listField.Id)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Helper methods
    }
}

/*
 * Builds the list of site content types shown for a web. Each SPContentType in Web.ContentTypes
 * becomes a SiteObject carrying its group and a link to its management page. The license mode
 * given to the constructor decides what loads: a full license loads every content type, demo mode
 * loads only those on the demo list, and any other mode loads nothing. The second load overload
 * applies the same rules and also narrows the result by group and by name.
 */
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
    class ContentTypeList : SiteObjectList
    {        
        /// <summary>
        /// Content type IDs allowed in demo mode; it stays empty in every other mode, where it is
        /// never consulted.
        /// </summary>
        private List<string> _demoItems;        

        public ContentTypeList(LicensingMode licensingMode, Microsoft.SharePoint.SPSite site, Microsoft.SharePoint.SPWeb web, System.Guid farmID, SharePointObjectsDatabase database)
            : base(licensingMode, site, web, farmID, database)
        {
            _demoItems = new List<string>();
            if (licensingMode == LicensingMode.Demo)
            {
                _demoItems = Globals.GetDemoContentTypes();
            }             
        }

        protected override void doLoadFromWeb()
        {                            
            foreach (Microsoft.SharePoint.SPContentType cType in Web.ContentTypes)
            {
                if (LicensingMode != LicensingMode.FullLicense && LicensingMode != LicensingMode.Demo)
                {
                    continue;
                }
                if (LicensingMode == LicensingMode.Demo)
                {
                    // The ID is lower-cased before the lookup, so only demo entries stored in
                    // lower case can match.
                    if (!_demoItems.Contains(cType.Id.ToString().ToLower()))
                    {
                        continue;
                    }
                }

                SiteObject item = new SiteObject(cType.Id.ToString(), cType.Name, SiteObjectType.ContentType);                
                item.Group = cType.Group;
                // Links to the content type management page of this web, e.g. an ID of 0x0101
                // gives "<web url>/_layouts/ManageContentType.aspx?ctype=0x0101".
                item.Url = string.Format("{0}/_layouts/ManageContentType.aspx?ctype={1}", Web.Url, cType.Id.ToString());
                Add(item);
            }
        }

        protected override void doLoadFromWeb(string groupFilter, string nameSearch)
        {
            foreach (Microsoft.SharePoint.SPContentType cType in Web.ContentTypes)
            {
                if (LicensingMode != LicensingMode.FullLicense && LicensingMode != LicensingMode.Demo)
                {
                    continue;
                }
                if (LicensingMode == LicensingMode.Demo)
                {
                    if (!_demoItems.Contains(cType.Id.ToString().ToLower()))
                    {
                        continue;
                    }
                }

                // An empty group filter accepts every group; otherwise the group must equal it,
                // ignoring case. The name search is a case-insensitive substring test, so "doc"
                // matches "Document", and an empty search matches all names.
                if (string.IsNullOrEmpty(groupFilter) || string.Compare(cType.Group, groupFilter, true) == 0)
                {
                    if (string.IsNullOrEmpty(nameSearch) || cType.Name.ToLower().Contains(nameSearch.ToLower()))
                    {
                        SiteObject item = new SiteObject(cType.Id.ToString(), cType.Name, SiteObjectType.ContentType);                                       
                        item.Group = cType.Group;
                        item.Url = string.Format("{0}/_layouts/ManageContentType.aspx?ctype={1}", Web.Url, cType.Id.ToString());
                        Add(item);
                    }
                }
            }
        }        

        public override SiteObjectType SiteObjectType
        {
            get { return SiteObjectType.ContentType; }
        }
    }
}

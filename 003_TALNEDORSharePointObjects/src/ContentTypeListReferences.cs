/*
 * Records where indexed content types are used. One overload adds a reference for each list
 * content type, and optionally for each list item of that type; the other adds a reference for a
 * content type derived from an indexed parent. Each candidate's parent ID is looked up in the
 * passed SiteObjectList, and the candidate is kept only if that object is marked for indexing and
 * its scope matches the given web application, site and web. In demo mode only whitelisted parents
 * pass, and a per-parent counter shared by both overloads caps them. Kept references get site,
 * list and link data and go to the inherited Add.
 */
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
    class ContentTypeListReferences : ObjectReferenceList
    {
        private List<string> _demoItems;
        /// <summary>
        /// Per-parent-ID counters for demo mode. They are created only in demo mode, the only mode
        /// in which CountItem is called.
        /// </summary>
        private List<IndexDemoItem> _indexDemoItems;
        
        public ContentTypeListReferences(LicensingMode licensingMode)
            : base(licensingMode)
        {
            _demoItems = new List<string>();
            if (this.LicensingMode == LicensingMode.Demo)
            {
                _demoItems = Globals.GetDemoContentTypes();
                _indexDemoItems = new List<IndexDemoItem>();
            }
            
        }

       

        public override ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.ContentTypeList; }
        }

        internal void Add(Microsoft.SharePoint.SPList list, SiteObjectList objects, Microsoft.SharePoint.SPWeb web, Microsoft.SharePoint.SPSite site, Microsoft.SharePoint.Administration.SPWebApplication webApplication)
        {
            foreach (Microsoft.SharePoint.SPContentType cType in list.ContentTypes)
            {
                SiteObject siteObject = objects.GetItemById(cType.Parent.Id.ToString());
                // Content types with no matching site object, not marked for indexing, or outside
                // the object's scope are skipped before any license check.
                if (siteObject != null && siteObject.Index && Globals.MatchingScope(siteObject, webApplication, site, web))
                {
                    string refId = Globals.GetReferenceId(siteObject, cType.Parent);

                    if (LicensingMode != LicensingMode.FullLicense && LicensingMode != LicensingMode.Demo)
                    {
                        continue;
                    }
                    if (LicensingMode == LicensingMode.Demo)
                    {
                        // CountItem is reached only for whitelisted IDs, and it counts every call,
                        // skipped or not. The first five calls for a parent return 1 to 5 and
                        // pass; the sixth returns 6 and is skipped.
                        if (!_demoItems.Contains(cType.Parent.Id.ToString().ToLower()) || CountItem(cType.Parent.Id) > 5)
                        {                        
                            continue;
                        }
                    }

                    // The list ID in braces ("B" format) identifies the reference. The link below
                    // uses the plain ID form, URL-encoded, together with the list content type's
                    // own ID.
                    ObjectReference reference = new ObjectReference(list.ID.ToString("B"), list.Title, refId, ObjectReferenceType.ContentTypeList);
                    reference.Url = string.Format("{0}/_layouts/ManageContentType.aspx?List={1}&ctype={2}", web.Url, System.Web.HttpUtility.UrlEncode(list.ID.ToString()), cType.Id.ToString());
                    reference.SiteTitle = web.Title;
                    reference.SiteUrl = web.Url;
                    reference.ListTitle = list.Title;
                    reference.ListUrl = site.MakeFullUrl(list.DefaultViewUrl);
                    Add(reference);

                    // Item references are added only after the list reference was added, and they
                    // do not count toward the demo limit.
                    if (siteObject.IndexItems)
                    {
                        AddItemReferences(cType, siteObject, list, site, web, refId);
                    }
                }
            }
        }

        private void  AddItemReferences(Microsoft.SharePoint.SPContentType cType, SiteObject siteObject, Microsoft.SharePoint.SPList list, Microsoft.SharePoint.SPSite site, Microsoft.SharePoint.SPWeb web, string refId)
        {
            foreach (Microsoft.SharePoint.SPListItem spListItem in list.Items)
            {
                // Items are matched by their content type's parent ID. Every item whose content
                // type derives from the same site content type is added, and items with no content
                // type are skipped.
                if (spListItem.ContentType != null && spListItem.ContentType.Parent.Id == cType.Parent.Id)
                {
                    ObjectReference reference = new ObjectReference(spListItem.UniqueId.ToString("B"), Globals.GetItemTitle(spListItem), refId, ObjectReferenceType.ContentTypeListItem);
                    reference.Url = Globals.GetItemUrl(site.MakeFullUrl(list.DefaultViewUrl), spListItem, site.MakeFullUrl(spListItem.Url));
                    reference.SiteTitle = web.Title;
                    reference.SiteUrl = web.Url;
                    reference.ListTitle = list.Title;
                    reference.ListUrl = site.MakeFullUrl(list.DefaultViewUrl);
                    Add(reference);
                }
            }
        }

        /// <summary>
        /// Increments and returns the running count for an ID, comparing IDs as strings and
        /// ignoring case. An unseen ID gets a new entry and returns 1.
        /// </summary>
        private int CountItem(Microsoft.SharePoint.SPContentTypeId id)
        {
            foreach (IndexDemoItem item in _indexDemoItems)
            {
                if (string.Compare(id.ToString(), item.Id, true) == 0)
                {
                    item.Count += 1;
                    return item.Count;
                }    
            }

            _indexDemoItems.Add(new IndexDemoItem(id.ToString(), 1));
            return 1;
        }
      

        internal void Add(Microsoft.SharePoint.SPContentType contentType, SiteObjectList objects, Microsoft.SharePoint.SPWeb web, Microsoft.SharePoint.SPSite site, Microsoft.SharePoint.Administration.SPWebApplication webApplication)
        {
            Microsoft.SharePoint.SPContentType parent = contentType.Parent;
            SiteObject siteObject = objects.GetItemById(parent.Id.ToString());
            if (siteObject != null && siteObject.Index && Globals.MatchingScope(siteObject, webApplication, site, web))
            {
                string refId = Globals.GetReferenceId(siteObject, parent);

                // A full license always adds the reference. Demo mode adds only whitelisted
                // parents still within the limit of five shared with list references, and other
                // modes add nothing. The counter is touched only for whitelisted parents, because
                // && stops early.
                if (LicensingMode == LicensingMode.FullLicense ||
                     (LicensingMode == LicensingMode.Demo && (_demoItems.Contains(parent.Id.ToString().ToLower()) && CountItem(parent.Id) <= 5)))
                {
                    // The derived content type itself is the reference and belongs to no list, so
                    // the list title and URL are empty.
                    ObjectReference reference = new ObjectReference(contentType.Id.ToString(), contentType.Name, refId, ObjectReferenceType.ContentTypeParent);
                    reference.Url = string.Format("{0}/_layouts/ManageContentType.aspx?ctype={1}", web.Url, contentType.Id.ToString());
                    reference.SiteTitle = web.Title;
                    reference.SiteUrl = web.Url;
                    reference.ListTitle = string.Empty;
                    reference.ListUrl = string.Empty;
                    Add(reference);
                }
            }
        }
    }
}

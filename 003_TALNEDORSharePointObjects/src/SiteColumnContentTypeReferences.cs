/*
 * Collects, for one content type, a reference for each of its site columns that appears as an
 * indexed, in-scope site object, so the list holds SiteColumnContentType references. In Demo mode
 * the constructor loads the demo content type ids, and Add then handles only content types whose
 * parent id is listed.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
    internal class SiteColumnContentTypeReferences : ObjectReferenceList
    {
        private List<string> _demoItems;

        public SiteColumnContentTypeReferences(LicensingMode licensingMode) : base(licensingMode)
        {
            _demoItems = new List<string>();

            if (this.LicensingMode == TALNEDOR.SharePointObjects.LicensingMode.Demo)
            {
                _demoItems = Globals.GetDemoContentTypes();
            }
        }

        public override ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.SiteColumnContentType; }
        }

        internal void Add(SiteObjectList objects, SPWeb web, SPContentType contentType, SPSite site, SPWebApplication webApplication)
        {
            // A full license takes every content type. Demo takes one only when its parent id,
            // lowercased, is in the demo list. Any other mode adds nothing.
            if (this.LicensingMode == LicensingMode.FullLicense || (this.LicensingMode == LicensingMode.Demo && _demoItems.Contains(contentType.Parent.Id.ToString().ToLower())))
            {
                foreach (SPFieldLink fieldLink in contentType.FieldLinks)
                {
                    // Site objects are looked up by the field id in braced "B" form, so that
                    // format has to match the Ids held in the list. A field link with no matching
                    // site object, or one that is not indexed or not in scope, is skipped.
                    SiteObject fieldObject = objects.GetItemById(fieldLink.Id.ToString("B"));
                    if (fieldObject != null && fieldObject.Index && Globals.MatchingScope(fieldObject, webApplication, site, web))
                    {
                        SPField field = web.AvailableFields[fieldLink.Id];
                        string fullId = Globals.GetReferenceId(fieldObject, field);
                        ObjectReference sr = new ObjectReference(contentType.Id.ToString(), contentType.Name, fullId, ObjectReferenceType.SiteColumnContentType);
                        sr.Url = string.Format("{0}/_layouts/ManageContentTypeField.aspx?ctype={1}&Field={2}&Fid={3}", web.Url, contentType.Id.ToString(), field.InternalName, System.Web.HttpUtility.UrlEncode(field.Id.ToString()));
                        sr.SiteTitle = web.Title;
                        sr.SiteUrl = web.Url;
                        sr.ListTitle = string.Empty;
                        sr.ListUrl = string.Empty;
                        Add(sr);
                    }
                }
            }
        }
    }
}

/*
 * Lists the site groups of the current site as SiteObject entries of type SharePointGroup, each
 * keyed by the group's numeric ID as text.
 */
using System;
using Microsoft.SharePoint;
using System.Web;

namespace TALNEDOR.SharePointObjects
{
    internal class SharePointGroupList : SiteObjectList
    {
        public SharePointGroupList(LicensingMode licensingMode, SPSite site, SPWeb web, Guid farmID, SharePointObjectsDatabase database)
            : base(licensingMode, site, web, farmID, database)
        {

        }

        /// <summary>
        /// Unlike the filtered overload, this one sets no Url on the entries.
        /// </summary>
        protected override void doLoadFromWeb()
        {
            SiteObject item;
            foreach (SPGroup group in Web.SiteGroups)
            {
                item = new SiteObject(group.ID.ToString(), group.Name, SiteObjectType.SharePointGroup);
                Add(item);
            }
        }

        /// <summary>
        /// groupFilter is not used. nameSearch matches anywhere in the name regardless of case, and
        /// an empty search keeps every group.
        /// </summary>
        protected override void doLoadFromWeb(string groupFilter, string nameSearch)
        {
            SiteObject item;
            foreach (SPGroup group in Web.SiteGroups)
            {
                if (string.IsNullOrEmpty(nameSearch) || group.Name.ToLower().Contains(nameSearch.ToLower()))
                {
                    item = new SiteObject(group.ID.ToString(), group.Name, SiteObjectType.SharePointGroup);
                    // Links each entry to the group edit page. The name is URL-encoded, so Team
                    // Members becomes Group=Team+Members.
                    item.Url = string.Format("{0}/_layouts/editgrp.aspx?Group={1}", Web.Url, HttpUtility.UrlEncode(group.Name));
                    Add(item);
                }
            }

        }

        public override SiteObjectType SiteObjectType
        {
            get { return SiteObjectType.SharePointGroup; }
        }
    }
}

/*
 * Runs the site collection's SharePoint group page, which sends any subweb request to the root
 * web. One group list is loaded from the current web, filtered by the first grid's group selection
 * and search text, and is shared by two grids that differ only in ShowIndexed. Choosing a row in
 * either grid refreshes the selected-object panel and the reference grid, which stay hidden while
 * nothing is selected. Before a selection is saved, the group is fetched by its numeric id to fill
 * in IndexId. When there is no database, loading stops early and no handlers are attached.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using TALNEDOR.SharePointObjects;
using TALNEDOR.SharePointObjects.WebControls;

namespace TALNEDOR.SharePointObjects {
    public class SharePointGroupPage : SOPageBase {
        protected WebControls.SiteObjectGrid siteObjectGrid;
        private SharePointGroupList _objectList;
        protected TableRow rowSiteObjectOptions;
        protected TableRow rowSiteObjectOptionsHeader;
        protected WebControls.SelectedObject selectedObject;
        protected WebControls.ObjectReferenceGrid referenceList;
        protected WebControls.SiteInfo siteInfo;
        protected WebControls.SiteObjectGrid siteObjectGridIndexed;
        protected System.Web.UI.WebControls.Label labelSiteObjectOptionsHeader;

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Groups belong to the site collection, so the page runs only on the root web and
            // redirects there from any subweb.
            // The root web belongs to the context site, so it is not disposed here.
            SPWeb spRootWeb = SPContext.Current.Site.RootWeb;
            if (spRootWeb.ID != SPContext.Current.Web.ID)
                SPUtility.Redirect(string.Format("{0}/_layouts/TALNEDOR/SOSharePointGroup.aspx", spRootWeb.Url),
                                   SPRedirectFlags.CheckUrl, HttpContext.Current);
            // These rows and the reference grid start hidden, and GetReferenceInfo shows them once
            // an object is selected.
            rowSiteObjectOptions.Visible = false;
            rowSiteObjectOptionsHeader.Visible = false;
            referenceList.Visible = false;
            siteObjectGrid.Title = "SharePoint Groups in this site";
            siteObjectGrid.HelpText =
                "The list below shows all sharepoint groups that are created for this site collection.";
            siteObjectGrid.HasGroups = false;
            siteObjectGrid.HasSearch = true;
            siteObjectGrid.HasHelp = false;

            siteObjectGridIndexed.Title = "Indexed SharePoint Groups";
            siteObjectGridIndexed.HelpText =
                "The list below shows all indexed sharepoint groups that are created for this site collection.";
            siteObjectGridIndexed.HasGroups = false;
            siteObjectGridIndexed.HasSearch = false;
            siteObjectGridIndexed.HasHelp = false;

            // The controls receive the database before the null check, so they still get it when
            // it is null.
            siteInfo.Database = Database;
            referenceList.Database = Database;
            selectedObject.Database = Database;
            referenceList.Title = "Object using this feature definition";
            // Without a database no list is loaded and no selection or save handlers are attached.
            if (Database == null) return;
            _objectList = new SharePointGroupList(VersionInfo.License.LicensingMode, SPContext.Current.Site,
                                                  SPContext.Current.Web,
                                                  SPFarm.Local.Id, Database);
            // The filter values come from the first grid's controls and also decide what the
            // indexed grid shows, because it shares this list.
            _objectList.LoadFromWeb(siteObjectGrid.SelectGroup.SelectedValue,
                                    siteObjectGrid.SearchSiteObject.Text);
            siteObjectGrid.ShowIndexed = false;
            siteObjectGrid.SiteObjectList = _objectList;
            siteObjectGrid.SelectedSiteObjectChanged += siteObjectGrid_SelectedSiteObjectChanged;
            // It uses the same list instance as the first grid and differs only by ShowIndexed.
            siteObjectGridIndexed.ShowIndexed = true;
            siteObjectGridIndexed.SiteObjectList = _objectList;
            siteObjectGridIndexed.SelectedSiteObjectChanged += siteObjectGrid_SelectedSiteObjectChanged;
            // Passing null on every load resets the panel and hides the rows that depend on a
            // selection.
            GetReferenceInfo(null);
            selectedObject.BeforeSave += selectedObject_BeforeSave;
        }

        /// <summary>
        /// The site object's Id must parse as an integer: for example, "12" looks up group 12 in
        /// the current web's SiteGroups, while "abc" throws. A null site object is ignored.
        /// </summary>
        private void selectedObject_BeforeSave(SiteObject siteObject) {
            if (siteObject == null) return;
            int id = 0;
            if (!int.TryParse(siteObject.Id, out id))
                throw new Exception(string.Format("'{0}' is not a valid group ID.", siteObject.Id));
            SPGroup group = SPContext.Current.Web.SiteGroups.GetByID(id);
            // InternalName and DisplayName both store group.Name, and any other value, including
            // Id, stores the numeric id as text, such as "12".
            switch (siteObject.IndexByProperty) {
                case IndexByProperty.InternalName:
                    siteObject.IndexId = group.Name;
                    break;
                case IndexByProperty.DisplayName:
                    siteObject.IndexId = group.Name;
                    break;
                default:
                    siteObject.IndexId = group.ID.ToString();
                    break;
            }
        }

        void siteObjectGrid_SelectedSiteObjectChanged(SiteObject siteObject) {
            GetReferenceInfo(siteObject);
        }

        /// <summary>
        /// Used by OnLoad and by the selection handler: a null object hides the option rows and the
        /// reference grid, a non-null one shows them, and both child controls are refreshed in
        /// either case.
        /// </summary>
        private void GetReferenceInfo(SiteObject selected) {
            selectedObject.GetReferenceInfo(selected);
            rowSiteObjectOptionsHeader.Visible = selected != null;
            rowSiteObjectOptions.Visible = selected != null;
            referenceList.Visible = selected != null;
            referenceList.GetReferenceInfo(selected, VersionInfo.License.LicensingMode);
        }

        protected override bool RequireSiteAdministrator {
            get { return true; }
        }
    }
}

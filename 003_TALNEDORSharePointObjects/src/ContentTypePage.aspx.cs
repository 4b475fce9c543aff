/*
 * Backs a page that lists the content types of the current web in two grids, one for all of them
 * and one for those marked indexed, and shows the options and references of the one a user picks.
 * OnLoad configures the controls and hands each the shared Database, then builds one
 * ContentTypeList and binds it to both grids before wiring the selection and save handlers. A
 * selection in either grid goes through GetReferenceInfo, which shows or hides the option rows and
 * reference list together. Before the selected object is saved, its IndexId is filled from the
 * live content type.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace TALNEDOR.SharePointObjects
{
    public class ContentTypePage : SOPageBase
    {
        protected WebControls.SiteObjectGrid siteObjectGrid;
        private ContentTypeList _objectList;
        protected TableRow rowSiteObjectOptions;
        protected TableRow rowSiteObjectOptionsHeader;
        protected WebControls.SelectedObject selectedObject;
        protected WebControls.ObjectReferenceGrid referenceList;
        protected WebControls.SiteInfo siteInfo;
        protected WebControls.SiteObjectGrid siteObjectGridIndexed;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Start with the options and references hidden; GetReferenceInfo shows them again only
            // when an object is selected.
            rowSiteObjectOptions.Visible = false;
            rowSiteObjectOptionsHeader.Visible = false;
            referenceList.Visible = false;

            siteObjectGrid.Title = "Content Types in this site";
            siteObjectGrid.HelpText = "The list below shows all content types that are defined on this site.";
            siteObjectGrid.HasGroups = true;
            siteObjectGrid.HasSearch = true;
            siteObjectGrid.HasHelp = false;

            siteObjectGridIndexed.Title = "Indexed Site columns";
            siteObjectGridIndexed.HelpText = "The list below shows all indexed site columns that are defined on this site.";
            siteObjectGridIndexed.HasGroups = false;
            siteObjectGridIndexed.HasSearch = false;
            siteObjectGridIndexed.HasHelp = false;


            // The controls get Database before the null check, so they receive it even when no
            // database is available and the grids stay unbound.
            siteInfo.Database = Database;
            referenceList.Database = Database;
            selectedObject.Database = Database;
            referenceList.Title = "Object using this content type";

            if (Database == null)
            {
                return;
            }

            _objectList = new ContentTypeList(VersionInfo.License.LicensingMode, Microsoft.SharePoint.SPContext.Current.Site,
                SPContext.Current.Web,
                SPFarm.Local.Id,
                Database);

            // The list is filtered by the group drop-down value and the search box text posted
            // with this request.
            _objectList.LoadFromWeb(siteObjectGrid.SelectGroup.SelectedValue, siteObjectGrid.SearchSiteObject.Text);

            siteObjectGrid.ShowIndexed = false;
            siteObjectGrid.SiteObjectList = _objectList;
            // Handlers are attached on every load, because the page object and its event
            // subscriptions are created anew for each request.
            siteObjectGrid.SelectedSiteObjectChanged += siteObjectGrid_SelectedSiteObjectChanged;

            // Both grids share the same list object; ShowIndexed decides which subset each one
            // displays.
            siteObjectGridIndexed.ShowIndexed = true;
            siteObjectGridIndexed.SiteObjectList = _objectList;
            siteObjectGridIndexed.SelectedSiteObjectChanged += siteObjectGrid_SelectedSiteObjectChanged;

            SetupGroups();
            // Resets the detail area to the no-selection state; a grid's selection change event
            // calls GetReferenceInfo again with the chosen object.
            GetReferenceInfo(null);

            selectedObject.BeforeSave += selectedObject_BeforeSave;
        }

        /// <summary>
        /// Obtain all available groups from this site and add them
        /// to the option list.
        /// </summary>
        private void SetupGroups()
        {
            // Items are added only on the first request, so a postback does not add the
            // placeholder and the groups a second time.
            if (Page.IsPostBack == false)
            {
                siteObjectGrid.SelectGroup.Items.Add(new ListItem("-- Select a group --", String.Empty));

                List<String> groups = new List<String>();
                // Collects each distinct group name once and then sorts them, so the drop-down
                // shows the groups in order after a placeholder whose value is empty.
                foreach (SPContentType contentType in SPContext.Current.Web.ContentTypes)
                {
                    if (!groups.Contains(contentType.Group))
                    {
                        groups.Add(contentType.Group);
                    }
                }
                groups.Sort();

                foreach (String item in groups)
                {
                    siteObjectGrid.SelectGroup.Items.Add(item);
                }
            }
        }

        void selectedObject_BeforeSave(SiteObject siteObject)
        {
            if (siteObject == null)
            {
                return;
            }

            // The object's Id is parsed as a content type id to fetch the live content type from
            // the current web.
            SPContentType contentType = SPContext.Current.Web.ContentTypes[new SPContentTypeId(siteObject.Id)];

            switch (siteObject.IndexByProperty)
            {
                case IndexByProperty.InternalName:
                    siteObject.IndexId = contentType.Name;
                    break;
                case IndexByProperty.DisplayName:
                    siteObject.IndexId = contentType.Name;
                    break;
                // Any other IndexByProperty value stores the content type id string instead of its
                // name.
                default:
                    siteObject.IndexId = contentType.Id.ToString();
                    break;
            }
        }

        void siteObjectGrid_SelectedSiteObjectChanged(SiteObject siteObject)
        {
            GetReferenceInfo(siteObject);
        }

        private void GetReferenceInfo(SiteObject selected)
        {
            selectedObject.GetReferenceInfo(selected);

            // The three controls share one visibility, so the option rows and the references
            // appear or disappear together.
            rowSiteObjectOptionsHeader.Visible = (selected == null ? false : true);
            rowSiteObjectOptions.Visible = (selected == null ? false : true);
            referenceList.Visible = (selected == null ? false : true);

            referenceList.GetReferenceInfo(selected,VersionInfo.License.LicensingMode);
        }

        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }
    }
}

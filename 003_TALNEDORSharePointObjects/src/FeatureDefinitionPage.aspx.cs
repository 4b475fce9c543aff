/*
 * Builds the page that lists the farm's feature definitions. On every load it gives two grids one
 * shared FeatureDefinitionList: one grid shows unindexed definitions and the other shows indexed
 * ones. Both grids are wired to the same selection handler. Picking a definition in either grid
 * sets its index options and fills the selected-object panel and the reference list, which stay
 * hidden until something is selected. Before the selected object is saved, its index key is taken
 * from the farm feature definition with the same Id.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using TALNEDOR.SharePointObjects.WebControls;
using System.Linq;

namespace TALNEDOR.SharePointObjects
{
    public class FeatureDefinitionPage : SOPageBase
    {
        protected SiteObjectGrid siteObjectGrid;
        private FeatureDefinitionList _objectList;

        protected TableRow rowSiteObjectOptions;
        protected TableRow rowSiteObjectOptionsHeader;
        protected SelectedObject selectedObject;
        protected ObjectReferenceGrid referenceList;
        protected SiteInfo siteInfo;
        protected SiteObjectGrid siteObjectGridIndexed;
        protected Label labelSiteObjectOptionsHeader;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // These are hidden on every load; GetReferenceInfo below, and a selection event raised
            // later in the same request, decide whether they are shown again.
            rowSiteObjectOptions.Visible = false;
            rowSiteObjectOptionsHeader.Visible = false;
            referenceList.Visible = false;

            siteObjectGrid.Title = "Feature Definitions in this farm";
            siteObjectGrid.HelpText = "The list below shows all feature definitions that are installed for this SharePoint farm.";
            siteObjectGrid.HasGroups = true;
            siteObjectGrid.HasSearch = true;
            siteObjectGrid.HasHelp = false;

            siteObjectGridIndexed.Title = "Indexed Feature Definitions";
            siteObjectGridIndexed.HelpText = "The list below shows all indexed feature definitions that are installed for this SharePoint farm.";
            siteObjectGridIndexed.HasGroups = false;
            siteObjectGridIndexed.HasSearch = false;
            siteObjectGridIndexed.HasHelp = false;

            // The child controls get the database before the null check, so they receive null too
            // when no database is registered.
            siteInfo.Database = Database;
            referenceList.Database = Database;
            selectedObject.Database = Database;

            referenceList.Title = "Object using this feature definition";

            // Without a database the grids get no list and no handlers are attached, so nothing
            // can be selected on this page.
            if (Database == null)
            {
                return;
            }

            // The list is filtered by the scope and search text the user posted back, and both
            // grids share this one instance.
            _objectList = new FeatureDefinitionList(this.VersionInfo.License.LicensingMode, SPContext.Current.Site, SPContext.Current.Web, SPFarm.Local.Id, Database);
            _objectList.LoadFromWeb(siteObjectGrid.SelectGroup.SelectedValue, siteObjectGrid.SearchSiteObject.Text);

            siteObjectGrid.ShowIndexed = false;
            siteObjectGrid.SiteObjectList = _objectList;
            // Handlers are attached on every request because event subscriptions are not kept
            // across postbacks; without them a selection would not reach this page.
            siteObjectGrid.SelectedSiteObjectChanged += new SiteObjectGrid.SelectedSiteObjectChangedHandler(siteObjectGrid_SelectedSiteObjectChanged);

            siteObjectGridIndexed.ShowIndexed = true;
            siteObjectGridIndexed.SiteObjectList = _objectList;
            siteObjectGridIndexed.SelectedSiteObjectChanged += new SiteObjectGrid.SelectedSiteObjectChangedHandler(siteObjectGrid_SelectedSiteObjectChanged);

            SetupGroups();
            // Each request starts with nothing selected; a selection event raised after OnLoad
            // replaces this state.
            GetReferenceInfo(null);

            selectedObject.BeforeSave += new SelectedObject.BeforeSaveHandler(selectedObject_BeforeSave);
        }

        private void SetupGroups()
        {
            // The list is built only on the first request; on postbacks the existing items are
            // kept, so the user's chosen scope is not reset.
            if (!Page.IsPostBack)
            {
                siteObjectGrid.SelectGroup.Items.Add(new ListItem("-- Select a scope --", string.Empty));
                List<string> groupList = new List<string>();
                // Each distinct scope name is collected once and then sorted, so a farm with Farm,
                // Site and Web features gets those three entries after the empty-valued
                // placeholder.
                foreach (SPFeatureDefinition item in SPFarm.Local.FeatureDefinitions)
                {
                    if (!groupList.Contains(item.Scope.ToString()))
                    {
                        groupList.Add(item.Scope.ToString());
                    }
                }

                groupList.Sort();
                foreach (string group in groupList)
                {
                    siteObjectGrid.SelectGroup.Items.Add(group);
                }
            }
        }

        private void selectedObject_BeforeSave(SiteObject siteObject)
        {
            if (siteObject == null)
            {
                return;
            }

            // The object's Id must be the Guid string of an installed feature definition, since
            // the Guid constructor throws on any other text.
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[new Guid(siteObject.Id)];

            switch (siteObject.IndexByProperty)
            {
                case IndexByProperty.InternalName:
                    {
                        siteObject.IndexId = definition.Name;
                        break;
                    }
                case IndexByProperty.DisplayName:
                    {
                        siteObject.IndexId = definition.Name;
                        break;
                    }
                default:
                    {
                        // Any other property, Id included, indexes by the Guid in braced form: 32
                        // hex digits in hyphenated groups inside curly braces.
                        siteObject.IndexId = definition.Id.ToString("B");
                        break;
                    }
            }
        }

        private void siteObjectGrid_SelectedSiteObjectChanged(SiteObject siteObject)
        {
            // A newly selected definition always starts indexed by Id at farm scope, which
            // BeforeSave turns into the braced Guid unless the user changes it first.
            siteObject.IndexByProperty = IndexByProperty.Id;
            siteObject.IndexScope = ObjectReferenceScope.Farm;
            GetReferenceInfo(siteObject);
        }

        private void GetReferenceInfo(SiteObject selected)
        {
            selectedObject.GetReferenceInfo(selected);

            // Null hides both option rows and the reference list; any selection shows all three.
            rowSiteObjectOptionsHeader.Visible = !(selected == null);
            rowSiteObjectOptions.Visible = !(selected == null);
            referenceList.Visible = !(selected == null);

            referenceList.GetReferenceInfo(selected, this.VersionInfo.License.LicensingMode);
        }

        protected override bool RequireSiteAdministrator
        {
            get { return true; }
        }
    }
}

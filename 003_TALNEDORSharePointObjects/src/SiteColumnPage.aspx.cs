/*
 * Shows the site columns of the current site in two grids, one for all columns and one for indexed
 * columns, and both are fed by one SiteColumnList. Selecting a column in either grid passes it to
 * GetReferenceInfo, which shows its details and the objects that use it. Before a selected object
 * is saved, its IndexId is filled in from the matching SPField.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace TALNEDOR.SharePointObjects
{
	public class SiteColumnPage : SOPageBase
	{

		#region Control declarations
		protected global::TALNEDOR.SharePointObjects.WebControls.SiteObjectGrid siteObjectGrid;
		protected global::System.Web.UI.WebControls.TableRow rowSiteObjectOptions;
		protected global::System.Web.UI.WebControls.TableRow rowSiteObjectOptionsHeader;
		protected global::TALNEDOR.SharePointObjects.WebControls.SelectedObject selectedObject;
		protected global::TALNEDOR.SharePointObjects.WebControls.ObjectReferenceGrid referenceList;
		protected global::TALNEDOR.SharePointObjects.WebControls.SiteInfo siteInfo;
		protected global::TALNEDOR.SharePointObjects.WebControls.SiteObjectGrid siteObjectGridIndexed;
		#endregion

		private SiteColumnList _siteObjectList;

		protected override bool RequireSiteAdministrator
		{
			get { return true; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The option rows and the reference list stay hidden until a column is selected.
			rowSiteObjectOptions.Visible = false;
			rowSiteObjectOptionsHeader.Visible = false;
			referenceList.Visible = false;

			siteObjectGrid.Title = "Site columns in this site";
			siteObjectGrid.HelpText = "The list below shows all site columns that are defined on this site.";
			siteObjectGrid.HasGroups = true;
			siteObjectGrid.HasSearch = true;
			siteObjectGrid.HasHelp = false;

			siteObjectGridIndexed.Title = "Indexed Site columns";
			siteObjectGridIndexed.HelpText = "The list below shows all indexed site columns that are defined on this site.";
			siteObjectGridIndexed.HasGroups = false;
			siteObjectGridIndexed.HasSearch = false;
			siteObjectGridIndexed.HasHelp = false;

			siteInfo.Database = this.Database;
			referenceList.Database = this.Database;
			selectedObject.Database = this.Database;

			referenceList.Title = "Object using this site column";

			// Without a database the controls still receive the null Database, but no list is
			// loaded and no handlers are attached.
			if (Database == null)
				return;

			_siteObjectList = new SiteColumnList(VersionInfo.License.LicensingMode, SPContext.Current.Site, SPContext.Current.Web, SPFarm.Local.Id, this.Database);
			// On the first request the group dropdown is still empty, because SetupGroups fills it
			// later. The list therefore loads with an empty group value and no search text.
			_siteObjectList.LoadFromWeb(siteObjectGrid.SelectGroup.SelectedValue, siteObjectGrid.SearchSiteObject.Text);


            siteObjectGrid.ShowIndexed = false;
			siteObjectGrid.SiteObjectList = _siteObjectList;
			siteObjectGrid.SelectedSiteObjectChanged += new WebControls.SiteObjectGrid.SelectedSiteObjectChangedHandler(siteObjectGrid_SelectedSiteObjectChanged);

			siteObjectGridIndexed.ShowIndexed = true;
			siteObjectGridIndexed.SiteObjectList = _siteObjectList;
			siteObjectGridIndexed.SelectedSiteObjectChanged += new WebControls.SiteObjectGrid.SelectedSiteObjectChangedHandler(siteObjectGrid_SelectedSiteObjectChanged);

			SetupGroups();
			// Passing null resets the detail controls and hides the option rows on every load. A
			// grid's selection event, raised after load, can then show them again.
			GetReferenceInfo(null);

            selectedObject.BeforeSave += new WebControls.SelectedObject.BeforeSaveHandler(selectedObject_BeforeSave);
		}

        void selectedObject_BeforeSave(SiteObject siteObject)
        {
            if (siteObject == null)
                return;
            // siteObject.Id must hold a GUID string, which is used to look the column up among the
            // current web's fields.
            SPField field = SPContext.Current.Web.Fields[new Guid(siteObject.Id)];
            switch (siteObject.IndexByProperty)
            {
                case IndexByProperty.InternalName:
                    siteObject.IndexId = field.InternalName;
                    break;
                case IndexByProperty.DisplayName:
                    siteObject.IndexId = field.Title;
                    break;
                default:
                    // Any other IndexByProperty value uses the field ID in braced form.
                    siteObject.IndexId = field.Id.ToString("B");
                    break;
            }
        }

		private void siteObjectGrid_SelectedSiteObjectChanged(SiteObject siteObject)
		{
			GetReferenceInfo(siteObject);
		}

		private void GetReferenceInfo(SiteObject selected)
		{
			selectedObject.GetReferenceInfo(selected);
			rowSiteObjectOptionsHeader.Visible = selected != null;
			rowSiteObjectOptions.Visible = selected != null;

			referenceList.Visible = selected != null;
			referenceList.GetReferenceInfo(selected, VersionInfo.License.LicensingMode);
		}

		private void SetupGroups()
		{
			// Items are added only on the first request, so postbacks do not add them a second
			// time.
			if (Page.IsPostBack == false)
			{
				siteObjectGrid.SelectGroup.Items.Add(new ListItem("-- Select a group --", string.Empty));
				List<string> groups = new List<string>();
				// Each distinct group name is kept once and the names are then sorted, so the
				// dropdown shows the placeholder followed by the groups in order.
				foreach (SPField field in SPContext.Current.Web.Fields)
				{
					if (!groups.Contains(field.Group))
						groups.Add(field.Group);
				}
				groups.Sort();
				foreach (string group in groups)
				{
					siteObjectGrid.SelectGroup.Items.Add(group);
				}
			}
		}
	}
}

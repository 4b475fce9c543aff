/*
 * Lets a site administrator create, provision, upgrade or delete the add-in's database from one
 * page. On each load, InitUI reads the Database property, fills the labels and picks one action
 * for the main button, which it stores in _action. The click handlers run after OnLoad in the same
 * request, switch on that value and then redirect back to this URL, so the next load shows the new
 * state. The delete button works beside this flow, unprovisioning and deleting any database that
 * exists.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace TALNEDOR.SharePointObjects
{
	public class DatabaseSetupPage : SOPageBase
	{
		#region Control declarations

		protected global::System.Web.UI.WebControls.Label labelVersion;
		protected global::System.Web.UI.WebControls.Label labelServer;
		protected global::System.Web.UI.WebControls.Label labelDatabase;
		protected global::System.Web.UI.WebControls.Label labelStatus;
		protected global::System.Web.UI.WebControls.Label labelCreated;
		protected global::System.Web.UI.WebControls.Label labelCreatedBy;
		protected global::System.Web.UI.WebControls.Button buttonCreatePage;
		protected global::System.Web.UI.WebControls.Button buttonCancel;
		protected global::System.Web.UI.WebControls.Button buttonDelete;
		protected global::System.Web.UI.WebControls.Label labelEndDate;
		protected global::System.Web.UI.WebControls.Label labelLicenseType;
		protected global::Microsoft.SharePoint.WebControls.InputFormSection licensingSection;
		#endregion

		/// <summary>
		/// Empty means no action. InitUI rebuilds it on every request, so a click acts on the
		/// database state found during that postback's load, not on what the page showed earlier.
		/// </summary>
		private string _action = string.Empty;

		protected override bool RequireSiteAdministrator
		{
			get { return true; }
		}
		protected override void OnLoad(EventArgs e)
		{
			try
			{
				licensingSection.Visible = false;

				InitUI();
			}
			catch (Exception ex)
			{
				labelStatus.Text = string.Format("General error while getting the information: {0}.", ex.Message);
				labelStatus.ForeColor = System.Drawing.Color.Red;
				labelStatus.Font.Bold = true;
			}
			// If InitUI throws, the button stays enabled only when it had already set an action
			// before the failure.
			buttonCreatePage.Enabled = !string.IsNullOrEmpty(_action);

			// Handlers are attached on every request, including postbacks. Attaching them here,
			// before ASP.NET raises postback events, lets the clicks reach them.
			buttonCreatePage.Click += new EventHandler(buttonCreatePage_Click);
			buttonCancel.Click +=new EventHandler(buttonCancel_Click);
			buttonDelete.Click += new EventHandler(buttonDelete_Click);

			base.OnLoad(e);
		}

		void buttonCancel_Click(object sender, EventArgs e)
		{
			SPUtility.Redirect(SPContext.Current.Web.ServerRelativeUrl, SPRedirectFlags.DoNotEncodeUrl ,HttpContext.Current);
		}

		private void InitUI()
		{
			// Every label starts at N/A so that fields the current state does not fill never keep
			// text from an earlier state.
			_action = string.Empty;
			labelVersion.Text = "N/A";
			labelCreated.Text = "N/A";
			labelCreatedBy.Text = "N/A";
			labelLicenseType.Text = "N/A";
			labelEndDate.Text = "N/A";
			labelDatabase.Text = "N/A";
			labelServer.Text = "N/A";


			// The branches are checked in order: no database object, database not yet provisioned,
			// out-of-date version, then up to date. Only the last two read the version and license
			// data.
			if (Database == null)
			{
				buttonCreatePage.Text = "Create";
				_action = "create";
				labelStatus.Text = "Database does not exist. Click the 'Create' button to create the database.";
				labelStatus.ForeColor = System.Drawing.Color.Red;
				labelStatus.Font.Bold = true;
			}
			else if (Database.Exists == false)
			{
				buttonCreatePage.Text = "Configure";
				_action = "configure";
				labelStatus.Text = "Database has not been configured. Click the 'Configure' button to configure the database.";
				labelStatus.ForeColor = System.Drawing.Color.Orange;
				labelStatus.Font.Bold = true;
			}
			else if (Database.NeedsUpgrade)
			{
				buttonCreatePage.Text = "Upgrade";
				_action = "upgrade";
				labelStatus.Text = "Database needs an upgrade. Click the 'Upgrade' button to upgrade the database to the latest version.";
				labelVersion.Text = Database.VersionInfo.DatabaseVersion.ToString();
				labelCreated.Text = Database.VersionInfo.Created.ToString(SPContext.Current.Web.Locale);
				labelCreatedBy.Text = Database.VersionInfo.CreatedBy;
				labelStatus.ForeColor = System.Drawing.Color.Orange;
				labelStatus.Font.Bold = true;
				labelLicenseType.Text = Database.VersionInfo.License.LicensingMode.ToString();
				labelEndDate.Text = Database.VersionInfo.License.EndDate.ToString(SPContext.Current.Web.Locale);
			}
			else
			{
				buttonCreatePage.Text = "OK";
				_action = "close";
				labelStatus.Text = "Database is up to date. No further action required.";
				labelVersion.Text = Database.VersionInfo.DatabaseVersion.ToString();
				labelCreated.Text = Database.VersionInfo.Created.ToString(SPContext.Current.Web.Locale);
				labelCreatedBy.Text = Database.VersionInfo.CreatedBy;
				labelStatus.ForeColor = System.Drawing.Color.Green;
				labelStatus.Font.Bold = true;
				labelLicenseType.Text = Database.VersionInfo.License.LicensingMode.ToString();
				labelEndDate.Text = Database.VersionInfo.License.EndDate.ToString(SPContext.Current.Web.Locale);
			}

			// Name and server are shown for every state except a missing database.
			if (Database != null)
			{
				labelDatabase.Text = Database.Name;
				labelServer.Text = Database.Server.Name;
			}

		}

		private void buttonCreatePage_Click(object sender, EventArgs e)
		{
			// An action not matched here, including empty, falls straight through to the reload
			// redirect.
			switch (_action)
			{
				case "create":
					// A new database object is created and saved first, and Provision then builds
					// the database itself only when Exists is false.
					Database = SharePointObjectsDatabase.Create();
					Database.Update();
					if (Database.Exists == false)
						Database.Provision();
					break;

				case "configure":
					if (Database.Exists == false)
						Database.Provision();
					break;

				case "upgrade":
					if (Database.NeedsUpgrade)
						Database.Upgrade();
					break;

				case "close":
					SPUtility.Redirect(SPContext.Current.Web.ServerRelativeUrl, SPRedirectFlags.DoNotEncodeUrl, HttpContext.Current);
					break;
			}
			// Requesting the current URL again makes InitUI run against the changed database.
			SPUtility.Redirect(Page.Request.Url.ToString(), SPRedirectFlags.DoNotEncodeUrl, HttpContext.Current);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			// Unprovision runs before Delete. A missing or unprovisioned database is skipped, and
			// the page just reloads.
			if (Database != null && Database.Exists)
			{
				Database.Unprovision();
				Database.Delete();
			}
			SPUtility.Redirect(Page.Request.Url.ToString(), SPRedirectFlags.DoNotEncodeUrl, HttpContext.Current);
		}
	}
}

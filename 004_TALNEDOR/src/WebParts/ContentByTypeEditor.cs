/*
 * A layouts-page dialog that edits the stored configuration of a ContentByTypeWebPart. On the
 * first request it finds the web part by the pageUrl and storageKey query values, parses its XML
 * into a view-state DatasourceConfiguration and hands it, with a lazily built datasource, to three
 * configuration controls. Postbacks check the form digest and reattach the same view-state
 * objects. The dialog's OK button makes the controls write back, saves the XML to the web part and
 * registers a closing script. A site opened in OnInit is disposed in OnUnload.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    public class ContentByTypeEditor : UnsecuredLayoutsPageBase, ICallbackEventHandler
    {
        private const string DISPLAYDATAFORMATSTRING = "[{0}]";
        private const string ContentByTypeHelpKey = "ContentByTypeEditorHelp";

        /// <summary>
        /// Set by SaveData on failure and written out HTML-encoded after the page in Render.
        /// </summary>
        private Exception _exception = null;

        /// <summary>
        /// _currentSite stays null when the context web is used, and DisposeSPWeb relies on that to
        /// decide what to dispose.
        /// </summary>
        private SPSite _currentSite;
        private SPWeb _currentWeb;

        protected Literal dialogDescription;
        protected Literal dialogTitle;

        protected ContentTypeConfiguration contentTypeConfiguration;
        protected FieldsConfiguration fieldsConfiguration;
        protected Panel panelGrid;
        protected GridConfiguration gridConfiguration;

        protected System.Web.UI.WebControls.Image pickerIcon;

        private string _selectedDatasource;
        private GridDatasource _datasource;

        protected GridDatasource Datasource
        {
            get
            {
                // Returns null until a datasource ID is set; the first access after that builds,
                // configures and caches the datasource for the rest of the request.
                if (!string.IsNullOrEmpty(CurrentConfiguration.DatasourceID))
                {
                    if (_datasource == null)
                    {
                        _datasource = GridDatasource.GetDatasource(CurrentConfiguration);
                        // The check is an exact type match, so only a DatasourceContentType itself
                        // is given the web.
                        if (_datasource.GetType() == typeof(DatasourceContentType))
                            ((DatasourceContentType)_datasource).Web = _currentWeb;
                        _datasource.ReadConfiguration(CurrentConfiguration);
                    }
                    return _datasource;
                }
                return null;
            }
        }

        private DatasourceConfiguration CurrentConfiguration
        {
            get
            {
                // Kept in view state so edits survive postbacks, which means
                // DatasourceConfiguration must be serializable; the getter creates an empty one on
                // first access, so it is never null.
                if (ViewState["CurrentConfiguration"] == null)
                {
                    ViewState["CurrentConfiguration"] = new DatasourceConfiguration();
                }
                return (DatasourceConfiguration)ViewState["CurrentConfiguration"];
            }
            set
            {
                ViewState["CurrentConfiguration"] = value;
            }
        }

        private DatasourceConfiguration EditConfiguration
        {
            get
            {
                // A second configuration under the key "fieldsConfiguration", given to the fields
                // and grid controls as their EditConfiguration.
                if (ViewState["fieldsConfiguration"] == null)
                {
                    ViewState["fieldsConfiguration"] = new DatasourceConfiguration();
                }
                return (DatasourceConfiguration)ViewState["fieldsConfiguration"];
            }
            set
            {
                ViewState["fieldsConfiguration"] = value;
            }
        }

        public SPLimitedWebPartManager WebPartManager
        {
            get
            {
                if (_currentWeb != null)
                {
                    // Each access creates a new manager in shared scope for PageUrl, which callers
                    // dispose with using; it reads _currentWeb, so it is null before InitSPWeb
                    // runs.
                    return _currentWeb.GetLimitedWebPartManager(PageUrl, PersonalizationScope.Shared);
                }
                return null;
            }
        }


        private string PageUrl
        {
            // Decoded page URL taken from the query string and kept in view state across
            // postbacks.
            get { return (string)(ViewState["pageUrl"] ?? string.Empty); }
            set { ViewState["pageUrl"] = value; }
        }

        private string SiteUrl
        {
            get { return (string)(ViewState["siteUrl"] ?? string.Empty); }
            set { ViewState["siteUrl"] = value; }
        }

        private SPSite CurrentSite
        {
            get
            {
                // Opens the site from SiteUrl when InitSPWeb has not already done so.
                if (_currentSite == null)
                {
                    _currentSite = new SPSite(SiteUrl);
                }
                return _currentSite;
            }
        }

        private SPWeb CurrentWeb
        {
            get
            {
                if (_currentWeb == null)
                {
                    _currentWeb = CurrentSite.OpenWeb();
                }
                return _currentWeb;
            }
        }


        private string RelativeResourcePath
        {
            get { return (string)(ViewState["relativeResourcePath"] ?? string.Empty); }
            set { ViewState["relativeResourcePath"] = value; }
        }

        private object listControlOptionsCache
        {
            get { return ViewState["listControlOptionsCache"]; }
            set { ViewState["listControlOptionsCache"] = value; }
        }

        private string StorageKey
        {
            // Key of the edited web part in the manager's WebParts collection.
            get { return (string)ViewState["storageKey"] ?? string.Empty; }
            set { ViewState["storageKey"] = value; }
        }
        /// <summary>
        /// Gets the current site and URL from the query string parameters.
        /// </summary>
        private void InitSPWeb()
        {
            // Query values overwrite view state only when present, so a postback without them
            // keeps the values from the first request.
            if (Request.QueryString["storageKey"] != null)
                StorageKey = Request.QueryString["storageKey"];
            if (Request.QueryString["pageUrl"] != null)
                PageUrl = HttpUtility.UrlDecode(Request.QueryString["pageUrl"]);
            if (Request.QueryString["siteUrl"] != null)
                SiteUrl = HttpUtility.UrlDecode(Request.QueryString["siteUrl"]);
            // With no site URL the context web is used and _currentSite stays null, which keeps
            // DisposeSPWeb from disposing the context web.
            if(SiteUrl == string.Empty)
            {
                _currentWeb = SPContext.Current.Web;
            }
            else
            {
                _currentSite = new SPSite(SiteUrl);
                _currentWeb = _currentSite.OpenWeb();
            }
            // All three configuration controls get the same web here, in OnInit, before any load
            // logic runs.
            contentTypeConfiguration.Web = _currentWeb;
            fieldsConfiguration.Web = _currentWeb;
            gridConfiguration.Web = _currentWeb;
        }
        /// <summary>
        /// Releases the SPSite and SPWeb instances opened from the site URL; the context web is
        /// left open.
        /// </summary>
        private void DisposeSPWeb()
        {
            if (_currentWeb != null && _currentSite != null)
                _currentWeb.Dispose();
            if (_currentSite != null)
                _currentSite.Dispose();
        }

        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);
                InitSPWeb();
                // Attached on every request, postbacks included, because event subscriptions are
                // not kept in view state.
                contentTypeConfiguration.SelectedContentTypeChanged+=new EventHandler(contentTypeConfiguration_SelectedContentTypeChanged);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("OnInit: {0} - {1}", ex.Message, ex.InnerException));
                throw;
            }
        }

        void contentTypeConfiguration_SelectedContentTypeChanged(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // Changing the content type drops the chosen fields and resets the field and grid
                // controls, so fields of the previous type are not carried over.
                CurrentConfiguration.Fields.Clear();
                if (fieldsConfiguration != null)
                    fieldsConfiguration.Clear();
                if (gridConfiguration != null)
                    gridConfiguration.Clear();
            }
        }

        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // The closing script is registered only after a valid page and a successful save;
                // otherwise the dialog stays open and Render shows the error.
                if (SaveData())
                {
                    string script = "ConfigurationSaved();";
                    Page.ClientScript.RegisterStartupScript(typeof(ContentByTypeEditor), "CloseCBTEditForm", script, true);
                }
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            DisposeSPWeb();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                ((DialogMaster)Master).OkButton.Click += new EventHandler(ButtonOK_Click);
                ((DialogMaster)Master).HelpKey = ContentByTypeHelpKey;

 
                //Hook up call back
                ClientScriptManager cs = Page.ClientScript;
                // Builds client code that sends arg to RaiseCallbackEvent and passes the reply to
                // the client function ReceiveServerData.
                string eventRef = cs.GetCallbackEventReference(this, "arg", "ReceiveServerData", "");
                // Doubled braces come out as literal braces in the generated function body.
                string script = string.Format(CultureInfo.CurrentCulture, "function CallServerToSave(arg, context) {{ {0}; }}", new object[] { eventRef });
                cs.RegisterClientScriptBlock(GetType(), "CallServerToSave", script, true);

                if (Page.IsPostBack)
                {
                    // A postback without a valid SharePoint form digest is rejected before any
                    // configuration is touched.
                    if (!SPUtility.ValidateFormDigest())
                    {
                        throw new SPException("The form digest for this page is not valid. Refresh the page and try again.");
                    }
                    // Postbacks only reattach the view-state configurations to the controls; the
                    // stored XML is read on the first request alone.
                    SetConfigurationControl();
                }
                else
                {
                    ConfigureDialog();
                    RetrieveConfiguration();
                }
                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Onload: {0} - {1}", ex.Message, ex.InnerException));
                throw;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs again after event handlers have run, so the controls render with the view-state
            // configuration as it stands now.
            SetConfigurationControl();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                base.Render(writer);
                if (_exception != null)
                    writer.Write(string.Format("Error getting webpart: {0}", HttpUtility.HtmlEncode(_exception.Message)));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Render: {0} - {1}", ex.Message, ex.InnerException));
                throw;
            }
        }

        private void ConfigureDialog()
        {
            try
            {
                dialogTitle.Text = "Content By Type configuration editor";
                pickerIcon.ImageUrl = "/_layouts/images/actionssettings.gif";
                dialogDescription.Text = "Use this editor to configure your Content By Type WebPart. Configure the datasource, select and configure the fields you want the webpart to display and configure the display options.";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("ConfigureDialog: {0} - {1}", ex.Message, ex.InnerException));
                throw;
            }

        }

        private bool SaveData()
        {
            try
            {
                // The controls are reattached and then write their edits into CurrentConfiguration
                // before it is serialized.
                SetConfigurationControl();
                WriteConfiguration();
                // The manager and the web it opens are released after each use.
                using (SPLimitedWebPartManager spWebPartManager = WebPartManager)
                using (SPWeb webPartManagerWeb = spWebPartManager.Web)
                {
                    System.Web.UI.WebControls.WebParts.WebPart webPart = spWebPartManager.WebParts[StorageKey];
                    // The cast throws if the key names another web part type, and the catch turns
                    // that into a false return with the message shown.
                    ContentByTypeWebPart cbtWebPart = (ContentByTypeWebPart)webPart;
                    cbtWebPart.Configuration = CurrentConfiguration.WriteXml();
                    spWebPartManager.SaveChanges(webPart);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Render shows the failure, so the dialog stays open with its message.
                _exception = ex;
                return false;
            }
        }

        private void ReadConfiguration()
        {
            if (CurrentConfiguration == null)
                return;
            contentTypeConfiguration.ReadConfiguration();
            fieldsConfiguration.ReadConfiguration();
            gridConfiguration.ReadConfiguration();
        }

        private void WriteConfiguration()
        {
            contentTypeConfiguration.WriteConfiguration();
            fieldsConfiguration.WriteConfiguration(false);
            gridConfiguration.WriteConfiguration();
        }

        /// <summary>
        /// Called on every postback load, before saving and again in OnPreRender, so each control
        /// works on the current view-state objects.
        /// </summary>
        private void SetConfigurationControl()
        {
            contentTypeConfiguration.CurrentConfiguration = CurrentConfiguration;
            contentTypeConfiguration.Datasource = Datasource;

            fieldsConfiguration.CurrentConfiguration = CurrentConfiguration;
            fieldsConfiguration.EditConfiguration = EditConfiguration;
            fieldsConfiguration.Datasource = Datasource;

            gridConfiguration.CurrentConfiguration = CurrentConfiguration;
            gridConfiguration.EditConfiguration = EditConfiguration;
            gridConfiguration.Datasource = Datasource;
        }

        private void RetrieveConfiguration()
        {
            try
            {
                using (SPLimitedWebPartManager spWebPartManager = WebPartManager)
                using (SPWeb webPartManagerWeb = spWebPartManager.Web)
                {
                    System.Web.UI.WebControls.WebParts.WebPart webPart = spWebPartManager.WebParts[StorageKey];
                    ContentByTypeWebPart cbtWebPart = (ContentByTypeWebPart)webPart;
                    // An empty stored configuration starts a fresh one; otherwise the stored XML
                    // is parsed.
                    if (cbtWebPart.Configuration == string.Empty)
                        CurrentConfiguration = new DatasourceConfiguration();
                    else
                        CurrentConfiguration = DatasourceConfiguration.ReadXml(cbtWebPart.Configuration);
                    SetConfigurationControl();
                    // The first datasource declared by the web part is used; if it has none, the
                    // exception is traced and rethrown.
                    _selectedDatasource = cbtWebPart.DataSources[0].Id;
                    SetSelectedDatasource();
                    ReadConfiguration();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("RetrieveConfiguration: {0}", ex.ToString()));
                throw;
            }

        }

        private void SetSelectedDatasource()
        {
            CurrentConfiguration.DatasourceID = _selectedDatasource;
        }

        private string returnValueCallBack;

        public string GetCallbackResult()
        {
            return returnValueCallBack;
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            // The callback always answers with an empty string and ignores its argument.
            returnValueCallBack = string.Empty;
        }
    }
}

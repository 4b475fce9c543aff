/*
 * Provides two SharePoint user controls. SiteInfo shows the current web's title and the time it
 * was last indexed, and offers a button that starts the indexing timer job with elevated rights.
 * It hides that button when no database is set or the job is not installed. SelectedObject shows
 * one chosen site object and lets the user set whether and how it is indexed: a caller passes the
 * object in through GetReferenceInfo, and OnPreRender copies its settings into the inputs. The
 * save button then writes site info and the object's options to the database and reloads the page.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePointObjects.WebControls
{
    public class SiteInfo : System.Web.UI.UserControl
    {
        // control objects
        protected System.Web.UI.WebControls.Label labelSiteTitle;
        protected System.Web.UI.WebControls.Label labelIndexed;
        protected System.Web.UI.WebControls.LinkButton runIndex;

        # region " member "

        /// <summary>
        /// Must be set through Database before OnLoad runs; while it is null, GetSiteInfo shows an
        /// error instead of site info.
        /// </summary>
        private SharePointObjectsDatabase _database;

        #endregion member

        #region " initialization "

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Postback events are raised after Load, so attaching the handler here on every
            // request is early enough for the click to reach runIndex_Click.
            runIndex.Click += new EventHandler(runIndex_Click);
            this.GetSiteInfo();
        }

        #endregion initialization

        #region " event handlers "

        private void runIndex_Click(object sender, EventArgs e)
        {
            // The job lookup and start run under SharePoint's elevated account instead of the
            // current user's.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                Indexer.FindAndStartJob();
                return;
            });

            // Redirecting to the same URL reloads the page with a fresh request, which rebuilds
            // the labels, and a browser refresh does not resend the click.
            SPUtility.Redirect(this.Page.Request.Url.ToString(), SPRedirectFlags.Static, System.Web.HttpContext.Current);
        }

        #endregion event handlers

        #region " internal methods "

        public SharePointObjectsDatabase Database
        {
            get { return _database; }
            set { _database = value; }
        }
        #endregion internal methods

        #region " private methods "

        /// <summary>
        /// The checks run in order, first for a missing database and then for a missing timer job;
        /// each failure shows a bold red message and hides the run button. Only when both checks
        /// pass is the index date looked up.
        /// </summary>
        private void GetSiteInfo()
        {
            runIndex.Visible = true;
            labelSiteTitle.Text = SPContext.Current.Web.Title;

            if (Database == null)
            {
                labelIndexed.Text = "No SharePoint Objects Database found.";
                labelIndexed.ForeColor = System.Drawing.Color.Red;
                labelIndexed.Font.Bold = true;
                runIndex.Visible = false;
                return;
            }

            if (Indexer.JobIsInstalled() == false)
            {
                labelIndexed.Text = "SharePoint Objects Timerjob not installed.";
                labelIndexed.ForeColor = System.Drawing.Color.Red;
                labelIndexed.Font.Bold = true;
                runIndex.Visible = false;
                return;
            }

            SiteInfoStore storeSite = new SiteInfoStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID,
                                                            SPContext.Current.Site.WebApplication.Id, SPContext.Current.Site.WebApplication.Farm.Id, Database);

            // The date is formatted with the web's locale, so each web shows dates in its own
            // culture's format.
            if (storeSite.GetInfo())
                labelIndexed.Text = string.Format(SPContext.Current.Web.Locale, "{0}", storeSite.Indexed);
            else
                labelIndexed.Text = "This site has not been indexed.";
        }

        #endregion private methods
    }

    public class SelectedObject : System.Web.UI.UserControl
    {
        protected HyperLink linkSelectedSiteObject;
        protected Label labelIndexScope;
        protected DropDownList selectIndexScope;
        protected Label labelindexBy;
        protected DropDownList selectIndexBy;
        protected Button buttonSaveOptions;

        #region " members "

        /// <summary>
        /// Holds the object shown and edited here. GetReferenceInfo sets it, and OnPreRender and
        /// the save handler read it. As a plain field it lasts only for the current request.
        /// </summary>
        private SiteObject _selected;

        #endregion

        #region " events "

        internal delegate void BeforeSaveHandler(SiteObject siteObject);
        internal delegate void OnSelectItemHandler(SiteObject siteObject);

        /// <summary>
        /// Raised just before the selected object is written, so a subscriber can still change it.
        /// </summary>
        internal event BeforeSaveHandler BeforeSave;
        /// <summary>
        /// Raised when GetReferenceInfo receives an object whose Id differs from the current one,
        /// before the link is updated.
        /// </summary>
        internal event OnSelectItemHandler SelectItem;

        #endregion events
        #region " properties "

        private SharePointObjectsDatabase _database;
        public SharePointObjectsDatabase Database
        {
            get { return _database; }
            set { _database = value; }
        }
        #endregion initialization

        #region " initialization "

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetupSelectedObject();
            buttonSaveOptions.Click += new EventHandler(buttonSaveOptions_Click);
        }

        #endregion initialization

        #region " private methods "

        protected CheckBox indexObject;
        protected CheckBox indexItems;

        private void SetupSelectedObject()
        {
            // populate the scope dropdown list once on page load
            if (!Page.IsPostBack)
            {
                selectIndexScope.AutoPostBack = false;
                
                // This empty-valued prompt item is what the save handler treats as no choice.
                selectIndexScope.Items.Add(new ListItem("-- Select an index scope --", string.Empty));

                // check the current site url, are we feature or a list?
                SiteObjectType objectType = Globals.GetSiteObjectTypeFromUrl(Page.Request.Url);
                
                // Feature definitions get only the farm scope and the Id property, both
                // preselected, and the index items checkbox is hidden. Every other object type
                // gets four scopes with Web preselected and three properties with Id preselected.
                if (objectType == SiteObjectType.FeatureDefinition)
                {
                    ListItem webScope = new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Farm), ObjectReferenceScope.Farm.ToString());
                    webScope.Selected = true;
                    selectIndexScope.Items.Add(webScope);

                    selectIndexBy.AutoPostBack = false;
                    selectIndexBy.Items.Add(new ListItem("-- Select a property --", string.Empty));
                    ListItem idProperty = new ListItem(Globals.IndexByPropertyDescription(IndexByProperty.Id), IndexByProperty.Id.ToString());
                    idProperty.Selected = true;
                    selectIndexBy.Items.Add(idProperty);


                    indexItems.Visible = false;
                }
                else
                {
                    ListItem webScope = new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Web), ObjectReferenceScope.Web.ToString());
                    webScope.Selected = true;
                    selectIndexScope.Items.Add(webScope);
                    selectIndexScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.SiteCollection), ObjectReferenceScope.SiteCollection.ToString()));
                    selectIndexScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.WebApplication), ObjectReferenceScope.WebApplication.ToString()));
                    selectIndexScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Farm), ObjectReferenceScope.Farm.ToString()));

                    selectIndexBy.AutoPostBack = false;
                    selectIndexBy.Items.Add(new ListItem("-- Select a property --", string.Empty));
                    ListItem idProperty = new ListItem(Globals.IndexByPropertyDescription(IndexByProperty.Id), IndexByProperty.Id.ToString());
                    idProperty.Selected = true;
                    selectIndexBy.Items.Add(idProperty);
                    selectIndexBy.Items.Add(new ListItem(Globals.IndexByPropertyDescription(IndexByProperty.DisplayName), IndexByProperty.DisplayName.ToString()));
                    selectIndexBy.Items.Add(new ListItem(Globals.IndexByPropertyDescription(IndexByProperty.InternalName), IndexByProperty.InternalName.ToString()));

                    indexItems.Visible = true;
                }
            }
        }

        /// <summary>
        /// Saves info about the current site and the index options of the selected object
        /// </summary>
        private void buttonSaveOptions_Click(object sender, EventArgs e)
        {
            // Saving site info first puts the current web's titles and URLs on record together
            // with the object options.
            SaveSiteInfo();

            SiteObjectStore store = new SiteObjectStore(SPFarm.Local.Id, SPContext.Current.Site.WebApplication.Id, SPContext.Current.Site.ID, SPContext.Current.Web.ID, Database);

            // _selected must already hold the object passed in through GetReferenceInfo during
            // this request; the checkbox states overwrite its Index and IndexItems flags.
            _selected.Index = this.indexObject.Checked;
            _selected.IndexItems = this.indexItems.Checked;

            // The empty-valued prompt item leaves the stored property or scope as it is.
            if (this.selectIndexBy.SelectedValue != string.Empty)
            {
                // Enum.Parse turns a posted value such as "DisplayName" back into the member whose
                // ToString produced that item value.
                _selected.IndexByProperty = (IndexByProperty)Enum.Parse(typeof(IndexByProperty), this.selectIndexBy.SelectedValue);
            }
            if (this.selectIndexScope.SelectedValue != string.Empty)
            {
                _selected.IndexScope = (ObjectReferenceScope)Enum.Parse(typeof(ObjectReferenceScope), this.selectIndexScope.SelectedValue);
            }

            // BeforeSave subscribers run after the form values are applied, so they see the final
            // values and can change them before UpdateSiteObject writes them.
            this.OnBeforeSave(_selected);
            store.UpdateSiteObject(_selected);

            SPUtility.Redirect(Page.Request.Url.ToString(), SPRedirectFlags.Static, System.Web.HttpContext.Current);
        }

        #endregion private methods

        #region " internal methods "

        /// <summary>
        /// Only a non-null object whose Id differs from the current one, compared case-sensitively,
        /// is taken. Passing the same object again does not raise SelectItem a second time.
        /// </summary>
        internal void GetReferenceInfo(SiteObject selected)
        {
            // check what's changed before updating: only load on first selection
            if (selected != null && (_selected == null || string.Compare(selected.Id, _selected.Id) != 0))
            {
                this.OnSelectItem(selected);

                linkSelectedSiteObject.Text = System.Web.HttpUtility.HtmlEncode(selected.Name);
                // An object without a URL links back to the current page in the same window; one
                // with a URL opens it in a new window.
                if (string.IsNullOrEmpty(selected.Url))
                {
                    linkSelectedSiteObject.Target = string.Empty;
                    linkSelectedSiteObject.NavigateUrl = Page.Request.Url.ToString();
                }
                else
                {
                    linkSelectedSiteObject.Target = "_blank";
                    linkSelectedSiteObject.NavigateUrl = selected.Url;
                }

                _selected = selected;
            }
        }

        private void OnSelectItem(SiteObject selected)
        {
            if (SelectItem != null)
                this.SelectItem(selected);
        }

        private void OnBeforeSave(SiteObject selected)
        {
            if (BeforeSave != null)
                this.BeforeSave(selected);
        }

        /// <summary>
        /// PreRender runs after the click handlers, so whenever an object is selected the inputs
        /// show its values and replace what the user posted.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (_selected != null)
            {
                indexObject.Checked = _selected.Index;
                indexItems.Checked = _selected.IndexItems;

                // The item values were written with ToString in SetupSelectedObject, so these enum
                // names must match those values.
                selectIndexBy.SelectedValue = _selected.IndexByProperty.ToString();
                selectIndexScope.SelectedValue = _selected.IndexScope.ToString();
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// Saves the same values as SiteInfoStore.IndexComplete, but Indexed stays at
        /// DateTime.MinValue, so the save sends IndexDate as a database null.
        /// </summary>
        private void SaveSiteInfo()
        {
            // The root web belongs to the context site, so it is not disposed here.
            SPWeb webRoot = SPContext.Current.Site.RootWeb;
            SiteInfoStore storeSite = new SiteInfoStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID, 
                                                        SPContext.Current.Site.WebApplication.Id, SPContext.Current.Site.WebApplication.Farm.Id,
                                                        SPContext.Current.Web.Title, SPContext.Current.Web.Url, 
                                                        webRoot.Title, webRoot.Url, Database);

            storeSite.SaveSiteInfo();
        }

        #endregion internal methods
    }
}

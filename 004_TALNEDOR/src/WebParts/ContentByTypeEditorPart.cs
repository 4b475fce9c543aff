/*
 * Editor part for a BaseDataWebPart that holds no settings of its own. It shows a link that opens
 * a configuration page in a modal dialog, and registers the script behind that link. On first load
 * it copies the web part's Configuration string into view state. ApplyChanges and SyncChanges move
 * nothing between this part and the web part.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using TALNEDOR.SharePoint.Shared;


namespace TALNEDOR.WebParts
{
    public class ContentByTypeEditorPart : EditorBase
    {
        private string CurrentConfiguration {
            get {
                // Yields an empty string when nothing is stored yet, which OnLoad takes to mean
                // not yet copied.
                return ((string)(this.ViewState["currentConfiguration"])) ?? string.Empty;
            }
            set {
                this.ViewState["currentConfiguration"] = value;
            }
        }
        
        public ContentByTypeEditorPart(string webPartID)
        {
            // Including the web part id keeps editor parts for different web parts apart on one
            // page.
            this.ID = string.Format("ContentByTypeConfiguration{0}", webPartID);
            this.Title = "Configuration";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            // The copy happens once, and later postbacks keep the stored value; an empty
            // Configuration on the web part leaves it empty, so the copy is tried again next load.
            if((CurrentConfiguration.Length == 0))
            {
                CurrentConfiguration = WebPart.Configuration;
            }
            this.EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            string url = string.Format("<a href=\"javascript:OpenConfigurationEditorDialog();\" alt=\"{0}\" title=\"{0}\">{1}</a>", "Open the Content By Type Configuration Editor", "Open the Configuration Editor");
            this.Controls.Add(new LiteralControl("<p>Use the Content By Type editor to configure your webpart. Open the configuration editor by clicking the link below.<br /></p><p>" + url + ".</p>"));
			base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            RegisterOpenScript();
            base.OnPreRender(e);
        }

        /// <summary>
        /// Skips registration when the edited part isn't a BaseDataWebPart. The function opens the
        /// editor page in an 840 by 840 pixel modal dialog. It passes the encoded current page URL
        /// and site URL, with the web part id as storage key.
        /// </summary>
        protected void RegisterOpenScript()
        {
            if ((this.WebPart == null))
            {
                return;
            }
            string scriptKey = string.Format("OpenScriptKey_{0}", this.WebPart.ID);
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            script.Append("function OpenConfigurationEditorDialog(){");
            script.Append("var sReturnValue; ");
            script.Append("sReturnValue = window.showModalDialog");
            script.AppendFormat("(\"/_layouts/TALNEDOR/ContentByTypeEditor.v13.aspx?pageUrl={0}&storageKey={1}&siteUrl={2}\"",
                System.Web.HttpUtility.UrlEncode(System.Web.HttpContext.Current.Request.Url.ToString()), // pageUrl
                this.WebPart.ID, // storageKey
                System.Web.HttpUtility.UrlEncode(SPContext.Current.Web.Url) // siteUrl
                );
            script.Append(",\"\",\"dialogWidth:840px; dialogHeight:840px;");
            script.Append("status:no;help:no\");");
            script.Append("}");

            // Keyed by web part id, so each web part's block is registered once per page.
            if ((!Page.ClientScript.IsClientScriptBlockRegistered(scriptKey)))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(ContentByTypeEditorPart), scriptKey, script.ToString(), true);
            }
        }

        public override bool ApplyChanges()
        {
            // Reports success without changing the web part.
            return true;
        }

        public override void SyncChanges()
        {
        }
    }
}

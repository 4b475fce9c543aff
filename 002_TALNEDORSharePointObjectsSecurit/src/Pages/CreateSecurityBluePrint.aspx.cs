/*
 * Runs a security blueprint once for the current site from a form page. The button handlers are
 * attached in OnLoad, before the postback events are raised. Create builds a SecurityBluePrint
 * from the library site URL, sets its end points, runs it on the current web and redirects to the
 * URL it returns. Cancel goes back to the current web.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace TALNEDOR.SharePointObjects.SecurityBluePrint.Pages
{
    public partial class CreateSecurityBluePrint : LayoutsPageBase
    {
        protected System.Web.UI.WebControls.Button buttonCreateBluePrint;
        protected System.Web.UI.WebControls.Button buttonCancel;
        protected System.Web.UI.WebControls.Label labelCurrentSite;
        protected System.Web.UI.WebControls.Label labelUrl;
        protected System.Web.UI.WebControls.TextBox editLibrarySiteUrl;
        protected System.Web.UI.WebControls.TextBox editEndPoints;

        protected override void OnLoad(EventArgs e)
        {
            // Button events.
            this.buttonCreateBluePrint.Click += new EventHandler(this.buttonCreateBluePrint_Click);
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.labelCurrentSite.Text = SPContext.Current.Web.Title;
            this.labelUrl.Text = SPContext.Current.Web.Url;

            base.OnLoad(e);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Microsoft.SharePoint.Utilities.SPUtility.Redirect(
                SPContext.Current.Web.ServerRelativeUrl,
                SPRedirectFlags.Static,
                HttpContext.Current);
        }

        private void buttonCreateBluePrint_Click(object sender, EventArgs e)
        {
            SecurityBluePrint bp = new SecurityBluePrint(this.editLibrarySiteUrl.Text);
            // One entry per line becomes a semicolon-separated list, the same format the timer job
            // stores.
            bp.EndPoints = this.editEndPoints.Text.Replace("\r\n", ";");

            // The string returned by Run is used directly as the redirect target.
            string redirectUrl = bp.Run(SPContext.Current.Web);
            Microsoft.SharePoint.Utilities.SPUtility.Redirect(
                    redirectUrl,
                    SPRedirectFlags.Static,
                    HttpContext.Current);
        }
    }
}

/*
 * Provides an admin page for editing the blueprint timer job registered on a chosen web
 * application. On first load, and whenever the web application selector changes, the form is
 * cleared and refilled from the job found by name in that application's job definitions, with the
 * stored semicolon-separated end points shown one per line. On OK the title, schedule, library
 * site URL and end points are written back into the same job, with line breaks turned back into
 * semicolons, saved with Update, and the user is sent to the applications page. Cancel goes there
 * without saving.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using TALNEDOR.SharePointObjects.SecurityBluePrint.Timerjobs;

namespace TALNEDOR.SharePointObjects.SecurityBluePrint.Pages
{
    public partial class CreateBluePrintsTimerJobSettings : LayoutsPageBase
    {
        /// <summary>
        /// The selected web application decides which job the page reads and writes; with no
        /// current item, nothing is loaded or saved.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.WebApplicationSelector selectWebApplication;
        protected System.Web.UI.WebControls.Label labelStatus;
        protected System.Web.UI.WebControls.TextBox editTitle;
        protected Microsoft.SharePoint.WebControls.SchedulePicker schedulePicker;
        protected System.Web.UI.WebControls.TextBox editLibrarySiteUrl;
        protected System.Web.UI.WebControls.TextBox editEndPoints;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!this.Page.IsPostBack)
            {
                // Passing nulls works because the handler ignores its arguments; on postbacks the
                // fields keep what the user posted instead of being reloaded from the job.
                this.OnSelectorContextChange(null, null);
            }
        }

        private void InitUI()
        {
            this.labelStatus.Text = string.Empty;
            this.schedulePicker.ScheduleString =  string.Empty;
            this.editTitle.Text = string.Empty;
            this.editEndPoints.Text = string.Empty;
        }

        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.Default, this.Context);
        }

        protected void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.selectWebApplication.CurrentItem != null)
            {
                // The job is looked up again on each click; if no job with that name exists,
                // nothing is saved and there is no redirect.
                SPJobDefinition timerJob = this.JobDefinition;
                if (timerJob == null)
                {
                    return;
                }

                timerJob.Title = this.editTitle.Text;
                // An invalid picker entry keeps the job's current schedule instead of overwriting
                // it.
                timerJob.Schedule = (schedulePicker.IsValid) ? schedulePicker.Schedule : timerJob.Schedule;

                // Hashtable.Add throws on a duplicate key, so an existing key is assigned instead.
                if (timerJob.Properties.ContainsKey("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"))
                {
                    timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"] = this.editLibrarySiteUrl.Text;
                }
                else
                {
                    timerJob.Properties.Add("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl", this.editLibrarySiteUrl.Text);
                }

                // Each text-box line becomes one entry, e.g. lines "a" and "b" are stored as
                // "a;b", the format the timer job hands to SecurityBluePrint.
                string endPoints = this.editEndPoints.Text.Replace("\r\n", ";");
                if (timerJob.Properties.ContainsKey("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"))
                {
                    timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"] = endPoints;
                }
                else
                {
                    timerJob.Properties.Add("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints", endPoints);
                }

                // Update persists the title, schedule and properties; without it every change
                // above is lost.
                timerJob.Update();


                SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.Default, this.Context);
            }
        }

        /// <summary>
        /// Linear search by the fixed internal job name that the feature receiver uses when it
        /// creates the job; returns null when no application is selected or no job matches.
        /// </summary>
        private SPJobDefinition JobDefinition
        {
            get
            {
                SPWebApplication webApp = this.selectWebApplication.CurrentItem;
                if (webApp != null)
                {
                    foreach (SPJobDefinition definition in webApp.JobDefinitions)
                    {
                        if (definition.Name == "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob")
                        {
                            return definition;
                        }
                    }
                }
                return null;
            }
        }

        protected void OnSelectorContextChange(object objSender, EventArgs evtargs)
        {
            this.InitUI();

            if (this.selectWebApplication.CurrentItem != null)
            {
                SPJobDefinition timerJob = this.JobDefinition;
                if (timerJob == null)
                {
                    this.labelStatus.Text = "The timer job is not available in this web application.";
                    return;
                }

                // DateTime.MinValue is shown as N/A instead of a date.
                this.labelStatus.Text = string.Format("Timer job found: last run time={0}.", (timerJob.LastRunTime == DateTime.MinValue) ? "N/A" : timerJob.LastRunTime.ToString());
                this.schedulePicker.ScheduleString = timerJob.Schedule.ToString();

                this.editTitle.Text = timerJob.Title;
                // The library URL is reset here because InitUI does not clear it.
                this.editLibrarySiteUrl.Text = string.Empty;
                if(timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"] != null)
                {
                    this.editLibrarySiteUrl.Text = timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"].ToString();
                }
                if (timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"] != null)
                {
                    // Reverses the save step: "a;b" is shown as two lines.
                    this.editEndPoints.Text = timerJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"].ToString().Replace(";", "\r\n");
                }
            }
            else
            {
                this.labelStatus.Text = "No web application selected.";
            }
        }
    }
}

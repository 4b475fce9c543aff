/*
 * Backs an administration page that edits the title and schedule of the indexer timer job in a web
 * application chosen with a selector. Loading the page or changing the selection resets the form
 * and fills it from the job found by JobDefinition. OK writes the edited values back and returns
 * to the applications page, while Cancel returns without saving.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Security.Principal;
using System.Web;
using Microsoft.SharePoint.Utilities;

namespace TALNEDOR.SharePointObjects
{
    public class TimerJobSettings : LayoutsPageBase
    {
        protected WebApplicationSelector selectWebApplication;
        protected Label labelStatus;
        protected TextBox editTitle;
        protected SchedulePicker schedulePicker;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Page.IsPostBack != true)
            {
                // On the first request the form is filled for the web application the selector
                // starts with.
                this.OnSelectorContextChange(null, null);
            }
        }

        private void InitUI()
        {
            labelStatus.Text = String.Empty;
            schedulePicker.ScheduleString = String.Empty;
            editTitle.Text = String.Empty;

            schedulePicker.Enabled = true;
            editTitle.Enabled = true;

        }

        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.Default, Context);
        }

        protected void buttonOK_Click(object sender, EventArgs e)
        {
            if (selectWebApplication.CurrentItem != null)
            {
                SPJobDefinition jobDefinition = JobDefinition;

                // If the job is missing, nothing is saved and the page stays open.
                if (jobDefinition == null)
                {
                    return;
                }

                // update
                jobDefinition.Title = editTitle.Text;
                // An invalid schedule keeps the job's current schedule, while the title is still
                // saved.
                jobDefinition.Schedule = (schedulePicker.IsValid ? schedulePicker.Schedule : jobDefinition.Schedule);
                jobDefinition.Update();

                SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.Default, Context);
            }
        }

        private SPJobDefinition JobDefinition
        {
            get
            {
                SPWebApplication spWebApplication = selectWebApplication.CurrentItem;
                if (spWebApplication != null)
                {
                    // The job is found by scanning the web application's job definitions for the
                    // indexer's fixed name; the first match is returned.
                    foreach (SPJobDefinition job in spWebApplication.JobDefinitions)
                    {
                        if (job.Name == "TALNEDOR.SharePointObjects.IndexerJob")
                        {
                            return job;
                        }
                    }
                }
                return null;
            }
        }

        protected void OnSelectorContextChange(object objSender, EventArgs evtargs)
        {
            // Clearing and enabling the inputs first keeps values and disabled states from a
            // previously selected web application from lingering.
            InitUI();

            if (selectWebApplication.CurrentItem != null)
            {
                SPJobDefinition job = JobDefinition ;

                if (job  == null)
                {
                    labelStatus.Text = "The timer job is not available in this web application.";
                    // With no job there is nothing to edit, so both inputs are disabled.
                    schedulePicker.Enabled = false;
                    editTitle.Enabled = false;

                    return;
                }
                else
                {
                    // A LastRunTime of DateTime.MinValue is shown as N/A instead of a date.
                    labelStatus.Text = string.Format("Timer job found: last run time={0}.",
                        (job.LastRunTime == DateTime.MinValue ? "N/A" : job.LastRunTime.ToString()));
                    schedulePicker.ScheduleString = job.Schedule.ToString();
                    editTitle.Text = job.Title;
                }
            }
            else
            {
                labelStatus.Text = "No web application selected.";
                schedulePicker.Enabled = false;
                editTitle.Enabled = false;
            }
        }
    }
}

using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TALNEDOR.SharePointObjects.SecurityBluePrint.Timerjobs;

namespace TALNEDOR.SharePointObjects.SecurityBluePrint.FeatureReceivers
{
    /// <summary>
    /// Scoped to a web application; Parent is cast to SPWebApplication, so activating it at another
    /// scope gives null and fails on the job lookup.
    /// </summary>
    public class SecurityBluePrintTimerJobFeatureReceiver : SPFeatureReceiver
    {

        /// <summary>
        /// Occurs after a Feature is activated.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"></see> object that represents the properties of the event.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webapp = properties.Feature.Parent as SPWebApplication;

            // first remove existing one
            foreach (SPJobDefinition job in webapp.JobDefinitions)
            {
                // The loop stops after the first match because the collection is changed by the
                // delete.
                if (job.Name == "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob")
                {
                    job.Delete();
                    break;
                }
            }
            // then redefine existing one
            CreateBluePrintsTimerJob createBPsJob = new CreateBluePrintsTimerJob("TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob", webapp);
            foreach (SPFeatureProperty fp in properties.Feature.Properties)
            {
                // Empty feature properties are skipped, leaving that key unset so the defaults
                // below apply.
                if (!string.IsNullOrEmpty(fp.Name) && !string.IsNullOrEmpty(fp.Value))
                {
                    if (createBPsJob.Properties.ContainsKey(fp.Name))
                    {
                        createBPsJob.Properties[fp.Name] = fp.Value;
                    }
                    else
                    {
                        createBPsJob.Properties.Add(fp.Name, fp.Value);
                    }
                }
            }

            // Execute Time:
            int hour = 0;
            int minute = 0;
            //
            string[] executeTime = null;
            if (createBPsJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.Time"] != null)
            {
                // Time is expected as "H:M", e.g. "2:30" gives hour 2, minute 30. Unparsable parts
                // become 0 and a missing minute stays 0.
                executeTime = createBPsJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.Time"].ToString().Split(':');
            }
            if (executeTime != null)
            {
                int.TryParse(executeTime[0], out hour);
                if (executeTime.Length > 1)
                {
                    int.TryParse(executeTime[1], out minute);
                }
            }

            // Execute Schedule
            string schedule = "day"; // default is day, near to execution time
            // Accepted values are "day", "week" and "hour", case-insensitive; anything else falls
            // back to daily.
            if (createBPsJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.Schedule"] != null)
            {
                schedule = createBPsJob.Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.Schedule"].ToString();
            }
            switch (schedule.ToLower())
            {
                case "day":
                default:
                    SPDailySchedule daily = new SPDailySchedule();
                    daily.BeginHour = hour;
                    daily.BeginMinute = minute;
                    daily.BeginSecond = 0;
                    // The job may start anywhere in a window of up to one hour after the begin
                    // time, e.g. 2:30 to 3:00 for "2:30"; from hour 23 it ends at 23:59.
                    daily.EndHour = Math.Min(daily.BeginHour + 1, 23);
                    daily.EndMinute = daily.BeginHour == 23 ? 59 : 0;
                    daily.EndSecond = 0;
                    createBPsJob.Schedule = daily;
                    break;

                case "week":
                    SPWeeklySchedule weekly = new SPWeeklySchedule();
                    // The weekly run is fixed to Sunday; the Time property chooses only the hour
                    // and minute.
                    weekly.BeginDayOfWeek = System.DayOfWeek.Sunday;
                    weekly.BeginHour = hour;
                    weekly.BeginMinute = minute;
                    weekly.BeginSecond = 0;
                    weekly.EndDayOfWeek = System.DayOfWeek.Sunday;
                    weekly.EndHour = Math.Min(weekly.BeginHour + 1, 23);
                    weekly.EndMinute = weekly.BeginHour == 23 ? 59 : 0;
                    weekly.EndSecond = 0;
                    createBPsJob.Schedule = weekly;
                    break;

                case "hour":
                    SPHourlySchedule hourly = new SPHourlySchedule();
                    // An hourly schedule uses only the minute, so the hour from Time is ignored.
                    hourly.BeginMinute = minute;
                    createBPsJob.Schedule = hourly;
                    break;

            }

            // The job must be saved with Update before Provision registers it.
            createBPsJob.Update();
            createBPsJob.Provision();
        }

        /// <summary>
        /// Occurs when a Feature is deactivated.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"></see> object that represents the properties of the event.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webapp = properties.Feature.Parent as SPWebApplication;

            // first remove existing one
            foreach (SPJobDefinition job in webapp.JobDefinitions)
            {
                if (job.Name == "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob")
                {
                    // The loop stops after the first match because the collection is changed by
                    // the delete.
                    job.Delete();
                    break;
                }
            }
        }

        /// <summary>
        /// Occurs after a Feature is installed.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"></see> object that represents the properties of the event.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Occurs when a Feature is uninstalled.
        /// </summary>
        /// <param name="properties">An <see cref="T:Microsoft.SharePoint.SPFeatureReceiverProperties"></see> object that represents the properties of the event.</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}

/*
 * Handles a web-application-scoped feature. On activation it pushes application content to the
 * local server, then replaces the web application's indexer timer job with one scheduled from the
 * feature's properties. Last, it gives that web application's pool account a login and permissions
 * in the SharePoint Objects database. The three steps run in that order, so a failure in the
 * database step leaves the new job already provisioned. Deactivation deletes the job and nothing
 * else, and install and uninstall do nothing.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Data.SqlClient;

namespace TALNEDOR.SharePointObjects
{
    public class IndexerJobInstaller : SPFeatureReceiver
    {
        /// <summary>
        /// This is used as the timer job's name, which is how an existing job is found and then
        /// replaced or deleted.
        /// </summary>
        public const string INDEXERJOB_FEATURE_ID = "TALNEDOR.SharePointObjects.IndexerJob";
        /// <summary>
        /// These are feature property keys, read after they are copied onto the job: one picks day,
        /// week or hour scheduling, and the other gives the start time.
        /// </summary>
        private const string SCHEDULESETTING = "TALNEDOR.SharePointObjects.TimerJob.Schedule";
        private const string TIMESETTING = "TALNEDOR.SharePointObjects.TimerJob.Time";

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Failures in any step are logged to the trace provider and rethrown, so the
            // activation itself fails.
            try
            {
                RegisterBreadCrumbNodes();
                InstallTimerJob(properties);
                SetupDatabaseSecurity(properties);
            }
            catch (SqlException sqlEx)
            {
                // SQL errors are replaced by a message about configuration database permissions;
                // the original SQL message goes only to the log.
                TraceProvider.WriteError(string.Format("SQL Error installing SharePoint Objects timerjob: {0}.", sqlEx.Message), "IndexerJobInstaller.FeatureActivated");
                throw new Exception("Database error while installing the SharePoint Objects timer job. Most likely you do not have enough permissions in the SharePoint configuration database to install the timerjob. See the SharePoint diagnostics logs for more details.");
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(string.Format("Error installing SharePoint Objects timerjob: {0}.", ex.Message), "IndexerJobInstaller.FeatureActivated");
                throw ex;
            }
        }

        private void SetupDatabaseSecurity(SPFeatureReceiverProperties properties)
        {
            SharePointObjectsDatabase database = SharePointObjectsDatabase.GetDatabase();
            // Activation fails if the database has not been created and registered with the farm's
            // default database instance beforehand.
            if (database == null)
            {
                throw new Exception("SharePoint Objects database not found. Check the deployment manual and setup the database.");
            }

            // Parent is cast to SPWebApplication, so the feature must be web application scoped;
            // the pool account of that web application is the login that gets access.
            SPWebApplication webApplication = properties.Feature.Parent as SPWebApplication;
            database.GrantLogin(webApplication.ApplicationPool.Username);
            database.GrantReadWritePermissions(webApplication.ApplicationPool.Username);
        }

        private void RegisterBreadCrumbNodes()
        {
            // This copies application content from installed features to the web applications on
            // this server only.
            SPWebService webservice = SPFarm.Local.Services.GetValue<SPWebService>();
            webservice.ApplyApplicationContentToLocalServer();
        }

        /// <summary>
        /// Deletes the job with the same name first, so re-activating never leaves two indexer jobs
        /// on one web application.
        /// </summary>
        private void InstallTimerJob(SPFeatureReceiverProperties properties)
        {
            SPWebApplication parent = properties.Feature.Parent as SPWebApplication;
            foreach (SPJobDefinition job in parent.JobDefinitions)
            {
                if (job.Name == INDEXERJOB_FEATURE_ID)
                {
                    job.Delete();
                    break;
                }
            }

            IndexerJob timerJob = new IndexerJob(INDEXERJOB_FEATURE_ID, parent);
            // Feature properties with an empty name or value are ignored. The others overwrite the
            // job property with the same key or are added, so the time and schedule settings come
            // from the feature definition.
            foreach (SPFeatureProperty requestedProperty in properties.Feature.Properties)
            {
                if (!string.IsNullOrEmpty(requestedProperty.Name) && !string.IsNullOrEmpty(requestedProperty.Value))
                {
                    if (timerJob.Properties.ContainsKey(requestedProperty.Name))
                    {
                        timerJob.Properties[requestedProperty.Name] = requestedProperty.Value;
                    }
                    else
                    {
                        timerJob.Properties.Add(requestedProperty.Name, requestedProperty.Value);
                    }
                }
            }

            int hour = 0;
            int min = 0;
            string[] time = null;
            if (timerJob.Properties[IndexerJobInstaller.TIMESETTING] != null)
            {
                // Expects "H:M", e.g. "3:30" gives hour 3, minute 30. A value without a colon
                // gives minute 0; unparsable parts stay 0.
                time = timerJob.Properties[IndexerJobInstaller.TIMESETTING].ToString().Split(':');
            }
            if (time != null)
            {
                int.TryParse(time[0], out hour);
                if (time.Length > 1)
                {
                    int.TryParse(time[1], out min);
                }
            }

            string schedule = "day";
            if (timerJob.Properties[IndexerJobInstaller.SCHEDULESETTING] != null)
            {
                schedule = timerJob.Properties[IndexerJobInstaller.SCHEDULESETTING].ToString();
            }

            // Matching ignores case, so "Week" picks the weekly branch. Any value other than week
            // or hour, including a misspelt one, gets the daily schedule.
            switch (schedule.ToLower())
            {
                case "day":
                default:
                    {
                        SPDailySchedule dailySchedule = new SPDailySchedule();
                        dailySchedule.BeginHour = hour;
                        dailySchedule.BeginMinute = min;
                        dailySchedule.BeginSecond = 0;
                        // The run window ends at the next full hour; from hour 23 it ends at 23:59.
                        dailySchedule.EndHour = Math.Min(dailySchedule.BeginHour + 1, 23);
                        dailySchedule.EndMinute = dailySchedule.BeginHour == 23 ? 59 : 0;
                        dailySchedule.EndSecond = 0;
                        timerJob.Schedule = dailySchedule;
                        break;
                    }
                case "week":
                    {
                        // The weekly window follows the daily rule on Sunday: a time of "22:15"
                        // gives a window from Sunday 22:15 to 23:00.
                        SPWeeklySchedule weeklySchedule = new SPWeeklySchedule();
                        weeklySchedule.BeginDayOfWeek = DayOfWeek.Sunday;
                        weeklySchedule.BeginHour = hour;
                        weeklySchedule.BeginMinute = min;
                        weeklySchedule.BeginSecond = 0;
                        weeklySchedule.EndDayOfWeek = DayOfWeek.Sunday;
                        weeklySchedule.EndHour = Math.Min(weeklySchedule.BeginHour + 1, 23);
                        weeklySchedule.EndMinute = weeklySchedule.BeginHour == 23 ? 59 : 0;
                        weeklySchedule.EndSecond = 0;
                        timerJob.Schedule = weeklySchedule;
                        break;
                    }
                case "hour":
                    {
                        // Hourly runs use only the minute and ignore the hour part of the time
                        // setting, so "3:30" runs at 30 minutes past every hour.
                        SPHourlySchedule hourSchedule = new SPHourlySchedule();
                        hourSchedule.BeginMinute = min;
                        timerJob.Schedule = hourSchedule;
                        break;
                    }
            }

            // Update stores the job with its schedule and properties before Provision is called.
            timerJob.Update();
            timerJob.Provision();
        }

        /// <summary>
        /// Removes the indexer job of the web application; the database and its grants are left
        /// in place.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication parent = properties.Feature.Parent as SPWebApplication;
            // Only the first job with the indexer name is deleted, which matches InstallTimerJob
            // keeping at most one.
            foreach (SPJobDefinition job in parent.JobDefinitions)
            {
                if (job.Name == INDEXERJOB_FEATURE_ID)
                {
                    job.Delete();
                    break;
                }
            }
        }
    }
}

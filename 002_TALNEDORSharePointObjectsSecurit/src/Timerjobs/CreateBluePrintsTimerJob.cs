/*
 * Defines a timer job that walks every site collection of its web application and runs a security
 * blueprint on each root web. It takes the library site URL and semicolon-separated end points
 * from the job's property bag, which the feature receiver fills on activation and the settings
 * page edits. Each constructor sets the same fixed title.
 */
using System;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects.SecurityBluePrint.Timerjobs
{
    /// <summary>
    /// This job definition creates a security blueprint for the root web
    /// of every site collection in the web application.
    /// </summary>
    public class CreateBluePrintsTimerJob : SPJobDefinition
    {
        private string _ProfileProperty = string.Empty;
        private string _SharedServicesProvider = string.Empty;

        public CreateBluePrintsTimerJob()
            : base()
        {
            this.Title = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob";
        }

        public CreateBluePrintsTimerJob(string jobName, SPService service, 
            SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            this.Title = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob";
        }

        /// <summary>
        /// The feature receiver uses this constructor: it binds the job to the web application with
        /// no server and a content-database lock type.
        /// </summary>
        public CreateBluePrintsTimerJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            this.Title = "TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob";
        }

        /// <summary>
        /// Executes the job for the specified content db id.
        /// </summary>
        /// <param name="contentDbId">The content db id.</param>
        public override void Execute(Guid contentDbId)
        {
            Trace.WriteLine("Start TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob");

            // contentDbId does not filter anything; the loop covers every site collection of the
            // application.
            SPSiteCollection siteCollections = this.WebApplication.Sites;
            foreach (SPSite siteCollection in siteCollections)
            {
                // Each enumerated SPSite and its root web are disposed after use, which releases
                // their resources before the next site is opened.
                using (siteCollection)
                {
                    using (SPWeb site = siteCollection.RootWeb)
                    {
                        Trace.WriteLine(string.Format("Create blueprint for rootweb {0}.", site.Url));

                        // The properties are read for every site, and each site gets a new
                        // SecurityBluePrint; a missing URL is passed as an empty string.
                        string librarySiteUrl = string.Empty;
                        if (Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"] != null)
                        {
                            librarySiteUrl = Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.LibrarySiteUrl"].ToString();
                        }
                        SecurityBluePrint bp = new SecurityBluePrint(librarySiteUrl);

                        if (Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"] != null)
                        {
                            bp.EndPoints = Properties["TALNEDOR.SharePointObjects.SecurityBluePrint.CreateBluePrintsTimerJob.EndPoints"].ToString();
                        }

                        // The URL returned by Run is ignored here, while the page uses it to
                        // redirect.
                        bp.Run(site);
                    }
                }
            }
        }


    }
}

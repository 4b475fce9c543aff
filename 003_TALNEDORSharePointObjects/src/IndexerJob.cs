using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using System.Threading;

namespace TALNEDOR.SharePointObjects
{
    public class IndexerJob: SPJobDefinition
    {
        public IndexerJob() 
        {
            Title = "TALNEDOR.SharePointObjects.IndexerJob";
        }

        public IndexerJob(string jobName, SPService service, SPServer server, SPJobLockType targetType) : base(jobName, service, server, targetType) 
        {
            Title = "TALNEDOR.SharePointObjects.IndexerJob";
        }

        /// <summary>
        /// Takes a job lock, so Execute is called once per run and indexes every site of the web
        /// application.
        /// </summary>
        public IndexerJob(string jobName, SPWebApplication webApplication) : base(jobName, webApplication, null, SPJobLockType.Job) 
        {
            Title = "TALNEDOR.SharePointObjects.IndexerJob";
        }

        /// <summary>
        /// This starts the job indexing.
        /// </summary>
        public override void Execute(System.Guid contentDbId)
        {
            TraceProvider.WriteMessage("Start SharePoint Objects Timer Job.", "IndexerJob.Execute");

            TraceProvider.WriteMessage("Get database.", "IndexerJob.Execute");
            SharePointObjectsDatabase database = SharePointObjectsDatabase.GetDatabase();
            VersionInfo version = new VersionInfo(database);

            TraceProvider.WriteMessage("Load site objects to index.", "IndexerJob.Execute");

            // first, retrieve the full list of site objects to index
            IndexSiteObjectList siteObjects = new IndexSiteObjectList(version.License.LicensingMode, this.WebApplication.Farm.Id, database);
            // Loads the farm-wide list once and shares it across all sites and webs in this run.
            siteObjects.LoadIndexObjects();

            TraceProvider.WriteMessage(string.Format("Loaded {0} site objects to index.", siteObjects.Items.Count), "IndexerJob.Execute");
            
            // don't bother continuing if there are no site objects to index.
            if (siteObjects.Items.Count == 0)
            {
                return;
            }

            TraceProvider.WriteMessage(string.Format("*** Start index webapplication {0}.", WebApplication.Name), "IndexerJob.Execute");

            Indexer indexer = new Indexer(version.License.LicensingMode, database);

            // Farm-level objects are indexed before any web application or site.
            indexer.IndexFarmObjects(siteObjects);

            // iterate the web applications sites
            for (int s = 0; s < WebApplication.Sites.Count; s++)
            {
                // index the webapplication level objects
                indexer.IndexWebApplicationObjects(siteObjects, base.WebApplication);
                // for each site (collection) in the web application
                using (SPSite site = WebApplication.Sites[s])
                {
                    // Progress counters are zero-based, so the first of 3 shows as "0 of 3".
                    TraceProvider.WriteMessage(string.Format(" ** Start index site collection {0} ({1} of {2}).", site.Url, s, WebApplication.Sites.Count), "IndexerJob.Execute");
                    // for each web within the site (collection)
                    for (int w = 0; w < site.AllWebs.Count; w++)
                    {
                        // index the web objects
                        using (SPWeb web = site.AllWebs[w])
                        {
                            TraceProvider.WriteMessage(string.Format("  * Start index web {0} ({1} of {2}).", web.Url, w, site.AllWebs.Count), "IndexerJob.Execute");
                            indexer.IndexSiteObjects(siteObjects, site, web, base.WebApplication);
                        }
                    }
                }
            }
        }
    }
}

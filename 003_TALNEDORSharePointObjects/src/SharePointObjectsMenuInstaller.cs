/*
 * Handles a feature that, when activated on the Central Administration site collection, pushes the
 * administration service's application content to this server. Activation on any other site
 * collection or parent does nothing, and install, uninstall and deactivation are empty.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePointObjects
{
    public class SharePointObjectsMenuInstaller : SPFeatureReceiver
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Only site collection parents are handled; errors are logged and rethrown so the
                // activation fails.
                if (properties.Feature.Parent is SPSite)
                {
                    RegisterBreadCrumbNodes((SPSite)properties.Feature.Parent);
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(string.Format("Error installing SharePoint Objects timerjob: {0}.", ex.Message), "IndexerJobInstaller.FeatureActivated");
                throw ex;
            }
        }

        private void RegisterBreadCrumbNodes(SPSite site)
        {
            // Central Administration is detected by comparing web application Ids, and only then
            // is content applied, on the local server only.
            if (SPAdministrationWebApplication.Local.Id == site.WebApplication.Id)
            {
                SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}

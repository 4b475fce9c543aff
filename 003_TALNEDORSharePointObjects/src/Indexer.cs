/*
 * Runs one indexing pass at web, web-application or farm level. Each level first deletes the
 * references already stored for its scope, then lets reference collectors gather new references
 * for the indexed objects and saves them through an ObjectReferenceStore. Every collector and
 * store shares the licensing mode and database given to the constructor. Two static helpers look
 * up the timer job by its fixed name in the current request's web application, to run it or to
 * report whether it exists.
 */
using System;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Security.Policy;

namespace TALNEDOR.SharePointObjects
{
	public class Indexer
	{
		private LicensingMode _licensingMode;
		private SharePointObjectsDatabase _database;

		public Indexer(
			LicensingMode licensingMode,
			SharePointObjectsDatabase database)
		{
			_licensingMode = licensingMode;
			_database = database;
		}

		/// <summary>
		/// A null argument returns before anything is deleted, so stored references stay as they
		/// were. Otherwise the order is delete, collect and save, then IndexComplete records the
		/// pass for this site and web.
		/// </summary>
		internal void IndexSiteObjects(IndexSiteObjectList objects, SPSite site, SPWeb web, SPWebApplication webApplication)
		{
			if ((web == null) || (site == null) || (objects == null) || (webApplication == null))
				return;

			ObjectReferenceStore.DeleteObjectReferences(site.ID, web.ID, _database);

			IndexLists(objects, web, site, webApplication);

			SiteInfoStore.IndexComplete(site, web, _database);

		}

		/// <summary>
		/// Only webApplication is checked for null here.
		/// </summary>
		internal void IndexWebApplicationObjects(IndexSiteObjectList objects, SPWebApplication webApplication)
		{
			if (webApplication == null)
				return;

			ObjectReferenceStore.DeleteObjectReferences(
				webApplication.Id,
				_database);

			IndexWebApplication(objects, webApplication);

		}

		internal void IndexFarmObjects(IndexSiteObjectList objects)
		{
			ObjectReferenceStore.DeleteObjectReferences(
				SPFarm.Local.Id,
				_database);

			IndexFarm(objects, SPFarm.Local);

		}

		/// <summary>
		/// Both farm and web-application references are saved through a store given Guid.Empty for
		/// the site and web ids.
		/// </summary>
		private void IndexFarm(IndexSiteObjectList objects, SPFarm farm)
		{
			FeatureDefinitionFarmReferences farmFeatureReferences = new FeatureDefinitionFarmReferences(_licensingMode);
			farmFeatureReferences.Add(objects, farm);

			ObjectReferenceStore farmRefStore = new ObjectReferenceStore(Guid.Empty, Guid.Empty, _licensingMode, _database);
			farmRefStore.SaveObjectReferences(farmFeatureReferences);

		}

		private void IndexWebApplication(SiteObjectList objects, SPWebApplication webApplication)
		{
			FeatureDefinitionWebApplicationReferences webApplicationFeatureReferences = new FeatureDefinitionWebApplicationReferences(_licensingMode);
			webApplicationFeatureReferences.Add(objects, webApplication);

			ObjectReferenceStore farmRefStore = new ObjectReferenceStore(Guid.Empty, Guid.Empty, _licensingMode, _database);
			farmRefStore.SaveObjectReferences(webApplicationFeatureReferences);
		}


		/// <summary>
		/// Site collection features are collected only while the root web is processed. Group
		/// assignments are gathered for the web itself and for each list and its folders and items,
		/// and content type and column references for each list and each web content type. All six
		/// collectors are then saved in turn through one store keyed by this site and web.
		/// </summary>
		private void IndexLists(SiteObjectList objects, SPWeb web, SPSite site, SPWebApplication webApplication)
		{
			ContentTypeListReferences contentTypeListsReferences = new ContentTypeListReferences(_licensingMode);
			SiteColumnListReferences siteColumnListReferences = new SiteColumnListReferences(_licensingMode);
			SiteColumnContentTypeReferences siteColumnContentTypeReferences = new SiteColumnContentTypeReferences(_licensingMode);
			SharePointGroupReferences sharePointGroupReferences = new SharePointGroupReferences(_licensingMode);
			FeatureDefinitionSiteReferences siteFeatureReferences = new FeatureDefinitionSiteReferences(_licensingMode);
			FeatureDefinitionWebReferences webFeatureReferences = new FeatureDefinitionWebReferences(_licensingMode);

			SPWeb rootWeb = site.RootWeb;
			// Add site scope features
			if (rootWeb.ID == web.ID)
				siteFeatureReferences.Add(objects, web, site, webApplication);

			// Add root web scope features
			webFeatureReferences.Add(objects, web, site, webApplication);
			// Add the sharepoint group that may be scoped to the root web
			sharePointGroupReferences.AddSecurableObject(web, objects, web, site, webApplication, false);

			// Add all the collected references from content types defined
			// in the lists being processed
			foreach (SPList list in web.Lists)
			{
				contentTypeListsReferences.Add(list, objects, web, site, webApplication);
				siteColumnListReferences.Add(list, objects, web, site, webApplication);
				sharePointGroupReferences.Add(list, objects, web, site, webApplication);
			}

			foreach (SPContentType ct in web.ContentTypes)
			{
				contentTypeListsReferences.Add(ct, objects, web, site, webApplication);
				siteColumnContentTypeReferences.Add(objects, web, ct, site, webApplication);
			}

			ObjectReferenceStore refStore = new ObjectReferenceStore(site.ID, web.ID, _licensingMode, _database);
			refStore.SaveObjectReferences(contentTypeListsReferences);
			refStore.SaveObjectReferences(siteColumnListReferences);
			refStore.SaveObjectReferences(siteColumnContentTypeReferences);
			refStore.SaveObjectReferences(sharePointGroupReferences);
			refStore.SaveObjectReferences(siteFeatureReferences);
			refStore.SaveObjectReferences(webFeatureReferences);

		}

		/// <summary>
		/// Needs SPContext.Current, so it only works inside a request. The first job with the fixed
		/// name is used; if none is found, nothing happens. The job's Execute is called directly
		/// with an empty target id.
		/// </summary>
		internal static void FindAndStartJob()
		{
			SPJobDefinition jobDefinition = null;

			foreach (SPJobDefinition jd in SPContext.Current.Site.WebApplication.JobDefinitions)
			{
				if (jd.Name == "TALNEDOR.SharePointObjects.IndexerJob")
				{
					jobDefinition = jd;
					break;
				}
			}

			if (jobDefinition != null)
				jobDefinition.Execute(Guid.Empty);
		}


		/// <summary>
		/// Uses the same name lookup as FindAndStartJob, returning on the first match.
		/// </summary>
		internal static bool JobIsInstalled()
		{
			foreach (SPJobDefinition jd in SPContext.Current.Site.WebApplication.JobDefinitions)
			{
				if (jd.Name == "TALNEDOR.SharePointObjects.IndexerJob")
				{
					return true;
				}
			}

			return false;

		}




	}
}

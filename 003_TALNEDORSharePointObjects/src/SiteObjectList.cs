using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Data;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePointObjects
{
	/// <summary>
	/// Base for the lists of objects that can be indexed; subclasses load the objects from
	/// SharePoint, and the stored index settings are then applied from the database.
	/// </summary>
	abstract class SiteObjectList
	{

		private SPSite _site;
		private SPWeb _web;
		private Guid _farmID;
		private List<SiteObject> _objects;
		private LicensingMode _licensingMode;
		protected SharePointObjectsDatabase _database;
		private List<SiteObject> _indexedObjects;
		private List<SiteObject> _nonIndexedObjects;

		protected LicensingMode LicensingMode
		{
			get { return _licensingMode; }
		}

		protected SPSite Site
		{
			get { return _site; }
		}

		protected SPWeb Web
		{
			get { return _web; }
		}


		/// <summary>
		/// Constructor for a site object list to be used 
		/// with objects scoped at a farm level
		/// </summary>
		/// <param name="licensingMode"></param>
		/// <param name="farmID"></param>
		/// <param name="database"></param>
		internal SiteObjectList(
			LicensingMode licensingMode,
			Guid farmID,
			SharePointObjectsDatabase database)
		{
			_objects = new List<SiteObject>();
			_licensingMode = licensingMode;
			_farmID = farmID;
			_database = database;
		}

		/// <summary>
		/// Constructor for a site object list to be used 
		/// with objects scoped at a site level
		/// </summary>
		/// <param name="licensingMode"></param>
		/// <param name="site"></param>
		/// <param name="web"></param>
		/// <param name="farmID"></param>
		/// <param name="database"></param>
		internal SiteObjectList(
			LicensingMode licensingMode,
			SPSite site,
			SPWeb web,
			Guid farmID,
			SharePointObjectsDatabase database
			)
		{
			_objects = new List<SiteObject>();
			_licensingMode = licensingMode;
			_site = site;
			_web = web;
			_farmID = farmID;

			_database = database;
		}

		protected abstract void doLoadFromWeb();
		protected abstract void doLoadFromWeb(string groupFilter, string nameSearch);

		protected Guid FarmID
		{
			get { return _farmID; }
		}

		/// <summary>
		/// Loads the SiteObjectList from the web
		/// </summary>
		public void LoadFromWeb()
		{
			// The farm-level constructor leaves the web null, so loading from the web does nothing
			// for such lists.
			if (_web == null)
				return;

			Clear();
			doLoadFromWeb();

			// Database settings are read only when something was loaded, and GetDatabaseProperties
			// needs Site and Web set.
			if (this.Items.Count > 0)
			{
				GetDatabaseProperties();
			}
		}

		/// <summary>
		/// Loads the SiteObjectList from the web by name
		/// </summary>
		public void LoadFromWeb(string groupFilter, string nameSearch)
		{
			if (_web == null)
				return;

			Clear();
			doLoadFromWeb(groupFilter, nameSearch);


			if (this.Items.Count > 0)
			{
				GetDatabaseProperties();
			}
		}


		#region " Public Methods "

		/// <summary>
		/// Clears the objects from the SiteObjectList
		/// </summary>
		public void Clear()
		{
			_objects.Clear();
		}

		/// <summary>
		/// Adds a SiteObject to the SiteObjectList
		/// </summary>
		/// <param name="SiteObject">The SiteObject to add</param>
		public void Add(SiteObject SiteObject)
		{
			_objects.Add(SiteObject);
		}

		/// <summary>
		/// The collection of SiteObjects in the SiteObjectList
		/// </summary>
		public List<SiteObject> Items
		{
			get { return _objects; }
		}

		public List<SiteObject> IndexedItems
		{
			get 
			{ 
				// Each call rebuilds this filtered copy and keeps it, so Sort later orders the
				// copies the caller last fetched.
				_indexedObjects = _objects.FindAll(so => so.Index == true);
				return _indexedObjects;
			}
		}

		public List<SiteObject> ItemsNotIndexed
		{
			get
			{
				_nonIndexedObjects = _objects.FindAll(so => so.Index == false);
				return _nonIndexedObjects;
			}
		}

		/// <summary>
		/// Gets a certain SiteObject in the SiteObjectList by the Id
		/// </summary>
		/// <param name="id">The Id to use to locate the SiteObject</param>
		/// <returns>The SiteObject</returns>
		public SiteObject GetItemById(string id)
		{
			// Ids are compared without regard to case; if ids repeat, the first match wins.
			foreach (SiteObject o in _objects)
				if (String.Compare(o.Id, id, true) == 0)
					return o;

			return null;
		}

		/// <summary>
		/// Sort the items in the SiteObjectList
		/// </summary>
		/// <param name="expression">The field to sort on</param>
		/// <param name="direction">The sort direction</param>
		public void Sort(string expression, SortDirection direction)
		{
			// Only "name" is supported; any other expression leaves the order unchanged.
			switch (expression.ToLower())
			{
				case "name":

					switch (direction)
					{
						case SortDirection.Ascending:
							// Once both filtered lists have been fetched, only those copies are
							// sorted and Items keeps its order.
							if (_indexedObjects != null && _nonIndexedObjects != null)
							{
								_indexedObjects.Sort(SiteObjectComparer.CompareByName);
								_nonIndexedObjects.Sort(SiteObjectComparer.CompareByName);
							}
							else
								_objects.Sort(SiteObjectComparer.CompareByName);

							break;

						case SortDirection.Descending:
							if (_indexedObjects != null && _nonIndexedObjects != null)
							{
								_indexedObjects.Sort(SiteObjectComparer.CompareByNameDesc);
								_nonIndexedObjects.Sort(SiteObjectComparer.CompareByNameDesc);
							}
							else 
								_objects.Sort(SiteObjectComparer.CompareByNameDesc);

							break;
					}
					break;


			}



		}

		private void GetDatabaseProperties()
		{
			SiteObjectStore store = new SiteObjectStore(
				_farmID, Site.WebApplication.Id, Site.ID, Web.ID, _database);

			DataTable table = store.GetSiteObjects(this.SiteObjectType);

			if (table != null)
			{
				foreach (DataRow row in table.Rows)
				{
					string id = row["ObjectId"].ToString();
					foreach (SiteObject o in Items)
					{
						// Each stored row applies to the first loaded object with the same id,
						// ignoring case; rows with no match are ignored.
						if (String.Compare(o.Id, id, true) == 0)
						{
							store.ReadDataRow(row, o);
							break;
						}
					}
				}
			}
		}

		public abstract SiteObjectType SiteObjectType { get; }

		#endregion

	}
}

using System;
using System.Data;
using System.Linq;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// Loads every object flagged for indexing across the farm, of every type, straight from the
    /// database rather than from a web.
    /// </summary>
    class IndexSiteObjectList: SiteObjectList
    {
        internal IndexSiteObjectList(LicensingMode licensingMode, Guid farmID, SharePointObjectsDatabase database) : base(licensingMode, farmID, database) { }

        internal void LoadIndexObjects()
        {
            // clear existing objects to load
            Clear();

            // The farm id is passed in two positions with empty ids between, so the store is
            // scoped to the farm as a whole.
            SiteObjectStore store = new SiteObjectStore(this.FarmID, Guid.Empty, Guid.Empty, this.FarmID, _database);

            DataTable objectTable = store.GetIndexObjects();

            // A null table leaves the list empty, which the caller treats as nothing to index.
            if (objectTable == null)
                return;

            // for each object from the database,
            // instantiate an object listing and add to the list of site objects.
            SiteObject siteObject;
            foreach (DataRow siteObjectRow in objectTable.Rows)
            {
                siteObject = new SiteObject();

                // The row's values are copied onto the new object before it is added.
                store.ReadDataRow(siteObjectRow, siteObject);
                this.Add(siteObject);
            }
        }
        protected override void doLoadFromWeb()
        {
            // this function doesn't apply in this class
        }

        protected override void doLoadFromWeb(string groupFilter, string nameSearch)
        {
            // this function doesn't apply in this class
        }

        public override SiteObjectType SiteObjectType
        {
            get 
            { 
                // we'll get all object types
                return SiteObjectType.All; 
            }
        }
    }
}

/*
 * Keeps an in-memory list of BaseObject entries that subclasses fill from a SharePoint web. Both
 * LoadFromWeb overloads do nothing for a null web; otherwise they clear the list and call the
 * matching protected doLoadFromWeb hook, which adds nothing in this base class, and subclasses add
 * entries through Add. Items and Objects return the same live list, not a copy.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePointObjects
{
    class BaseList
    {
        private List<BaseObject> _objects = null;
        protected LicensingMode LicensingMode
        {
            get { return _licensingMode; }
        }
        private LicensingMode _licensingMode;

        internal BaseList(LicensingMode licensingMode)
            : base()
        {
            _objects = new List<BaseObject>();
            _licensingMode = licensingMode;
        }
        
        protected virtual void doLoadFromWeb(SPWeb web)
        {
            // this base method does nothing
        }

        protected virtual void doLoadFromWeb(SPWeb web, string groupFilter, string nameSearch)
        {
            // this base method does nothing
        }

        public void LoadFromWeb(SPWeb web)
        {
            if (web == null)
                return;

            // Clearing first makes each load replace the earlier contents instead of appending to
            // them.
            this.Clear();
            this.doLoadFromWeb(web);
        }

        public void LoadFromWeb(SPWeb web, string groupFilter, string nameSearch)
        {
            if (web == null)
                return;

            this.Clear();
            this.doLoadFromWeb(web, groupFilter, nameSearch);
        }

        public void Clear()
        {
            _objects.Clear();
        }

        public void Add(BaseObject baseObject)
        {
            _objects.Add(baseObject);
        }

        public List<BaseObject> Items
        {
            get { return _objects; }
        }
        
        /// <summary>
        /// Returns the first entry whose Id equals id ignoring case, so "{ABC}" matches "{abc}";
        /// returns null when none matches.
        /// </summary>
        public BaseObject GetItemById(string id)
        {
            foreach (BaseObject item in _objects)
                if (string.Compare(item.Id, id, true) == 0)
                    return item;

            return null;
        }

        protected List<BaseObject> Objects
        {
            get { return _objects; }
        }
    }
}

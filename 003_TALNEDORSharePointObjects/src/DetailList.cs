/*
 * Wraps a growable list of Detail entries that callers fill with Add, empty with Clear and read
 * through Items.
 */
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
    public class DetailList
    {
        #region Private Fields

        private List<Detail> _details;

        #endregion

        #region Constructor

        public DetailList()
        {
            _details = new List<Detail>();
        }

        #endregion

        #region Public methods

        public void Clear()
        {
            _details.Clear();
        }

        /// <summary>
        /// Appends the entry as given, so null entries and duplicates are kept.
        /// </summary>
        public void Add(Detail detail)
        {
            _details.Add(detail);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the inner list itself, so callers can change it directly.
        /// </summary>
        public List<Detail> Items
        {
            get { return _details; }
        }
       
        #endregion
    }
}

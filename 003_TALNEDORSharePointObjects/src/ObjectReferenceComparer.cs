/*
 * Supplies ready-made comparers that sort object references by name, type description, site title
 * or list title, each in ascending and descending form. Each comparer is created once in a static
 * field and returned by a matching property, so callers share the instances; each holds only its
 * direction flag. The type, site and list comparers go through CompareThenByName, which breaks
 * ties on the reference name, while the name comparer compares names alone.
 */
using System;
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
    sealed class ObjectReferenceComparer
    {
        /// <summary>
        /// Built once at type initialisation and never replaced, so every property returns the same
        /// instance on each call.
        /// </summary>
        static IComparer<ObjectReference> _compareByName = new _sortName(false);
        static IComparer<ObjectReference> _compareByNameDesc = new _sortName(true);
        static IComparer<ObjectReference> _compareByType = new _sortType(false);
        static IComparer<ObjectReference> _compareByTypeDesc = new _sortType(true);
        static IComparer<ObjectReference> _compareBySite = new _sortSite(false);
        static IComparer<ObjectReference> _compareBySiteDesc = new _sortSite(true);
        static IComparer<ObjectReference> _compareByList = new _sortList(false);
        static IComparer<ObjectReference> _compareByListDesc = new _sortList(true);

        public static IComparer<ObjectReference> CompareByName
        {
            get { return _compareByName; }
        }

        public static IComparer<ObjectReference> CompareByNameDesc
        {
            get { return _compareByNameDesc; }
        }

        public static IComparer<ObjectReference> CompareByType
        {
            get { return _compareByType; }
        }

        public static IComparer<ObjectReference> CompareByTypeDesc
        {
            get { return _compareByTypeDesc; }
        }

        public static IComparer<ObjectReference> CompareBySite
        {
            get { return _compareBySite; }
        }

        public static IComparer<ObjectReference> CompareBySiteDesc
        {
            get { return _compareBySiteDesc; }
        }


        public static IComparer<ObjectReference> CompareByList
        {
            get { return _compareByList; }
        }

        public static IComparer<ObjectReference> CompareByListDesc
        {
            get { return _compareByListDesc; }
        }

        /// <summary>
        /// Compares by the given keys first and by name where they are equal; reverse turns the
        /// order around.
        /// </summary>
        static int CompareThenByName(string xKey, string yKey, ObjectReference x, ObjectReference y, bool reverse)
        {
            // String.Compare is culture-sensitive and orders a null key before any string, so
            // references without a title come first in ascending order.
            int result = String.Compare(xKey, yKey);
            if (result == 0)
            {
                result = String.Compare(x.Name, y.Name);
            }
            // Negating flips both the primary order and the tie-break; for site titles "A" and "B"
            // the negative result becomes positive, so "B" sorts first.
            return reverse ? -result : result;
        }

        class _sortName : IComparer<ObjectReference>
        {
            bool _reverse;

            public _sortName(bool reverse)
            {
                _reverse = reverse;
            }

            public int Compare(ObjectReference x, ObjectReference y)
            {
                if (_reverse)
                {
                    // Swapping the operands reverses the order without negating the result.
                    return y.Name.CompareTo(x.Name);
                }
                return x.Name.CompareTo(y.Name);
            }

        }

        class _sortType : IComparer<ObjectReference>
        {
            bool _reverse;

            public _sortType(bool reverse)
            {
                _reverse = reverse;
            }

            public int Compare(ObjectReference x, ObjectReference y)
            {
                // Entries with equal type are ordered by name.
                return CompareThenByName(x.ReferenceTypeDescription, y.ReferenceTypeDescription, x, y, _reverse);
            }
        }

        class _sortSite : IComparer<ObjectReference>
        {
            bool _reverse;

            public _sortSite(bool reverse)
            {
                _reverse = reverse;
            }

            public int Compare(ObjectReference x, ObjectReference y)
            {
                // Site title first, then name, so the references of one site stay together.
                return CompareThenByName(x.SiteTitle, y.SiteTitle, x, y, _reverse);
            }
        }
        class _sortList : IComparer<ObjectReference>
        {
            bool _reverse;

            public _sortList(bool reverse)
            {
                _reverse = reverse;
            }

            public int Compare(ObjectReference x, ObjectReference y)
            {
                // List title first, then name, so the references of one list stay together.
                // References without a list use an empty ListTitle and sort by name alone.
                return CompareThenByName(x.ListTitle, y.ListTitle, x, y, _reverse);
            }
        }
    }
}

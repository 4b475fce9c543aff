/*
 * Holds an in-memory list of ObjectReference items together with the licensing mode fixed at
 * construction, which subclasses read through the protected LicensingMode property. Items are
 * appended through Add, found by a case-insensitive Id scan and reordered in place by Sort, which
 * maps a column sort expression and direction to a comparer. ObjectReferenceType returns Unknown
 * here and is virtual, so a subclass can report the one kind of reference it collects.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace TALNEDOR.SharePointObjects
{
    internal class ObjectReferenceList
    {
        private List<ObjectReference> _references;
        private LicensingMode _licensingMode;

        protected LicensingMode LicensingMode
        {
            get { return _licensingMode; }
        }

        internal ObjectReferenceList(LicensingMode licensingMode)
        {
            _references = new List<ObjectReference>();
            _licensingMode = licensingMode;
        }

        public void Clear()
        {
            _references.Clear();
        }

        public void Add(ObjectReference objectReference)
        {
            _references.Add(objectReference);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's changes, and any later Sort, are
        /// seen by everyone holding it.
        /// </summary>
        public List<ObjectReference> Items
        {
            get { return _references; }
        }

        /// <summary>
        /// Linear scan that returns the first reference whose Id equals id ignoring case, so "ABC"
        /// matches "abc"; returns null when nothing matches, including on an empty list.
        /// </summary>
        public ObjectReference GetItemById(string id)
        {
            foreach (ObjectReference s in _references)
            {
                if (string.Compare(s.Id, id, true) == 0) return s;
            }
            return null;
        }

        public virtual ObjectReferenceType ObjectReferenceType
        {
            get { return ObjectReferenceType.Unknown; }
        }

        /// <summary>
        /// The expression is lowercased before matching, so "Name" and "name" pick the same
        /// comparer; it must not be null. An expression other than name, referencetypedescription,
        /// site or list, or a direction outside the two handled, leaves the order unchanged.
        /// List.Sort is not stable, so references with equal keys may swap places.
        /// </summary>
        public void Sort(string expression, SortDirection direction)
        {
            switch (expression.ToLower())
            {
                case "name":
                    switch (direction)
                    {
                        case System.Web.UI.WebControls.SortDirection.Ascending:
                            _references.Sort(ObjectReferenceComparer.CompareByName);
                            break;
                        case System.Web.UI.WebControls.SortDirection.Descending:
                            _references.Sort(ObjectReferenceComparer.CompareByNameDesc);
                            break;
                    }
                    break;
                case "referencetypedescription":
                    switch (direction)
                    {
                        case System.Web.UI.WebControls.SortDirection.Ascending:
                            _references.Sort(ObjectReferenceComparer.CompareByType);
                            break;
                        case System.Web.UI.WebControls.SortDirection.Descending:
                            _references.Sort(ObjectReferenceComparer.CompareByTypeDesc);
                            break;
                    }
                    break;
                case "site":
                    switch (direction)
                    {
                        case System.Web.UI.WebControls.SortDirection.Ascending:
                            _references.Sort(ObjectReferenceComparer.CompareBySite);
                            break;
                        case System.Web.UI.WebControls.SortDirection.Descending:
                            _references.Sort(ObjectReferenceComparer.CompareBySiteDesc);
                            break;
                    }
                    break;
                case "list":
                    switch (direction)
                    {
                        case System.Web.UI.WebControls.SortDirection.Ascending:
                            _references.Sort(ObjectReferenceComparer.CompareByList);
                            break;
                        case System.Web.UI.WebControls.SortDirection.Descending:
                            _references.Sort(ObjectReferenceComparer.CompareByListDesc);
                            break;
                    }
                    break;
            }
        }
    }
}

using System;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// Represents the current selection criteria
    /// </summary>
    public class ObjectReferenceSelection
    {
        /// <summary>
        /// Used by the parameterless constructor: Web scope and Unknown type, with ObjectId and
        /// Search null.
        /// </summary>
        private ObjectReferenceScope _scope = ObjectReferenceScope.Web;
        private ObjectReferenceType _referenceType = ObjectReferenceType.Unknown;

        private string _objectId;
        private string _search;
        /// <summary>
        /// Neither constructor sets these, so they stay Guid.Empty until assigned.
        /// </summary>
        private Guid _webApplicationId;
        private Guid _farmId;

        /// <summary>
        /// Initializes a new instance of the ObjectReferenceSelection class
        /// </summary>
        public ObjectReferenceSelection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObjectReferenceSelection class
        /// </summary>
        /// <param name="scope">Scope of the references</param>
        /// <param name="referenceType">Type of object to get references for</param>
        /// <param name="objectId">Id of object to get references for</param>
        /// <param name="search">Additional filter to determine matching references</param>
        public ObjectReferenceSelection(ObjectReferenceScope scope, ObjectReferenceType referenceType, string objectId, string search)
        {
            // Replaces both the scope and type defaults; null objectId or search are stored as
            // given.
            _scope = scope;
            _referenceType = referenceType;
            _objectId = objectId;
            _search = search;
        }

        /// <summary>
        /// Gets/sets scope for which to consider references
        /// </summary>
        public ObjectReferenceScope Scope
        {
            get { return _scope; }
            set { _scope = value; }
        }

        /// <summary>
        /// Gets/sets the referenced object type to get references for
        /// </summary>
        public ObjectReferenceType ReferenceType
        {
            get { return _referenceType; }
            set { _referenceType = value; }
        }

        /// <summary>
        /// Gets/sets the Id of the web application
        /// </summary>
        public Guid WebApplicationId
        {
            get { return _webApplicationId; }
            set { _webApplicationId = value; }
        }

        /// <summary>
        /// Gets/sets the Id of the farm
        /// </summary>
        public Guid FarmId
        {
            get { return _farmId; }
            set { _farmId = value; }
        }

        /// <summary>
        /// Gets/sets the Id of the object to get references for
        /// </summary>
        public string ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        /// <summary>
        /// Gets/sets the search to get references for
        /// </summary>
        public string Search
        {
            get { return _search; }
            set { _search = value; }
        }
    }
}

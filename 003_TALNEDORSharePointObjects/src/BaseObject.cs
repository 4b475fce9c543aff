using System;

namespace TALNEDOR.SharePointObjects
{
    ///<summary>
    /// Base class to represent reference values
    ///</summary>
    public class BaseObject
    {
        /// <summary>
        /// Guid fields stay Guid.Empty and string fields stay null until set. Nothing here checks
        /// that the site, web, web application and farm ids agree with each other.
        /// </summary>
        private Guid _siteId; // ref site
        private Guid _webId;  // ref web
        /// <summary>
        /// Held as a string rather than a Guid, so the caller chooses the text format.
        /// ObjectReferenceList matches it case-insensitively.
        /// </summary>
        private String _id;  // objectId
        private String _name; // ref name or title
        private Guid _webApplicationID;
        private Guid _farmID;

        /// <summary>
        /// Gets/sets the SiteId for the referenced item
        /// </summary>
        public Guid SiteId
        {
            get { return _siteId; }
            set { _siteId = value; }
        }

        /// <summary>
        /// Gets/sets the SPWeb.Id for the referenced item
        /// </summary>
        public Guid WebId
        {
            get { return _webId; }
            set { _webId = value; }
        }

        /// <summary>
        /// Gets/sets the Id of the referenced item
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets/sets the Name for the referenced item
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }


        /// <summary>
        /// Gets/sets the WebApplicationId the referenced item is associated with
        /// </summary>
        public System.Guid WebApplicationId
        {
            get { return _webApplicationID; }
            set { _webApplicationID = value; }
        }

        /// <summary>
        /// Gets/sets the FarmId the referenced item is associated with
        /// </summary>
        public System.Guid FarmId
        {
            get { return _farmID; }
            set { _farmID = value; }
        }
    }
}

using System;
using System.Data;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// One place where a site object is used. Id and Name describe the referencing object, and
    /// ObjectId holds the id of the object being referenced.
    /// </summary>
    public class ObjectReference : BaseObject
    {
        private string _objectID; // Unique versionless string value that identifies a site object
        private string _url; // url of the reference
        private string _siteTitle; // tite of containing web site
        private string _siteUrl; // url of containing web site
        private string _listTitle; // title of the containing list/library
        private string _listUrl; // url of the containing list/library
        private ObjectReferenceType _type; // type of the containing site object

        /// <summary>
        /// Gets/Sets the unique object Id
        /// </summary>
        public string ObjectId
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        /// <summary>
        /// Gets/Sets the url of the reference
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Gets/Sets the title of the containing site for the reference
        /// </summary>
        public string SiteTitle
        {
            get { return _siteTitle; }
            set { _siteTitle = value; }
        }

        /// <summary>
        /// Gets/Sets the url of the containing site for the reference
        /// </summary>
        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }

        /// <summary>
        /// Gets/Sets the title of the containing list for the reference
        /// </summary>
        public string ListTitle
        {
            get { return _listTitle; }
            set { _listTitle = value; }
        }

        /// <summary>
        /// Gets/Sets the url of the containing list for the reference
        /// </summary>
        public string ListUrl
        {
            get { return _listUrl; }
            set { _listUrl = value; }
        }

        /// <summary>
        /// Gets/sets the type of reference based on object type and context
        /// </summary>
        public ObjectReferenceType ObjectReferenceType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets a text description of the reference type
        /// </summary>
        public string ReferenceTypeDescription
        {
            get
            {
                // Recomputed on every read, so it follows later changes to ObjectReferenceType.
                return Globals.GetReferenceTypeDescription(ObjectReferenceType);
            }
        }

        /// <summary>
        /// Intializes an instance of the ObjectReference class
        /// </summary>
        /// <param name="id">Unique id of the reference</param>
        /// <param name="name">Name of the referencing object</param>
        /// <param name="objectID">Unique object id</param>
        /// <param name="objectReferenceType">Type of reference</param>
        public ObjectReference(string id, string name, string objectID, ObjectReferenceType objectReferenceType)
        {
            // Url, site and list fields stay null here; callers fill them in afterwards.
            this.Id = id;
            this._objectID = objectID;
            this.Name = name;
            this._type = objectReferenceType;
        }

        /// <summary>
        /// Initializes an instance of the ObjectReference class from a DataRow
        /// </summary>
        /// <param name="row">DataRow to create reference from</param>
        public ObjectReference(DataRow row)
        {
            // A null row leaves every field at its default, and the type keeps the enum's default
            // value instead of being set to Unknown.
            if (row == null) return;
            // A DBNull cell passes the null check. Its text is empty, so TryParse fails and the
            // type becomes Unknown.
            if (row.Table.Columns.Contains("ReferenceType") && row["ReferenceType"] != null)
            {
                int refTypeId = 0;
                if (int.TryParse(row["ReferenceType"].ToString(), out refTypeId))
                {
                    // Enum.ToObject does not check that the number is defined, so a code such as
                    // 99 becomes an undefined enum value, not Unknown.
                    ObjectReferenceType = (ObjectReferenceType)Enum.ToObject(typeof(ObjectReferenceType), refTypeId);
                }
                else
                {
                    ObjectReferenceType = TALNEDOR.SharePointObjects.ObjectReferenceType.Unknown;
                }
            }
            else
            {
                ObjectReferenceType = TALNEDOR.SharePointObjects.ObjectReferenceType.Unknown;
            }

            // Column names map crosswise: ReferenceID goes to ObjectId and ObjectID goes to Id. A
            // DBNull cell is stored as an empty string, while a missing column leaves the property
            // null.
            if (row.Table.Columns.Contains("ReferenceID") && row["ReferenceID"] != null)
            {
                this.ObjectId = row["ReferenceID"].ToString();
            }
            if (row.Table.Columns.Contains("ObjectID") && row["ObjectID"] != null)
            {
                this.Id = row["ObjectID"].ToString();
            }
            if (row.Table.Columns.Contains("Name") && row["Name"] != null)
            {
                this.Name = row["Name"].ToString();
            }
            if (row.Table.Columns.Contains("Url") && row["Url"] != null)
            {
                this.Url = row["Url"].ToString();
            }
            if (row.Table.Columns.Contains("SiteTitle") && row["SiteTitle"] != null)
            {
                this.SiteTitle = row["SiteTitle"].ToString();
            }
            if (row.Table.Columns.Contains("SiteUrl") && row["SiteUrl"] != null)
            {
                this.SiteUrl = row["SiteUrl"].ToString();
            }
            if (row.Table.Columns.Contains("ListTitle") && row["ListTitle"] != null)
            {
                this.ListTitle = row["ListTitle"].ToString();
            }
            if (row.Table.Columns.Contains("ListUrl") && row["ListUrl"] != null)
            {
                this.ListUrl = row["ListUrl"].ToString();
            }
        }
    }
}

/*
 * Reads and writes the stored metadata of site objects through SQL Server stored procedures,
 * scoped by a farm, web application, site and web id. The constructor fixes those ids; each public
 * method builds a SqlCommand with typed parameters and passes it to the SharePointObjectsDatabase
 * helper. GetSiteObjects and GetIndexObjects return tables of rows, UpdateSiteObject writes one
 * object back, and ReadDataRow maps a returned row onto a SiteObject. The commands are built
 * without a connection, so the helper has to supply one for them to run.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALNEDOR.SharePointObjects
{
    public class SiteObjectStore
    {
        private Guid _site;
        private Guid _web;
        private Guid _farmId;
        private Guid _webApplicationId;
        private SharePointObjectsDatabase _database;

        /// <summary>
        /// The ids are stored as given and reused by every command built later, so each instance is
        /// bound to one web.
        /// </summary>
        public SiteObjectStore(Guid farmID, Guid webApplicationID, Guid siteID, Guid webID, SharePointObjectsDatabase database)
        {
            _site = siteID;
            _web = webID;
            _farmId = farmID;
            _webApplicationId = webApplicationID;
            _database = database;
        }

        /// <summary>
        /// Returns a list of certain object types in the current site.
        /// For example this function may be used to obtain a list of all
        /// features that are defined in this site.
        /// </summary>
        /// <param name="objectType">Type of object to search for on this site.</param>
        /// <returns>Datatable containing metadata for all found objects.</returns>
        public DataTable GetSiteObjects(SiteObjectType objectType)
        {
            // The stored procedure type is passed to GetData rather than set on the command, which
            // keeps the default text type.
            SqlCommand command = GetSelectProcedure(objectType);
            return _database.GetData(command, CommandType.StoredProcedure);
        }

        /// <summary>
        /// Used to update an object when changes are saved in the object index.
        /// Object is identified by _ObjectType and _ObjectID.
        /// </summary>
        internal void UpdateSiteObject(SiteObject siteObject)
        {
            // A null object is ignored and no command is sent.
            if (siteObject == null)
            {
                return;
            }

            SqlCommand command = GetUpdateProcedure(siteObject);
            _database.RunStoredProcedure(command);
        }

        public DataTable GetIndexObjects()
        {
            SqlCommand command = GetIndexObjectsProcedure();
            return _database.GetData(command, CommandType.StoredProcedure);
        }

        private SqlCommand GetUpdateProcedure(SiteObject siteObject)
        {
            SqlCommand command = new SqlCommand();

            // Only the procedure name is set here; RunStoredProcedure receives the command with
            // the default command type.
            command.CommandText = "UpdateSiteObjects";

            // set parameters
            SqlParameter param;

            // The four scope ids, ObjectType and ObjectID are sent together with the values to
            // save.
            param = new SqlParameter("@FarmID", SqlDbType.UniqueIdentifier);
            param.Value = _farmId;
            command.Parameters.Add(param);

            param = new SqlParameter("@WebApplicationID", SqlDbType.UniqueIdentifier);
            param.Value = _webApplicationId;
            command.Parameters.Add(param);

            param = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            param.Value = _site;
            command.Parameters.Add(param);

            param = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            param.Value = _web;
            command.Parameters.Add(param);

            param = new SqlParameter("@Name", SqlDbType.NVarChar, 255);
            param.Value = siteObject.Name;
            command.Parameters.Add(param);

            param = new SqlParameter("@ObjectID", SqlDbType.NVarChar, 512);
            param.Value = siteObject.Id;
            command.Parameters.Add(param);

            param = new SqlParameter("@ObjectType", SqlDbType.TinyInt);
            // Enums travel as their integer values in TinyInt parameters, which hold 0 to 255, so
            // the members sent here must stay in that range.
            param.Value = (Int32)siteObject.SiteObjectType;
            command.Parameters.Add(param);

            param = new SqlParameter("@Url", SqlDbType.NVarChar, 255);
            // Both null and empty Url are stored as database NULL; ReadDataRow then leaves Url
            // unchanged when reading it back.
            if (String.IsNullOrEmpty(siteObject.Url))
            {
                param.Value = DBNull.Value;
            }
            else
            {
                param.Value = siteObject.Url;
            }
            command.Parameters.Add(param);

            param = new SqlParameter("@Index", SqlDbType.Bit);
            param.Value = siteObject.Index;
            command.Parameters.Add(param);

            param = new SqlParameter("@IndexScope", SqlDbType.TinyInt);
            param.Value = (Int32)siteObject.IndexScope;
            command.Parameters.Add(param);

        param = new SqlParameter("@IndexByProperty", SqlDbType.TinyInt);
            param.Value = (Int32)siteObject.IndexByProperty;
            command.Parameters.Add(param);

            param = new SqlParameter("@IndexItems", SqlDbType.Bit);
            param.Value = siteObject.IndexItems;
            command.Parameters.Add(param);

            param = new SqlParameter("@IndexId", SqlDbType.NVarChar,512);
            param.Value = siteObject.IndexId;
            command.Parameters.Add(param);
            return command;
        }

        private SqlCommand GetDeleteCommand()
        {
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.Text;
            command.UpdatedRowSource = UpdateRowSource.None;
            command.CommandText = "delete from SiteObjects where SiteID=@SiteID and WebID=@WebID and ObjectType=@ObjectType and ObjectID=@ObjectID";
            SqlParameter param = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            param.Value = _site;
            command.Parameters.Add(param);

            param = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            param.Value = _web;
            command.Parameters.Add(param);

            param = new SqlParameter("@ObjectID", SqlDbType.NVarChar, 512);
            param.SourceColumn = "ObjectID";
            command.Parameters.Add(param);

            param = new SqlParameter("@ObjectType", SqlDbType.TinyInt);
            param.SourceColumn = "ObjectType";
            command.Parameters.Add(param);

            return command;
        }

        private SqlCommand GetSelectProcedure(SiteObjectType objectType)
        {
            SqlCommand command = new SqlCommand();
            command.CommandText = "GetSiteObjects";

            // set parameters
            SqlParameter param;

            // Unlike the update, the select passes no web application id; the farm, site, web and
            // object type choose the rows.
            param = new SqlParameter("@FarmID", SqlDbType.UniqueIdentifier);
            param.Value = _farmId;
            command.Parameters.Add(param);

            param = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            param.Value = _site;
            command.Parameters.Add(param);

            param = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            param.Value = _web;
            command.Parameters.Add(param);

            param = new SqlParameter("@ObjectType", SqlDbType.TinyInt);
            param.Value = (Int32)objectType;
            command.Parameters.Add(param);

            return command;
        }

        private SqlCommand GetIndexObjectsProcedure()
        {
            SqlCommand command = new SqlCommand();
            command.CommandText = "GetIndexObjects";

            // set parameters
            SqlParameter param;

            // Only the farm id is passed, so index objects are read for the whole farm rather than
            // for this web.
            param = new SqlParameter("@FarmID", SqlDbType.UniqueIdentifier);
            param.Value = _farmId;
            command.Parameters.Add(param);

            return command;
        }

        internal void ReadDataRow(DataRow row, SiteObject siteObject)
        {
            siteObject.FarmId = (Guid)row["FarmId"];
            siteObject.WebApplicationId = (Guid)row["WebApplicationId"];
            siteObject.SiteId = (Guid)row["SiteId"];
            siteObject.WebId = (Guid)row["WebId"];
            siteObject.Id = (String)row["ObjectId"];
            siteObject.Name = (String)row["Name"];
            // ObjectType arrives as a number, and Enum.Parse accepts its string form, so a stored
            // 2 maps to the member whose value is 2; IndexScope and IndexByProperty below are read
            // the same way.
            siteObject.SiteObjectType = (SiteObjectType)Enum.Parse(typeof(SiteObjectType), row["ObjectType"].ToString());

            // A NULL Url arrives as DBNull, which the String cast would reject, so the object's
            // existing Url is kept instead.
            if (row["Url"].GetType() != typeof(DBNull))
            {
                siteObject.Url = (String)row["Url"];
            }
            siteObject.Index = (Boolean)row["Index"];
            siteObject.IndexItems = (Boolean)row["IndexItems"];

            siteObject.IndexScope = (ObjectReferenceScope)Enum.Parse(typeof(ObjectReferenceScope), row["IndexScope"].ToString());
            siteObject.IndexByProperty = (IndexByProperty)Enum.Parse(typeof(IndexByProperty), row["IndexByProperty"].ToString());
            siteObject.IndexId = (String)row["IndexId"];
        }
    }
}

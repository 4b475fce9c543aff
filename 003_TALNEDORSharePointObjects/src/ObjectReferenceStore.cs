/*
 * Reads and writes rows of the ObjectReferences table for one site collection and web, whose IDs
 * and licensing mode are fixed at construction. Reads build parameterised select commands and hand
 * them to the shared SharePointObjectsDatabase, and GetObjectReferences turns the resulting rows
 * into an ObjectReferenceList. SaveObjectReferences loads the stored rows of one reference type
 * together with matching insert and update commands, merges the given list into that table and
 * writes back only when something changed. Two static methods remove references through stored
 * procedures.
 */
using System;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Data;
using System.Data.SqlClient;
namespace TALNEDOR.SharePointObjects
{
	public class ObjectReferenceStore
	{
		private Guid _site = Guid.Empty;
		private Guid _web = Guid.Empty;
		private LicensingMode _licensingMode;
		private SharePointObjectsDatabase _database;

        public ObjectReferenceStore(Guid siteID, Guid webID, LicensingMode licensingMode, SharePointObjectsDatabase database)
		{
			_site = siteID;
			_web = webID;
			_licensingMode = licensingMode;
			_database = database;
		}

		/// <summary>
		/// Unlike GetObjectReferencesAsTable, this passes the insert and update commands along with
		/// the select, as SaveObjectReferences does.
		/// </summary>
		private DataTable GetObjectReferences(ObjectReferenceType referenceType, int maxRowCount)
		{
			return _database.GetData(GetSelectCommand(referenceType, maxRowCount), GetInsertCommand(), GetUpdateCommand(), false);
		}

		/// <summary>
		/// Returns null for a null selection or a null table. Otherwise it returns one
		/// ObjectReference per row, in the query's ReferenceType, Name order, or an empty list when
		/// no row matches.
		/// </summary>
		internal ObjectReferenceList GetObjectReferences(ObjectReferenceSelection selection, int maxRowCount)
		{
			if (selection == null)
				return null;

			DataTable data = GetObjectReferencesAsTable(selection, false, maxRowCount);
			if (data == null)
				return null;
			ObjectReferenceList result = new ObjectReferenceList(_licensingMode);
			if (result != null)
			{
				ObjectReference objectReference;
				foreach (DataRow dataRow in data.Rows)
				{
					objectReference = new ObjectReference(dataRow);
					result.Add(objectReference);
				}
			}

			return result;
		}

		internal DataTable GetObjectReferencesAsTable(ObjectReferenceSelection selection, bool expandData, int maxRowCount)
		{
			// Builds one select from optional parts. For example, scope Web, type Unknown, search
			// doc and maxRowCount 50 give: select top 50 ... where WebID=@WebID and
			// ReferenceID=@ReferenceID and Name like '%' + @Search + '%' Order By ReferenceType,
			// Name.
			SqlCommand command = new SqlCommand();
			command.CommandType = CommandType.Text;
			StringBuilder sql = new StringBuilder();

			sql.AppendFormat("select top {0} ReferenceType, ReferenceID, ObjectID, Name, Url, SiteTitle, SiteUrl, ListTitle, ListUrl from ObjectReferences", maxRowCount);
			bool hasWhere = false;
			// Only the Web and SiteCollection scopes add a filter. Any other scope searches
			// references from all sites and webs.
			switch (selection.Scope)
			{
				case ObjectReferenceScope.Web:
					sql.Append(" where WebID=@WebID");
					SqlParameter paramWeb = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
					paramWeb.Value = _web;
					command.Parameters.Add(paramWeb);
					hasWhere = true;
					break;

				case ObjectReferenceScope.SiteCollection:
					sql.Append(" where SiteID=@SiteID");
					SqlParameter paramSite = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
					paramSite.Value = _site;
					command.Parameters.Add(paramSite);
					hasWhere = true;
					break;
			}

			// hasWhere decides whether the ReferenceID filter opens the where clause or joins it
			// with and. This filter is always applied and matches rows whose ReferenceID equals
			// the selection's ObjectId.
			if (hasWhere)
				sql.Append(" and ReferenceID=@ReferenceID");
			else
				sql.Append(" where ReferenceID=@ReferenceID");
			SqlParameter paramObjectID = new SqlParameter("@ReferenceID", SqlDbType.NVarChar, 512);
			paramObjectID.Value = selection.ObjectId;
			command.Parameters.Add(paramObjectID);
			// Unknown stands for any reference type, so no type filter is added.
			if (selection.ReferenceType != ObjectReferenceType.Unknown)
			{
				sql.Append(" and ReferenceType=@ReferenceType");
				SqlParameter paramRefType = new SqlParameter("@ReferenceType", SqlDbType.TinyInt);
				paramRefType.Value = (int)selection.ReferenceType;
				command.Parameters.Add(paramRefType);
			}
			if (!string.IsNullOrEmpty(selection.Search))
			{
				// Wildcards concatenated around the parameter give a contains match on Name, while
				// the search text itself stays a parameter value.
				sql.Append(" and Name like '%' + @Search + '%'");
				SqlParameter paramSearch = new SqlParameter("@Search", SqlDbType.NVarChar);
				paramSearch.Value = selection.Search;
				command.Parameters.Add(paramSearch);
			}
            sql.Append(" Order By ReferenceType, Name");
			command.CommandText = sql.ToString();
			DataTable data = _database.GetData(command, CommandType.Text);
			// expandData adds a readable ReferenceTypeDescription column. Without it, the table
			// holds only the stored columns.
			if (expandData)
			{
				data.Columns.Add(new DataColumn("ReferenceTypeDescription", typeof(string)));
				ObjectReferenceType refType;
				int type;
				foreach (DataRow row in data.Rows)
				{
					refType = ObjectReferenceType.Unknown;
					// A DBNull value is not null, but its ToString is empty, so TryParse fails and
					// the row gets the Unknown description.
					if (row["ReferenceType"] != null && row.Table.Columns.Contains("ReferenceType"))
					{
						type = 0;
						if (int.TryParse(row["ReferenceType"].ToString(), out type))
							refType = (ObjectReferenceType)ObjectReferenceType.ToObject(typeof(ObjectReferenceType), type);
						else
							refType = ObjectReferenceType.Unknown;
						row["ReferenceTypeDescription"] = Globals.GetReferenceTypeDescription(refType);
					}
				}

			}

			return data;
		}

		/// <summary>
		/// Returns whatever UpdateData on the shared database returns for the table.
		/// </summary>
		public int UpdateObjectReferences(DataTable data)
		{
			return _database.UpdateData(data);
		}

		/// <summary>
		/// Each bound parameter takes its value from the column named by SourceColumn in the row
		/// being saved. The site and web IDs are written into the command text, so a row updates
		/// only the record with the same site, web, type, reference and object IDs.
		/// UpdatedRowSource None keeps command results from flowing back into the row.
		/// </summary>
		private SqlCommand GetUpdateCommand()
		{
			SqlCommand command = new SqlCommand();
			command.CommandType = CommandType.Text;
			command.UpdatedRowSource = UpdateRowSource.None;

			command.CommandText = string.Format("update ObjectReferences set Name = @Name, Url=@Url, SiteTitle=@SiteTitle, SiteUrl=@SiteUrl, ListTitle=@ListTitle, ListUrl=@ListUrl where SiteID='{0}' and WebID='{1}' and ReferenceType=@ReferenceType and ReferenceID=@ReferenceID and ObjectID=@ObjectID", _site, _web);

			SqlParameter paramName = new SqlParameter("@Name", SqlDbType.NVarChar, 255);
			paramName.SourceColumn = "Name";
			command.Parameters.Add(paramName);

			SqlParameter paramObjectID = new SqlParameter("@ObjectID", SqlDbType.NVarChar, 512);
			paramObjectID.SourceColumn = "ObjectID";
			command.Parameters.Add(paramObjectID);

			SqlParameter paramReferenceID = new SqlParameter("@ReferenceID", SqlDbType.NVarChar, 512);
			paramReferenceID.SourceColumn = "ReferenceID";
			command.Parameters.Add(paramReferenceID);

			SqlParameter paramReferenceType = new SqlParameter("@ReferenceType", SqlDbType.NVarChar, 255);
			paramReferenceType.SourceColumn = "ReferenceType";
			command.Parameters.Add(paramReferenceType);

			SqlParameter paramUrl = new SqlParameter("@Url", SqlDbType.NVarChar, 255);
			paramUrl.SourceColumn = "Url";
			command.Parameters.Add(paramUrl);

			SqlParameter paramSiteTitle = new SqlParameter("@SiteTitle", SqlDbType.NVarChar, 255);
			paramSiteTitle.SourceColumn = "SiteTitle";
			command.Parameters.Add(paramSiteTitle);

			SqlParameter paramSiteUrl = new SqlParameter("@SiteUrl", SqlDbType.NVarChar, 255);
			paramSiteUrl.SourceColumn = "SiteUrl";
			command.Parameters.Add(paramSiteUrl);

			SqlParameter paramListTitle = new SqlParameter("@ListTitle", SqlDbType.NVarChar, 255);
			paramListTitle.SourceColumn = "ListTitle";
			command.Parameters.Add(paramListTitle);

			SqlParameter paramListUrl = new SqlParameter("@ListUrl", SqlDbType.NVarChar,255);
			paramListUrl.SourceColumn = "ListUrl";
			command.Parameters.Add(paramListUrl);

			return command;
		}

		/// <summary>
		/// SiteID and WebID take fixed values from this store, so every inserted row belongs to its
		/// site and web. The other nine values come from the row's columns.
		/// </summary>
		private SqlCommand GetInsertCommand()
		{
			SqlCommand command = new SqlCommand();

			command.CommandType = CommandType.Text;
			command.UpdatedRowSource = UpdateRowSource.None;

			command.CommandText = string.Format("insert into ObjectReferences " +
				"(SiteID, WebID, ReferenceID, ObjectID, Name, ReferenceType, Url, SiteTitle, SiteUrl, ListTitle, ListUrl) values " +
				"(@SiteID, @WebID, @ReferenceID, @ObjectID, @Name, @ReferenceType, @Url, @SiteTitle, @SiteUrl, @ListTitle, @ListUrl)");

			SqlParameter paramSite = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
			paramSite.Value = _site;
			command.Parameters.Add(paramSite);

			SqlParameter paramWeb = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
			paramWeb.Value = _web;
			command.Parameters.Add(paramWeb);

			SqlParameter paramReferenceID = new SqlParameter("@ReferenceID", SqlDbType.NVarChar, 512);
			paramReferenceID.SourceColumn = "ReferenceID";
			command.Parameters.Add(paramReferenceID);

			SqlParameter paramReferenceType = new SqlParameter("@ReferenceType", SqlDbType.TinyInt);
			paramReferenceType.SourceColumn = "ReferenceType";
			command.Parameters.Add(paramReferenceType);

			SqlParameter paramName = new SqlParameter("@Name", SqlDbType.NVarChar, 255);
			paramName.SourceColumn = "Name";
			command.Parameters.Add(paramName);

			SqlParameter paramObjectID = new SqlParameter("@ObjectID", SqlDbType.NVarChar, 512);
			paramObjectID.SourceColumn = "ObjectID";
			command.Parameters.Add(paramObjectID);

			SqlParameter paramUrl = new SqlParameter("@Url", SqlDbType.NVarChar, 255);
			paramUrl.SourceColumn = "Url";
			command.Parameters.Add(paramUrl);

			SqlParameter paramSiteTitle = new SqlParameter("@SiteTitle", SqlDbType.NVarChar, 255);
			paramSiteTitle.SourceColumn = "SiteTitle";
			command.Parameters.Add(paramSiteTitle);

			SqlParameter paramSiteUrl = new SqlParameter("@SiteUrl", SqlDbType.NVarChar, 255);
			paramSiteUrl.SourceColumn = "SiteUrl";
			command.Parameters.Add(paramSiteUrl);

			SqlParameter paramListTitle = new SqlParameter("@ListTitle", SqlDbType.NVarChar, 255);
			paramListTitle.SourceColumn = "ListTitle";
			command.Parameters.Add(paramListTitle);

			SqlParameter paramListUrl = new SqlParameter("@ListUrl", SqlDbType.NVarChar, 255);
			paramListUrl.SourceColumn = "ListUrl";
			command.Parameters.Add(paramListUrl);

			return command;
		}

		/// <summary>
		/// A maxRowCount of -1 selects every row, ordered by ReferenceID and ObjectID. Any other
		/// value goes into a top clause, and the rows are ordered by ReferenceType and Name. Both
		/// forms filter on this store's site and web and on the given type.
		/// </summary>
		private SqlCommand GetSelectCommand(ObjectReferenceType referenceType, int maxRowCount)
		{
			SqlCommand command = new SqlCommand();
			command.CommandType = CommandType.Text;
			if (maxRowCount == -1)
				command.CommandText = "select ReferenceType, ReferenceID, ObjectID, Name, Url, SiteTitle, SiteUrl, ListTitle, ListUrl from ObjectReferences where SiteID=@SiteID and WebID=@WebID and ReferenceType=@ReferenceType Order By ReferenceID, ObjectID";
			else
				command.CommandText = string.Format("select top {0} ReferenceType, ReferenceID, ObjectID, Name, Url, SiteTitle, SiteUrl, ListTitle, ListUrl from ObjectReferences where SiteID=@SiteID and WebID=@WebID and ReferenceType=@ReferenceType Order By ReferenceType, Name", maxRowCount);

			SqlParameter paramSite = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
			paramSite.Value = _site;
			command.Parameters.Add(paramSite);

			SqlParameter paramWeb = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
			paramWeb.Value = _web;
			command.Parameters.Add(paramWeb);

			SqlParameter paramReferenceType = new SqlParameter("@ReferenceType", SqlDbType.TinyInt);
			paramReferenceType.Value = (int)referenceType;
			command.Parameters.Add(paramReferenceType);

			return command;
		}

		/// <summary>
		/// Merges the list into the stored rows of its reference type for this site and web. Items
		/// with no stored row are added, and items whose six text fields differ are edited. Stored
		/// rows that are missing from the list are left in place.
		/// </summary>
		internal DataTable SaveObjectReferences(ObjectReferenceList referenceList)
		{
			DataTable data = _database.GetData(GetSelectCommand(referenceList.ObjectReferenceType, -1), GetInsertCommand(), GetUpdateCommand(), false);
			bool isChanged = false;
			DataRow[] rows;

			DataRow row;
			foreach (ObjectReference objectReference in referenceList.Items)
			{
				// An item's ObjectId is matched against ReferenceID and its Id against ObjectID,
				// the same mapping used for new rows below. Single quotes are doubled for the
				// DataTable filter, so O'Brien becomes 'O''Brien'. OriginalRows sees only rows
				// loaded from the database, so a row added earlier in this loop is not found, and
				// a repeated item adds another row.
				rows = data.Select(string.Format("ReferenceID='{1}' and ObjectID='{0}'", objectReference.Id.Replace("'", "''"), objectReference.ObjectId.Replace("'", "''")), "Name", DataViewRowState.OriginalRows);
				if (rows.Length == 0)
				{
					row = data.NewRow();
					row["ReferenceID"] = objectReference.ObjectId;
					row["ObjectID"] = objectReference.Id;
					row["Name"] = objectReference.Name;
					row["ReferenceType"] = (int)objectReference.ObjectReferenceType;
					
					row["Url"] = objectReference.Url;
					row["SiteTitle"] = objectReference.SiteTitle;
					row["SiteUrl"] = objectReference.SiteUrl;

					row["ListTitle"] = objectReference.ListTitle;
					row["ListUrl"] = objectReference.ListUrl;
					data.Rows.Add(row);
					isChanged = true;
				}
				else
				{
					foreach (DataRow row2 in rows)
					{
						// Columns are compared through ToString, so a DBNull value counts as an
						// empty string.
						if (row2["Name"].ToString() != objectReference.Name || row2["Url"].ToString() != objectReference.Url || 
							row2["SiteTitle"].ToString() != objectReference.SiteTitle || row2["SiteUrl"].ToString() != objectReference.SiteUrl || 
							row2["ListTitle"].ToString() != objectReference.ListTitle || row2["ListUrl"].ToString() != objectReference.ListUrl)
						{
							row2.BeginEdit();
							row2["Name"] = objectReference.Name;
							row2["Url"] = objectReference.Url;
							row2["SiteTitle"] = objectReference.SiteTitle;
							row2["SiteUrl"] = objectReference.SiteUrl;
							row2["ListTitle"] = objectReference.ListTitle;
							row2["ListUrl"] = objectReference.ListUrl;
							row2.EndEdit();
							isChanged = true;
						}
					}
				}
			}

			// When nothing changed, no write is sent to the database. The table is returned either
			// way.
			if (isChanged)
				UpdateObjectReferences(data);

			return data;

		}

		/// <summary>
		/// Deletes through the DeleteObjectReferencesById stored procedure. The GUID is formatted
		/// with "B", which puts its hyphenated hex digits inside braces.
		/// </summary>
		internal static void DeleteObjectReferences(Guid webApplicationID, SharePointObjectsDatabase database)
		{
			SqlCommand command = new SqlCommand();

			command.CommandType = CommandType.StoredProcedure;
			command.UpdatedRowSource = UpdateRowSource.None;

			command.CommandText = "DeleteObjectReferencesById";

            SqlParameter paramReferenceID = new SqlParameter("@ReferenceID", SqlDbType.NVarChar, 512);
            paramReferenceID.Value = webApplicationID.ToString("B");
			command.Parameters.Add(paramReferenceID);

			database.RunStoredProcedure(command);

		}
        
        /// <summary>
        /// Removes the references for one site and web through the DeleteObjectReferences stored
        /// procedure, without needing a store instance.
        /// </summary>
        internal static void DeleteObjectReferences(Guid siteID, Guid webID, SharePointObjectsDatabase database)
        {
            SqlCommand command = new SqlCommand();

            command.CommandType = CommandType.StoredProcedure;
            command.UpdatedRowSource = UpdateRowSource.None;

            command.CommandText = "DeleteObjectReferences";

            SqlParameter paramSiteID = new SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            paramSiteID.Value = siteID;
            command.Parameters.Add(paramSiteID);

            SqlParameter paramWebID = new SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            paramWebID.Value = webID;
            command.Parameters.Add(paramWebID);

            database.RunStoredProcedure(command);

        }

	}
}

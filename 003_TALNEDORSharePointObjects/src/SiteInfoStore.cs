/*
 * Reads and writes one row of per-web indexing information: titles, URLs and the last index date,
 * keyed by farm, web application, site and web ids. Title, Url and the site collection properties
 * load lazily: a field that is still null or empty triggers GetSiteInfo, which runs the
 * GetSiteInfo stored procedure and fills every field from a single matching row. SaveSiteInfo
 * sends all fields to the UpdateSiteInfo stored procedure. IndexComplete builds a store from a
 * live site and web, stamps the current time and saves it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
    public class SiteInfoStore
    {
        private Guid _site;
        private Guid _web;
        private Guid _webApplicationId;
        private Guid _farmId;
        private string _title;
        private string _url;
        private string _siteTitle;
        private string _siteUrl;
        /// <summary>
        /// DateTime.MinValue marks a web that has not been indexed; it is mapped to and from a
        /// database null.
        /// </summary>
        private DateTime _indexed;
        private SharePointObjectsDatabase _database;

        public SiteInfoStore(Guid siteID, Guid webID, Guid webApplicationId, Guid farmId, SharePointObjectsDatabase database)
        {
            _site = siteID;
            _web = webID;
            _indexed = DateTime.MinValue;
            _webApplicationId = webApplicationId;
            _farmId = farmId;
            _database = database;
        }

        /// <summary>
        /// Takes the display values up front, so saving needs no lookup. _indexed keeps its
        /// default, which equals DateTime.MinValue, until Indexed is set.
        /// </summary>
        public SiteInfoStore(Guid siteID, Guid webID, Guid webApplicationId, Guid farmId, string title, string url, string siteCollectionTitle, string siteCollectionUrl, SharePointObjectsDatabase database)
        {
            _site = siteID;
            _web = webID;

            _title = title;
            _url = url;
            _siteUrl = siteCollectionUrl;
            _siteTitle = siteCollectionTitle;
            _webApplicationId = webApplicationId;
            _farmId = farmId;
            _database = database;
        }

        public string Title
        {
            get
            {
                // If no single row is found, or its Title is empty, the field stays empty and
                // every later read queries the database again.
                if (string.IsNullOrEmpty(_title))
                    this.GetSiteInfo();

                return _title;
            }
        }

        public string Url
        {
            get
            {
                if (string.IsNullOrEmpty(_url))
                    this.GetSiteInfo();

                return _url;
            }
        }

        public string SiteCollectionTitle
        {
            get
            {
                if (string.IsNullOrEmpty(_siteTitle))
                    this.GetSiteInfo();

                return _siteTitle;
            }
        }

        public DateTime Indexed
        {
            get { return _indexed; }
            set { _indexed = value; }
        }

        public string SiteCollectionUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_siteUrl))
                    this.GetSiteInfo();


                return _siteUrl;
            }
        }

        /// <summary>
        /// Resetting _indexed first keeps a failed lookup from leaving an older date behind. The
        /// result is true only when exactly one row came back with a non-null IndexDate.
        /// </summary>
        public bool GetInfo()
        {
            // initialize the last indexed date to minvalue and get info.
            _indexed = DateTime.MinValue;
            this.GetSiteInfo();

            // if the last indexed date has changed, return true
            return this._indexed > DateTime.MinValue;
        }

        private void GetSiteInfo()
        {
            DataTable dt = _database.GetData(GetSelectProcedure(), CommandType.StoredProcedure);

            // Zero rows or several rows leave every field unchanged; only an exact single match is
            // taken.
            if (dt.Rows.Count == 1)
            {
                DataRow row = dt.Rows[0];
                _title = row["Title"].ToString();
                _url = row["Url"].ToString();
                _siteTitle = row["SiteCollectionTitle"].ToString();
                _siteUrl = row["SiteCollectionUrl"].ToString();

                // A null IndexDate column arrives as DBNull and becomes DateTime.MinValue, the
                // not-indexed value.
                if (row["IndexDate"].GetType() == typeof(DBNull))
                    _indexed = DateTime.MinValue;
                else
                    _indexed = (DateTime)row["IndexDate"];
            }
        }

        /// <summary>
        /// Reading Title, Url and the site collection properties below can itself query the
        /// database when a field is empty, so building this command may involve a round trip.
        /// </summary>
        private SqlCommand GetUpdateProcedure()
        {
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.UpdatedRowSource = UpdateRowSource.None;

            command.CommandText = "UpdateSiteInfo";

            SqlParameter guidWebApplicationParam = new System.Data.SqlClient.SqlParameter("@WebApplicationID", SqlDbType.UniqueIdentifier);
            guidWebApplicationParam.Value = _webApplicationId;
            command.Parameters.Add(guidWebApplicationParam);

            SqlParameter guidFarmParam = new System.Data.SqlClient.SqlParameter("@FarmID", SqlDbType.UniqueIdentifier);
            guidFarmParam.Value = _farmId;
            command.Parameters.Add(guidFarmParam);

            SqlParameter guidSiteParam = new System.Data.SqlClient.SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            guidSiteParam.Value = _site;
            command.Parameters.Add(guidSiteParam);

            SqlParameter guidWebParam = new System.Data.SqlClient.SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            guidWebParam.Value = _web;
            command.Parameters.Add(guidWebParam);

            SqlParameter titleParam = new System.Data.SqlClient.SqlParameter("@Title", SqlDbType.NVarChar, 255);
            titleParam.Value = this.Title;
            command.Parameters.Add(titleParam);

            SqlParameter urlParam = new System.Data.SqlClient.SqlParameter("@Url", SqlDbType.NVarChar, 255);
            urlParam.Value = this.Url;
            command.Parameters.Add(urlParam);

            SqlParameter siteTitleParam = new System.Data.SqlClient.SqlParameter("@SiteCollectionTitle", SqlDbType.NVarChar, 255);
            siteTitleParam.Value = this.SiteCollectionTitle;
            command.Parameters.Add(siteTitleParam);

            SqlParameter siteUrlParam = new System.Data.SqlClient.SqlParameter("@SiteCollectionUrl", SqlDbType.NVarChar, 255);
            siteUrlParam.Value = this.SiteCollectionUrl;
            command.Parameters.Add(siteUrlParam);

            SqlParameter indexDateParam = new System.Data.SqlClient.SqlParameter("@IndexDate", SqlDbType.DateTime);
            // MinValue is sent as a database null, the reverse of the mapping in GetSiteInfo; SQL
            // datetime cannot hold a value that early in any case.
            if (this.Indexed == DateTime.MinValue)
                indexDateParam.Value = DBNull.Value;
            else
                indexDateParam.Value = this.Indexed;
            command.Parameters.Add(indexDateParam);

            return command;
        }

        private SqlCommand GetDeleteCommand()
        {
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.Text;
            command.UpdatedRowSource = UpdateRowSource.None;

            command.CommandText = "delete from SiteInfo where SiteID=@SiteID and WebID=@WebID";

            SqlParameter guidSiteParam = new System.Data.SqlClient.SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            guidSiteParam.Value = _site;
            command.Parameters.Add(guidSiteParam);

            SqlParameter guidWebParam = new System.Data.SqlClient.SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            guidWebParam.Value = _web;
            command.Parameters.Add(guidWebParam);

            return command;
        }

        private SqlCommand GetSelectProcedure()
        {
            SqlCommand command = new SqlCommand();
            command.CommandText = "GetSiteInfo";

            SqlParameter guidWebApplicationParam = new System.Data.SqlClient.SqlParameter("@WebApplicationID", SqlDbType.UniqueIdentifier);
            guidWebApplicationParam.Value = _webApplicationId;
            command.Parameters.Add(guidWebApplicationParam);

            SqlParameter guidFarmParam = new System.Data.SqlClient.SqlParameter("@FarmID", SqlDbType.UniqueIdentifier);
            guidFarmParam.Value = _farmId;
            command.Parameters.Add(guidFarmParam);

            SqlParameter guidSiteParam = new System.Data.SqlClient.SqlParameter("@SiteID", SqlDbType.UniqueIdentifier);
            guidSiteParam.Value = _site;
            command.Parameters.Add(guidSiteParam);

            SqlParameter guidWebParam = new System.Data.SqlClient.SqlParameter("@WebID", SqlDbType.UniqueIdentifier);
            guidWebParam.Value = _web;
            command.Parameters.Add(guidWebParam);

            return command;
        }

        public void SaveSiteInfo()
        {
            _database.RunStoredProcedure(GetUpdateProcedure());
        }

        /// <summary>
        /// Records that the given web has just been indexed. It stores the web's title and URL, the
        /// site collection root web's title and URL, and the current time.
        /// </summary>
        internal static void IndexComplete(SPSite site, SPWeb web, SharePointObjectsDatabase database)
        {
            // The root web belongs to the site; the site and web passed in are left to the caller.
            SPWeb webRoot = site.RootWeb;
            // The root web supplies the site collection title and URL, so as long as these values
            // are non-empty the lazy getters need no database query while saving.
            SiteInfoStore storeSite = new SiteInfoStore(site.ID, web.ID, 
                                                        site.WebApplication.Id, site.WebApplication.Farm.Id,
                                                        web.Title, web.Url, webRoot.Title, webRoot.Url, database);
            // DateTime.Now is the server's local time; GetInfo later reports it as the index date.
            storeSite.Indexed = DateTime.Now;
            storeSite.SaveSiteInfo();
        }
    }
}

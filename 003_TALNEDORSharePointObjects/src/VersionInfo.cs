/*
 * Caches one farm's version record from the SharePointObjects database: its version, creator,
 * creation time, license key and a Licensing built from that key. Most properties load lazily
 * through GetVersionInfo, which runs the GetVersionInfo stored procedure keyed by the local farm's
 * ID and fills all fields at once. RegisterVersion writes a new record through SetVersionInfo and
 * then reloads, so later reads see the stored values.
 */
namespace TALNEDOR.SharePointObjects
{
    using System;
    using System.Data.SqlClient;
    using System.Web;
    using Microsoft.SharePoint.Administration;

    public class VersionInfo
    {
        /// <summary>
        /// 0 means not loaded yet. -1 is set when a load throws SharePointObjectsException, and
        /// because -1 is nonzero the getter does not query again.
        /// </summary>
        private int _version;
        private string _createdBy;
        private DateTime _created;
        private string _licenseKey;
        private Licensing _license;
        private SharePointObjectsDatabase _database;

        internal VersionInfo(SharePointObjectsDatabase database)
        {
            _database = database;
        }

        internal int DatabaseVersion
        {
            get
            {
                if (_version == 0)
                {
                    GetVersionInfo();
                }
                return _version;
            }
        }

        internal string CreatedBy
        {
            get
            {
                if (_createdBy == null)
                {
                    GetVersionInfo();
                }
                return _createdBy;
            }
        }

        /// <summary>
        /// This getter does not trigger a load, so it returns default(DateTime) until another
        /// getter or RegisterVersion has loaded the record.
        /// </summary>
        internal DateTime Created
        {
            get
            {
                return _created;
            }
        }

        internal string LicenseKey
        {
            get
            {
                if (_licenseKey == null)
                {
                    GetVersionInfo();
                }
                return _licenseKey;
            }
        }

        internal Licensing License
        {
            get
            {
                if (_license == null)
                {
                    GetVersionInfo();
                }
                return _license;
            }
        }

        private void GetVersionInfo()
        {
            // initialize license in case of error
            _license = new Licensing(string.Empty);
            SqlCommand command = new SqlCommand();
            command.CommandText = "GetVersionInfo";
            SqlParameter parameter = new SqlParameter("@FarmID", System.Data.SqlDbType.UniqueIdentifier);
            parameter.Value = SPFarm.Local.Id;
            command.Parameters.Add(parameter);
            try
            {
                System.Data.DataTable data = _database.GetData(command, System.Data.CommandType.StoredProcedure);
                // Only an exact single row is used. With zero or several rows, a never-loaded
                // _version stays 0, so DatabaseVersion queries again on every read, while License
                // returns the empty Licensing set above.
                if (data != null && data.Rows.Count == 1)
                {
                    System.Data.DataRow row = data.Rows[0];
                    _version = Convert.ToInt32(row["Version"]);
                    _createdBy = row["CreatedBy"].ToString();
                    _created = (DateTime)row["Created"];
                    if (row["LicenseKey"] == null)
                    {
                        _licenseKey = string.Empty;
                    }
                    else
                    {
                        _licenseKey = row["LicenseKey"].ToString();
                    }
                    _license = new Licensing(_licenseKey);
                }
            }
            catch (SharePointObjectsException)
            {
                // The other fields keep their earlier values here, and License holds the empty
                // Licensing.
                _version = -1;
            }
        }

        /// <summary>
        /// Needs HttpContext.Current with a user, because the creator is taken from the current
        /// request's identity name. The stored license key is the XML from Licensing.GetLicenseXML
        /// for this version.
        /// </summary>
        internal void RegisterVersion(int version)
        {
            SqlCommand command = new SqlCommand("SetVersionInfo");
            SqlParameter parameter = new SqlParameter("@FarmID", System.Data.SqlDbType.UniqueIdentifier);
            parameter.Value = SPFarm.Local.Id;
            command.Parameters.Add(parameter);
            parameter = new SqlParameter("@CreatedBy", System.Data.SqlDbType.NVarChar, 50);
            parameter.Value = HttpContext.Current.User.Identity.Name;
            command.Parameters.Add(parameter);
            parameter = new SqlParameter("@Version", System.Data.SqlDbType.TinyInt);
            parameter.Value = version;
            command.Parameters.Add(parameter);
            parameter = new SqlParameter("@LicenseKey", System.Data.SqlDbType.NVarChar, 200);
            parameter.Value = Licensing.GetLicenseXML(version);
            command.Parameters.Add(parameter);
            _database.RunStoredProcedure(command);
            // Reloading makes the cached fields, License included, match the row just written;
            // otherwise getters whose fields were already filled would keep returning the old
            // values.
            GetVersionInfo();
        }
    }
}

/*
 * Extends SPDatabase to create and upgrade the SharePoint Objects SQL database from scripts
 * shipped in one feature's folder, and to run queries, commands and stored procedures against it.
 * Provision runs CreateDatabase.sql and records version 1. Upgrade runs every
 * UpgradeDatabase_N.sql whose N exceeds the recorded version, in ascending N, and records each N
 * after its script. Each query method opens a new connection and closes it in finally, except the
 * four-command GetData with closeConnection false, which keeps its adapter and connection in
 * fields for a later UpdateData. GetData, RunStoredProcedure and RunSQLCommand report SQL errors
 * as SharePointObjectsException, which the grant helpers catch to skip steps.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SharePoint.Administration;
using System.Data;
using Microsoft.SharePoint;
using System.IO;
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
    public class SharePointObjectsDatabase: SPDatabase
    {
        private const string DATABASETITLE = "SharePoint Objects database";
        /// <summary>
        /// This is the Id of the feature whose folder holds the create and upgrade scripts.
        /// </summary>
        private const string SharePointObjectsMenuFeatureID = "A2D3E4E5-34AB-4c2d-8BCE-44271AF94542";

        /// <summary>
        /// Tracks the recorded schema version. It is created in both constructors because
        /// Provision, Upgrade and NeedsUpgrade read or write it.
        /// </summary>
        private VersionInfo _versionInfo;
        /// <summary>
        /// Set only by GetData when closeConnection is false, and closed and disposed by
        /// UpdateData; between those two calls the connection stays open.
        /// </summary>
        private SqlDataAdapter _adapter;
        private SqlConnection _connection;

        public SharePointObjectsDatabase()
            : base()
        {
            _versionInfo = new VersionInfo(this);
        }

        public SharePointObjectsDatabase(string componentName, SPDatabaseServiceInstance databaseService)
            : base(componentName, databaseService)
        {
            _versionInfo = new VersionInfo(this);
        }

        public override void Provision()
        {
            // The base call creates the database, and the script found below then builds its
            // objects.
            base.Provision();
            FileInfo provisioningSql = GetProvisioningSQL();
            if (provisioningSql != null)
            {
                Dictionary<string, bool> tempReplace = new Dictionary<string, bool>();
                SPDatabase.Provision(DatabaseConnectionString, provisioningSql.FullName, tempReplace);
                // Clears pooled connections for this connection string, so later calls open new
                // connections to the provisioned database.
                SqlConnection.ClearPool(new SqlConnection(DatabaseConnectionString));
                // The version is recorded only when a script was found; without one, no version is
                // recorded here.
                this.VersionInfo.RegisterVersion(1);
            }
        }

        public override void Upgrade()
        {
            base.Upgrade();
            List<FileInfo> upgradeFiles = GetUpgradeSQL();
            if (upgradeFiles != null)
            {
                // Files come back in folder order, so they are sorted by number:
                // UpgradeDatabase_10.sql runs after UpgradeDatabase_2.sql because numbers, not
                // names, are compared.
                upgradeFiles.Sort((a, b) => GetVersionForUpgradeFile(a).CompareTo(GetVersionForUpgradeFile(b)));
                foreach (FileInfo upgradeFile in upgradeFiles)
                {
                    StreamReader reader = File.OpenText(upgradeFile.FullName);
                    string sql = reader.ReadToEnd();
                    reader.Close();

                    RunSQLFile(sql);
                    // Each version is recorded right after its own script, so if a later script
                    // throws, the versions of the earlier scripts are already recorded.
                    this.VersionInfo.RegisterVersion(GetVersionForUpgradeFile(upgradeFile));
                }
            }
        }

        /// <summary>
        /// The script is returned only when exactly one CreateDatabase.sql exists anywhere under
        /// the feature folder. None or several give null, and Provision then skips the script.
        /// </summary>
        private FileInfo GetProvisioningSQL()
        {
            foreach (SPFeatureDefinition feature in SPFarm.Local.FeatureDefinitions)
            {
                if (feature.Id == new Guid(SharePointObjectsMenuFeatureID))
                {
                    DirectoryInfo root = new DirectoryInfo(feature.RootDirectory);
                    if (root.Exists)
                    {
                        string searchPattern = "CreateDatabase.sql";
                        FileInfo[] files = root.GetFiles(searchPattern, SearchOption.AllDirectories);
                        if (files.Length == 1)
                        {
                            return files[0];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the text between the first underscore and the next dot: "UpgradeDatabase_3.sql"
        /// gives "3" and then 3. A non-numeric part gives 0, which is not picked once version 1 or
        /// higher is recorded.
        /// </summary>
        private int GetVersionForUpgradeFile(FileInfo fileInfo)
        {
            int result = 0;
            string versionstring = fileInfo.Name.Substring(fileInfo.Name.IndexOf("_") + 1);
            versionstring = versionstring.Substring(0, versionstring.IndexOf("."));
            int parseResult = 0;
            if (int.TryParse(versionstring, out parseResult))
            {
                result = parseResult;
            }

            return result;
        }

        private List<FileInfo> GetUpgradeSQL()
        {
            List<FileInfo> upgradeFiles = new List<FileInfo>();

            foreach (SPFeatureDefinition feature in SPFarm.Local.FeatureDefinitions)
            {
                if (feature.Id == new Guid(SharePointObjectsMenuFeatureID))
                {
                    DirectoryInfo root = new DirectoryInfo(feature.RootDirectory);
                    if (root.Exists)
                    {
                        string searchPattern = "UpgradeDatabase_*.sql";
                        FileInfo[] files = root.GetFiles(searchPattern, SearchOption.AllDirectories);

                        foreach (FileInfo file in files)
                        {
                            // Only scripts newer than the recorded version are returned, so the
                            // list is empty when the database is up to date.
                            if (GetVersionForUpgradeFile(file) > this.VersionInfo.DatabaseVersion)
                            {
                                upgradeFiles.Add(file);
                            }
                        }
                    }
                }
            }

            return upgradeFiles;
        }

        public VersionInfo VersionInfo
        {
            get { return _versionInfo; }
        }

        public override bool NeedsUpgrade
        {
            // The getter ignores the base value and checks the disk for pending scripts on each
            // read; the setter only stores into the base.
            get
            {
                List<FileInfo> files = GetUpgradeSQL();
                return files.Count > 0;
            }
            set
            {
                base.NeedsUpgrade = value;
            }
        }

        internal static SharePointObjectsDatabase GetDatabase()
        {
            SharePointObjectsDatabase database = null;
            SPAdministrationWebApplication centralAdmin = SPAdministrationWebApplication.Local;
            // Scans every database of the default instance and keeps the last match. Null means
            // none is registered, which SetupDatabaseSecurity treats as an error.
            foreach (SPDatabase db in centralAdmin.WebService.DefaultDatabaseInstance.Databases)
            {
                if (db is SharePointObjectsDatabase)
                {
                    database = db as SharePointObjectsDatabase;
                }
            }

            return database;
        }

        internal DataTable GetData(SqlCommand command, CommandType commandType)
        {
            // A null command or empty command text returns null without opening a connection.
            if (command == null || string.IsNullOrEmpty(command.CommandText))
            {
                return null;
            }

            DataSet data = new DataSet();
            SqlConnection connection = null;
            SqlDataAdapter adapter = null;

            try
            {
                DataTable result = null;
                // Runs elevated, so the query uses the application pool account's database login
                // rather than the current user's; GrantLogin and GrantReadWritePermissions give
                // that account its access.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    connection = new SqlConnection(DatabaseConnectionString);
                    adapter = null;
                    command.Connection = connection;
                    command.CommandType = commandType;
                    connection.Open();
                    adapter = new SqlDataAdapter(command);
                    adapter.Fill(data);

                    // Zero result sets or several result sets give null; only a single table is
                    // returned.
                    if (data.Tables.Count == 1)
                    {
                        result = data.Tables[0];
                    }

                    return;
                }
                );
                return result;
            }
            catch (SqlException ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.GetData");
                // SQL errors are logged and rethrown as SharePointObjectsException carrying only
                // the message; other errors are logged and rethrown as they are.
                throw new SharePointObjectsException(ex.Message);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.GetData");
                throw ex;
            }
            finally
            {
                CloseAndDispose(adapter, connection);
            }
        }

        /// <summary>
        /// Works like the single-command overload but also attaches insert and update commands to
        /// the same connection. With closeConnection false, that connection and adapter stay in
        /// fields until UpdateData writes the changes made to the returned table.
        /// </summary>
        internal DataTable GetData(SqlCommand selectCommand, SqlCommand insertCommand, SqlCommand updateCommand, bool closeConnection)
        {
            if (selectCommand == null || string.IsNullOrEmpty(selectCommand.CommandText))
            {
                return null;
            }

            DataSet data = new DataSet();
            SqlConnection connection = null;
            SqlDataAdapter adapter = null;
            try
            {
                DataTable result = null;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    connection = new SqlConnection(DatabaseConnectionString);
                    adapter = null;
                    selectCommand.Connection = connection;
                    // Both the insert and update commands are dereferenced here, so callers must
                    // supply them.
                    insertCommand.Connection = connection;
                    updateCommand.Connection = connection;
                    connection.Open();
                    adapter = new SqlDataAdapter(selectCommand);
                    adapter.InsertCommand = insertCommand;
                    adapter.UpdateCommand = updateCommand;
                    adapter.Fill(data);
                    
                    if (data.Tables.Count == 1)
                    {
                        result = data.Tables[0];
                    }

                    return;
                }
                );
                return result;
            }
            catch (SqlException ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.GetData");
                throw new SharePointObjectsException(ex.Message);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.GetData");
                throw ex;
            }
            finally
            {
                // With false, the adapter and connection are kept for UpdateData instead of being
                // closed.
                if (closeConnection)
                {
                    CloseAndDispose(adapter, connection);
                }
                else
                {
                    _adapter = adapter;
                    _connection = connection;
                }
            }
        }

        /// <summary>
        /// Either argument may be null, so callers can pass objects that were never created when an
        /// error happened early.
        /// </summary>
        private static void CloseAndDispose(SqlDataAdapter adapter, SqlConnection connection)
        {
            if (adapter != null)
            {
                adapter.Dispose();
            }
                            
            if (connection != null)
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }

                connection.Dispose();
            }
        }

        /// <summary>
        /// Runs a stored procedure elevated and returns no result; the connection is closed in
        /// finally whether the call succeeds or fails.
        /// </summary>
        internal void RunStoredProcedure(SqlCommand command)
        {
            SPSecurity.CodeToRunElevated code = null;
            {
                if (command == null || string.IsNullOrEmpty(command.CommandText))
                {
                    return;
                }

                DataSet data = new DataSet();
                SqlConnection connection = null;
                SqlDataAdapter adapter = null;
                try
                {
                    if (code == null)
                    {
                        code = delegate()
                        {
                            connection = new SqlConnection(DatabaseConnectionString);
                            adapter = null;
                            command.Connection = connection;
                            command.CommandType = CommandType.StoredProcedure;
                            connection.Open();
                            command.ExecuteNonQuery();
                            return;
                        };
                    }
                    SPSecurity.RunWithElevatedPrivileges(code);
                }
                catch (SqlException ex)
                {
                    TraceProvider.WriteError(ex.Message, "Database.RunStoredProcedure");
                    CloseAndDispose(adapter, connection);
                    throw new SharePointObjectsException(ex.Message);
                }
                catch (Exception ex)
                {
                    TraceProvider.WriteError(ex.Message, "Database.RunStoredProcedure");
                    CloseAndDispose(adapter, connection);
                    throw ex;
                }
                finally
                {
                    CloseAndDispose(adapter, connection);
                }
            }        
        }

        /// <summary>
        /// Runs SQL text without elevation, so it uses the calling account's login. Upgrade scripts
        /// and the grant helpers go through here.
        /// </summary>
        internal void RunSQLCommand(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return;
            }

            SqlConnection connection = null;
            SqlDataAdapter adapter = null;
            try
            {
                connection = new SqlConnection(DatabaseConnectionString);
                SqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.CommandType = CommandType.Text;
                connection.Open();
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.RunSQLCommand");
                // GrantLogin and GrantReadWritePermissions catch this exception type to skip steps
                // that fail, such as creating a login that already exists.
                throw new SharePointObjectsException(ex.Message);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.RunSQLCommand");
                throw ex;
            }
            finally
            {
                CloseAndDispose(adapter, connection);
            }
        }

        /// <summary>
        /// Works like the string overload but runs a prepared command, so its parameters are sent
        /// as given; the command type is forced to Text.
        /// </summary>
        internal void RunSQLCommand(SqlCommand command)
        {
            if (command == null)
            {
                return;
            }

            SqlConnection connection = null;
            SqlDataAdapter adapter = null;
            try
            {
                connection = new SqlConnection(DatabaseConnectionString);
                command.CommandType = CommandType.Text;
                command.Connection = connection;
                connection.Open();
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.RunSQLCommand");
                throw new SharePointObjectsException(ex.Message);
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(ex.Message, "Database.RunSQLCommand");
                throw ex;
            }
            finally
            {
                CloseAndDispose(adapter, connection);
            }
        }

        internal void RunSQLFile(string sql)
        {
            // Splits the script into batches on "GO", which is a batch separator and not SQL that
            // SqlCommand accepts, and runs each batch as its own command.
            string[] statements = sql.Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string statement in statements)
            {
                // The check runs on the text with newlines removed, so a batch that begins on a
                // new line, such as one starting with a line break and then "USE db", is still
                // recognised; the batch itself is run unchanged.
                if (RunStatement(statement.Replace(Environment.NewLine, (string.Empty))))
                {
                    RunSQLCommand(statement);
                }
            }
        }

        private static bool RunStatement(string statement)
        {
            // Batches that start with "use " or "set ", in any case, are skipped, so database
            // switches and session options in the scripts are not run.
            if (statement.ToLower().StartsWith("use "))
            {
                return false;
            }
            if (statement.ToLower().StartsWith("set "))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only constructs the object on the farm's default database server under the fixed title;
        /// it is not yet stored or provisioned.
        /// </summary>
        internal static SharePointObjectsDatabase Create()
        {
            SPAdministrationWebApplication centralAdmin = SPAdministrationWebApplication.Local;
            return new SharePointObjectsDatabase(DATABASETITLE, centralAdmin.WebService.DefaultDatabaseInstance);
        }

        /// <summary>
        /// Writes changes to the table through the adapter kept by GetData with closeConnection
        /// false, then closes that adapter and connection even on failure. Without that earlier
        /// GetData, _adapter is null and the call throws.
        /// </summary>
        internal int UpdateData(DataTable data)
        {
            try
            {
                return _adapter.Update(data);
            }
            finally
            {
                CloseAndDispose(_adapter, _connection);
            }
        }

        /// <summary>
        /// Doubles each closing bracket so a login inside square brackets stays one identifier; for
        /// example "a]b" becomes [a]]b].
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        internal void GrantLogin(string login)
        {
            // Any SQL error here, such as the login already existing, is ignored, and the database
            // user step still runs.
            try { RunSQLCommand(string.Format("CREATE LOGIN [{0}] FROM WINDOWS;", EscapeIdentifier(login))); }
            catch (SharePointObjectsException) { } //login exists, skip

            try
            {
                // sp_grantdbaccess maps the login to a user in this database; an error, for
                // example when the user already exists, is ignored.
                SqlCommand grantAccess = new SqlCommand("sp_grantdbaccess");
                SqlParameter loginParam = new SqlParameter("@loginame", SqlDbType.NVarChar, 128);
                loginParam.Value = login;
                grantAccess.Parameters.Add(loginParam);
                RunStoredProcedure(grantAccess);
            }
            catch (SharePointObjectsException) { } //already grantaccess, skip
        }

        private void AddToRole(string login, string role)
        {
            // sp_addrolemember adds that database user to the role, and both names are passed as
            // parameters.
            SqlCommand grantAccess = new SqlCommand("sp_addrolemember");
            SqlParameter loginParam = new SqlParameter("@membername", SqlDbType.NVarChar, 128);
            loginParam.Value = login;
            grantAccess.Parameters.Add(loginParam);

            SqlParameter roleParam = new SqlParameter("@rolename", SqlDbType.NVarChar, 128);
            roleParam.Value = role;
            grantAccess.Parameters.Add(roleParam);
            RunStoredProcedure(grantAccess);
        }

        private void GrantExecutePermissions(string procedureName, string login)
        {
            // The procedure name is inserted as written while the login is bracketed and escaped;
            // the names come from the fixed list in GrantReadWritePermissions.
            RunSQLCommand(string.Format("GRANT EXECUTE ON {0} TO [{1}];", procedureName, EscapeIdentifier(login)));
        }

        private void GrantInsertPermissions(string tableName, string login)
        {
            // The table name is likewise inserted as written, with only the login bracketed and
            // escaped.
            RunSQLCommand(string.Format("GRANT INSERT ON {0} TO [{1}];", tableName, EscapeIdentifier(login)));
        }

        /// <summary>
        /// Gives read access through db_datareader, execute rights on the listed procedures and
        /// insert rights on ObjectReferences.
        /// </summary>
        internal void GrantReadWritePermissions(string login)
        {
            // One try covers the whole sequence, so the first SQL error ends it silently and the
            // later grants are not attempted.
            try
            {
                AddToRole(login, "db_datareader");

                GrantExecutePermissions("DeleteObjectReferencesById", login);
                GrantExecutePermissions("DeleteObjectReferences", login);
                GrantExecutePermissions("GetIndexObjects", login);
                GrantExecutePermissions("GetSiteObjects", login);
                GrantExecutePermissions("GetSiteInfo", login);
                GrantExecutePermissions("GetVersionInfo", login);
                GrantExecutePermissions("SetVersionInfo", login);
                GrantExecutePermissions("UpdateSiteInfo", login);
                GrantExecutePermissions("UpdateSiteObjects", login);

                GrantInsertPermissions("ObjectReferences", login);
            }
            catch (SharePointObjectsException)
            {
            } //permissions already granted, skip
        }
    }
}

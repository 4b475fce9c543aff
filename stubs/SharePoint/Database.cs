// Stand-in for SharePoint's database objects: a database on the farm's database server (the SQL
// Server stand-in at the host's SharePoint.SqlServer address), created, scripted and dropped
// through System.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Administration
{
    public class SPDatabaseServiceInstance : SPPersistedObject
    {
        public SPDatabaseServiceInstance() { Databases = new List<SPDatabase>(); }
        public List<SPDatabase> Databases { get; private set; }
    }

    public class SPDatabase : SPPersistedObject
    {
        public SPDatabase() { }

        public SPDatabase(string name, SPDatabaseServiceInstance serviceInstance)
        {
            Name = name;
            ServiceInstance = serviceInstance;
        }

        public SPDatabaseServiceInstance ServiceInstance { get; private set; }
        public SPServer Server { get { return new SPServer { Name = SPHost.SqlServer }; } }
        public virtual bool NeedsUpgrade { get; set; }

        public string DatabaseConnectionString
        {
            get { return ConnectionString(Name); }
        }

        private static string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder { DataSource = SPHost.SqlServer, InitialCatalog = database, UserID = "sa", Password = "stand-in", Encrypt = false }.ConnectionString;
        }

        private string QuotedName { get { return "[" + Name.Replace("]", "]]") + "]"; } }

        private object OnServer(string sql, bool scalar)
        {
            using (var connection = new SqlConnection(ConnectionString("master")))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddWithValue("@name", Name);
                connection.Open();
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }

        /// <summary>True when the server holds a database of this name.</summary>
        public virtual bool Exists
        {
            get
            {
                object id = OnServer("SELECT DB_ID(@name)", true);
                return id != null && !(id is DBNull);
            }
        }

        /// <summary>Creates the (empty) database on the server.</summary>
        public override void Provision() { OnServer("CREATE DATABASE " + QuotedName, false); }

        /// <summary>Drops the database from the server.</summary>
        public override void Unprovision()
        {
            SqlConnection.ClearAllPools();
            OnServer("DROP DATABASE " + QuotedName, false);
        }

        /// <summary>Stores the database object in its service instance.</summary>
        public override void Update()
        {
            if (!ServiceInstance.Databases.Contains(this))
            {
                ServiceInstance.Databases.Add(this);
            }
        }

        /// <summary>Removes the database object from the farm (the database itself stays; see Unprovision).</summary>
        public override void Delete() { ServiceInstance.Databases.Remove(this); }

        public virtual void Upgrade() { }

        /// <summary>Runs a script file batch by batch (batches end at lines that hold only GO).</summary>
        public static void Provision(string connectionString, string scriptPath, Dictionary<string, bool> options)
        {
            string[] batches = Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (string batch in batches.Where(b => b.Trim().Length > 0))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = batch;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}

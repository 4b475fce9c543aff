// Part of the SQL Server stand-in: runs the T-SQL this project sends on SQLite, one database file
// per database name. Procedures from CREATE PROCEDURE are kept in the database and their bodies
// run with the call's parameters. Only the T-SQL forms the project sends that SQLite lacks are
// rewritten: TOP n, '+' joining strings, GETDATE(), CREATE/DROP DATABASE and DB_ID; login, grant
// and role statements are accepted and change nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Matches each batch against a few T-SQL forms with regular expressions, serves database and
    /// procedure statements with files and a __procedures table, and sends everything else through
    /// Translate to SQLite, returning rows as result sets typed from the declared column types or
    /// the values.
    /// </summary>
    internal sealed class Outcome
    {
        public List<ResultSet> Results = new List<ResultSet>();
        public long? RowsAffected;
    }

    internal sealed class Engine
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly string[] NoOps = { "sp_grantdbaccess", "sp_addrolemember", "sp_addlogin", "sp_droplogin" };
        private readonly string _folder;

        public Engine(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        private string FileOf(string database) { return Path.Combine(_folder, database + ".db"); }

        private SqliteConnection Open(string database)
        {
            // Unlike SQL Server, master cannot be used here, so any other statement there, or on a
            // name without a file, fails with error 911.
            if (string.IsNullOrEmpty(database) || database.Equals("master", StringComparison.OrdinalIgnoreCase) || !File.Exists(FileOf(database)))
            {
                throw new StandInException(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", database));
            }
            var connection = new SqliteConnection("Data Source=" + FileOf(database));
            connection.Open();
            return connection;
        }

        /// <summary>Runs a SQL batch, or a parameterized statement with its values.</summary>
        public Outcome Batch(string database, string sql, Dictionary<string, object> values = null)
        {
            string text = Regex.Replace(sql, @"^(\s*--[^\n]*\n)+", string.Empty).Trim().TrimEnd(';').Trim();
            Match m;
            if ((m = Regex.Match(text, @"^create\s+database\s+" + Name + "$", Options)).Success)
            {
                string file = FileOf(NameOf(m));
                if (File.Exists(file))
                {
                    throw new StandInException(1801, string.Format("Database '{0}' already exists. Choose a different database name.", NameOf(m)));
                }
                using (var connection = new SqliteConnection("Data Source=" + file))
                {
                    connection.Open();
                    Run(connection, "CREATE TABLE __procedures (name TEXT PRIMARY KEY, parameters TEXT, body TEXT)", null);
                }
                return new Outcome();
            }
            if ((m = Regex.Match(text, @"^drop\s+database\s+" + Name + "$", Options)).Success)
            {
                SqliteConnection.ClearAllPools();
                // Dropping a database that does not exist succeeds silently here, since
                // File.Delete ignores a missing file, whereas SQL Server raises error 3701.
                File.Delete(FileOf(NameOf(m)));
                return new Outcome();
            }
            if ((m = Regex.Match(text, @"^select\s+db_id\s*\(\s*(N?'([^']*)'|(@\w+))\s*\)$", Options)).Success)
            {
                string name = m.Groups[3].Success ? Convert.ToString(values[m.Groups[3].Value]) : m.Groups[2].Value;
                var result = new ResultSet();
                result.Columns.Add(new Column { Name = string.Empty, Kind = ColumnKind.Int });
                // Every existing database gives 1 and master gives null here, while SQL Server
                // gives each database its own id and 1 for master.
                result.Rows.Add(new object[] { File.Exists(FileOf(name)) ? (object)1 : null });
                return new Outcome { Results = { result } };
            }
            if (Regex.IsMatch(text, @"^(create\s+login|alter\s+login|drop\s+login|create\s+user|grant|deny|revoke)\b", Options))
            {
                return new Outcome();
            }
            using (SqliteConnection connection = Open(database))
            {
                if ((m = Regex.Match(text, @"^(create|alter)\s+proc(edure)?\s+(\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$", Options)).Success)
                {
                    string parameters = string.Join(",", Regex.Matches(m.Groups[5].Value, @"@\w+").Select(p => p.Value));
                    string body = Regex.Replace(m.Groups[6].Value.Trim(), @"^begin\b(.*)\bend$", "$1", Options);
                    body = Regex.Replace(body, @"set\s+nocount\s+(on|off)\s*;?", string.Empty, RegexOptions.IgnoreCase);
                    // INSERT OR REPLACE lets CREATE overwrite an existing procedure and ALTER
                    // create a missing one, where SQL Server raises an error for both; only
                    // parameter names are kept, so types and defaults are dropped.
                    Run(connection, "INSERT OR REPLACE INTO __procedures (name, parameters, body) VALUES (@name, @parameters, @body)",
                        new Dictionary<string, object> { { "@name", m.Groups[4].Value.ToLowerInvariant() }, { "@parameters", parameters }, { "@body", body } });
                    return new Outcome();
                }
                if ((m = Regex.Match(text, @"^drop\s+proc(edure)?\s+(\[?dbo\]?\.)?\[?(\w+)\]?$", Options)).Success)
                {
                    // Dropping a missing procedure does nothing here, where SQL Server raises
                    // error 3701.
                    Run(connection, "DELETE FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", m.Groups[3].Value.ToLowerInvariant() } });
                    return new Outcome();
                }
                return Run(connection, Translate(text), values);
            }
        }

        /// <summary>A database name: [bracketed, ]] for ]] or a plain word.</summary>
        private const string Name = @"(?:\[((?:[^\]]|\]\])+)\]|(\w+))";

        private static string NameOf(Match m)
        {
            return m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Groups[2].Value;
        }

        /// <summary>Runs a stored procedure, or sp_executesql's statement, with the call's parameters.</summary>
        public Outcome Call(string database, string procedure, List<KeyValuePair<string, object>> parameters)
        {
            string name = procedure.Trim('[', ']').Replace("dbo.", string.Empty).ToLowerInvariant();
            if (NoOps.Contains(name))
            {
                return new Outcome();
            }
            if (name == "sp_executesql")
            {
                return Batch(database, (string)parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value));
            }
            using (SqliteConnection connection = Open(database))
            {
                Outcome found = Run(connection, "SELECT parameters, body FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } });
                if (found.Results[0].Rows.Count == 0)
                {
                    throw new StandInException(2812, string.Format("Could not find stored procedure '{0}'.", procedure));
                }
                object[] definition = found.Results[0].Rows[0];
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string declared in ((string)definition[0]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Parameters the call leaves out become NULL here, whereas SQL Server uses the
                    // declared default or fails with error 201.
                    values[declared] = null;
                }
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    values[parameter.Key] = parameter.Value;
                }
                return Run(connection, Translate((string)definition[1]), values);
            }
        }

        /// <summary>Rewrites TOP n, '+' next to a string literal and GETDATE() into SQLite's forms.</summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')\s*\+", "$1 ||");
            sql = Regex.Replace(sql, @"\+\s*('(?:[^']|'')*')", "|| $1");
            Match top = Regex.Match(sql, @"\bselect\s+top\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "select ").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }
            return sql;
        }

        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Guid) return ((Guid)value).ToString("D");
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            return value;
        }

        private static Outcome Run(SqliteConnection connection, string sql, Dictionary<string, object> parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        if (Regex.IsMatch(sql, Regex.Escape(parameter.Key) + @"\b", RegexOptions.IgnoreCase))
                        {
                            command.Parameters.AddWithValue(parameter.Key, ToSqlite(parameter.Value));
                        }
                    }
                }
                var outcome = new Outcome();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            outcome.Results.Add(Read(reader));
                        }
                    }
                    while (reader.NextResult());
                    if (reader.RecordsAffected >= 0)
                    {
                        outcome.RowsAffected = reader.RecordsAffected;
                    }
                }
                return outcome;
            }
        }

        /// <summary>A result set typed by the columns' declared SQL Server types, else by the values.</summary>
        private static ResultSet Read(SqliteDataReader reader)
        {
            var result = new ResultSet();
            var raw = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                raw.Add(row);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = reader.GetDataTypeName(i).ToLowerInvariant();
                object sample = raw.Select(r => r[i]).FirstOrDefault(v => v != null);
                ColumnKind kind =
                    declared.Contains("uniqueidentifier") ? ColumnKind.Guid
                    : declared.Contains("datetime") ? ColumnKind.DateTime
                    : declared == "bit" ? ColumnKind.Bit
                    : declared == "tinyint" ? ColumnKind.TinyInt
                    : declared == "smallint" ? ColumnKind.SmallInt
                    : declared == "bigint" ? ColumnKind.BigInt
                    : declared == "int" || declared == "integer" && !(sample is long && ((long)sample > int.MaxValue || (long)sample < int.MinValue)) ? ColumnKind.Int
                    : declared.Contains("char") || declared.Contains("text") ? ColumnKind.NVarChar
                    : declared.Contains("float") || declared.Contains("real") ? ColumnKind.Float
                    : sample is long ? ((long)sample > int.MaxValue || (long)sample < int.MinValue ? ColumnKind.BigInt : ColumnKind.Int)
                    : sample is double ? ColumnKind.Float
                    : ColumnKind.NVarChar;
                result.Columns.Add(new Column { Name = reader.GetName(i), Kind = kind });
            }
            foreach (object[] row in raw)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i] == null) continue;
                    switch (result.Columns[i].Kind)
                    {
                        case ColumnKind.Guid: row[i] = row[i] is byte[] ? new Guid((byte[])row[i]) : Guid.Parse(row[i].ToString()); break;
                        case ColumnKind.DateTime: row[i] = DateTime.Parse(row[i].ToString(), CultureInfo.InvariantCulture); break;
                        case ColumnKind.NVarChar: row[i] = Convert.ToString(row[i], CultureInfo.InvariantCulture); break;
                    }
                }
            }
            result.Rows = raw;
            return result;
        }
    }

    internal sealed class StandInException : Exception
    {
        public readonly int Number;
        public StandInException(int number, string message) : base(message) { Number = number; }
    }
}

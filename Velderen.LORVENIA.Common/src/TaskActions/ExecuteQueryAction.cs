/*
 * Runs one command against a database reached through an ADO.NET provider name and connection
 * string, discarding the affected-row count. The context overrides each setting, the SQL text can
 * come from a file, and any failure is written to the console and log instead of being thrown.
 */
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Common.Logging;
using System;
using System.Data.Common;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "ExecuteQueryAction", Name = "Esegue una query su un database")]
    public class ExecuteQueryAction : IActionHandler
    {

        [ActionProperty]
        public string ConnectionString { get; set; }

        [ActionProperty]
        public string Query { get; set; }

        [ActionProperty]
        public string ProviderName { get; set; }

        /// <summary>
        /// Indica di leggere la query da file e istanzia la proprietà Query
        /// </summary>
        [ActionProperty]
        public string QueryFromFile { get; set; }

        public void FireAction(ActionContext context)
        {
            // Each context value replaces the property only when the key exists and its value is
            // non-null; otherwise any value set earlier stays.
            if (context.Properties.ContainsKey("ConnectionString") && context.Properties["ConnectionString"] != null)
                ConnectionString = context.Properties["ConnectionString"].ToString();

            if (context.Properties.ContainsKey("Query") && context.Properties["Query"] != null)
                Query = context.Properties["Query"].ToString();

            if (context.Properties.ContainsKey("QueryFromFile") && context.Properties["QueryFromFile"] != null)
                QueryFromFile = context.Properties["QueryFromFile"].ToString();

            if (context.Properties.ContainsKey("ProviderName") && context.Properties["ProviderName"] != null)
                ProviderName = context.Properties["ProviderName"].ToString();

            try
            {
                // An unregistered provider name throws here and lands in the catch, before any
                // connection is made.
                DbProviderFactory instance = DbProviderFactories.GetFactory(ProviderName);

                using (DbConnection connection = instance.CreateConnection())
                {
                    connection.ConnectionString = ConnectionString;
                    connection.Open();

                    // Read after the connection is open; when the file is missing, Query keeps the
                    // context value without any warning.
                    if (!string.IsNullOrEmpty(QueryFromFile))
                    {
                        if (File.Exists(QueryFromFile))
                        {
                            Query = File.ReadAllText(QueryFromFile);
                        }
                    }

                    DbCommand cmd = instance.CreateCommand();
                    cmd.Connection = connection;
                    cmd.CommandText = Query;

                    // Any inner space means SQL text, otherwise a stored procedure name:
                    // "dbo.Cleanup" runs as a procedure, "DELETE FROM T" as text.
                    if (Query.Trim().Contains(" "))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                    }
                    else
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    }

                    int result = cmd.ExecuteNonQuery();

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Logger.WriteInfo("Errore in esecuzione query: " + ex.Message);
                Logger.WriteInfo("Connection: " + HidePassword(ConnectionString));
                Logger.WriteInfo("Provider: " + ProviderName);
                Logger.WriteInfo("Query: " + Query);
                Logger.WriteError(ex);
            }
        }

        /// <summary>
        /// Masks the Password and Pwd entries so the connection string can be logged; a string the
        /// builder cannot parse is logged as empty.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                foreach (string key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key))
                        builder[key] = "*****";
                }
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }
    }
}

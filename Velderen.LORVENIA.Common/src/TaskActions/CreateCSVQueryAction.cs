/*
 * Runs a configured SQL query through an ADO.NET provider factory and writes the result set as
 * delimited text to a file. FireAction lets context properties override the action's own
 * properties and expands date placeholders in the file name. It then builds the whole output in a
 * StringBuilder and writes it in one final call, so a failure before that step writes nothing.
 * String columns pass through replaceCsvString and other non-null values through replaceCsvNumber.
 * Any exception is logged with the connection string masked by MaskConnectionString and is not
 * rethrown.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System;
using System.Data.Common;
using System.IO;
using System.Text;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CreateCSVQueryAction", Name = "Esegue una query su un database ed estrae un CSV")]
    public class CreateCSVQueryAction : IActionHandler
    {
        [ActionProperty]
        public String ConnectionString { get; set; }
        [ActionProperty]
        public String Query { get; set; }
        [ActionProperty]
        public String ProviderName { get; set; }
        [ActionProperty]
        public String FileName { get; set; }
        [ActionProperty]
        public String Delimiter { get; set; }
        [ActionProperty]
        public bool Header { get; set; }

        public void FireAction(ActionContext context)
        {
            // Each context value replaces the property only when the key exists and is non-null;
            // otherwise the property keeps the value it already holds.
            if (context.Properties.ContainsKey("ConnectionString") && context.Properties["ConnectionString"] != null) ConnectionString = context.Properties["ConnectionString"].ToString();
            if (context.Properties.ContainsKey("Query") && context.Properties["Query"] != null) Query = context.Properties["Query"].ToString();
            if (context.Properties.ContainsKey("ProviderName") && context.Properties["ProviderName"] != null) ProviderName = context.Properties["ProviderName"].ToString();
            if (context.Properties.ContainsKey("FileName") && context.Properties["FileName"] != null) FileName = context.Properties["FileName"].ToString();
            string myFileName = FileName;
            // FileName must already be set, and this runs before the try block, so a null name
            // throws out of FireAction instead of being logged; [date] expands to yyMMdd and
            // [datetime] to yyMMddHHmmss from the local clock.
            myFileName = myFileName.Replace("[date]", DateTime.Now.ToString("yyMMdd"));
            myFileName = myFileName.Replace("[datetime]", DateTime.Now.ToString("yyMMddHHmmss"));


            if (context.Properties.ContainsKey("Delimiter") && context.Properties["Delimiter"] != null) Delimiter = context.Properties["Delimiter"].ToString();
            bool useHeader = true;
            // Header defaults to true; a non-empty value other than true or false in any letter
            // case makes TryParse set useHeader to false.
            if (context.Properties.ContainsKey("Header") && !string.IsNullOrEmpty((string)context.Properties["Header"])) bool.TryParse((string)context.Properties["Header"], out useHeader);

            try
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(ProviderName);
                //Create input connection

                using (DbConnection connection = factory.CreateConnection())
                {
                    connection.ConnectionString = ConnectionString;
                    connection.Open();
                    DbCommand cmd = factory.CreateCommand();
                    cmd.Connection = connection;
                    cmd.CommandText = Query;
                    DbDataReader reader = cmd.ExecuteReader();

                    //Header
                    var sbCSV = new StringBuilder();
                    if (useHeader)
                    {
                        // Column names are joined by Delimiter with no trailing delimiter, e.g.
                        // Id;Name for the delimiter ;.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var name = reader.GetName(i);
                            if (i > 0) sbCSV.Append(Delimiter);
                            sbCSV.Append(name);
                        }
                        sbCSV.AppendLine();
                    }

                    //Dati
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (i > 0) sbCSV.Append(Delimiter);
                            // A database null writes nothing, leaving an empty field between
                            // delimiters, e.g. 5;;x.
                            if (!reader.IsDBNull(i))
                            {
                                if (reader.GetFieldType(i) == typeof(string))
                                {
                                    sbCSV.Append(replaceCsvString(reader.GetString(i)));
                                }
                                else
                                {
                                    // Non-string values are printed with ToString in the current
                                    // culture, and then each comma becomes a dot, so a decimal
                                    // printed as 3,5 is written as 3.5.
                                    sbCSV.Append(replaceCsvNumber(reader.GetValue(i).ToString()));
                                }
                            }
                        }
                        sbCSV.AppendLine();
                    }
                    connection.Close();

                    File.WriteAllText(myFileName, sbCSV.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore in esecuzione query: " + ex.Message);
                Logger.WriteInfo("Connection: " + MaskConnectionString(ConnectionString));
                Logger.WriteInfo("Provider: " + ProviderName);
                Logger.WriteInfo("Query: " + Query);
                Logger.WriteError(ex);
                Console.WriteLine("Errore in esecuzione query: " + ex.Message);
                Console.WriteLine("Connection: " + MaskConnectionString(ConnectionString));
                Console.WriteLine("Provider: " + ProviderName);
                Console.WriteLine("Query: " + Query);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Keys in DbConnectionStringBuilder match case-insensitively, so pwd= is masked too; text
        /// the builder cannot parse yields a placeholder, so the raw string is never logged.
        /// </summary>
        private static string MaskConnectionString(string connectionString)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (var key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key)) builder[key] = "*****";
                }
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "[not logged]";
            }
        }

        public static string replaceCsvString(string val)
        {
            // Each Environment.NewLine becomes a space and each embedded quote is doubled inside
            // the surrounding quotes, so a"b is written as "a""b".
            return "\"" + val.Replace(Environment.NewLine, " ").Replace("\"", "\"\"") + "\"";
        }

        public static string replaceCsvNumber(string number)
        {
            return number.Replace(",", ".");
        }
    }
}

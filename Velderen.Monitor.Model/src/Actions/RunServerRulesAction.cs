/*
 * Scheduled action that evaluates node rule scripts on the server. Each run loads every NodeStates
 * row joined to a Node that is not disabled and has a RuleScript, copies the row into a
 * NodeStateEntry and executes that script with the entry and the Dashboard singleton in scope. A
 * failing script is logged and the loop moves on to the next row. A failure in the query or while
 * reading a row is logged once and ends the run.
 */
using Velderen.Common;
using Velderen.Common.Logging;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Model.Provider;
using Velderen.Scripting;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using IronPython.Modules;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace Velderen.Monitor.Model.Actions
{
    [ActionType(
        Id = "RunServerRuleScripts",
        Name = "Run rule scripts on server."
    )]
    public class RunServerRulesAction : IActionHandler
    {
        private static int _runs = 0;
        private static object _lock = new object();

        IDictionary<string, CompiledCode> _scriptsCache = null;
        
        public void FireAction(ActionContext context)
        {
            _scriptsCache = new Dictionary<string, CompiledCode>();

            try
            {
                // A missing "Monitor" connection string makes ConnectionStrings return null, and
                // the resulting exception is logged by the outer catch.
                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                {
                    SqlCommand cmd = cn.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText =
                    @"SELECT * FROM [NodeStates] ns 
                                        JOIN [Node] n ON ns.[ItemId] = n.[ItemId]
                                        WHERE n.[IsDisabled] = 0 AND ns.[RuleScript] IS NOT NULL";
                    cn.Open();
                    SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // All rows are buffered into a DataTable and the connection is closed before
                    // any script runs, so scripts never execute while the reader is open.
                    DataTable dt = new DataTable("NodeStates");
                    dt.Load(rdr);
                    cn.Close();

                    Logger.WriteInfo("RunServerRuleAction: got {0} nodes with rulescripts to run", dt.Rows.Count);

                    foreach (DataRow dr in dt.Rows)
                    {
                        NodeStateEntry nse = new NodeStateEntry();
                        // Columns read with a plain cast (LogID, ItemId, TimeStamp, Category,
                        // Severity, Property, StateObject, RuleScript) must not be NULL; a NULL
                        // there throws and ends the run for the remaining rows.
                        nse.Id = (int)dr["LogID"];
                        nse.MachineName = dr["MachineName"] is DBNull ? string.Empty : (string)dr["MachineName"];
                        nse.ItemId = (Guid)dr["ItemId"];
                        nse.Timestamp = (DateTime)dr["TimeStamp"];
                        nse.Category = (string)dr["Category"];
                        nse.Severity = (string)dr["Severity"];
                        nse.MainPropertyName = (string)dr["Property"];
                        // Instance and Value are kept as raw column objects, so a NULL arrives in
                        // the entry as DBNull rather than null.
                        nse.Instance = dr["Instance"];
                        nse.MainPropertyValue = dr["Value"];
                        nse.DefaultValue = dr["DefaultValue"] is DBNull ? string.Empty : (string)dr["DefaultValue"];
                        nse.StateObject = (string)dr["StateObject"];
                        nse.RuleScript = (string)dr["RuleScript"];
                        nse.Description = dr["Description"] is DBNull ? string.Empty : (string)dr["Description"];

                        // CorrelatedId is stored as text and parsed into a Guid; NULL maps to
                        // Guid.Empty, and text that is not a Guid throws.
                        if (dr["CorrelatedId"] is DBNull)
                            nse.CorrelatedId = Guid.Empty;
                        else
                            nse.CorrelatedId = new Guid((string)dr["CorrelatedId"]);

                        nse.Tag = dr["TagName"] is DBNull ? string.Empty : (string)dr["TagName"];
                        // A NULL Alerted column counts as not alerted.
                        nse.Alerted = !(dr["Alerted"] is DBNull) && (bool)dr["Alerted"];

                        // The RuleScript column is passed as the path argument, which
                        // ExecuteStringOrFile resolves as either script text or a file.
                        ExecuteScript(nse, nse.RuleScript);
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.WriteError(exp);
            }
        }

        /// <summary>
        /// Executes one rule script in a fresh scope exposing DashboardInstance and nodeStateEntry.
        /// The entry is typed as object but must be a NodeStateEntry, because the catch casts it
        /// back to log its property name and Id. Errors are logged and not rethrown.
        /// </summary>
        private void ExecuteScript(
            object nodeStateEntry, 
            string path)
        {
            try
            {
                
                ScriptScope scope = ScriptingManager.Engine.CreateScope();
                scope.SetVariable("DashboardInstance", Dashboard.Instance);
                scope.SetVariable("nodeStateEntry", nodeStateEntry);

                ScriptingManager.ExecuteStringOrFile(path, scope);

            }
            catch (Exception ex)
            {
                Logger.WriteError(
                    "An exeption occured while executing the script: {0} for the state {1} with id {2}. Reason: {3}",
                    path,
                    ((NodeStateEntry)nodeStateEntry).MainPropertyName,
                    ((NodeStateEntry)nodeStateEntry).Id,
                    ex);
            }
        }


    }
}

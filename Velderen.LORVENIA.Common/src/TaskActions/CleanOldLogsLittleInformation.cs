/*
 * Deletes log records that carry little information and are older than OlderThan days, by calling
 * the PurgeLogsLittleInformation stored procedure with that count. FireAction reads OlderThan and
 * Timeout from the context, builds a connection from the DicomDB configuration entry and a command
 * on it, then runs the purge. Any failure during the purge is logged rather than thrown.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.Configuration;
using System.Data;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CleanOldLogsLittleInformation", Name = "Clean old logs that have litte information")]
    public class CleanOldLogsLittleInformation: IActionHandler
    {
        [ActionProperty]
        public int OlderThan { get => olderThan; set => olderThan = value; }
        [ActionProperty]
        public int Timeout { get => timeout; set => timeout = value; }

        IDbConnection connection = null;
        private int olderThan;
        private int timeout;
        private IDbCommand command;

        private const string CleanLogsLittleInformationStatement = "PurgeLogsLittleInformation";

        public void FireAction(ActionContext context)
        {
            // Used in seconds as the command timeout when no Timeout property is given; a Timeout
            // text that does not parse becomes 0 instead.
            int timeout = 2000; //default value           
            // A missing OlderThan leaves the current value in place, which is 0 on a fresh
            // instance unless the property was set.
            if (context.Properties["OlderThan"] != null)
                OlderThan = Convert.ToInt32(context.Properties["OlderThan"]);
            if (context.Properties["Timeout"] != null)
                int.TryParse((string)context.Properties["Timeout"], out timeout);
            this.Timeout = timeout;            
            connection = InitializeDataProvider();
            command = connection.CreateCommand();
            ClearOldLogsWithLittleInformation();
        }
        /// <summary>
        /// Creates an unopened connection for the provider and connection string of the DicomDB
        /// configuration entry.
        /// </summary>
        private static IDbConnection InitializeDataProvider()
        {
            // initialize provider
            string providerName = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ProviderName;
            string connectionString = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ConnectionString;
            IDbConnection dbConnection = System.Data.Common.DbProviderFactories.GetFactory(providerName).CreateConnection();
            dbConnection.ConnectionString = connectionString;

            return dbConnection;
        }

        /// <summary>
        /// Wraps the purge so that any exception, including a database error rethrown below,
        /// becomes an error log entry and the action returns normally.
        /// </summary>
        private void ClearOldLogsWithLittleInformation()
        {
            try
            {
                Logger.WriteInfo("Deleting logs with little information older than {0} days...", this.OlderThan);
                CleanLogsLittleInformation(this.OlderThan);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Unable to clear logs with little information \r\n{0}.", ex);
            }
        }

        private void CleanLogsLittleInformation(int olderThanPeriod)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = CleanLogsLittleInformationStatement;
            command.CommandTimeout = this.Timeout;

            IDbDataParameter paramPeriod = command.CreateParameter();
            // This procedure takes its day count as @NDays, unlike the @olderThanPeriod name used
            // by the other cleanup procedures in these actions.
            paramPeriod.ParameterName = "@NDays";
            paramPeriod.DbType = DbType.Int32;
            paramPeriod.Value = olderThanPeriod;

            command.Parameters.Add(paramPeriod);

            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();

                command.ExecuteNonQuery();
            }
            catch (System.Data.Common.DbException ex)
            {
                throw ex;
            }
            finally
            {
                // Closing and resetting after each run leaves the command with no parameters, so a
                // later call does not stack a second @NDays.
                connection.Close();
                command.Parameters.Clear();
                command.CommandType = CommandType.Text;
            }
        }
	}
}

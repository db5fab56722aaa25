/*
 * Deletes tasks older than OlderThan days through the ClearOldTasks stored procedure. FireAction
 * reads OlderThan and Timeout from the context, then creates the connection and the command. It
 * calls the integer overload directly, so a database error propagates out of FireAction rather
 * than being logged by the parameterless wrapper.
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
    [ActionType(Id = "CleanOldTasksAction", Name = "Clean old tasks")]
    public class CleanOldTasksAction : IActionHandler
    {
        [ActionProperty]
        public int OlderThan { get => olderThan; set => olderThan = value; }
        [ActionProperty]
        public int Timeout { get => timeout; set => timeout = value; }

        IDbConnection connection = null;
        private int olderThan;
        private int timeout;
        private IDbCommand command;

        private const string CleanTasksStatement = "ClearOldTasks";

        public void FireAction(ActionContext context)
        {
            // Seconds, used when no Timeout property is given; a Timeout text that does not parse
            // becomes 0.
            int timeout = 2000; //default value           
            if (context.Properties["OlderThan"] != null)
                OlderThan = Convert.ToInt32(context.Properties["OlderThan"]);
            if (context.Properties["Timeout"] != null)
                int.TryParse((string)context.Properties["Timeout"], out timeout);
            this.Timeout = timeout;
            connection = InitializeDataProvider();
            command = connection.CreateCommand();
            // Passes the backing field of OlderThan, so the value just read from the context is
            // the one sent.
            ClearOldTasks(olderThan);
        }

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
        /// Logs the start of the cleanup and turns any exception into an error log entry instead of
        /// letting it escape.
        /// </summary>
        private void ClearOldTasks()
        {
            try
            {
                Logger.WriteInfo("Deleting tasks older than {0} days...", this.OlderThan);
                ClearOldTasks(this.OlderThan);

            }
            catch (Exception ex)
            {
                Logger.WriteError("Unable to clear tasks \r\n{0}.",ex);
            }
        }

        private void ClearOldTasks(int olderThanPeriod)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = CleanTasksStatement;
            command.CommandTimeout = this.Timeout;

            IDbDataParameter paramPeriod = command.CreateParameter();
            paramPeriod.ParameterName = "@olderThanPeriod";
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
                connection.Close();
                command.Parameters.Clear();
                command.CommandType = CommandType.Text;
            }
        }
    }
}

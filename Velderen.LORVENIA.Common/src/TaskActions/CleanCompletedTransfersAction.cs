/*
 * Purges completed transfer data in two steps. It first asks the database for the local paths of
 * completed transfers older than OlderThan days and deletes those files one by one. It then runs a
 * stored procedure that clears old flow instances. Both steps share one connection and one command
 * created in FireAction. Each query opens the connection if it is closed, closes it afterwards and
 * strips the command's parameters so the next step can reuse the command. Connection details come
 * from the DicomDB entry of the application configuration.
 */
using Velderen.Common.FileSystem;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CleanCompletedTransfersAction", Name = "Clean completed transfers")]
    public class CleanCompletedTransfersAction : IActionHandler
    {
        [ActionProperty]
        public int OlderThan { get => olderThan; set => olderThan = value; }
        [ActionProperty]
        public int Timeout { get => timeout; set => timeout = value; }

        /// <summary>
        /// Created anew on each FireAction run and shared by both database steps; it is left closed
        /// between them.
        /// </summary>
        IDbConnection connection = null;
        private int olderThan;
        private int timeout;
        /// <summary>
        /// One command serves both stored procedures in turn, so each caller resets its parameters
        /// and type in a finally block.
        /// </summary>
        private IDbCommand command;

        private const string CleanFlowsStatement = "ClearCompletedFlowInstances";
        private const string GetTransfersFilesStatement = "GetCompletedTransfersFiles";

        public void FireAction(ActionContext context)
        {
            // ADO.NET command timeouts are in seconds, so this is 2000 seconds, used when no
            // Timeout property is given; a Timeout text that does not parse leaves 0 here, because
            // TryParse writes 0 on failure.
            int timeout = 2000; //default value

            if (context.Properties["Timeout"] != null)
                int.TryParse((string)context.Properties["Timeout"], out timeout);
            
            // Convert.ToInt32 accepts a number or numeric text; when the property is absent,
            // OlderThan keeps whatever value it already had.
            if (context.Properties["OlderThan"] != null)
                OlderThan = Convert.ToInt32(context.Properties["OlderThan"]);

            this.Timeout = timeout;
            
            connection = InitializeDataProvider();
            command = connection.CreateCommand();

            // The file list is read before the purge procedure runs. A database error while
            // listing leaves FireAction uncaught, so the purge is then skipped.
            DeleteTemporaryFiles();
            DeleteFlowInstancesAndTransfers();
        }

        /// <summary>
        /// Returns the ListenerTempFolder app setting, falling back to the system temp path when
        /// the setting is missing or empty.
        /// </summary>
        private string GetTemporaryFolder()
        {
            string tempFolder = string.Empty;
            if (ConfigurationManager.AppSettings["ListenerTempFolder"] != null)
                tempFolder = ConfigurationManager.AppSettings["ListenerTempFolder"] as string;
            if (string.IsNullOrEmpty(tempFolder))
                tempFolder = Path.GetTempPath();

            return tempFolder;
        }

        /// <summary>
        /// Builds a connection for the provider named in the DicomDB connection string but does not
        /// open it; a missing entry makes the property access throw a NullReferenceException.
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

        private void DeleteTemporaryFiles()
        {
            Logger.WriteInfo("Deleting temporary files older than {0} days...", this.OlderThan);

            string[] files = GetOldTransfersFiles(this.OlderThan);

            // Each deletion is tried on its own, so a failing file is logged and the loop goes on
            // with the next one.
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    FileSystemHelper.DeleteFile(files[i]);
                }
                catch (Exception ex)
                {
                    Logger.WriteError("Unable to delete file {0}\r\n{1}", files[i], ex);
                }
            }
        }

        private void DeleteFlowInstancesAndTransfers()
        {
            try
            {
                Logger.WriteInfo("Deleting flow instances and transfers older than {0} days...", this.OlderThan);
                ClearOldDataFlowInstances(this.OlderThan);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Unable to clear data flows instances \r\n{0}", ex);
            }

        }

        private void ClearOldDataFlowInstances(int olderThanPeriod)
		{
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = CleanFlowsStatement;
            command.CommandTimeout = this.Timeout;
            
			// The parameter is rebuilt on every call because the finally block below empties the
			// collection.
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
				// Closing and clearing here keep the shared command reusable: without Clear, the
				// next call would add a second @olderThanPeriod parameter to the same command.
				connection.Close();
				command.Parameters.Clear();
				command.CommandType = CommandType.Text;
			}
		}

        /// <summary>
        /// Runs GetCompletedTransfersFiles and collects the LocalPath column of every row. Each
        /// value must be a string, since a NULL arrives as DBNull and fails the cast.
        /// </summary>
        private string[] GetOldTransfersFiles(int olderThanPeriod)
        {
            List<string> files = new List<string>();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = GetTransfersFilesStatement;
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

                // The reader is disposed before the finally block closes the connection it reads
                // from.
                using (IDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        files.Add((string)dr["LocalPath"]);
                    }
                }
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

            return files.ToArray();
        }
	}
}

/*
 * Cleans up after old transfers in three steps that FireAction runs in a fixed order: it deletes
 * from disk the temporary files the database lists, then purges old flow instances and transfers,
 * then purges old monitoring logs. Every database step reuses the one connection and command held
 * in fields. Each helper sets up the command, adds its single parameter and opens the connection
 * if it is closed. In its finally block it closes the connection, clears the parameters and resets
 * the command type, so the next helper starts from a clean command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Common;
using Velderen.Common.Logging;
using Velderen.Common.FileSystem;
using System.Data.Common;
using System.Data;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CleanOldTransfersAction", Name = "Clean old transfers")]
    public class CleanOldTransfersAction: IActionHandler
    {

        private const string CleanFlowsStatement = "ClearOldFlowInstances";
        private const string CleanLogsStatement = "PurgeLog";
        private const string GetTransfersFilesStatement = "GetOldTransfersFiles";

        /// <summary>
        /// Built once per FireAction call by InitializeDataProvider and shared by all helpers,
        /// which open it on demand and close it after each call.
        /// </summary>
        IDbConnection connection = null;

        /// <summary>
        /// Age threshold in days, passed to every stored procedure and shown in the log messages.
        /// </summary>
        private int olderThan;
        /// <summary>
        /// Passed to IDbCommand.CommandTimeout, which ADO.NET counts in seconds.
        /// </summary>
        private int timeout;

        private IDbCommand command;

        [ActionProperty]
        public int OlderThan
        {
            get { return olderThan; }
            set { olderThan = value; }
        }

        [ActionProperty]
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }


        public void FireAction(ActionContext context)
        {
            // Used when the Timeout property is absent; when it is present but not a number,
            // TryParse overwrites this with 0.
            int timeout = 2000;
            // When OlderThan is absent, the value already on the instance is kept.
            if (context.Properties["OlderThan"] != null) OlderThan = System.Convert.ToInt32(context.Properties["OlderThan"]);
            if (context.Properties["Timeout"] != null) int.TryParse((string)context.Properties["Timeout"],out timeout);

            Timeout = timeout;

            // The connection is only configured here; the helpers open it when they need it.
            this.connection = InitializeDataProvider();
            this.command = this.connection.CreateCommand();

            // Files are listed and deleted before the purges run. An exception from the file query
            // is not caught on this path, so it ends FireAction and the two purges are skipped.
            DeleteTemporaryFiles();

            DeleteFlowInstancesAndTransfers();

            DeleteOldLogs();
        }

        private void DeleteTemporaryFiles()
        {
            Logger.WriteInfo("Deleting temporary files older than {0} days...", olderThan);
            var filesToDelete = GetOldTransfersFiles(olderThan);
            for (var i = 0; i < filesToDelete.Length; i++)
            {
                // Each file gets its own try, so a failing path is logged and the remaining files
                // are still attempted.
                try
                {
                    FileSystemHelper.DeleteFile(filesToDelete[i]);
                }
                catch (Exception ex)
                {
                    Logger.WriteError("Unable to delete file {0}\r\n{1}", filesToDelete[i], ex);
                }

            }
        }

        private void DeleteFlowInstancesAndTransfers()
        {
            // Errors are logged and swallowed so that DeleteOldLogs still runs afterwards.
            try
            {
                Logger.WriteInfo("Deleting flow instances and transfers older than {0} days...", olderThan);
                this.ClearOldDataFlowInstances(this.olderThan);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Unable to clear data flows instances \r\n{0}", ex);
            }

        }

        private void DeleteOldLogs()
        {
            // Errors are logged and swallowed, so this last step never makes FireAction throw.
            try
            {
                Logger.WriteInfo("Deleting logs older than {0} days...", olderThan);
                this.ClearOldLogs(this.olderThan);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Unable to clear monitoring logs \r\n{0}", ex);
            }

        }

        /// <summary>
        /// Deletes files in the temporary folder that the database does not list as transfer files
        /// and that were created more than OlderThan days ago; any error is logged, not rethrown.
        /// </summary>
        private void DeleteOrphanFiles()
        {
            try
            {
                Logger.WriteInfo("Deleting orphan files...");
                var tempFolder = string.Empty;

                //step -1, reperisco il percoso della tmp folder
                tempFolder = GetTemporaryFolder();

                if (!string.IsNullOrEmpty(tempFolder))
                {
                    //step 0 recupero la lista di tutti i file che possono essere cancellati
                    List<string> oldTransferFiles = new List<string>();
                    // Uses period 0 rather than OlderThan, so every path the procedure returns for
                    // a zero-day period is protected from deletion.
                    oldTransferFiles.AddRange(this.GetOldTransfersFiles(0));

                    //step-2 recupero tutti i file dentro la tmp folder
                    List<string> allTempFiles = new List<string>();
                    allTempFiles.AddRange(Directory.GetFiles(tempFolder));

                    //step 3 elimino tutti i file che hanno task associtai
                    foreach (var tempFile in allTempFiles)
                    {
                        var fullFileName = Path.Combine(tempFolder, tempFile);

                        var fileInfo = new FileInfo(fullFileName);

                        //step-3.1 controllo che il file non sia associato a nessun transfer-file
                        //step-3.2 controllo che il file non sia readonly
                        //step-3.3 controllo che il file creation time sia anziano almeno quanto OlderThan
                        if (!oldTransferFiles.Contains(fullFileName) && fileInfo.Attributes != FileAttributes.ReadOnly && fileInfo.CreationTime < DateTime.Now.AddDays(-this.OlderThan))
                        {
                            // A failure on one file is logged and the loop moves on to the next.
                            try
                            {
                                FileSystemHelper.DeleteFile(fullFileName);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteError("An error occured while deleting {0}: \r\n{1}", fullFileName, ex);
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("An error occured while deleting the orphan files: \r\n{0}", ex);
            }

        }

        #region Private helper methods

        /// <summary>
        /// Use configuration file to reach the dicom database connection string (from a preconfigured connection string)
        /// </summary>
        /// <returns></returns>
        private static IDbConnection InitializeDataProvider()
        {
            // Both values come from the same named connection-string entry; if the entry is
            // missing, the indexer returns null and this line throws NullReferenceException.
            var dbFactoryName = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ProviderName;
            string connectionString = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ConnectionString;

            // The provider name must be an invariant name registered with DbProviderFactories,
            // otherwise GetFactory throws.
            var factory = DbProviderFactories.GetFactory(dbFactoryName);

            IDbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        /// <summary>
        /// Recuperare il path della Tmp folder
        /// </summary>
        /// <returns></returns>
        private string GetTemporaryFolder()
        {
            var tempFolder = string.Empty;

            if (ConfigurationManager.AppSettings["ListenerTempFolder"] != null)
                tempFolder = ConfigurationManager.AppSettings["ListenerTempFolder"];

            // An absent or empty ListenerTempFolder setting falls back to the user's temp path.
            if (string.IsNullOrEmpty(tempFolder))
                tempFolder = Path.GetTempPath();

            return tempFolder;
        }

        /// <summary>
        /// METODO CUSTOM
        /// Uses a stored procedure to clear old data flows instances
        /// </summary>
        private void ClearOldDataFlowInstances(int olderThanPeriod)
        {
            // The shared command is reconfigured on every call; the finally block below clears the
            // parameter and resets the type so other helpers are unaffected.
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = CleanFlowsStatement;
            command.CommandTimeout = this.Timeout;

            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@olderThanPeriod";
            parameter.DbType = DbType.Int32;
            parameter.Value = olderThanPeriod;

            command.Parameters.Add(parameter);

            try
            {
                // The connection is opened only when closed and always closed again in finally, so
                // it stays open only for this single call.
                if (connection.State == ConnectionState.Closed) connection.Open();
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

        /// <summary>
        /// METODO CUSTOM
        /// 
        /// Uses a stored procedure to clear all level of Monitoring Logs
        /// </summary>
        /// <param name="olderThanPeriod">Cleaning period, in days</param>
        private void ClearOldLogs(int olderThanPeriod)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = CleanLogsStatement;
            command.CommandTimeout = this.Timeout;

            IDbDataParameter parameter = command.CreateParameter();
            // This procedure takes its day count as @Ndays, while the other two use
            // @olderThanPeriod.
            parameter.ParameterName = "@Ndays";
            parameter.DbType = DbType.Int32;
            parameter.Value = olderThanPeriod;

            command.Parameters.Add(parameter);

            try
            {
                if (connection.State == ConnectionState.Closed) connection.Open();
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

        /// <summary>
        /// METODO CUSTOM
        /// 
        /// Uses a stored procedure to retrieve the list of temporary files created during the transfers registered
        /// by the addin that are older than a period of time
        /// </summary>
        /// <param name="olderThanPeriod">Period of time in days</param>
        /// <returns>The list of files that have to be deleted</returns>
        private string[] GetOldTransfersFiles(int olderThanPeriod)
        {
            List<string> retVal = new List<string>();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = GetTransfersFilesStatement;
            command.CommandTimeout = this.Timeout;

            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@olderThanPeriod";
            parameter.DbType = DbType.Int32;
            parameter.Value = olderThanPeriod;

            command.Parameters.Add(parameter);
            try
            {
                if (connection.State == ConnectionState.Closed) connection.Open();
                // The reader is disposed at the end of the using block, before finally closes the
                // connection.
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL LocalPath arrives as DBNull, and the cast then throws
                        // InvalidCastException, which the DbException handler below does not
                        // catch.
                        retVal.Add((string)reader["LocalPath"]);
                    }
                }

            }
            catch (DbException ex)
            {
                throw ex;
            }
            finally
            {
                connection.Close();
                command.Parameters.Clear();
                command.CommandType = CommandType.Text;
            }
            return retVal.ToArray();
        }

        #endregion
    }
}

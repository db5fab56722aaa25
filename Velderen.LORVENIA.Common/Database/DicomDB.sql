-- DicomDB: the agent's transfer bookkeeping and the stored procedures that DicomService.GetFlowInstanceId
-- and the housekeeping actions (CleanOldTransfers, CleanCompletedTransfers, CleanOldTasks,
-- CleanOldLogsLittleInformation) call through DbProviderFactories. MariaDB / MySQL form:
--     mariadb < DicomDB.sql
-- Periods are in days; a row older than the period is one dated before NOW() minus that many days.

CREATE DATABASE IF NOT EXISTS DicomDB;
USE DicomDB;

-- One run of a flow; its id travels with the files sent in that run.
CREATE TABLE IF NOT EXISTS FlowInstances (
    FlowInstanceId CHAR(36) NOT NULL PRIMARY KEY,
    FlowId CHAR(36) NOT NULL,
    CreatedOn DATETIME NOT NULL
);

-- One file transfer; LocalPath is the temporary file it keeps on this machine.
CREATE TABLE IF NOT EXISTS Transfers (
    TransferId CHAR(36) NOT NULL PRIMARY KEY,
    FlowInstanceId CHAR(36) NULL,
    LocalPath VARCHAR(1024) NULL,
    StartedOn DATETIME NOT NULL,
    CompletedOn DATETIME NULL
);

-- The tasks run by the agent.
CREATE TABLE IF NOT EXISTS Tasks (
    TaskId CHAR(36) NOT NULL PRIMARY KEY,
    TaskName VARCHAR(255) NOT NULL,
    CreatedOn DATETIME NOT NULL
);

-- Monitoring log; Severity is a TraceEventType name (Critical, Error, Warning, Information, Verbose).
CREATE TABLE IF NOT EXISTS Log (
    LogId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    LoggedOn DATETIME NOT NULL,
    Severity VARCHAR(16) NOT NULL,
    Message TEXT NULL
);

DROP PROCEDURE IF EXISTS GetFlowInstanceid;
DROP PROCEDURE IF EXISTS GetOldTransfersFiles;
DROP PROCEDURE IF EXISTS ClearOldFlowInstances;
DROP PROCEDURE IF EXISTS PurgeLog;
DROP PROCEDURE IF EXISTS GetCompletedTransfersFiles;
DROP PROCEDURE IF EXISTS ClearCompletedFlowInstances;
DROP PROCEDURE IF EXISTS ClearOldTasks;
DROP PROCEDURE IF EXISTS PurgeLogsLittleInformation;

DELIMITER //

-- Starts a new instance of the flow and hands back its id.
CREATE PROCEDURE GetFlowInstanceid(IN flowId CHAR(36), INOUT flowInstanceId CHAR(36))
BEGIN
    SET flowInstanceId = UUID();
    INSERT INTO FlowInstances (FlowInstanceId, FlowId, CreatedOn) VALUES (flowInstanceId, flowId, NOW());
END //

-- Temporary files of the transfers started more than olderThanPeriod days ago.
CREATE PROCEDURE GetOldTransfersFiles(IN olderThanPeriod INT)
BEGIN
    SELECT LocalPath FROM Transfers
    WHERE StartedOn < NOW() - INTERVAL olderThanPeriod DAY AND LocalPath IS NOT NULL;
END //

-- Removes the transfers started and the flow instances created more than olderThanPeriod days ago,
-- with the transfers of those instances.
CREATE PROCEDURE ClearOldFlowInstances(IN olderThanPeriod INT)
BEGIN
    DELETE FROM Transfers
    WHERE StartedOn < NOW() - INTERVAL olderThanPeriod DAY
       OR FlowInstanceId IN (SELECT FlowInstanceId FROM FlowInstances WHERE CreatedOn < NOW() - INTERVAL olderThanPeriod DAY);
    DELETE FROM FlowInstances WHERE CreatedOn < NOW() - INTERVAL olderThanPeriod DAY;
END //

-- Removes log rows of every severity older than Ndays days.
CREATE PROCEDURE PurgeLog(IN Ndays INT)
BEGIN
    DELETE FROM Log WHERE LoggedOn < NOW() - INTERVAL Ndays DAY;
END //

-- Temporary files of the transfers completed more than olderThanPeriod days ago.
CREATE PROCEDURE GetCompletedTransfersFiles(IN olderThanPeriod INT)
BEGIN
    SELECT LocalPath FROM Transfers
    WHERE CompletedOn < NOW() - INTERVAL olderThanPeriod DAY AND LocalPath IS NOT NULL;
END //

-- Removes the transfers completed more than olderThanPeriod days ago, then the flow instances of
-- that age that have no transfer left.
CREATE PROCEDURE ClearCompletedFlowInstances(IN olderThanPeriod INT)
BEGIN
    DELETE FROM Transfers WHERE CompletedOn < NOW() - INTERVAL olderThanPeriod DAY;
    DELETE FROM FlowInstances
    WHERE CreatedOn < NOW() - INTERVAL olderThanPeriod DAY
      AND NOT EXISTS (SELECT 1 FROM Transfers t WHERE t.FlowInstanceId = FlowInstances.FlowInstanceId);
END //

-- Removes the tasks created more than olderThanPeriod days ago.
CREATE PROCEDURE ClearOldTasks(IN olderThanPeriod INT)
BEGIN
    DELETE FROM Tasks WHERE CreatedOn < NOW() - INTERVAL olderThanPeriod DAY;
END //

-- Removes the informational and verbose log rows older than NDays days.
CREATE PROCEDURE PurgeLogsLittleInformation(IN NDays INT)
BEGIN
    DELETE FROM Log WHERE LoggedOn < NOW() - INTERVAL NDays DAY AND Severity IN ('Information', 'Verbose');
END //

DELIMITER ;

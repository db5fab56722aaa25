/*
 * Runs a block-framed server session. Each accepted socket gets its own MllpServerConnection, and
 * the start-block, end-block, end-of-line, ACK and NAK bytes are configurable. The base session
 * owns the listening and connection table: it calls CreateClient for new sockets and the On* hooks
 * for lifecycle changes, and this class passes those on to an owner implementing
 * IConnectionRequestEvents, if one was given. Settings arrive by name through ApplyProperty.
 * CheckTimeouts is driven periodically with an interval and resets connections whose receive
 * deadline has passed. Log messages are filtered against logLevel before they reach the owner.
 */
using System;
using System.Net.Sockets;

namespace Ibe200.Database {
    internal class BlockServer : SessionBase {
        private const int Version1 = 1;
        private const int Version2 = 2;
        private const int DefaultStartBlockChar = 0x0B;
        private const int DefaultEndBlockChar = 0x1C;
        private const int DefaultEolChar = 0x0D;
        private const int DefaultAckChar = 0x06;
        private const int DefaultNakChar = 0x15;
        private const int LogLevelInfo = 1;
        private const int LogLevelVerbose = 2;
        private const int LogLevelDebug = 3;

        /// <summary>
        /// Zero, the default, or any negative value turns off the receive-deadline sweep in
        /// CheckTimeouts, which only runs when this is above zero.
        /// </summary>
        private int receiveTimeout = 0;
        /// <summary>
        /// Stays null when the owner does not implement IConnectionRequestEvents, in which case
        /// every notification below is silently dropped.
        /// </summary>
        private IConnectionRequestEvents events = null;
        /// <summary>
        /// Holds the same value as Version2, which ResetToDefaults also restores.
        /// </summary>
        private int version = 0x02;
        private byte startBlockChar = DefaultStartBlockChar;
        private byte endBlockChar = DefaultEndBlockChar;
        private byte eolChar = DefaultEolChar;
        private byte ackChar = DefaultAckChar;
        private byte nakChar = DefaultNakChar;
        private int logLevel = LogLevelInfo;
        /// <summary>
        /// These text copies are kept beside the byte fields so a query returns exactly the string
        /// that was set, not a value rebuilt from the byte.
        /// </summary>
        private string startBlockCharText = "0x0B";
        private string endBlockCharText = "0x1C";
        private string eolCharText = "0x0D";
        private string ackCharText = "0x06";
        private string nakCharText = "0x15";

        public BlockServer (object owner, object context) : base (owner, context) {
            if (owner is IConnectionRequestEvents) {
                events = (IConnectionRequestEvents) owner;
            }
        }

        public int GetVersion () {
            return version;
        }
        /// <summary>
        /// Only 1 and 2 are accepted; any other value throws error 0xCA and leaves the current
        /// version unchanged.
        /// </summary>
        public void SetVersion (int value) {
            if (value != Version1 && value != Version2) {
                throw new EngineException (0xCA,
                "Invalid value for Version; must be 1 (Version 1) or 2 (Version 2).");
            }
            version = value;
        }
        public bool IsVersion1 () {
            return version == Version1;
        }
        public bool IsVersion2 () {
            return version == Version2;
        }
        public int GetReceiveTimeout () {
            return receiveTimeout;
        }
        public byte GetStartBlockChar () {
            return startBlockChar;
        }
        public byte GetEndBlockChar () {
            return endBlockChar;
        }
        public byte GetEolChar () {
            return eolChar;
        }
        public byte GetAckChar () {
            return ackChar;
        }
        public byte GetNakChar () {
            return nakChar;
        }

        /// <summary>
        /// Each recognised name either answers a query with its current value or stores the new one
        /// and returns an empty string. Names not matched here fall through to the base session's
        /// handler.
        /// </summary>
        protected internal override string ApplyProperty (ConfigItem item) {
            if (item.Is ("StartBlockChar")) {
                if (item.IsQuery ()) {
                    return startBlockCharText;
                }
                // The mask keeps only the low eight bits, so the cast cannot overflow even in a
                // checked context. For example, if GetIntValue yields 267, the stored byte is 11,
                // while the text field keeps whatever string was given.
                startBlockChar = (byte) (item.GetIntValue () & 0xFF);
                startBlockCharText = item.GetValue ();
            }
            else if (item.Is ("EndBlockChar")) {
                if (item.IsQuery ()) {
                    return endBlockCharText;
                }
                endBlockChar = (byte) (item.GetIntValue () & 0xFF);
                endBlockCharText = item.GetValue ();
            }
            else if (item.Is ("EOLChar")) {
                if (item.IsQuery ()) {
                    return eolCharText;
                }
                eolChar = (byte) (item.GetIntValue () & 0xFF);
                eolCharText = item.GetValue ();
            }
            else if (item.Is ("ACKChar")) {
                if (item.IsQuery ()) {
                    return ackCharText;
                }
                ackChar = (byte) (item.GetIntValue () & 0xFF);
                ackCharText = item.GetValue ();
            }
            else if (item.Is ("NAKChar")) {
                if (item.IsQuery ()) {
                    return nakCharText;
                }
                nakChar = (byte) (item.GetIntValue () & 0xFF);
                nakCharText = item.GetValue ();
            }
            else if (item.Is ("ReceiveTimeout")) {
                if (item.IsQuery ()) {
                    return receiveTimeout + "";
                }
                // Taken as given with no range check. Only values above zero enable the timeout
                // sweep.
                receiveTimeout = item.GetIntValue ();
            }
            else if (item.Is ("LogLevel")) {
                if (item.IsQuery ()) {
                    return logLevel + "";
                }
                // Messages whose level is above this value are dropped by Log, so 0 suppresses
                // info, verbose and debug output alike.
                logLevel = item.GetIntValue ();
            }
            else {
                return base.ApplyProperty (item);
            }
            return "";
        }
        
        /// <summary>
        /// Base session defaults are restored first, then every field of this class, including
        /// version and log level.
        /// </summary>
        public void ResetToDefaults () {
            base.ResetSessionDefaults ();
            version = Version2;
            startBlockChar = DefaultStartBlockChar;
            endBlockChar = DefaultEndBlockChar;
            eolChar = DefaultEolChar;
            ackChar = DefaultAckChar;
            nakChar = DefaultNakChar;
            receiveTimeout = 0;
            startBlockCharText = "0x0B";
            endBlockCharText = "0x1C";
            eolCharText = "0x0D";
            ackCharText = "0x06";
            nakCharText = "0x15";
            logLevel = LogLevelInfo;
        }

        public void Send (string connectionId) {
            // An unknown id makes GetConnection return null, which passes through the cast and is
            // reported as error 126.
            MllpServerConnection connection = (MllpServerConnection) GetConnection (connectionId);
            if (connection == null) {
                throw new EngineException (126, "Invalid connection Id.");
            }
            connection.Send ();
        }

        /// <summary>
        /// Called by the base session for each accepted socket. The new connection receives this
        /// server and the certificate store.
        /// </summary>
        protected internal override ConnectionBase CreateClient (Socket socket, string connectionId) {
            return new MllpServerConnection (this, socket, CertStore, connectionId);
        }

        /// <summary>
        /// Base timeouts are handled first. The receive check then walks every connection in the
        /// table.
        /// </summary>
        internal override void CheckTimeouts (int interval) {
            base.CheckTimeouts (interval);
            if (GetReceiveTimeout () > 0) {
                System.Collections.IEnumerator keys = HashtableHelper.GetKeys (GetConnections ());
                while ((keys.MoveNext ())) {
                    string connectionId = (string) keys.Current;
                    MllpServerConnection connection = (MllpServerConnection) HashtableHelper.Get (GetConnections (), connectionId);
                    // A deadline of zero means no incoming block is in progress. Otherwise the
                    // connection expires once the current time passes it; for example, with a
                    // deadline of 5000 and a current time of 5001, error 671 is raised and Reset
                    // drops the partial block.
                    if (connection.GetReceiveDeadline () > 0 && Core.ArrayCopyHelper.CurrentTimeMillis () > connection.GetReceiveDeadline ()) {
                        NotifyError (connection.GetConnectionId (), 671,
                        "Receive Timeout. Client failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
                        connection.Reset ();
                    }
                }
            }
        }

        /// <summary>
        /// The connection is logged at info level before the owner is told.
        /// </summary>
        protected internal override void OnConnected (string connectionId, int statusCode, string description) {
            LogInfo (connectionId, "Remote host connected.");
            if (events != null) {
                events.FireConnected (connectionId, statusCode, description);
            }
        }

        /// <summary>
        /// The accept array lets the owner's handler set the answer. Without events it is left as
        /// the base session passed it.
        /// </summary>
        protected internal override void OnConnectionRequest (string address, int port, bool[] accept) {
            if (events != null) {
                events.FireConnectionRequest (address, port, accept);
            }
        }

        protected internal override void OnDisconnected (string connectionId, int statusCode, string description) {
            LogInfo (connectionId, "Remote host disconnected.");
            if (events != null) {
                events.FireDisconnected (connectionId, statusCode, description);
            }
        }

        public void NotifyEndTransfer (string connectionId) {
            if (events != null) {
                events.FireEndTransfer (connectionId);
            }
        }

        public void NotifyStartTransfer (string connectionId) {
            if (events != null) {
                events.FireStartTransfer (connectionId);
            }
        }

        public void NotifyTransfer (string connectionId, long bytesTransferred, byte[] text) {
            if (events != null) {
                events.FireTransfer (connectionId, bytesTransferred, text);
            }
        }

        public void NotifyLog (string connectionId, int level, string message, string logType) {
            if (events != null) {
                events.FireLog (connectionId, level, message, logType);
            }
        }

        public void NotifyError (string connectionId, int errorCode, string description) {
            if (events != null) {
                events.FireError (connectionId, errorCode, description);
            }
        }

        public void NotifyAckIn (string connectionId, bool accepted) {
            if (events != null) {
                events.FireAckIn (connectionId, accepted);
            }
        }

        /// <summary>
        /// As with connection requests, the handler writes its acknowledgement decision into the
        /// accept array.
        /// </summary>
        public void NotifyAckOut (string connectionId, bool[] accept) {
            if (events != null) {
                events.FireAckOut (connectionId, accept);
            }
        }

        public void LogInfo (string connectionId, string message) {
            Log (connectionId, LogLevelInfo, message, "INFO");
        }

        public void LogVerbose (string connectionId, string message) {
            Log (connectionId, LogLevelVerbose, message, "VERBOSE");
        }

        public void LogDebug (string connectionId, string message) {
            Log (connectionId, LogLevelDebug, message, "DEBUG");
        }

        /// <summary>
        /// A message passes only when its level is at or below logLevel. With the default of 1,
        /// LogInfo messages reach NotifyLog while LogVerbose (2) and LogDebug (3) messages are
        /// discarded.
        /// </summary>
        public void Log (string connectionId, int level, string message, string logType) {
            if (level > logLevel) { return; }
            NotifyLog (connectionId, level, message, logType);
        }
    }

}

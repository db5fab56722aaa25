/*
 * Carries one data flow's identity and settings: a flow ID, name, sender and recipient IDs, and a
 * file-hash flag. Being serializable and implementing ILogicalThreadAffinative, an instance stored
 * in the remoting CallContext travels with remote calls.
 */
using System;

using System.Runtime.Remoting.Messaging;

namespace Velderen.Communications {
	[Serializable()] 
	public class DataFlow : ILogicalThreadAffinative {
		private Guid flowID;
		private string name;
		private Guid senderID;
		private Guid recipientID;
		private bool verifyFileHash;
		public const string DATA_FLOW_KEY = "DataFlow";

		public DataFlow() :
			this(Guid.NewGuid()) {
		}
		/// <summary>
		/// new Guid(string) throws on null or malformed text, so callers must pass a valid GUID
		/// string.
		/// </summary>
		public DataFlow(string flowID):this(new Guid(flowID)) {
		}
		public DataFlow(Guid flowID) {
			this.flowID = flowID;
			this.name = string.Empty;
			this.senderID = Guid.Empty;
			this.recipientID = Guid.Empty;
			this.verifyFileHash = false;
		}

		/// <summary>
		/// Builds a new instance on every read, so test FlowID against Guid.Empty rather than
		/// comparing references to Empty.
		/// </summary>
		static public DataFlow Empty {
			get {
				return new DataFlow(Guid.Empty);
			}
		}

		public Guid FlowID {
			get {
				return this.flowID;
			}
			set {
				this.flowID = value;
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public Guid SenderID {
			get {
				return this.senderID;
			}
			set {
				this.senderID = value;
			}
		}

		public Guid RecipientID {
			get {
				return this.recipientID;
			}
			set {
				this.recipientID = value;
			}
		}

		public bool VerifyFileHash {
			get {
				return this.verifyFileHash;
			}
			set {
				this.verifyFileHash = value;
			}
		}
	}
}

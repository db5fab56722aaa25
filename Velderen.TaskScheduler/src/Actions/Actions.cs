/*
 * Maps task-definition action elements to classes that XmlSerializer can read and write, all in
 * one task schema namespace. ComHandler, SendMail and ShowMessage derive from ActionBase, so each
 * can stand wherever an action is expected; HeaderField is a plain name/value pair. Every element
 * is namespace-qualified and marked non-nullable, so a property left null is omitted from the
 * output rather than written as a nil element. SendMail creates its two collection members on
 * first read, so callers can fill them without a null check.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Velderen.TaskScheduler.Tasks;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// Action that names a COM class by ClassId and passes it an optional Data payload. Both
	/// properties pass values through with no validation, so an empty or malformed identifier is
	/// serialized exactly as assigned.
	/// </summary>
	[System.Serializable()]
	[XmlType(TypeName="comHandlerType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class ComHandler : ActionBase
	{
		private string classId;
		private TaskData data;

		/// <summary>
		/// ClassId is kept as a string rather than a Guid, so no format is checked when it is set
		/// or when it is read back from XML.
		/// </summary>
		[XmlElement(ElementName="ClassId", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string ClassId {
			get {
				return this.classId;
			}
			set {
				this.classId = value;
			}
		}

		[XmlElementAttribute(Type=typeof(TaskData), ElementName="Data", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public TaskData Data {
			get {
				return this.data;
			}
			set {
				this.data = value;
			}
		}
	}
	
	/// <summary>
	/// One name/value pair for a mail header. The class enforces no rule of its own, so empty names
	/// and repeated names are stored and serialized as given.
	/// </summary>
	[System.Serializable()]
	[XmlType(TypeName="headerFieldType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class HeaderField
	{
		
		private string name;
		
		private string value;
		
		[XmlElement(ElementName="Name", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
		
		[XmlElement(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Value {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}
	}
	
	/// <summary>
	/// Action describing an e-mail message. Each recipient property is a single string holding
	/// whatever text is assigned; nothing here splits, trims or checks addresses.
	/// </summary>
	[System.Serializable()]
	[XmlType(TypeName="sendEmailType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class SendMail : ActionBase
	{
		private string server;
		private string subject;
		private string to;
		private string cc;
		private string bcc;
		private string replyTo;
		private string from;
		private HeaderFields headerFields;
		private string body;
		private Attachments attachments;
		
		[XmlElement(ElementName="Server", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Server {
			get {
				return this.server;
			}
			set {
				this.server = value;
			}
		}
		
		[XmlElement(ElementName="Subject", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Subject {
			get {
				return this.subject;
			}
			set {
				this.subject = value;
			}
		}
		
		[XmlElement(ElementName="To", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string To {
			get {
				return this.to;
			}
			set {
				this.to = value;
			}
		}
		
		[XmlElement(ElementName="Cc", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Cc {
			get {
				return this.cc;
			}
			set {
				this.cc = value;
			}
		}
		
		[XmlElement(ElementName="Bcc", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Bcc {
			get {
				return this.bcc;
			}
			set {
				this.bcc = value;
			}
		}
		
		[XmlElement(ElementName="ReplyTo", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string ReplyTo {
			get {
				return this.replyTo;
			}
			set {
				this.replyTo = value;
			}
		}
		
		[XmlElement(ElementName="From", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string From {
			get {
				return this.from;
			}
			set {
				this.from = value;
			}
		}
		
		/// <summary>
		/// Lazy getter: the first read of a null field creates an empty HeaderFields and stores it,
		/// so later reads return that same instance and items added through it are kept. Assigning
		/// null resets the field, and the next read makes a fresh empty collection. Because the
		/// getter never returns null, XmlSerializer always receives an instance when it reads this
		/// property.
		/// </summary>
		[XmlElementAttribute(Type=typeof(HeaderFields), ElementName="HeaderFields", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public HeaderFields HeaderFields {
			get {
                if (this.headerFields == null)
                    this.headerFields = new HeaderFields();
                
                return this.headerFields;
			}
			set {
				this.headerFields = value;
			}
		}
		
		[XmlElement(ElementName="Body", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Body {
			get {
				return this.body;
			}
			set {
				this.body = value;
			}
		}
		
		/// <summary>
		/// Same lazy pattern as HeaderFields: reading never yields null, and the instance created
		/// on the first read is kept for every later read until the setter replaces it.
		/// </summary>
		[XmlElementAttribute(Type=typeof(Attachments), ElementName="Attachments", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public Attachments Attachments {
			get {
                if (this.attachments == null)
                    this.attachments = new Attachments();

                return this.attachments;
			}
			set {
				this.attachments = value;
			}
		}
	}

	/// <summary>
	/// Action that shows a message made of a title and a body; as with the other actions, a null
	/// Title or Body is left out of the serialized element.
	/// </summary>
	[System.Serializable()]
	[XmlType(TypeName = "showMessageType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class ShowMessage : ActionBase
	{

		[XmlIgnore]
		private string title;

		[XmlIgnore]
		private string body;

		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Title", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Body", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Body
		{
			get
			{
				return this.body;
			}
			set
			{
				this.body = value;
			}
		}
	}
}

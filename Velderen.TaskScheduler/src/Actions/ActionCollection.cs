/*
 * Holds a task's actions for XML serialization in the task schema namespace, along with an
 * optional Context reference. Each action element is read as the derived type its element name
 * selects, for example a SendEmail element becomes a SendMail instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// <see cref="ActionCollection"/> class is a collection of the <see cref="ActionBase"/> instances.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "actionsType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class ActionCollection
	{
		#region Members

		/// <summary>
		/// Stays null until assigned. It is written as an IDREF attribute, so its value is meant to
		/// name an id declared elsewhere in the same document.
		/// </summary>
		private String context;
		private List<ActionBase> actions;

		#endregion

		#region Attributes

		/// <summary>
		/// Gets or sets a value of the "Context" attribute.
		/// </summary>
		[XmlAttribute(AttributeName="Context", DataType="IDREF")]
		public String Context
		{
			get => context;
            set => context = value;
        }

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the list of the <see cref="ActionBase"/> instances.
		/// </summary>
		[XmlElement(Type = typeof(Exec), ElementName = "Exec", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(SendMail), ElementName = "SendEmail", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(ShowMessage), ElementName = "ShowMessage", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(ComHandler), ElementName = "ComHandler", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(ManagedHandlerDefinition), ElementName = "ManagedHandler", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public List<ActionBase> Actions
		{
			// Creates and keeps an empty list on first read, so callers can add actions without a
			// null check. Assigning null makes the next read start a fresh empty list.
			get => actions ?? (actions = new List<ActionBase>());
            set => actions = value;
        }

        #endregion
	}
}

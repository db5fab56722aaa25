using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// <see cref="ActionBase"/> class is an abstract parent class for the action data objects.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "actionBaseType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public abstract class ActionBase
	{
		#region Members
		
		private String id;
		
		#endregion

		#region Attributes

		/// <summary>
		/// Gets or sets a value of attribute Id.
		/// </summary>
		[XmlAttribute(AttributeName = "id", DataType = "ID")]
		public String Id
		{
			// An id is generated lazily on first read, so every serialized action has an ID
			// attribute even when never set.
			get => id ?? (id = Guid.NewGuid().ToString());
            set => id = value;
        }

        #endregion
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Collections;
using Velderen.TaskScheduler.Interfaces;

namespace Velderen.TaskScheduler.Reflection
{
	public static class ReflectionUtil
	{
		/// <summary>
		/// Builds the ManagedHandler definition of an action handler instance: its assembly-qualified
		/// type name, the ActionType name, the [ActionProperty] values and the [ActionSubscription]
		/// value as XML. Returns null for an object that is no action handler.
		/// </summary>
		public static ActionBase GetActionBase(object action)
		{
			// A definition passed in is returned as is, not copied.
			if (action is ActionBase)
				return (ActionBase)action;
			if (!(action is IActionHandler))
				return null;

			Type type = action.GetType();
			ManagedHandlerDefinition definition = new ManagedHandlerDefinition();
			// Only the simple assembly name is kept, for example "Ns.MyHandler, MyAssembly", so
			// the lookup does not depend on the assembly's version.
			definition.TypeName = type.FullName + ", " + type.Assembly.GetName().Name;

			ActionTypeAttribute actionType = (ActionTypeAttribute)Attribute.GetCustomAttribute(type, typeof(ActionTypeAttribute));
			// Falls back to the class name when the attribute is missing or its Name is empty.
			definition.Name = actionType != null && !String.IsNullOrEmpty(actionType.Name) ? actionType.Name : type.Name;

			foreach (PropertyInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				// Indexers are skipped, since GetValue with no index arguments would throw, and so
				// are write-only properties.
				if (!info.CanRead || info.GetIndexParameters().Length > 0)
					continue;

				object value = info.GetValue(action, null);
				// Null values are left out, so they never appear in Properties and never overwrite
				// Subscription.
				if (value == null)
					continue;

				if (Attribute.IsDefined(info, typeof(ActionPropertyAttribute)))
				{
					// Invariant culture keeps numbers and dates machine-independent, for example
					// 1.5 is written "1.5" and never "1,5".
					definition.Properties[info.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
				}
				else if (Attribute.IsDefined(info, typeof(ActionSubscriptionAttribute)))
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					// No declaration, so the text can sit inside the Subscription element.
					settings.OmitXmlDeclaration = true;
					StringWriter text = new StringWriter();
					using (XmlWriter writer = XmlWriter.Create(text, settings))
					{
						new XmlSerializer(info.PropertyType).Serialize(writer, value);
					}
					// Read after the writer is disposed, so all output has been flushed into the
					// StringWriter.
					definition.Subscription = text.ToString();
				}
			}

			return definition;
		}
	}
}

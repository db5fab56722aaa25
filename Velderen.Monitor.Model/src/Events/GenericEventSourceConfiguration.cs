/*
 * Builds an event source through a Castle Windsor container. The Configuration object is
 * serialized to an XML string, wrapped in a StringResource, read by an XmlInterpreter into a new
 * container, and the container is asked for an IEventSource. The base-class settings are then
 * copied onto the resolved source. StringResource exists only to hand that in-memory XML to the
 * interpreter.
 */
using System;
using Velderen.Common.Serialization;
using Velderen.Common.Logging;
using Castle.Core.Resource;
using System.Text;
using System.IO;
using Castle.Windsor.Configuration.Interpreters;
using System.Xml.Serialization;
using Castle.Windsor;

namespace Velderen.Monitor.Model.Events
{
	public class GenericEventSourceConfiguration : EventSourceConfiguration
	{
		private Velderen.Common.Serialization.Castle _castle;

		public Velderen.Common.Serialization.Castle Configuration
		{
			get { return _castle; }
			set { _castle = value; }
		}

		private static object _lock = new object();

		public override IEventSource GetEventSource()
		{
			try
			{
				Logger.WriteInfo("Generic Event Source Creation");

				StringBuilder output = new StringBuilder();
				// The serializer is built from the runtime type of Configuration, so a derived
				// Castle object is written with all of its own members.
				XmlSerializer xmlSerializer = new XmlSerializer(
				Configuration.GetType());
				xmlSerializer.Serialize(new StringWriter(output), Configuration);
				StringResource resource = new StringResource(output.ToString());
				XmlInterpreter interpreter = new XmlInterpreter(resource);
				WindsorContainer container = new WindsorContainer(interpreter);
				// HasComponent is checked first so that a configuration with no IEventSource
				// registration gives null instead of a resolve exception.
				IEventSource es = container.Kernel.HasComponent(typeof(IEventSource)) ? container.Resolve(typeof(IEventSource)) as IEventSource : null;
				if (es != null)
				{
					es.Id = Id;
					es.ActionRules = this.ActionRules;
					es.Enabled = this.Enabled;
					es.Severity = this.Severity;
					es.Description = Description;
					es.Tag = Tag;
					es.Interval = this.Interval;
					es.Message = this.Message;
					return es;
				}
				else
				{
					Logger.WriteError("Error creating service IEventSource");
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a null Configuration or XML that Windsor cannot
				// interpret, is logged here and the method falls through to return null.
				Logger.WriteError("Error creating eventsource:\r\n{0}", ex);
			}
			return null;
		}
	}

	internal class StringResource : IResource
	{
		private string _xml;

		public StringResource(string xml)
		{
			_xml = xml;
		}


		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region IResource Members

		public TextReader GetStreamReader()
		{
			return new StringReader(_xml);
		}

		/// <summary>
		/// The encoding is ignored because the XML is already held as a .NET string.
		/// </summary>
		public TextReader GetStreamReader(Encoding encoding)
		{
			return new StringReader(_xml);
		}

		public IResource CreateRelative(string relativePath)
		{
			throw new NotImplementedException();
		}

		public string FileBasePath
		{
			get { throw new NotImplementedException();  }
		}

		#endregion
	}
}

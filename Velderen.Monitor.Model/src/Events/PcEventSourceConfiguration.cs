/*
 * Describes one performance counter in XML and turns it into a PcEventSource. The nested
 * ConfigureSection carries the counter category, name, instance, machine and message format.
 * GetEventSource opens the counter from those values, copies the shared settings and returns the
 * source, or null after logging if anything throws.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common;

namespace Velderen.Monitor.Model.Events
{
	[Serializable]
	public class PcEventSourceConfiguration : EventSourceConfiguration
	{
		/// <summary>
		/// Serialized as an element named Configuration rather than by the property name.
		/// </summary>
		[XmlElement(ElementName = "Configuration")]
		public ConfigureSection SectionConfigure
		{
			get
			{
				return m_configureSection;
			}

			set
			{
				m_configureSection = value;
			}
		}

		private ConfigureSection m_configureSection;
        /// <summary>
        /// Holds the counter identity and message format that GetEventSource reads. All of its
        /// properties must be set before that call except Instance and Machine, which may be empty.
        /// </summary>
        public class ConfigureSection
        {
            public String Name
            {
                get
                {
                    return m_sName;
                }

                set
                {
                    m_sName = value;
                }
            }


            public String Machine
            {
                get
                {
                    return m_sMachine;
                }

                set
                {
                    m_sMachine = value;
                }
            }

            public String Category
            {
                get
                {
                    return m_sCategory;
                }

                set
                {
                    m_sCategory = value;
                }
            }


            public String Instance
            {
                get
                {
                    return m_sInstance;
                }

                set
                {
                    m_sInstance = value;
                }
            }


            /// <summary>
            /// A format of "{0}" makes the event message the averaged counter value alone.
            /// </summary>
            private String message = "{0}";
            public String Message
            {
                get { return message; }
                set { message = value; }
            }

            #region Privates
            private System.String m_sMachine  ;

            private System.String m_sCategory;

            private System.String m_sInstance;

            private System.String m_sName;
            #endregion


        }


		#region IEventSourceConfiguration Members

		public override IEventSource GetEventSource()
		{
			PcEventSource pcSource = null;

			try
			{
				// The counter is opened read-only. A null Instance becomes an empty string, which
				// addresses a counter that has no instances.
				PerformanceCounter pc = new PerformanceCounter(this.SectionConfigure.Category, this.SectionConfigure.Name, this.SectionConfigure.Instance ?? String.Empty, true);
				if (!string.IsNullOrEmpty(this.SectionConfigure.Instance)) 
					pc.InstanceName = this.SectionConfigure.Instance;
				// When Machine is empty, the counter keeps its default machine, which
				// GetPerformanceCounterData reports as the local machine name.
				if (!string.IsNullOrEmpty(this.SectionConfigure.Machine))
					pc.MachineName = this.SectionConfigure.Machine;

				pcSource = new PcEventSource();
				// The source Id is taken from the counter name, not from the base Id, and the
				// message comes from the section, not from the base Message.
				pcSource.Id = this.SectionConfigure.Name;
				pcSource.ActionRules = this.ActionRules;
				pcSource.Message= this.SectionConfigure.Message;
				pcSource.Severity = this.Severity;
				pcSource.Enabled = this.Enabled;
				pcSource.Interval = this.Interval;
				pcSource.Description = this.Description;
				pcSource.PerformanceCounter = pc;
			}
			catch(Exception ex)
			{
			    Velderen.Common.Logging.Logger.WriteWarning(String.Format("Cannot configure Performance Counter Event Source {0}.", this.SectionConfigure != null ? this.SectionConfigure.Name : null));
                Velderen.Common.Logging.Logger.WriteError(ex);
				pcSource = null;
			}

			return pcSource;
		}

		#endregion


	}
}

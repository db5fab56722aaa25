/*
 * Declares operations for raising WMI events built on BaseEvent and for installing instrumentation
 * for a given type.
 */
using System.Configuration.Install;
using System.Management.Instrumentation;

namespace Velderen.Common.Instrumentation
{
	public interface IInstrumentationUtils
	{
		void FireManagementInstrumentation(BaseEvent wmiEvent);
		void TryFire(BaseEvent wmiEvent);
		void Install(System.Type type);

		
	}


}

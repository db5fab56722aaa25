/*
 * Defines two communication directions, Receive (0) and Transmit (1); the other four members are
 * aliases with those same two values.
 */
using System.Management;
using System.Security.Principal;

namespace Velderen.Common.Instrumentation
{
    public enum CommunicationDirection
    {
        Receive,
        Transmit,
        Inbound = Receive,
        In = Receive,
        Outbound = Transmit,
        Sending = Transmit
    }
}

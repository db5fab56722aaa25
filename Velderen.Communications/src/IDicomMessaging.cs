/*
 * Contract with one method that takes an endpoint name and an IMessage.
 */
namespace Velderen.Communications
{
    public interface IDicomMessaging
    {
        void HandleEndpointMessage(string endpointName, IMessage message);
    }
}

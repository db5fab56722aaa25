/*
 * Connection status, protocol trail and error callbacks layered on IBaseEvents.
 */
namespace Ibe200.Database
{
    public interface ILineEvents : IBaseEvents
    {
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnPITrail(int direction, string message);
        void OnError(int errorCode, string description);
    }
}

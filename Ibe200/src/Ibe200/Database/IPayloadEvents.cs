/*
 * Connection lifecycle, error and data callbacks; OnDataIn and OnDataOut pass each data array with
 * an isLast flag. IStreamEvents has the same members but is a separate type.
 */
namespace Ibe200.Database
{
    public interface IPayloadEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnError(int errorCode, string description);
        void OnDataIn(byte[] data, bool isLast);
        void OnDataOut(byte[] data, bool isLast);
    }
}

/*
 * Inbound data, outbound data and error callbacks; data arrives as whole byte arrays without
 * offsets.
 */
namespace Ibe200.Database
{
    public interface IBufferEvents
    {
        void OnDataIn(byte[] data);
        void OnDataOut(byte[] data);
        void OnError(int errorCode, string description);
    }
}

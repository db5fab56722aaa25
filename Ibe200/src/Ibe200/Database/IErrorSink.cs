/*
 * Internal error callback plus a status callback that carries only an int code.
 */
namespace Ibe200.Database
{
    internal interface IErrorSink
    {
        void OnError(int errorCode, string description);
        void OnStatus(int code);
    }
}

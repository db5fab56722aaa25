/*
 * Same members as IDataSink, declared as a separate public type.
 */
namespace Ibe200.Database
{
    public interface IWriteCommands
    {
        void OnData(byte[] data, string name, int index);
        void OnError(int errorCode, string description);
        void OnEnd();
    }
}

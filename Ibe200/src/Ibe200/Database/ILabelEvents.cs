/*
 * Error, log and label callbacks; each label carries a name, a value and an index.
 */
namespace Ibe200.Database
{
    public interface ILabelEvents
    {
        void OnError(int errorCode, string description);
        void OnLabel(string name, string value, int index);
        void OnLog(string logType, string message);
    }
}

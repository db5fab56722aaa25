/*
 * A single error callback, with no progress or result members.
 */
namespace Ibe200.Database
{
    public interface IPingEvents
    {
        void OnError(int errorCode, string description);
    }
}

/*
 * A single error callback; the same member as IPingEvents, in a separate type.
 */
namespace Ibe200.Database
{
    public interface IStatusEvents
    {
        void OnError(int errorCode, string description);
    }
}

/*
 * Error and progress callbacks; they have the same members as IProgressEvents but form a distinct
 * type.
 */
namespace Ibe200.Database
{
    public interface ICounterEvents
    {
        void OnError(int errorCode, string description);
        void OnProgress(long bytesProcessed, int percentDone);
    }
}

/*
 * Same members as IProgressEvents under another name; the two are not interchangeable types.
 */
namespace Ibe200.Database
{
    public interface IProgressReporter
    {
        void OnError(int errorCode, string description);
        void OnProgress(long bytesProcessed, int percentDone);
    }
}

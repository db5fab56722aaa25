/*
 * Internal progress callback that takes a long byte count and an int percentage.
 */
namespace Ibe200.Database
{
    internal interface IPositionEvents
    {
        void OnProgress(long bytesProcessed, int percentDone);
    }
}

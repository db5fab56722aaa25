/*
 * A single callback that reports an error code with its description.
 */
namespace Ibe200.Database
{
    public interface IErrorEvents
    {
        void FireError(int errorCode, string description);
    }
}

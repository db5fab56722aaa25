/*
 * A single accessor that returns an int count and takes no parameters.
 */
namespace Ibe200.Database
{
    internal interface ICountSource
    {
        int GetCount();
    }
}

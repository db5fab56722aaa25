/*
 * Adds an indexed listing callback on top of every IDirectoryEvents member.
 */
namespace Ibe200.Database
{
    public interface IListEvents : IDirectoryEvents
    {
        void OnListing(int index, string[] entries);
    }
}

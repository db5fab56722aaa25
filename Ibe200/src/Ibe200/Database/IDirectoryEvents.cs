/*
 * Directory callbacks; OnFilter, OnEntryStatus and OnOverwrite take bool arrays whose elements the
 * handler sets to answer the caller.
 */
namespace Ibe200.Database
{
    public interface IDirectoryEvents
    {
        void OnEntry(byte[] data, string name, long size, int type);
        void OnFilter(string[] paths, bool[] accept);
        void OnEntryStatus(string name, int code, int subCode, string description, bool[] skip);
        void OnOverwrite(int index, bool[] accept);
        void OnComplete(int count);
    }
}

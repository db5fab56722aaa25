/*
 * Internal write controls; Write takes a buffer and a count with no offset, unlike
 * IBlockSink.Write.
 */
namespace Ibe200.Database
{
    internal interface IStreamControl
    {
        void FinishWrite(bool close);
        void Flush();
        void WriteByte(int value);
        void Write(byte[] buffer, int count);
    }
}

/*
 * Internal pair that fills input from progress and receives output, both through a TextBuffer.
 */
namespace Ibe200.Database
{
    internal interface IStructureSink
    {
        void FillInputFromProgress(TextBuffer buffer);
        void ReceiveOutputData(TextBuffer buffer);
    }
}

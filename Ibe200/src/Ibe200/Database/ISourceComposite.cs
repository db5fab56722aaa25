/*
 * Joins the writer, byte-source and document-source contracts and adds an element-list getter.
 */
namespace Ibe200.Database
{
    internal interface ISourceComposite : IWriterBase, IByteSource, IDocumentSource
    {
        IElementList GetElements();
    }
}

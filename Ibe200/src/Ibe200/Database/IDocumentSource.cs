/*
 * Exposes one accessor that returns an IEntrySource and has no other members.
 */
namespace Ibe200.Database
{
    internal interface IDocumentSource
    {
        IEntrySource GetEntrySource();
    }
}

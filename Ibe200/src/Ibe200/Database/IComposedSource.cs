/*
 * Joins the resolver, async-resource and byte-source contracts and adds a decimal-text getter.
 */
using Core;

namespace Ibe200.Database
{
    internal interface IComposedSource : IResolver, IAsyncResourceHandle, IByteSource
    {
        BigDecimalText GetDecimalText();
    }
}

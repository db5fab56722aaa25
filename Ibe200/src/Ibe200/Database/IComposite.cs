/*
 * Joins the writer, byte-source and status-reporter contracts and adds a decimal-text getter.
 */
namespace Ibe200.Database
{
    internal interface IComposite : IWriterBase, IByteSource, IStatusReporter
    {
        BigDecimalText GetDecimalText();
    }
}

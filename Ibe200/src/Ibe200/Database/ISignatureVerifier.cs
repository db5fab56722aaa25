/*
 * Declares a bool-returning attempt to add a transaction id to a TextBuilder, and a log raiser
 * that takes bytes.
 */
using Core;

namespace Ibe200.Database
{
    internal interface ISignatureVerifier
    {
        bool TryAddTransactionId(TextBuilder builder, string transactionId);
        void RaiseLog(string logType, byte[] logMessage);
    }
}

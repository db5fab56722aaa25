/*
 * EngineException subtype that only code in the same assembly can construct, with a code, a
 * message and an optional inner cause.
 */
using System;
namespace Ibe200.Database
{
    class DbConnectionException : EngineException
    {
        internal DbConnectionException(int code, string message) : base(code, message)
        {
        }
        internal DbConnectionException(System.Exception innerException, int code, string message) : base(innerException, code, message)
        {
        }
    }
}

/*
 * Separate EngineException subtype, so a catch block can single it out; both constructors pass the
 * code, message and any wrapped exception to the base.
 */
using System;
namespace Ibe200.Database
{
    class DbOperationException : EngineException
    {
        internal DbOperationException(int code, string message) : base(code, message)
        {
        }
        internal DbOperationException(System.Exception innerException, int code, string message) : base(innerException, code, message)
        {
        }
    }
}

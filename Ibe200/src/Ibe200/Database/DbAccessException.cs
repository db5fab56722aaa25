/*
 * Distinct EngineException subtype carrying an integer code and message, so callers can catch it
 * apart from sibling exceptions.
 */
using System;
namespace Ibe200.Database
{
    class DbAccessException : EngineException
    {
        internal DbAccessException(int code, string message) : base(code, message)
        {
        }
        internal DbAccessException(System.Exception innerException, int code, string message) : base(innerException, code, message)
        {
        }
    }
}

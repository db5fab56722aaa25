/*
 * Builds plain-text log messages. Each starts with a "Desc:" line holding the caller's
 * description, followed by details. LogException walks an exception and up to three nested inner
 * exceptions; LogSystemError turns a numeric system error code into a line of text.
 */
using System;

namespace Velderen.LORVENIA.Common.Helpers
{
    public static class ExceptionFormatter
    {
        /// <summary>
        /// Each level adds a line tagged Ex, Ex2, Ex3 or Ex4 with that exception's message and
        /// stack trace. Nesting deeper than four levels is not written, and a null ex throws on its
        /// first access.
        /// </summary>
        public static string LogException( Exception ex, string description )
        {
            string retValue = string.Format( "Desc: {0}\r\n", description );

            retValue += string.Format( "Ex: {0} - {1}\r\n", ex.Message, ex.StackTrace );

            if( ex.InnerException != null )
            {
                retValue += string.Format( "Ex2: {0} - {1}\r\n", ex.InnerException.Message, ex.InnerException.StackTrace );

                if( ex.InnerException.InnerException != null )
                {
                    retValue += string.Format( "Ex3: {0} - {1}\r\n", ex.InnerException.InnerException.Message, ex.InnerException.InnerException.StackTrace );

                    if( ex.InnerException.InnerException.InnerException != null )
                    {
                        retValue += string.Format( "Ex4: {0} - {1}\r\n", ex.InnerException.InnerException.InnerException.Message, ex.InnerException.InnerException.InnerException.StackTrace );
                    }
                }
            }

            return retValue;
        }

        public static string LogSystemError(int systemErrorCode, string description)
        {
            string retValue = string.Format("Desc: {0}\r\n", description);

            // Codes 5 and 1060 get a fixed Italian description. Every other code gets only the
            // number plus a pointer to the published list of system error codes; that pointer
            // follows a line break, and the result ends without one.
            switch (systemErrorCode)
            {
                case 5:
                    retValue += string.Format("Ex: ErrorCode:{0} - {1}\r\n", systemErrorCode, "Accesso negato");
                    break;
                case 1060:
                    retValue += string.Format("Ex: ErrorCode:{0} - {1}\r\n", systemErrorCode, "Il servizio specificato non esiste come servizio installato");
                    break;
                default:
                    retValue += string.Format("Ex: ErrorCode:{0}\r\n check list of error at \"{1}\"", systemErrorCode, "https://docs.microsoft.com/it-it/windows/win32/debug/system-error-codes");
                    break;
            }        

            return retValue;
        }
    }
}

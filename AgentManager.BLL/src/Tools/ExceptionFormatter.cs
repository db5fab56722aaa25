/*
 * Builds multi-line log text. LogException writes the description, then the message and stack
 * trace of the exception and of up to three nested inner exceptions, labelled Ex to Ex4; deeper
 * ones are dropped. LogSystemError gives Italian text for error codes 5 and 1060 and, for any
 * other code, points to the public list of Windows system error codes.
 */
using System;

namespace AgentManager.BLL.Tools
{
  public static class ExceptionFormatter
  {
    public static string LogException(Exception ex, string description)
    {
      string strEx = string.Format("Desc: {0}\r\n", description);
      strEx += string.Format("Ex: {0} - {1}\r\n", ex.Message, ex.StackTrace);
      if (ex.InnerException != null)
      {
        strEx += string.Format("Ex2: {0} - {1}\r\n", ex.InnerException.Message, ex.InnerException.StackTrace);
        if (ex.InnerException.InnerException != null)
        {
          strEx += string.Format("Ex3: {0} - {1}\r\n", ex.InnerException.InnerException.Message, ex.InnerException.InnerException.StackTrace);
          if (ex.InnerException.InnerException.InnerException != null)
          {
            strEx += string.Format("Ex4: {0} - {1}\r\n", ex.InnerException.InnerException.InnerException.Message, ex.InnerException.InnerException.InnerException.StackTrace);
          }
        }
      }
      return strEx;
    }

    public static string LogSystemError(int systemErrorCode, string description)
    {
      string strEx = string.Format("Desc: {0}\r\n", description);
      switch (systemErrorCode)
      {
        case 5:
          // Code 5 is access denied and 1060 is a service that isn't installed, matching the
          // Italian messages.
          strEx += string.Format("Ex: ErrorCode:{0} - {1}\r\n", systemErrorCode, "Accesso negato");
          break;
        case 1060:
          strEx += string.Format("Ex: ErrorCode:{0} - {1}\r\n", systemErrorCode, "Il servizio specificato non esiste come servizio installato");
          break;
        default:
          strEx += string.Format("Ex: ErrorCode:{0}\r\n check list of error at \"{1}\"", systemErrorCode, @"https://docs.microsoft.com/it-it/windows/win32/debug/system-error-codes");
          break;
      }
      return strEx;
    }
  }
}

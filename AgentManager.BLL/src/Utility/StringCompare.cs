/*
 * Compares two strings ignoring case by upper-casing both; a null argument throws.
 */
using System;

namespace AgentManager.BLL.Utility
{
  public static class StringCompare
  {
    public static Boolean IsStringEqualInUpper(String str1, String str2)
    {
      return str1.ToUpper() == str2.ToUpper();
    }
  }
}

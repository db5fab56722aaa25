/*
 * Name/value pair stored for each non-data form part. Names arrive in lowercase, and
 * GetHeaderValue matches them exactly.
 */
using System;

namespace Ibe200.Database
{
  internal class MimeHeaderEntry : CloneableBase
  {
    private String name = "";
    private String value = "";

    public MimeHeaderEntry()
    {
    }

    /// <summary>
    /// The first argument becomes the name and the second the value.
    /// </summary>
    public MimeHeaderEntry(String @value, String val2)
    {
      name = @value;
      this.value = val2;
    }

    public String GetName()
    {
      return name;
    }

    public String GetValue()
    {
      return value;
    }

    public void SetName(String @value)
    {
      name = @value;
    }

    public void SetValue(String val2)
    {
      value = val2;
    }
  }
}

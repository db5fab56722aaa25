/*
 * Keeps an ASN.1 time as text whose length decides its tag: 13 characters use UtcTimeTag and 15
 * use tag 24. RefreshTimestamp stamps the current UTC time. Decode reads the text from Content.
 * GetFullYearTime turns either form into a four-digit-year string without the trailing Z.
 */
using System;
using System.Globalization;
using Ibe200.Database;
namespace Ibe200.Database {
internal class Asn1Time : Asn1Element {
    internal string TimeText = "";

    public Asn1Time() {
      Tag = UtcTimeTag;
      SetConstructed(false);
    }

    public Asn1Time(string text) {
      Tag = UtcTimeTag;
      TimeText = text;
      SetConstructed(false);
    }

    public void RefreshTimestamp() {
      TimeText = CreateTimestamp();
      int length = TimeText.Length;
      if (length == 13) {
        Tag = UtcTimeTag;
      } else {
        // 15 length.
        Tag = 24;
      }
    }

    private static string CreateTimestamp() {
      string shortYear = DateTime.UtcNow.ToString("yyMMddHHmmss",
                                          DateTimeFormatInfo.InvariantInfo);
      shortYear += "Z";
      string fullYear =
          DateTime.UtcNow.ToString("yyyyMMddHHmmss",
                                   DateTimeFormatInfo.InvariantInfo);
      fullYear += "Z";
      // A time in 2024 gives the two-digit-year form plus Z, 13 characters. From 2050 the
      // four-digit form, 15 characters, is used.
      if (DateTime.UtcNow.Year >= 2050) {
        return fullYear;
      }else {
        return shortYear;
      }
    }

    public string GetFullYearTime() {
      string result = "";
      if (Tag == UtcTimeTag &&
          TimeText.Length == 13) {
        // A two-digit year below 50 falls in the 2000s and any other in the 1900s: "24…" becomes
        // "2024…" and "99…" becomes "1999…".
        if (Int32.Parse(StringUtil.Mid(TimeText, 0, 2)) < 50) {
          result = "20" + TimeText;
        } else {
          result = "19" + TimeText;
        }
      } else if (Tag == 24 &&
                 TimeText.Length == 15) {
        result = TimeText;
      } else {
        // Reached when tag and length disagree, for example tag 24 with 13 characters.
        throw new EngineException("Could not parse the ASN.1 Date.");
      }
      if (!result.EndsWith("Z", StringComparison.Ordinal)) {
        return result;
      } else {
        // Only a trailing Z is removed, giving yyyyMMddHHmmss.
        return StringUtil.TrimEnd(result, new char[] { 'Z' });
      }
    }

    public override void Encode(Asn1Writer writer) {
      writer.WritePrimitive(StringUtil.GetBytes(TimeText), Tag);
    }

    /// <summary>
    /// Decoded values are tagged 24 when the text has 15 characters, otherwise 23.
    /// </summary>
    protected internal override void Decode() {
      TimeText = StringUtil.FromBytes(Content);
      if (TimeText.Length == 15) {
        Tag = 24;
      } else {
        Tag = UtcTimeTag;
      }
    }
  }
}

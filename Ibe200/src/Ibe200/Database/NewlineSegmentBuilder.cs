/*
 * Parser variant that splits records by length instead of by separators: element boundaries are
 * never detected, a record ends when the buffer reaches the current segment's total length, and a
 * new entry starts at the codec's default width. Once two characters are buffered with no segment
 * chosen, they are handed to the codec as text and an event is raised.
 */
namespace Ibe200.Database {
internal class NewlineSegmentBuilder : SchemaParser2
{
  private int maxLineLength;
  private int separatorLoc;
  private RecordCodecBase old;
  public NewlineSegmentBuilder(RecordCodecBase ediGen)
  {
    old = ediGen;
    maxLineLength = old.GetDefaultWidth();
    separatorLoc = -1;
  }
  public override void SetCurrentSegment(SegmentNode sFormat)
  {
    base.SetCurrentSegment(sFormat);
    if (sFormat != null)
    {
      separatorLoc = sFormat.GetTotalLength();
    }
  }
  public override void Flush()
  {
    // A partial record left in state 1 is ended with a newline before the base flush.
    if ((GetState() == 1) && (GetBufferLength() > 0))
    {
      ParseSegmentChar('\n');
    }
    base.Flush();
  }
  protected internal override bool IsRecordEnd(char c)
  {
    if (separatorLoc > 0)
    {
      return GetBufferLength() == separatorLoc;
    }
    return base.IsRecordEnd(c);
  }
  protected internal override bool IsFieldEnd(char c)
  {
    return false;
  }
  protected internal override void ParseStart(ParseContext aInfo, char c)
  {
    base.ParseStart(aInfo, c);
    if (GetBufferLength() == maxLineLength)
    {
      StartEntry(aInfo);
    }
  }
  protected internal override void StartEntry(ParseContext aInfo)
  {
    separatorLoc = -1;
    base.StartEntry(aInfo);
  }
  protected internal override void ParseSegmentChar(char c)
  {
    base.ParseSegmentChar(c);
    if ((old != null) && (GetCurrentSegment() == null) && (GetBufferLength() == 2))
    {
      old.SetText(GetBufferText());
      NotifyEvent(old);
    }
  }
}
}

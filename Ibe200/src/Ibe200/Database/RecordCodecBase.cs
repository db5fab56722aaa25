/*
 * Defines an abstract record codec base that holds a slot array, a delimiter work buffer, a text
 * value, a product link and an active flag, and leaves segment formatting and record creation to
 * subclasses. The Write*Record methods use these together: each gives the target group a
 * definition taken from one slot, calls the matching abstract Format method on the source, writes
 * the count into field 0 and, when IncludesValue allows, writes the formatted text into field 1.
 * Static helpers append values to a StringBuilder, padded to an element's minimum length.
 * ParseContext holds an offset and a length.
 */
#pragma warning disable 1591
using System;
using System.Text;
namespace Ibe200.Database { internal abstract class RecordCodecBase : CloneableBase {
#region Fields

      private const int FirstSlotIndex = 0;
      private const int SecondSlotIndex = 1;
      private const int ThirdSlotIndex = 2;
      private const int FourthSlotIndex = 3;
      private const int FifthSlotIndex = 4;
      private const int SixthSlotIndex = 5;
      /// <summary>
      /// Derived classes must fill this with at least six entries before any slot getter, Matches
      /// method or Write*Record call runs. A null array throws NullReferenceException and a shorter
      /// one throws IndexOutOfRangeException. Entries 3, 4 and 5 name the definitions for named,
      /// detail and value records.
      /// </summary>
      protected internal string[] Slots;
      private string productUrl;

      private bool active;
#endregion  // Fields
#region Methods

      public abstract int GetDepth();

      public abstract void ResetBuffer(Delimiters delimiters);

      public abstract string FormatFirst(SegmentGroup group);

      public abstract string FormatValue(SegmentGroup group);

      public abstract string FormatDetail(SegmentGroup group);

      public abstract string FormatText(SegmentGroup group);

      public abstract void ClearRecord(SegmentGroup group);

      public abstract SegmentGroup CreateRecord(ParseContext context, string name);

      public abstract SegmentNode CreateNode(string name);

      public abstract string GetSignature();

      public abstract void WriteFooter(SegmentGroup group);

      public abstract void WriteBody(SegmentGroup group);

      public abstract void WriteAttribute(DocumentNode document, string name, SegmentGroup group);

      public abstract void FinishRecord(SegmentGroup group);

      /// <summary>
      /// This is created at its declaration, so the buffer exists before the constructor body
      /// passes it to ResetBuffer.
      /// </summary>
      private Delimiters workBuffer = new Delimiters();

      private string text = "";

      public RecordCodecBase()
      {
            // This calls an abstract method from the base constructor, so an override runs before
            // the derived constructor body has set its own fields.
            ResetBuffer(workBuffer);
            productUrl = "http://www.product.example";

            active = false;
      }

      public virtual void ResetState()
      {
            // This restores the same defaults as Reset. The flag is cleared through the virtual
            // SetActive, so overrides of it also run on reset.
            ResetBuffer(workBuffer);
            text = "";
            productUrl = "http://www.product.example";

            SetActive(false);
      }

      public string[] GetSlots()
      {
            return Slots;
      }

      public virtual string GetText()
      {
            return text;
      }

      protected internal virtual void SetText(string value)
      {
            text = value;
      }

      public Delimiters GetWorkBuffer()
      {
            return workBuffer;
      }

      /// <summary>
      /// The contents are copied into the existing buffer and the field is not reassigned, so a
      /// reference returned earlier by GetWorkBuffer still points at the buffer in use.
      /// </summary>
      protected internal virtual void LoadBuffer(Delimiters delimiters)
      {
            workBuffer.CopyFrom(delimiters);
      }

      public string GetProductUrl()
      {
            return productUrl;
      }

      public void SetProductUrl(string value)
      {
            productUrl = value;
      }
        
      public bool IsActive()
      {
            return active;
      }

      public virtual void SetActive(bool value)
      {
            active = value;
      }

      public bool MatchesFirst(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetFirstSlot(), value);
      }

      public bool MatchesSecond(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetSecondSlot(), value);
      }

      public bool MatchesThird(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetThirdSlot(), value);
      }

      public bool MatchesFourth(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetFourthSlot(), value);
      }

      public bool MatchesFifth(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetFifthSlot(), value);
      }

      public bool MatchesSixth(string value)
      {
            return Hl7Utilities.EqualsNullSafe(GetSixthSlot(), value);
      }

      public string GetFirstSlot()
      {
            return Slots[0];
      }

      public string GetSecondSlot()
      {
            return Slots[1];
      }

      public string GetThirdSlot()
      {
            return Slots[2];
      }

      public string GetFourthSlot()
      {
            return Slots[3];
      }

      public string GetFifthSlot()
      {
            return Slots[4];
      }

      public string GetSixthSlot()
      {
            return Slots[5];
      }

      public virtual void Reset()
      {
            ResetBuffer(workBuffer);
            text = "";
            productUrl = "http://www.product.example";

            SetActive(false);
      }

      /// <summary>
      /// By default the indent is field 1 of the group's segment.
      /// </summary>
      public virtual string FormatIndent(SegmentGroup group)
      {
            return group.GetSegmentValue(1);
      }

      public virtual bool CanWriteHeader()
      {
            return true;
      }

      public virtual bool CanWriteBody()
      {
            return true;
      }

      public virtual bool IsValid()
      {
            return true;
      }

      public virtual bool CanWrite()
      {
            return true;
      }

      public virtual bool CanPad()
      {
            return true;
      }

      public virtual bool IsSpecialRecord(SegmentGroup group)
      {
            return false;
      }

      public virtual bool IncludesValue()
      {
            return true;
      }

      /// <summary>
      /// -1 means no default width. Derived codecs override this to supply one.
      /// </summary>
      public virtual int GetDefaultWidth()
      {
            return -1;
      }

      public virtual RecordCodecBase CreateChild()
      {
            return null;
      }

      public virtual void WriteValueRecord(SegmentGroup source, SegmentGroup target, int count)
      {
            // Value records take their definition from slot 5. FormatValue runs even when
            // IncludesValue is false, so its side effects still happen.
            target.SetDefinition(CreateNode(Slots[5]));
            string formatted = FormatValue(source);
            target.SetNumericValue(0, count);
            if (IncludesValue())
            {
                  target.SetValue(1, formatted);
            }
      }

      public virtual void WriteDetailRecord(SegmentGroup source, SegmentGroup target, int count)
      {
            // Detail records are built like value records, but their definition comes from slot 4.
            target.SetDefinition(CreateNode(Slots[4]));
            string formatted = FormatDetail(source);
            target.SetNumericValue(0, count);
            if (IncludesValue())
            {
                  target.SetValue(1, formatted);
            }
      }

      public virtual void WriteNamedRecord(DocumentNode document, SegmentGroup source, SegmentGroup target, int count)
      {
            bool found = false;
            string formatted;
            if (document != null)
            {
                // The definition from slot 3 is looked up in the document first. If there is no
                // document, or the lookup returns null, only the name is set.
                SegmentNode segment = document.FindSegment(Slots[3]);
                  if (segment != null)
                  {
                        target.SetDefinition(segment);
                        found = true;
                  }
            }
            if (!found)
            {
                  target.SetDefinitionName(Slots[3]);
            }

            formatted = FormatText(source);
            target.SetNumericValue(0, count);
            if (IncludesValue())
            {
                  target.SetValue(1, formatted);
            }
      }
      #endregion // Methods

      public static int GetPaddingCount(ElementDefinition definition, string value)
      {
            // The result is negative when the value is longer than the minimum. AppendRepeated
            // then adds nothing, so long values are never cut. For example, a minimum of 5 and
            // "abc" gives 2.
            return definition.GetMinLength() - value.Length;
        }

      public static void AppendAligned(ElementDefinition definition, string value, Delimiters delimiters, System.Text.StringBuilder output)
      {
            // With no definition, the value is escaped and never padded.
            if (definition == null)
            {
                  delimiters.EscapeInto(value, output);
                  return;
            }
            string current = value;
            switch (definition.GetDataType())
            {
            // Type code 3 escapes the value and then pads it with trailing spaces. The padding is
            // counted from the unescaped length, so escape sequences can make the output longer
            // than the minimum.
            case 3:
                  delimiters.EscapeInto(current, output);
                  AppendRepeated(GetPaddingCount(definition, value), ' ', output);
                  break;
            // Type code 1 appends the value as it is, with trailing spaces and no escaping.
            case 1:
                  output.Append(current);
                  AppendRepeated(GetPaddingCount(definition, value), ' ', output);
                  break;
            case 4:
                  {
                        // A leading minus is kept in front of the zeros. The padding count is
                        // based on the original value, which includes the sign, so the sign
                        // counts toward the minimum length. For example, "-42" with a minimum length of 5 becomes
                        // "-0042".
                        if (current.StartsWith("-", System.StringComparison.Ordinal))
                        {
                              output.Append('-');
                              current = StringUtil.Substring(current, 1);
                              AppendRepeated(GetPaddingCount(definition, value), '0', output);
                              output.Append(current);
                        }
                        else
                        {
                              AppendRepeated(GetPaddingCount(definition, value), '0', output);
                              output.Append(current);
                        }
                        break;
                  }
            // Any other type code appends the value unchanged, with no escaping or padding.
            default:
                  output.Append(current);
                  break;
            }
      }

      public static void AppendRepeated(int count, char padChar, System.Text.StringBuilder output)
      {
            // The count is checked before it is decremented, so zero or a negative count appends
            // nothing.
            while (count-- > 0)
            {
                  output.Append(padChar);
            }
        }
    }

    /// <summary>
    /// This holds a position as an Offset and a Length. It is passed to CreateRecord.
    /// </summary>
    internal class ParseContext {

        public int Offset;

        public int Length;

    }
}
#pragma warning restore 1591

/*
 * Holds one segment's elements as an ordered list of repeating elements, optionally bound to a
 * SegmentNode definition that supplies the segment name and a definition for each position.
 * Parsing code builds it through AddSegment, AppendComponent and AddSubComponent, always working
 * on the last element. The index- and tag-based setters instead create any missing positions
 * through GetOrCreateSegment. AppendSegments writes the elements back out with the given
 * Delimiters, and the validation methods check them against a definition. Every problem goes to an
 * IRecordSink with the segment index, the definition name, a 1-based position, and the line number
 * and offset worked out from that position.
 */
using System;
using System.Text;
using Core;

namespace Ibe200.Database
{
	internal class SegmentGroup : RepeatingElementBase
	{
		/// <summary>
		/// Compared with ElementDefinition.GetDataType in ValidateSimpleElement; in strict mode
		/// only types above DataTypeChar get a format check.
		/// </summary>
		private const int DataTypeChar = 3;
		private const int DataTypeDecimal = 4;
		private const int DataTypeDate = 5;
		private const int DataTypeTime = 6;
		private const int DataTypeDynamicDecimal = 7;

		public SegmentGroup()
			: base()
		{
			_definition = null;
			_segmentIndex = 0;
			_lineNumber = 0;
			_offset = 0;
			_parent = null;
		}

		/// <summary>
		/// _ord and _offset become the group's own line number and offset, which GetLineNumber and
		/// GetOffset return for position 0.
		/// </summary>
		public SegmentGroup(int _ord, int _offset)
			: this()
		{
			_lineNumber = _ord;
			this._offset = _offset;
		}

		/// <summary>
		/// Resets the group for a new definition: it drops all elements, the raw value, the parent
		/// and the segment index, and takes the name from the definition's tag (null without a
		/// definition); BindDefinition, by contrast, keeps the elements.
		/// </summary>
		public void SetDefinition(SegmentNode _schEntity)
		{
			_definition = _schEntity;
			_segmentIndex = 0;
			if (_definition != null)
				_definitionName = _definition.GetTag();
			else
				_definitionName = null;
			_segments.Clear();
			_rawValue = null;
			_parent = null;
		}

		public ObjectList GetSegments()
		{
			return this._segments;
		}

		public int GetSegmentIndex()
		{
			return _segmentIndex;
		}

		public void SetSegmentIndex(int _set)
		{
			_segmentIndex = _set;
		}

		public SegmentNode GetDefinition()
		{
			return _definition;
		}

		/// <summary>
		/// Keeps the existing elements and rebinds element i to the definition's element i;
		/// elements past the definition's element count keep their old binding, and a null
		/// definition leaves every element untouched.
		/// </summary>
		public void BindDefinition(SegmentNode _set)
		{
			this._definition = _set;
			if (_definition == null)
			{
				return;
			}

			if (this.SegmentCount() > 0)
			{
				for (int i = 0; i < this.SegmentCount(); i++)
				{
					if (i >= _definition.GetElementCount())
						break;
					this.GetSegment(i).SetElement(_definition.GetElement(i));
				}
			}
		}

		/// <summary>
		/// Returns the parent schema node's name only when that node's kind is 2; in every other
		/// case, including no definition, it returns an empty string.
		/// </summary>
		public string GetPrimaryCode()
		{
			if (_definition == null)
				return "";
			SchemaNode2 _schCtx = _definition.GetParent();
			if (_schCtx != null && _schCtx.GetKind() == 2)
				return _schCtx.GetName();
			else
				return "";
		}

		/// <summary>
		/// Without a bound definition this falls back to the stored definition name, so a name set
		/// through SetDefinitionName is still reported.
		/// </summary>
		public string GetName()
		{
			if (_definition != null)
				return _definition.GetName();
			else
				return GetDefinitionName();
		}

		public string GetDefinitionName()
		{
			return _definitionName;
		}

		public void SetDefinitionName(string _set)
		{
			_definitionName = _set;
		}

		public string GetRawValue()
		{
			return _rawValue;
		}

		public void SetRawValue(string _set)
		{
			_rawValue = _set;
		}

		public EngineException GetParent()
		{
			return _parent;
		}

		public void SetParent(EngineException _set)
		{
			_parent = _set;
		}

		public bool IsStrict()
		{
			return _strict;
		}

		public void SetStrict(bool _set)
		{
			_strict = _set;
		}

		/// <summary>
		/// Matches case-insensitively against either the element's name or GetDescription9 and
		/// returns the first match in position order, or null.
		/// </summary>
		public RepeatingElement FindSegment(string _name)
		{
			for (int i = 0; i < _segments.Size(); i++)
			{
				RepeatingElement _el = (RepeatingElement)_segments.Get(i);
				if (Hl7Utilities.EqualsIgnoreCaseInvariant(_name, _el.GetName()) || Hl7Utilities.EqualsIgnoreCaseInvariant(_name, _el.GetDescription9()))
					return _el;
			}
			return null;
		}

		public RepeatingElement GetSegment(int _index)
		{
			return (RepeatingElement)(_segments.Get(_index));
		}

		public int SegmentCount()
		{
			return _segments.Size();
		}

		/// <summary>
		/// Trims trailing elements: walking back from the end, it drops each element that is null,
		/// or satisfied with GetLastNonEmptyIndex of 0 or less, and stops at the first that is
		/// unsatisfied or has content. For example, 5 elements whose last two are satisfied and
		/// empty give 3.
		/// </summary>
		public int GetEffectiveCount()
		{
			int _ret = SegmentCount();

			while (_ret > 0)
			{
				RepeatingElement _el = GetSegment(_ret - 1);
				if (_el != null && (!_el.IsSatisfied() || _el.GetLastNonEmptyIndex() > 0))
					break;
				_ret--;
			}
			return _ret;
		}

		public RepeatingElement GetLastSegment()
		{
			if (_segments.Size() > 0)
				return (RepeatingElement)(_segments.Get(_segments.Size() - 1));
			else
				return null;
		}

		/// <summary>
		/// Out-of-range indexes return false instead of throwing; an element counts as present only
		/// when its current raw text is non-empty.
		/// </summary>
		public bool IsSegmentPresent(int _index)
		{
			if (_index < 0 || _index >= this.SegmentCount())
				return false;
			return !Hl7Utilities.IsNullOrEmpty(GetSegment(_index).GetCurrentRaw());
		}

		/// <summary>
		/// The read accessors never create a position; an index outside the list throws the
		/// missing-element error.
		/// </summary>
		public string GetSegmentValue(int _index)
		{
			if (_index < 0 || _index >= this.SegmentCount())
				throw Hl7Utilities.MissingElementError(GetName(), _index);
			return GetSegment(_index).GetCurrentRaw();
		}

		/// <summary>
		/// Converts the number to decimal text and delegates to SetValue, which creates the
		/// position if needed.
		/// </summary>
		public void SetNumericValue(int _index, int _value)
		{
			SetValue(_index, String.Concat(_value) ?? "");
		}

		/// <summary>
		/// Creates the element, and any gap before it, through GetOrCreateSegment; composite
		/// elements are rejected so a plain value cannot overwrite their components.
		/// </summary>
		public void SetValue(int _index, string _value)
		{
			RepeatingElement _el = GetOrCreateSegment(_index);
			if (_el == null)
				throw Hl7Utilities.MissingElementError(GetName(), _index);
			if (_el.HasComposite())
				throw Hl7Utilities.CompositeElementError(GetName(), _index);
			_el.SetCurrentValue(_value);
		}

		/// <summary>
		/// The tag is matched against the bound definition's element ids, so a definition must be
		/// bound first.
		/// </summary>
		public void SetValueByTag(string _el, string _value)
		{
			int _index = FindElementIndex(_el);
			SetValue(_index, _value);
		}

		public string GetComponentValue(int _index, int _indx)
		{
			if (_index < 0 || _index >= this.SegmentCount())
				throw Hl7Utilities.MissingElementError(GetName(), _index);
			return GetSegment(_index).GetValueAt(_indx);
		}

		/// <summary>
		/// An element with no bound element definition accepts component values; only a bound
		/// non-composite element is rejected.
		/// </summary>
		public void SetComponentValue(int _index, int _indx, string _value)
		{
			RepeatingElement _el = GetOrCreateSegment(_index);
			if (_el != null)
			{
				if (_el.GetElement() != null && !_el.HasComposite())
					throw Hl7Utilities.NotCompositeElementError(GetName(), _index);
				_el.SetValueAt(_indx, _value);
			}
			else
				throw Hl7Utilities.MissingElementError(GetName(), _index);
		}

		/// <summary>
		/// Resolves the element position by tag and the component inside it by name, creating the
		/// element if it is missing.
		/// </summary>
		public void SetComponentByTag(string _el, string _atr, string _value)
		{
			int _index = FindElementIndex(_el);
			RepeatingElement _el2 = GetOrCreateSegment(_index);
			if (_el2 != null)
			{
				_el2.SetValueByName(_atr, _value);
			}
			else
				throw Hl7Utilities.MissingElementError(GetName(), _index);
		}

		public string GetSubValue(int _index, int _indx, int _re)
		{
			if (_index < 0 || _index >= this.SegmentCount())
				throw Hl7Utilities.MissingElementError(GetName(), _index);
			return GetSegment(_index).GetComponentAt(_indx, _re);
		}

		/// <summary>
		/// Same creation and composite rules as SetComponentValue, one level deeper.
		/// </summary>
		public void SetSubValue(int _index, int _indx, int _re, string _value)
		{
			RepeatingElement _el = GetOrCreateSegment(_index);
			if (_el != null)
			{
				if (_el.GetElement() != null && !_el.HasComposite())
					throw Hl7Utilities.NotCompositeElementError(GetName(), _index);
				_el.SetComponentAt(_indx, _re, _value);
			}
			else
				throw Hl7Utilities.MissingElementError(GetName(), _index);
		}

		public void SetSubValueByTag(string _el, string _atr, string _re, string _value)
		{
			int _index = FindElementIndex(_el);
			RepeatingElement _el2 = GetOrCreateSegment(_index);
			if (_el2 != null)
			{
				_el2.SetComponentByName(_atr, _re, _value);
			}
			else
				throw Hl7Utilities.MissingElementError(GetName(), _index);
		}

		/// <summary>
		/// Position 0, or an empty group, gives the group's own line number. Otherwise _ord is
		/// 1-based, and the result is that element's GetMinOccurs; ordinals past the end use the
		/// last element, e.g. 3 elements and _ord 5 read element 2.
		/// </summary>
		public int GetLineNumber(int _ord)
		{
			if (_ord == 0 || _segments.Size() == 0)
				return _lineNumber;
			_ord -= 1;
			if (_segments.Size() <= _ord)
				return ((RepeatingElement)(_segments.Get(_segments.Size() - 1))).GetMinOccurs();
			else
				return ((RepeatingElement)(_segments.Get(_ord))).GetMinOccurs();
		}

		/// <summary>
		/// Mirrors GetLineNumber using GetMaxOccurs, except that an ordinal past the end adds the
		/// length of the last element's current raw text. For example, a last element with
		/// GetMaxOccurs 40 and raw text "ABC" gives 43.
		/// </summary>
		public int GetOffset(int _ord)
		{
			if (_ord == 0 || _segments.Size() == 0)
				return _offset;
			_ord -= 1;
			if (_segments.Size() <= _ord)
				return ((RepeatingElement)(_segments.Get(_segments.Size() - 1))).GetMaxOccurs() + this.GetLastSegment().GetCurrentRaw().Length;
			else
				return ((RepeatingElement)(_segments.Get(_ord))).GetMaxOccurs();
		}

		public SchemaNode3 GetDefinitionElement(int _index)
		{
			if (_definition == null)
				return null;
			return _definition.GetElement(_index);
		}

		/// <summary>
		/// An unnamed element is named from the definition name with its 1-based position (count +
		/// 1) appended by AppendTwoDigitNumber.
		/// </summary>
		public void AddSegment(RepeatingElement _el)
		{
			if (Hl7Utilities.IsNullOrEmpty(_el.GetName()))
			{
				_el.SetName(Hl7Utilities.AppendTwoDigitNumber(this.GetDefinitionName(), this.SegmentCount() + 1));
			}
			_segments.Add(_el);
		}

		/// <summary>
		/// Adds to the last element added, so AddSegment must come first; with no elements the
		/// component is dropped.
		/// </summary>
		public void AppendComponent(EdiElement _sr)
		{
			if (_segments.Size() > 0)
				((RepeatingElement)(_segments.Get(_segments.Size() - 1))).AddComponent(_sr);
		}

		/// <summary>
		/// Attaches to the last child of the last element's current repetition; it is dropped
		/// silently if there is no element or that repetition has no children.
		/// </summary>
		public void AddSubComponent(EdiElement _sr)
		{
			if (_segments.Size() > 0)
			{
				EdiElementCollection _comp = ((RepeatingElement)(_segments.Get(_segments.Size() - 1))).GetCurrentRepetition();
				if (_comp != null && _comp.GetChildCount() > 0)
					_comp.GetChildAt(_comp.GetChildCount() - 1).AddChildElement(_sr);
			}
		}

		public void ResetLastSegment()
		{
			if (_segments.Size() > 0)
				((RepeatingElement)(_segments.Get(_segments.Size() - 1))).AddRepetition();
		}

		/// <summary>
		/// Re-serialises the last element with the delimiters and stores the text as its current
		/// value.
		/// </summary>
		public void FormatLastSegment(Delimiters _tr)
		{
			if (_segments.Size() > 0)
			{
				RepeatingElement _el = (RepeatingElement)(_segments.Get(_segments.Size() - 1));
				StringBuilder _sb = new StringBuilder();
				_el.AppendTo(_tr, true, _sb);
				_el.SetCurrentValue(_sb.ToString());
			}
		}

		/// <summary>
		/// Same as FormatLastSegment, but for the last child of the last element's current
		/// repetition.
		/// </summary>
		public void FormatLastRepetition(Delimiters _tr)
		{
			if (_segments.Size() > 0)
			{
				EdiElementCollection _comp = ((RepeatingElement)(_segments.Get(_segments.Size() - 1))).GetCurrentRepetition();
				if (_comp != null && _comp.GetChildCount() > 0)
				{
					EdiElement _sr = _comp.GetChildAt(_comp.GetChildCount() - 1);
					StringBuilder _sb = new StringBuilder();
					_sr.WriteTo(_tr, true, _sb);
					_sr.SetValue(_sb.ToString());
				}
			}
		}

		/// <summary>
		/// AppendSegments leaves each written element's repeat index on its last repetition, so
		/// this restores index 0 before reading current values again.
		/// </summary>
		public void ResetRepetitions()
		{
			for (int i = 0; i < SegmentCount(); i++)
				GetSegment(i).SetRepeatIndex(0);
		}

		/// <summary>
		/// Creates the position, and any gap before it, if it is missing; it throws only when no
		/// element comes back.
		/// </summary>
		public void ValidateSegmentExists(int _index)
		{
			if (GetOrCreateSegment(_index) == null)
				throw Hl7Utilities.MissingElementError(GetName(), _index);
		}

		/// <summary>
		/// Compares against each element's value, not its name; the first matching element decides
		/// the result, and no match gives false.
		/// </summary>
		public override bool IsNonEmptyNamed(string _name)
		{
			for (int i = 0; i < _segments.Size(); i++)
			{
				RepeatingElement _el = (RepeatingElement)_segments.Get(i);
				if (Hl7Utilities.EqualsIgnoreCaseInvariant(_name, _el.GetValue()))
					return !_el.IsEmptyValue();
			}
			return false;
		}

		public override string ToString()
		{
			return this.GetName();
		}

		/// <summary>
		/// Writes the definition name, then elements from _block up to every element (_excl) or the
		/// effective count, so trailing empty elements are omitted. The first written element is
		/// preceded by the trailer separator when it is non-zero, else by the element separator;
		/// later ones use the element separator, and zero separators are skipped. For example,
		/// "PID" with _block 1 and 3 effective elements gives PID, separator, element 1, separator,
		/// element 2, terminator.
		/// </summary>
		public void AppendSegments(Delimiters _tr, int _block, bool _excl, StringBuilder _sb)
		{
			_sb.Append(GetDefinitionName());
			int _stop = _excl ? SegmentCount() : GetEffectiveCount();
			for (int i = _block; i < _stop; i++)
			{
				if (i == _block && _tr.TrailerSeparator() != 0)
					_sb.Append(_tr.TrailerSeparator());
				else if (_tr.ElementSeparator() != 0)
					_sb.Append(_tr.ElementSeparator());
				RepeatingElement _el = GetSegment(i);
				if (_el != null)
				{
					// With _excl every repetition is written, otherwise only up to the last
					// non-empty one; a count of 0 or less writes the element once at its current
					// repeat index.
					int _reps = _excl ? _el.GetRepeatCount() : _el.GetLastNonEmptyIndex();
					if (_reps > 0)
					{
						for (int j = 0; j < _reps; j++)
						{
							_el.SetRepeatIndex(j);
							_el.AppendTo(_tr, _excl, _sb);
							if (j < _reps - 1)
								_sb.Append(_tr.RepetitionSeparator());
						}
					}
					else
						_el.AppendTo(_tr, _excl, _sb);
				}
			}
			char _ch = _tr.SegmentTerminator();
			if (_ch != 0)
				_sb.Append(_ch);
		}

		/// <summary>
		/// Needs both a definition and a sink. Each element validates itself at its 1-based
		/// position. Unless _empty, a final element that is empty yet satisfied is reported as a
		/// trailing delimiter. Only the first definition element past the end is checked for being
		/// required; when there are at least as many elements as definitions, extras are reported
		/// instead.
		/// </summary>
		public void ValidateSegments(IRecordSink _out, bool _empty)
		{
			if (_definition == null || _out == null)
				return;
			int _len = SegmentCount();
			for (int i = 0; i < _len; i++)
			{
				RepeatingElement _el = GetSegment(i);
				_el.Validate(this, i + 1, _out);
				if (!_empty && i + 1 == _len && _el.IsEmptyValue() && _el.IsSatisfied())
				{
					string _desc = "Segment has trailing delimiter.";
					_out.ReportError(14, _desc, GetSegmentIndex(), GetDefinitionName(), "000", "8", "6", _len, GetLineNumber(_len), GetOffset(_len));
				}
			}

			if (_definition.GetElementCount() > SegmentCount())
			{
				SchemaNode3 _ent = _definition.GetElement(SegmentCount());
				if (!_ent.IsOptional())
				{
					string _desc = "Data Element " + _ent.GetId() + " is required, but it's missing.";
					_out.ReportError(10, _desc, GetSegmentIndex(), GetDefinitionName(), "000", "8", "1", SegmentCount() + 1, GetLineNumber(SegmentCount() + 1), GetOffset(SegmentCount() + 1));
				}
			}
			else
				ReportUndefinedElements(_definition.GetElementCount(), _out);
		}

		/// <summary>
		/// Validates against the given schema instead of the bound definition, pairing element i
		/// with schema element i. A missing required element is reported and ends the check; extra
		/// elements are reported only when there are strictly more elements than the schema
		/// defines.
		/// </summary>
		public void ValidateAgainstDefinition(SegmentNode _sch, IRecordSink _out)
		{
			if (_sch == null || _out == null)
				return;
			int _len = SegmentCount();
			for (int i = 0; i < _len; i++)
			{
				RepeatingElement _el = GetSegment(i);
				_el.ValidateWithSchema(_sch.GetElement(i), i + 1, this, _out);
			}

			if (_sch.GetElementCount() > SegmentCount())
			{
				SchemaNode3 _ent = _sch.GetElement(SegmentCount());
				if (!_ent.IsOptional())
				{
					string _desc = "Data Element " + _ent.GetId() + " is required, but it's missing.";
					_out.ReportError(10, _desc, GetSegmentIndex(), GetDefinitionName(), "000", "8", "1", SegmentCount() + 1, GetLineNumber(SegmentCount() + 1), GetOffset(SegmentCount() + 1));
					return;
				}
			}
			else if (_sch.GetElementCount() < SegmentCount())
			{
				ReportUndefinedElements(_sch.GetElementCount(), _out);
			}
		}

		/// <summary>
		/// Reports each element from position _defined onward, using 1-based ordinals for the
		/// position and line and offset lookups.
		/// </summary>
		private void ReportUndefinedElements(int _defined, IRecordSink _out)
		{
			for (int i = _defined; i < SegmentCount(); i++)
			{
				RepeatingElement _el = GetSegment(i);
				string _desc = "Element " + _el.GetName() + " is not defined in the schema, but is present.";
				_out.ReportError(14, _desc, GetSegmentIndex(), GetDefinitionName(), "000", "8", "13", i + 1, GetLineNumber(i + 1), GetOffset(i + 1));
			}
		}

		/// <summary>
		/// Checks the definition's rules on the group as a whole at position 0 (the group's own
		/// line and offset), then checks each element's components at its 1-based position.
		/// </summary>
		public void ValidateDefinition(IRecordSink _out)
		{
			if (_definition == null || _out == null)
				return;
			_definition.ValidateRules(this, GetSegmentIndex(), GetDefinitionName(), 0, _lineNumber, _offset, _out);
			int _len = SegmentCount();
			for (int i = 0; i < _len; i++)
			{
				RepeatingElement _el = GetSegment(i);
				_el.ValidateComponents(GetSegmentIndex(), GetDefinitionName(), i + 1, _out);
			}
		}

		/// <summary>
		/// Checks one composite's children against the schema children at the same index, recursing
		/// into nested composites, which then pass their own component position as _ord. An
		/// optional composite is skipped entirely when it has no children or its first child is
		/// empty. Extra children are reported with a 0-based index in the text, and only the first
		/// missing schema child is checked for being required.
		/// </summary>
		public static void ValidateComposite(SegmentGroup _segval, IRecordSink _out, CompositeNode _compss, int _ord, EdiElementCollection _comp)
		{
			if (_compss == null || _out == null || _comp == null || !_compss.IsComposite())
				return;

			EdiElement _sr = null;

			if (_compss.IsOptional())
			{
				if (_comp.GetChildCount() <= 0)
					return;

				_sr = _comp.GetChildAt(0);
				if (_sr.IsValueEmpty())
					return;
			}

			int _len = _comp.GetChildCount();
			for (int i = 0; i < _len; i++)
			{
				_sr = _comp.GetChildAt(i);
				SchemaNode3 _subs = _compss.GetChild(i);
				if (_subs != null)
				{
					if (_subs.IsComposite())
						ValidateComposite(_segval, _out, (CompositeNode)_subs, i + 1, _sr);
					else
						ValidateSimpleElement(_segval, _out, (ElementDefinition)_subs, _sr.GetValue(), _ord, i + 1);
				}
				else
				{
					string _desc = "Component at " + i + " is not required, but is present.";
					_out.ReportError(0, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "13", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
				}
			}

			if (_compss.GetChildCount() > _len)
			{
				SchemaNode3 _subc = _compss.GetChild(_len);
				if (!_subc.IsOptional())
				{
					string _desc = "Component " + _subc.GetId() + " is required, but it's missing.";
					_out.ReportError(13, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "1", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
				}
			}
		}

		/// <summary>
		/// Runs the length and enumeration checks always, and the data-type format checks only when
		/// the group is strict and the value is non-empty. The length error's sub-code is "4" when
		/// the value is shorter than the minimum and "5" otherwise.
		/// </summary>
		public static void ValidateSimpleElement(SegmentGroup _segval, IRecordSink _out, ElementDefinition _elss, string _el, int _ord, int _posn)
		{
			if (_out == null || _elss == null)
				return;

			if (!IsLengthValid(_el, _elss.GetMinLength(), _elss.GetMaxLength(), _elss.IsOptional()))
			{
				string _desc = "Value for field " + _elss.GetName() + " has length (" + (_el == null ? 0 : _el.Length) + ") outside of range [" + _elss.GetMinLength() + "," + _elss.GetMaxLength() + "].";
				_out.ReportError(11, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", (_el == null ? 0 : _el.Length) < _elss.GetMinLength() ? "4" : "5", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
			}

			if (!_elss.IsValidEnumValue(_el))
			{
				string _desc = "Value for field " + _elss.GetName() + " has value (" + _el + ") not included in enumeration.";
				_out.ReportError(12, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "7", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
			}

			if (_segval.IsStrict())
			{
				if (_el != null && _el.Length > 0
					&& _elss.GetDataType() > DataTypeChar)
				{
					int _type = _elss.GetDataType();
					switch (_type)
					{
						case DataTypeDecimal:
						case DataTypeDynamicDecimal:
							// An optional leading '-' is skipped. Without a '.', the rest must be
							// all digits. With a '.', DataTypeDecimal always fails, while
							// DataTypeDynamicDecimal needs digits between the sign and the point
							// and after the point.
							int _brk = _el[0] == '-' ? 1 : 0;
							int _dec = _el.IndexOf('.');
							if (_dec < 0 && !Hl7Utilities.IsAllDigits(StringUtil.Substring(_el, _brk)) || _dec >= 0 && (_elss.GetDataType() == DataTypeDecimal || !Hl7Utilities.IsAllDigits(StringUtil.Substring(_el, _brk, _dec)) || !Hl7Utilities.IsAllDigits(StringUtil.Substring(_el, _dec + 1))))
							{
								string _desc = "Value for field " + _elss.GetName() + " is an invalid  decimal numeric.";
								_out.ReportError(12, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "10", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
							}
							break;
						case DataTypeDate:
							// Only 6 characters (yyMMdd) or 8 characters (yyyyMMdd) can pass.
							if ((_el.Length != 6 && _el.Length != 8) || !Hl7Utilities.IsValidDate(_el, _el.Length == 6 ? "yyMMdd" : "yyyyMMdd"))
							{
								string _desc = "Value for field " + _elss.GetName() + " is an invalid date.";
								_out.ReportError(12, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "8", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
							}
							break;
						case DataTypeTime:
							// The value must be 4, 6, 7 or 8 digits; the first two must parse to
							// at most 23, and StringUtil.Substring(_el, 2, 4) to at most 59.
							if ((_el.Length != 4 && _el.Length != 6 && _el.Length != 7 && _el.Length != 8) || !Hl7Utilities.IsAllDigits(_el) || Hl7Utilities.ParseInt(StringUtil.Substring(_el, 0, 2)) > 23 || Hl7Utilities.ParseInt(StringUtil.Substring(_el, 2, 4)) > 59)
							{
								string _desc = "Value for field " + _elss.GetName() + " is an invalid time.";
								_out.ReportError(12, _desc, _segval.GetSegmentIndex(), _segval.GetDefinitionName(), "000", "8", "9", _ord, _segval.GetLineNumber(_ord), _segval.GetOffset(_ord));
							}

							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// _req receives the element's IsOptional flag, so null or empty passes for optional
		/// elements. For required elements null fails and an empty value is judged by the minimum.
		/// A maximum of 0 or less means no upper limit; for example, min 2 and max 5 reject
		/// "ABCDEF".
		/// </summary>
		private static bool IsLengthValid(string _val, int _minl, int _maxl, bool _req)
		{
			if (_val == null)
				return _req;
			else if (_val.Length <= 0 & _req)
				return true;
			else if (_val.Length < _minl)
				return false;
			else if (_maxl > 0 && _val.Length > _maxl)
				return false;
			return true;
		}

		/// <summary>
		/// Returns the first definition position whose id equals the tag, or -1; it dereferences
		/// _definition, so a definition must be bound.
		/// </summary>
		private int FindElementIndex(string _el)
		{
			for (int i = 0; i < _definition.GetElementCount(); i++)
			{
				if (Hl7Utilities.EqualsNullSafe(_definition.GetElement(i).GetId(), _el))
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns an existing non-null element. A null slot inside the list gets a new bound
		/// element inserted at that index. An index past the end first appends bound gap elements,
		/// e.g. 2 elements and index 4 add gaps at 2 and 3 and the new element at 4. The result is
		/// read back from the list.
		/// </summary>
		private RepeatingElement GetOrCreateSegment(int _index)
		{
			int _len = _segments.Size();
			RepeatingElement _el = null;
			if (_index < _len)
				_el = (RepeatingElement)(_segments.Get(_index));
			if (_el == null)
			{
				_el = new RepeatingElement();
				BindSegment(_index, _el);
				if (_index < _len)
				{
					_segments.InsertAt(_el, _index);
				}
				else if (_index >= _len)
				{
					for (int i = _len; i < _index; i++)
					{
						RepeatingElement _gap = new RepeatingElement();
						BindSegment(i, _gap);
						_segments.Add(_gap);
					}
					_segments.Add(_el);
				}
				_el = (RepeatingElement)(_segments.Get(_index));
			}
			return _el;
		}

		/// <summary>
		/// Binds the element to the definition's element at the same position; without a definition
		/// it stays unbound.
		/// </summary>
		private void BindSegment(int _index, RepeatingElement _el)
		{
			if (_definition != null)
			{
				SchemaNode3 _ent = _definition.GetElement(_index);
				_el.Bind(_ent);
			}
		}

		/// <summary>
		/// Passed as the segment index in every error report.
		/// </summary>
		private int _segmentIndex;
		private string _definitionName;
		private SegmentNode _definition;
		private string _rawValue;
		private EngineException _parent;
		/// <summary>
		/// Turns on the data-type format checks in ValidateSimpleElement.
		/// </summary>
		private bool _strict;
		private int _lineNumber;
		private int _offset;
		/// <summary>
		/// Elements in position order; element i is reported as position i + 1.
		/// </summary>
		private ObjectList _segments = new ObjectList();
	}
}

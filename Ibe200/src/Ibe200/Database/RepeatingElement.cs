/*
 * Holds one data element that may repeat. For each repetition it keeps a plain string value in
 * _values and a collection of components in _repetitions, at the same index. _repeatIndex selects
 * the repetition that the Get/Set methods work on, and _componentIndex selects a component within
 * it. The bound SchemaNode3 decides whether the element is simple or composite, supplies names and
 * drives validation into a record sink. The validation passes move the repeat index through every
 * repetition and leave it at 0; GetLastNonEmptyIndex restores the index it started with.
 */
using System;
using System.Collections.Generic;


namespace Ibe200.Database
{
	class RepeatingElement : RepeatingElementBase
	{
		/// <summary>
		/// Null means unbound. HasComposite then depends on whether the current repetition has
		/// components, IsSatisfied is true, and GetComponentLimit is 999999999.
		/// </summary>
		private SchemaNode3 _schemaNode = null;

		/// <summary>
		/// Component cursor inside the current repetition; SetRepeatIndex resets it to 0.
		/// </summary>
		private int _componentIndex = 0;

		/// <summary>
		/// Starts at 1 because the constructor and BindWithValue each create one empty repetition;
		/// it grows only through AddRepetition.
		/// </summary>
		private int _repeatCount = 1;

		private int _repeatIndex = 0;

		/// <summary>
		/// These are only passed on to NotifyHandlers; the repetition check in Validate uses the
		/// schema's own maximum.
		/// </summary>
		private int _minOccurs;

		private int _maxOccurs;

		/// <summary>
		/// When set, GetName prefers the description and GetValue returns the schema node's name;
		/// SetPlaceholder passes it to the components as their schema-bound flag.
		/// </summary>
		private bool _placeholder = false;
		
		private string _name = "";
		private string _description = "";
		/// <summary>
		/// Parallel to _repetitions, with one entry per repetition.
		/// </summary>
		private List<string> _values = new List<string>();
		private Core.ObjectList _repetitions = new Core.ObjectList();

		/// <summary>
		/// Creates one empty repetition so that repeat index 0 is valid from the start.
		/// </summary>
		public RepeatingElement()
		{
			_schemaNode = null;
			_componentIndex = 0;
			_repeatCount = 1;
			_repeatIndex = 0;
			EdiElementCollection components = new EdiElementCollection();
			_repetitions.Add(components);
			_values.Add("");
			_placeholder = false;
		}

		public RepeatingElement(int minOccurs, int maxOccurs) : this()
		{
			_minOccurs = minOccurs;
			_maxOccurs = maxOccurs;
		}

		public void Bind(SchemaNode3 node)
		{
			BindWithValue(node, "");
		}

		/// <summary>
		/// Discards every repetition and leaves a single one holding value. Min/max and the
		/// placeholder flag are left untouched.
		/// </summary>
		public void BindWithValue(SchemaNode3 node, string value)
		{
			_componentIndex = 0;
			_repeatCount = 1;
			_repeatIndex = 0;
			_schemaNode = node;
			if (_schemaNode != null)
			{
				_name = _schemaNode.GetName();
				_description = _schemaNode.GetDescription();
			}
			else
			{
				_name = "";
				_description = "";
			}
			EdiElementCollection components = new EdiElementCollection();
			_values.Clear();
			_repetitions.Clear();
			_repetitions.Add(components);
			_values.Add(value);
		}

		public string GetName()
		{
			if (_placeholder && _description.Length > 0)
			{
				return _description;
			}
			return _name;
		}

		/// <summary>
		/// Falls back from the placeholder's schema name to _name, then to the description.
		/// </summary>
		public string GetValue()
		{
			if (_placeholder && GetElement() != null)
			{
				return GetElement().GetName();
			}
			if (!StringUtil.IsNullOrEmpty(_name))
			{
				return _name;
			}
			return _description;
		}

		public void SetName(string name)
		{
			_name = name;
		}

		public string GetDescription9()
		{
			return _description;
		}

		public void SetDescription(string description)
		{
			_description = description;
		}

		public EdiElementCollection GetCurrentRepetition()
		{
			return (EdiElementCollection) _repetitions.Get(GetRepeatIndex());
		}

		/// <summary>
		/// Applies to components that exist now in every repetition; components added later are not
		/// updated.
		/// </summary>
		public void SetPlaceholder(bool placeholder)
		{
			_placeholder = placeholder;
			for (int i = 0; i < _repetitions.Size(); i++)
			{
				EdiElementCollection components = (EdiElementCollection) _repetitions.Get(i);
				for (int j = 0; j < components.GetChildCount(); j++)
				{
					components.GetChildAt(j).SetSchemaBound(_placeholder);
				}
			}
		}

		public string GetCurrentValue() => _values[GetRepeatIndex()];

		public void SetCurrentValue(string value)
		{
			if (value == null)
			{
				value = "";
			}
			_values[GetRepeatIndex()] = value;
		}

		public char GetFirstChar()
		{
			string value = GetCurrentValue();
			if (value != null && value.Length > 0)
			{
				return value[0];
			}
			return '\0';
		}

		public int GetCurrentInt() => Hl7Utilities.ParseInt(GetCurrentValue());

		public string GetCurrentRaw() => GetCurrentValue();

		/// <summary>
		/// The index selects a component of the current repetition and is checked against the
		/// number of components that exist.
		/// </summary>
		public string GetValueAt(int index)
		{
			if (index < 0 || index >= GetRepetitionCount())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			return GetRepetitionAt(index).GetValue();
		}

		/// <summary>
		/// The limit is the schema's child count rather than the existing count, so missing
		/// components are created on demand.
		/// </summary>
		public void SetValueAt(int index, string value)
		{
			if (index < 0 || index >= GetComponentLimit())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			GetOrCreateComponent(index).SetValue(value);
		}

		/// <summary>
		/// The name is resolved to its position among the schema's children; an unknown name gives
		/// -1 and throws.
		/// </summary>
		public void SetValueByName(string name, string value)
		{
			int index = IndexOfComponent(name);
			if (index < 0 || index >= GetComponentLimit())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), _componentIndex);
			}
			GetOrCreateComponent(index).SetValue(value);
		}

		public string GetComponentAt(int index, int subIndex)
		{
			if (index < 0 || index >= GetRepetitionCount())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			return GetRepetitionAt(index).GetChildValue(subIndex);
		}

		public void SetComponentAt(int index, int subIndex, string value)
		{
			if (index < 0 || index >= GetComponentLimit())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			GetOrCreateComponent(index).SetChildValue(subIndex, value);
		}

		public void SetComponentByName(string name, string childName, string value)
		{
			int index = IndexOfComponent(name);
			if (index < 0 || index >= GetComponentLimit())
			{
				throw Hl7Utilities.MissingComponentError(GetName(), _componentIndex);
			}
			GetOrCreateComponent(index).SetChildValueByName(childName, value);
		}

		public SchemaNode3 GetElement() => _schemaNode;

		/// <summary>
		/// Unlike BindWithValue, keeps values and repetitions. For a composite, each existing
		/// component is rebound to the schema child at the same position.
		/// </summary>
		public void SetElement(SchemaNode3 node)
		{
			_schemaNode = node;
			if (_schemaNode != null)
			{
				_name = _schemaNode.GetName();
				_description = _schemaNode.GetDescription();
				if (_schemaNode.IsComposite())
				{
					CompositeNode composite = (CompositeNode) _schemaNode;
					int count = _values.Count;
					for (int i = 0; i < count; i++)
					{
						EdiElementCollection components = (EdiElementCollection) _repetitions.Get(i);
						for (int j = 0; j < components.GetChildCount(); j++)
						{
							components.GetChildAt(j).SetSchemaNode(composite.GetChild(j));
						}
					}
				}
			}
		}

		/// <summary>
		/// A single repetition reports 0; for example, 1 gives 0 and 3 gives 3.
		/// </summary>
		public int GetRepeatCount()
		{
			if (_repeatCount > 1)
			{
				return _repeatCount;
			}
			return 0;
		}

		/// <summary>
		/// Returns the count of repetitions up to and including the last non-empty one. For
		/// example, with 3 repetitions where only the first holds data, it returns 1; when all are
		/// empty, it returns 0.
		/// </summary>
		public int GetLastNonEmptyIndex()
		{
			int count = _repeatCount;
			int current = GetRepeatIndex();
			while (count > 0)
			{
				SetRepeatIndex(count - 1);
				if (HasComposite() && GetEffectiveCount() > 0 || !HasComposite() && !IsEmptyValue())
				{
					break;
				}
				count--;
			}
			SetRepeatIndex(current);
			return count;
		}

		public int GetRepeatIndex() => _repeatIndex;

		public void SetRepeatIndex(int index)
		{
			// The index must lie within the repetitions that exist; otherwise EngineException 1022
			// is thrown.
			if (index < 0 || index >= _repeatCount)
			{
				throw new EngineException(1022, "Invalid repeat index value.");
			}
			_repeatIndex = index;
			_componentIndex = 0;
		}

		public bool HasComposite()
		{
			if (_schemaNode != null)
			{
				return _schemaNode.IsComposite();
			}
			return GetRepetitionCount() > 0;
		}

		public EdiElement GetRepetitionAt(int index)
		{
			EdiElementCollection components = GetCurrentRepetition();
			if (components.GetChildCount() <= index)
			{
				return null;
			}
			return components.GetChildAt(index);
		}

		public int GetRepetitionCount() => GetCurrentRepetition().GetChildCount();

		/// <summary>
		/// Drops trailing empty components. Trimming stops at a non-empty component or, when the
		/// element itself is required, at a required empty one. For example, an optional element
		/// with [A, "", ""] gives 1.
		/// </summary>
		public int GetEffectiveCount()
		{
			int count = GetRepetitionCount();
			while (count > 0)
			{
				EdiElement element = GetRepetitionAt(count - 1);
				if (!element.IsValueEmpty() || !IsSatisfied() && !element.IsOptional())
				{
					break;
				}
				count--;
			}
			return count;
		}

		public bool IsSatisfied() => _schemaNode == null || _schemaNode.IsOptional();

		public bool IsEmptyValue()
		{
			return Hl7Utilities.IsNullOrEmpty(GetCurrentValue());
		}

		public string GetTypeCodeText() => Hl7Utilities.DataTypeCodeToString(GetDataType());

		/// <summary>
		/// Returns 0 when unbound and 9 for a composite; otherwise it returns the element
		/// definition's own type.
		/// </summary>
		public int GetDataType()
		{
			if (_schemaNode == null)
			{
				return 0;
			}
			if (HasComposite())
			{
				return 9;
			}
			return ((ElementDefinition) _schemaNode).GetDataType();
		}

		public int GetCurrentIndex() => _componentIndex;

		public void SetCurrentIndex(int index)
		{
			if (index < 0 || index >= GetRepetitionCount())
			{
				throw Hl7Utilities.MissingComponentError(_name, _componentIndex);
			}
			_componentIndex = index;
		}

		public string GetCurrentComponentValue()
		{
			if (HasComposite())
			{
				return GetRepetitionAt(_componentIndex).GetName();
			}
			return "";
		}

		public string GetCurrentTypeText() => Hl7Utilities.DataTypeCodeToString(HasComposite() ? GetRepetitionAt(_componentIndex).GetKind() : 0);

		public string GetCurrentText()
		{
			if (HasComposite() && GetRepetitionAt(_componentIndex) != null)
			{
				return GetRepetitionAt(_componentIndex).GetValue();
			}
			return GetCurrentValue();
		}

		public string GetCurrentElementName()
		{
			SchemaNode3 node = GetCurrentComponentSchema();
			if (node != null)
			{
				return node.GetName();
			}
			return "";
		}

		public string GetCurrentElementTag()
		{
			SchemaNode3 node = GetCurrentComponentSchema();
			if (node != null)
			{
				return node.GetId();
			}
			return "";
		}

		public string GetElementTag()
		{
			if (_schemaNode != null)
			{
				return _schemaNode.GetId();
			}
			return "";
		}

		public string GetSchemaName()
		{
			if (_schemaNode != null)
			{
				return _schemaNode.GetName();
			}
			return "";
		}

		/// <summary>
		/// Checks only the first component whose display name matches case-insensitively.
		/// </summary>
		public override bool IsNonEmptyNamed(string name)
		{
			for (int i = 0; i < GetRepetitionCount(); i++)
			{
				EdiElement element = GetRepetitionAt(i);
				if (Hl7Utilities.EqualsIgnoreCaseInvariant(name, element.GetDisplayName()))
				{
					return !element.IsValueEmpty();
				}
			}
			return false;
		}

		public int GetMinOccurs()
		{
			return _minOccurs;
		}

		public int GetMaxOccurs() => _maxOccurs;

		/// <summary>
		/// Appends an empty repetition and makes it current; _componentIndex is not reset.
		/// </summary>
		public void AddRepetition()
		{
			EdiElementCollection components = new EdiElementCollection();
			_repetitions.Add(components);
			_values.Add("");
			_repeatCount++;
			_repeatIndex = _repeatCount - 1;
		}

		/// <summary>
		/// A component without a schema node gets the composite child at its position; for example,
		/// the third component added gets child 2. If the schema is simple, EngineException 1099 is
		/// thrown.
		/// </summary>
		public void AddComponent(EdiElement element)
		{
			EdiElementCollection components = GetCurrentRepetition();
			int count = components.GetChildCount();
			if (element.GetSchemaNode() == null && _schemaNode != null)
			{
				if (_schemaNode.IsComposite())
				{
					element.SetSchemaNode(((CompositeNode) _schemaNode).GetChild(count));
				}
				else
				{
					string message = "Schema says element " + GetName() + " is simple, but document contains composites.";
					throw new EngineException(1099, message);
				}
			}
			components.AddChild(element);
		}

		/// <summary>
		/// Serializes only the current repetition. A simple element is written when it is required
		/// or has a value. A composite writes its components separated by the sub-element
		/// separator; without writeAll, trailing empty components are dropped through
		/// GetEffectiveCount, so [A, "", ""] writes only A.
		/// </summary>
		public void AppendTo(Delimiters delimiters, bool writeAll, System.Text.StringBuilder builder)
		{
			if (!HasComposite())
			{
				if (!IsSatisfied() || !IsEmptyValue())
				{
					RecordCodecBase.AppendAligned((ElementDefinition) _schemaNode, GetCurrentValue(), delimiters, builder);
					return;
				}
			}
			else
			{
				int count = writeAll ? GetRepetitionCount() : GetEffectiveCount();
				for (int i = 0; i < count; i++)
				{
					GetRepetitionAt(i).WriteTo(delimiters, writeAll, builder);
					if (i < count - 1)
					{
						builder.Append(delimiters.SubElementSeparator());
					}
				}
			}
		}

		/// <summary>
		/// First reports error 32 when the repetitions exceed the schema's maximum, then validates
		/// each repetition in turn.
		/// </summary>
		public void Validate(SegmentGroup group, int position, IRecordSink sink)
		{
			if (_schemaNode == null || sink == null)
			{
				return;
			}
			if (_repeatCount > _schemaNode.GetMaxOccurs())
			{
				string text = string.Concat(new object[]
				{
					"Field ",
					GetName(),
					" has ",
					_repeatCount,
					" repetitions, but schema only allows ",
					_schemaNode.GetMaxOccurs(),
					"."
				});
				sink.ReportError(32, text, group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", "12", position, group.GetLineNumber(position), group.GetOffset(position));
			}
			for (int i = 0; i < _repeatCount; i++)
			{
				SetRepeatIndex(i);
				if (HasComposite())
				{
					ValidateCompositeValue(group, position, sink);
				}
				else
				{
					SegmentGroup.ValidateSimpleElement(group, sink, (ElementDefinition) _schemaNode, GetCurrentValue(), position, 0);
				}
			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Validates against the given node instead of the bound one. On the composite path, a lone
		/// plain value is first turned into a single component.
		/// </summary>
		public void ValidateWithSchema(SchemaNode3 node, int position, SegmentGroup group, IRecordSink sink)
		{
			if (node == null || sink == null)
			{
				return;
			}
			if (_repeatCount > node.GetMaxOccurs())
			{
				string message = string.Concat(new object[]
				{
					"Field ",
					GetName(),
					" has ",
					_repeatCount,
					" repetitions, but schema only allows ",
					node.GetMaxOccurs(),
					"."
				});
				sink.ReportError(32, message, group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", "12", position, group.GetLineNumber(position), group.GetOffset(position));
			}
			for (int i = 0; i < _repeatCount; i++)
			{
				SetRepeatIndex(i);
				if (node.IsComposite())
				{
					SegmentGroup.ValidateComposite(group, sink, (CompositeNode) node, position, GetComponentsForValidation());
				}
				else
				{
					SegmentGroup.ValidateSimpleElement(group, sink, (ElementDefinition) node, GetCurrentValue(), position, 0);
				}
			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Calls the composite's handlers once per repetition with this element's own min/max.
		/// </summary>
		public void ValidateComponents(int segmentIndex, string segmentName, int position, IRecordSink sink)
		{
			if (_schemaNode == null || sink == null || !HasComposite())
			{
				return;
			}
			CompositeNode composite = (CompositeNode) _schemaNode;
			for (int i = 0; i < _repeatCount; i++)
			{
				SetRepeatIndex(i);
				composite.NotifyHandlers(this, segmentIndex, segmentName, position, _minOccurs, _maxOccurs, sink);
			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Returns the component at index, creating it when it is absent. Gaps before index are
		/// filled with schema-bound fillers so that positions match the schema; for example, with 1
		/// component and index 3, fillers are added at 1 and 2 before the new component at 3.
		/// </summary>
		private EdiElement GetOrCreateComponent(int index)
		{
			EdiElementCollection components = GetCurrentRepetition();
			CompositeNode composite = (CompositeNode) _schemaNode;
			int count = components.GetChildCount();
			EdiElement element = null;
			if (index < count)
			{
				element = components.GetChildAt(index);
			}
			if (element == null)
			{
				element = new EdiElement();
				BindComponent(element, composite, index);
				// The slot exists but holds null, so it is replaced in place.
				if (index < count)
				{
					components.SetChildAt(element, index);
				}
				else if (index >= count)
				{
					for (int i = count; i < index; i++)
					{
						EdiElement filler = new EdiElement();
						BindComponent(filler, composite, i);
						components.AddChild(filler);
					}
					components.AddChild(element);
				}
				element = components.GetChildAt(index);
			}
			return element;
		}

		private SchemaNode3 GetCurrentComponentSchema()
		{
			if (HasComposite())
			{
				return GetRepetitionAt(_componentIndex).GetSchemaNode();
			}
			return null;
		}

		private int IndexOfComponent(string name)
		{
			if (_schemaNode != null)
			{
				CompositeNode composite = (CompositeNode) _schemaNode;
				for (int i = 0; i < composite.GetChildCount(); i++)
				{
					if (Hl7Utilities.EqualsNullSafe(name, composite.GetChild(i).GetName()))
					{
						return i;
					}
				}
			}
			return -1;
		}

		private int GetComponentLimit()
		{
			if (_schemaNode == null)
			{
				return 999999999;
			}
			return ((CompositeNode) _schemaNode).GetChildCount();
		}

		private void BindComponent(EdiElement element, CompositeNode composite, int index)
		{
			if (composite != null)
			{
				element.InitializeFromSchema(composite.GetChild(index));
			}
		}

		/// <summary>
		/// Plain values are first promoted into a first component so that text set as a simple
		/// value is validated as the composite's first component. An optional element with no
		/// components, or with an empty first component, is skipped. After each component is
		/// checked, only the first missing schema child is reported (error 13) if it is required.
		/// </summary>
		private void ValidateCompositeValue(SegmentGroup group, int position, IRecordSink sink)
		{
			PromoteSimpleValues();
			if (sink == null)
			{
				return;
			}
			if (IsSatisfied())
			{
				if (GetRepetitionCount() <= 0)
				{
					return;
				}
				if (GetRepetitionAt(0).IsValueEmpty())
				{
					return;
				}
			}
			for (int i = 0; i < GetRepetitionCount(); i++)
			{
				GetRepetitionAt(i).CheckElement(group, position, sink);
			}
			if (_schemaNode != null)
			{
				CompositeNode composite = (CompositeNode) _schemaNode;
				if (composite.GetChildCount() > GetRepetitionCount())
				{
					SchemaNode3 missing = composite.GetChild(GetRepetitionCount());
					if (!missing.IsOptional())
					{
						string message = "Component " + missing.GetName() + " is required, but it's missing.";
						// The field's line number and offset fill the location arguments
						// here.
						ReportComponentError(sink, 13, message, group, "1", position, group.GetLineNumber(position), group.GetOffset(position));
					}
				}
			}
		}

		private void ReportComponentError(IRecordSink sink, int code, string message, SegmentGroup group, string errorCode, int position, int lineNumber, int offset)
		{
			sink.ReportError(code, message, group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", errorCode, position, lineNumber, offset);
		}

		private void ValidateSimple(SegmentGroup group, IRecordSink sink, ElementDefinition definition, string value, int position, int componentPosition)
		{
			SegmentGroup.ValidateSimpleElement(group, sink, definition, value, position, componentPosition);
		}

		/// <summary>
		/// Exceptions from GetCurrentRepetition yield null. The promoted component is added
		/// permanently to the repetition.
		/// </summary>
		private EdiElementCollection GetComponentsForValidation()
		{
			EdiElementCollection components = null;
			try
			{
				components = GetCurrentRepetition();
			}
			catch (Exception)
			{
			}
			if (components != null && components.GetChildCount() <= 0 && !Hl7Utilities.IsNullOrEmpty(GetCurrentValue()))
			{
				EdiElement element = new EdiElement();
				element.SetValue(GetCurrentValue());
				components.AddChild(element);
			}
			return components;
		}

		/// <summary>
		/// Pads _repetitions to the length of _values. For each repetition with no components but a
		/// non-empty value, it adds one component bound to the first schema child.
		/// </summary>
		private void PromoteSimpleValues()
		{
			if (!HasComposite())
			{
				return;
			}
			SchemaNode3 firstChild = ((CompositeNode) GetElement()).GetChild(0);
			int count = _values.Count;
			for (int i = 0; i < count; i++)
			{
				while (_repetitions.Size() <= i)
				{
					_repetitions.Add(new EdiElementCollection());
				}
				EdiElementCollection components = (EdiElementCollection) _repetitions.Get(i);
				if (components.GetChildCount() <= 0 && !Hl7Utilities.IsNullOrEmpty(_values[i]))
				{
					EdiElement element = new EdiElement();
					element.SetValue(_values[i]);
					element.SetSchemaNode(firstChild);
					components.AddChild(element);
				}
			}
		}

		/// <summary>
		/// Copies only the current repetition, so the copy has a single repetition. For a
		/// composite, the component objects are passed to copy.AddComponent; for a simple element,
		/// only the current value is copied.
		/// </summary>
		public override object Clone()
		{
			RepeatingElement copy = new RepeatingElement();
			copy._schemaNode = _schemaNode;
			copy._name = _name;
			copy._description = _description;
			copy._minOccurs = _minOccurs;
			copy._maxOccurs = _maxOccurs;
			copy.SetPlaceholder(_placeholder);
			if (HasComposite())
			{
				for (int i = 0; i < GetRepetitionCount(); i++)
				{
					copy.AddComponent(GetRepetitionAt(i));
				}
			}
			else
			{
				copy.SetCurrentValue(GetCurrentValue());
			}
			return copy;
		}
	}

	/// <summary>
	/// Default for IsNonEmptyNamed is false; RepeatingElement overrides it with a lookup by
	/// component name.
	/// </summary>
	class RepeatingElementBase : CloneableBase
	{
		public virtual bool IsNonEmptyNamed(string name)
		{
			return false;
		}
	}
}

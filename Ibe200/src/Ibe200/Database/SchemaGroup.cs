/*
 * Describes one schema element: its name, type name, default value, description, a boolean flag,
 * occurrence limits, and ordered lists of child elements, fields and attributes. Index getters
 * return null out of range instead of throwing. Reset brings back the constructor defaults and
 * empties children and fields, but keeps the attribute list.
 */
using System;
using Core;

namespace Ibe200.Database {
/*
 * SpecElemIndex Class
 *
 * Purpose: Holds a schema element together with its child elements,
 * fields and attributes.
 */
internal class SchemaGroup : CloneableBase
{
  /// <summary>
  /// The defaults are minimum 1, maximum 1, no occurrences and position -1.
  /// </summary>
  public SchemaGroup() : base() {
    occurrences = 0;
    position = -1;
    flag = false;
    minimum = 1;
    maximum = 1;
  }

  /// <summary>
  /// The attribute list is not cleared, so attributes survive a Reset.
  /// </summary>
  public void Reset() {
    occurrences = 0;
    position = -1;
    flag = false;
    minimum = 1;
    maximum = 1;
    name = "";
    typeName = "";
    defaultValue = "";
    description = "";

    children.Clear();
    fields.Clear();
  }

  //! Returns the description.
  public string GetDescription6() {
    return description;
  }

  //! Sets the description.
  public void SetDescription(string value) {
    description = value;
  }

  public string GetName()
  {
    return name;
  }

  public void SetName(string value)
  {
    name = value;
  }

  public string GetTypeName()
  {
    return typeName;
  }

  public void SetTypeName(string value)
  {
    typeName = value;
  }

  public string GetDefaultValue()
  {
    return defaultValue;
  }

  public void SetDefaultValue(string value)
  {
    defaultValue = value;
  }

  public bool IsFlag()
  {
    return flag;
  }

  public void SetFlag(bool value)
  {
    flag = value;
  }

  /// <summary>
  /// Trims and lowercases the text, then accepts "1", "yes" or "true" as true and "0", "no" or
  /// "false" as false. For example, " YES " sets the flag to true. Any other text throws
  /// EngineException 202 and leaves the flag unchanged. Null text fails at Trim.
  /// </summary>
  public void ParseBoolean(string text)
  {
    string value = Hl7Utilities.ToLowerInvariant(text.Trim());
    if (value.Equals("1") || value.Equals("yes") || value.Equals("true"))
    {
      flag = true;
    }
    else if (value.Equals("0") || value.Equals("no") || value.Equals("false"))
    {
      flag = false;
    }
    else
    {
      throw new EngineException(202, "Error parsing boolean value.");
    }
  }

  public int GetMinimum()
  {
    return minimum;
  }

  public void SetMinimum(int value)
  {
    minimum = value;
  }

  public int GetOccurrences()
  {
    return occurrences;
  }

  public void SetOccurrences(int value)
  {
    occurrences = value;
  }

  public int GetPosition()
  {
    return position;
  }

  public void SetPosition(int value)
  {
    position = value;
  }

  public int GetMaximum()
  {
    return maximum;
  }

  public void SetMaximum(int value)
  {
    maximum = value;
  }

  public bool HasChildren()
  {
    return children.Size() > 0;
  }

  public int GetChildCount()
  {
    return children.Size();
  }

  public SchemaGroup GetChild(int index)
  {
    if (index < 0 || index >= children.Size())
    {
      return null;
    }
    else
    {
      return (SchemaGroup)children.Get(index);
    }
  }

  /// <summary>
  /// Adding a child also clears the description.
  /// </summary>
  public void AddChild(SchemaGroup child)
  {
    children.Add(child);
    description = "";
  }

  /// <summary>
  /// There is no range check here, unlike GetChild, so a bad index goes straight to
  /// ObjectList.RemoveAt.
  /// </summary>
  public void RemoveChildAt(int index)
  {
    children.RemoveAt(index);
  }

  public void AddField(FieldDefinition field)
  {
    fields.Add(field);
  }

  public int GetFieldCount()
  {
    return fields.Size();
  }

  public FieldDefinition GetField(int index)
  {
    if (index < 0 || index >= fields.Size())
    {
      return null;
    }
    else
    {
      return (FieldDefinition)fields.Get(index);
    }
  }

  public void SetAttributes(ObjectList value)
  {
    attributes = value;
  }

  public ObjectList GetAttributes()
  {
    return attributes;
  }

  private string name = "";	//tag name
  private string typeName = "";	//type name
  private string defaultValue = "";	//default value
  private string description = "";
  private ObjectList fields = new ObjectList();
  private ObjectList children = new ObjectList();
  private ObjectList attributes = new ObjectList();

  private bool flag = false;
  private int minimum;
  private int occurrences;
  private int position;
  private int maximum;
}
}

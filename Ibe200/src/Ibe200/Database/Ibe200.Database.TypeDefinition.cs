/*
 * Holds a named type with three lists: element usages, rule attributes and string notes. The
 * getters return the stored lists.
 */
using Core;
namespace Ibe200.Database
{
	internal class TypeDefinition : CloneableBase
	{
		private string name = "";
		private ObjectList elements = new ObjectList();
		private ObjectList attributes = new ObjectList();
		private ObjectList notes = new ObjectList();
		public TypeDefinition()
		{
		}
		public TypeDefinition(string typeName)
		{
			name = typeName;
		}
		public string GetName()
		{
			return name;
		}
		public void SetName(string value)
		{
			name = value;
		}
		public ObjectList GetElements()
		{
			return elements;
		}
		public ObjectList GetAttributes()
		{
			return attributes;
		}
		public ObjectList GetNotes()
		{
			return notes;
		}
		public void AddElement(ElementUsage element)
		{
			elements.Add(element);
		}
		public void AddAttribute(RuleDefinition attribute)
		{
			attributes.Add(attribute);
		}
		public void AddNote(string note)
		{
			notes.Add(note);
		}
	}
}

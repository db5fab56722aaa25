using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// One element of the selected segment (see the readers' XElements): its name and value.
	/// </summary>
	public class EDIElement : ICloneable
	{
		private readonly RepeatingElement element;

		public EDIElement()
		{
			element = new RepeatingElement();
		}

		internal EDIElement(RepeatingElement element)
		{
			this.element = element;
		}

		/// <summary>Name of the element, from the schema when one is loaded.</summary>
		public string Name
		{
			get { return element.GetName(); }
		}

		/// <summary>Value of the element.</summary>
		public string Value
		{
			get { return element.GetCurrentValue(); }
		}

		internal RepeatingElement Unwrap()
		{
			return element;
		}

		public object Clone()
		{
			return new EDIElement((RepeatingElement)element.Clone());
		}
	}
}

using System;

namespace Ibe200.Database
{
	/// <summary>
	/// A name/value pair that can be enabled or disabled.
	/// </summary>
    
	internal class NameValueEntry :  CloneableBase
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public NameValueEntry() : this("", "", true) {}
		/// <summary>
		/// Constructs a new instance using the specified Name and Value.
		/// </summary>
		public NameValueEntry(string name, string value) : this(name, value, true) {}
		/// <summary>
		/// Constructs a new instance using the specified Name, Value and enabled state.
		/// </summary>
		public NameValueEntry(string name, string value, bool enabled)
		{
			_name = name;
			_value = value;
			_isEnabled = enabled;
		}

		/// <summary>
		/// The name of the entry.
		/// </summary>
		
		public string GetName()
		{
			return _name;
		}

		/// <summary>
		/// The value of the entry.
		/// </summary>
		
		public string GetValue()
		{
			return _value;
		}

		/// <summary>
		/// Whether the entry is enabled.
		/// </summary>
		
		public bool GetIsEnabled()
		{
			return _isEnabled;
		}

		/// <summary>
		/// The name of the entry.
		/// </summary>
		
		public void SetName(string name)
		{
			this._name = name;
		}

		/// <summary>
		/// The value of the entry.
		/// </summary>
		
		public void SetValue(string value)
		{
			this._value = value;
		}

		/// <summary>
		/// Whether the entry is enabled.
		/// </summary>
		
		public void SetIsEnabled(bool enabled)
		{
			this._isEnabled = enabled;
		}

		/// <summary>
		/// Creates a shallow copy of this object.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		public override Object Clone() 
		{
			// The two strings are shared with the copy. This is fine because strings are
			// immutable, and the flag is copied by value.
			return this.MemberwiseClone();
		}

		// Fields

		private string _name;
		private string _value;
		private bool _isEnabled;
	}
}

/*
 * Describes a length restriction on xs:string and writes it as an XML Schema simpleType whose name
 * encodes both limits, so equal restrictions map to one type name.
 */
using System;
using System.Text;

namespace Ibe200.Database
{
	internal class StringRestriction : CloneableBase
	{
		/// <summary>
		/// A minimum of 0 or less becomes 0; the maximum is kept only when positive and not below
		/// the minimum, otherwise -1 means unbounded, e.g. (5, 3) gives String_5_-1_Type.
		/// </summary>
		public StringRestriction(int minl, int maxl)
			: base()
		{
			_minLength = 0;
			_maxLength = -1;

			if (minl > 0)
			{
				_minLength = minl;
			}

			if (maxl >= minl && maxl > 0)
			{
				_maxLength = maxl;
			}
		}

		public bool IsDefault()
		{
			return _baseType.Equals("xs:string") && _minLength == 0 && _maxLength == -1;
		}

		public string GetTypeName()
		{
			return "String_" + _minLength + "_" + _maxLength + "_Type";
		}

		public void WriteSchema(StringBuilder _sb, string _ind)
		{
			_sb.Append(_ind + "<xs:simpleType name=\"" + GetTypeName() + "\">\r\n");
			_sb.Append(_ind + "  <xs:restriction base=\"" + _baseType + "\">\r\n");
			// Length facets are written only when the maximum is bounded.
			if (_maxLength >= _minLength && _maxLength > 0)
			{
				_sb.Append(_ind + "    <xs:minLength value=\"" + _minLength + "\"/>\r\n");
				_sb.Append(_ind + "    <xs:maxLength value=\"" + _maxLength + "\"/>\r\n");
			}
			_sb.Append(_ind + "  </xs:restriction>\r\n");
			_sb.Append(_ind + "</xs:simpleType>\r\n");
		}

		public bool IsSameAs(StringRestriction _type)
		{
			return _minLength == _type._minLength
				&& _maxLength == _type._maxLength
				&& _baseType.Equals(_type._baseType);
		}

		private int _minLength;
		private int _maxLength;
		private string _baseType = "xs:string";
	}
}

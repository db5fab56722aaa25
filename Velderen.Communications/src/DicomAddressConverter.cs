using System;
using System.ComponentModel;
using System.Globalization;

namespace Velderen.Communications
{
    /// <summary>
    /// Shows a DicomAddress as an expandable object in property grids, and converts it to and from
    /// the string "node, endpoint, protocol".
    /// </summary>
    public class DicomAddressConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string))
                return base.ConvertFrom(context, culture, value);
            string[] parts = ((string)value).Split(',');
            return new DicomAddress(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : null, parts.Length > 2 ? parts[2].Trim() : null);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            DicomAddress address = value as DicomAddress;
            if (destinationType == typeof(string) && address != null)
                return address.NodeName + ", " + address.EndPoint + ", " + address.Protocol;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

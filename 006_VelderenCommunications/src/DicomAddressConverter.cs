using System.ComponentModel;

namespace Velderen.Communications
{
    /// <summary>
    /// Shows a DicomAddress as an expandable object in property grids.
    /// </summary>
    public class DicomAddressConverter : ExpandableObjectConverter
    {
    }
}

using System.IO;
using System.Text;

namespace Velderen.MultipleNotificationMaker.Utility
{
    /// <summary>
    /// A StringWriter that reports UTF-8, so an XmlWriter over it takes UTF-8 as its output
    /// encoding.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}

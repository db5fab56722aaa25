/*
 * StringWriter reporting UTF-8, so XML declarations say utf-8.
 */
using System.IO;
using System.Text;

namespace InvoiceVelderen.Utility
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}

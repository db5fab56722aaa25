/*
 * Wraps a single ListaErrori object, serialized as the ListaErrori child element.
 */
using System.Xml.Serialization;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public class Scarto
    {
        [XmlElement("ListaErrori")]
        public ListaErrori ListaErrori { get; set; }
    }
}

/*
 * Maps the DataMessaADisposizione and Descrizione XML child elements onto string properties for
 * XmlSerializer.
 */
using System.Xml.Serialization;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public class MancatoRecapito
    {
        [XmlElement("DataMessaADisposizione")]
        public string DataMessaADisposizione { get; set; }

        [XmlElement("Descrizione")]
        public string Descrizione { get; set; }
    }
}

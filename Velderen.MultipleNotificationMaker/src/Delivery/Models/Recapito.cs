/*
 * Maps a DataOraConsegna string and a nested Destinatario element onto properties for
 * XmlSerializer.
 */
using System.Xml.Serialization;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    public class Recapito
    {

        [XmlElement("DataOraConsegna")]
        public string DataOraConsegna { get; set; }

        [XmlElement("Destinatario")]
        public Destinatario Destinatario { get; set; }

    }
}

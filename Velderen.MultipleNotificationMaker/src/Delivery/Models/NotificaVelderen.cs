/*
 * Defines plain data classes for notification records and error lists, holding only public get/set
 * properties with no logic. NotificaVelderen keeps every identifier, date and file name as a
 * string, so no format is checked or parsed here, and it links three nested objects by reference.
 * Destinatario and Errore share the same two string fields, and ListaErrori gathers Errore items
 * into one list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    /// <summary>
    /// SerializableAttribute affects only runtime serialization; XmlSerializer ignores it and,
    /// lacking element attributes here, names each element after its property.
    /// </summary>
    [System.SerializableAttribute()]
    public class NotificaVelderen
    {
        public string IdPaese { get; set; }
        public string IdCodice { get; set; }
        public string CodiceFiscale { get; set; }
        public string IdPaeseCessionario { get; set; }
        public string IdCodiceCessionario { get; set; }
        public string CodiceFiscaleCessionario { get; set; }
        public string TipoDocumento { get; set; }
        public string Data { get; set; }
        public string Numero { get; set; }
        public string IdPaeseTrasmittenteOrig { get; set; }
        public string IdCodiceTrasmittenteOrig { get; set; }
        public string ProgressivoInvioOrig { get; set; }
        public string NomeFileFatturaOrig { get; set; }
        public string ProgressivoInvioSDI { get; set; }
        public string TipoNotifica { get; set; }
        public string IdentificativoSDI { get; set; }
        public string NomeFile { get; set; }
        public string NomeFileNotifica { get; set; }
        public string DataOraRicezione { get; set; }
        public string MessageId { get; set; }
        public string DataOraRicezioneNotifica { get; set; }
        public Recapito Recapito { get; set; }
        public Scarto Scarto { get; set; }
        public MancatoRecapito MancatoRecapito { get; set; }
        public string NotificaSDI { get; set; }
    }

    public class Destinatario
    {
        /// <summary>
        /// The given element name matches the property name, so XmlSerializer output is the same as
        /// without the attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Codice")]
        public string Codice { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Descrizione")]
        public string Descrizione { get; set; }
    }

    public class Errore
    {
        [System.Xml.Serialization.XmlElementAttribute("Codice")]
        public string Codice { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Descrizione")]
        public string Descrizione { get; set; }
    }

    public class ListaErrori
    {

        /// <summary>
        /// With XmlElement on a list, XmlSerializer writes each item as a sibling Errore element
        /// directly inside the parent, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Errore")]
        public List<Errore> ErrorList { get; set; }
    }
}

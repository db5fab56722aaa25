/*
 * Extends DatiAnagrafici with the Albo fields and RegimeFiscale: the base constructor copies the
 * identity data first, then this constructor copies the five extra values from the library type.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore;
using InvoiceVelderen.Common;
using System;
using System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    [Serializable()]
    public class DatiAnagraficiCedentePrestatore : DatiAnagrafici
    {
        public DatiAnagraficiCedentePrestatore() { }

        public DatiAnagraficiCedentePrestatore(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore.DatiAnagraficiCedentePrestatore datiAnagraficiCedentePrestatore) : base(datiAnagraficiCedentePrestatore)
        {
            this.AlboProfessionale = datiAnagraficiCedentePrestatore.AlboProfessionale;
            this.ProvinciaAlbo = datiAnagraficiCedentePrestatore.ProvinciaAlbo;
            this.NumeroIscrizioneAlbo = datiAnagraficiCedentePrestatore.NumeroIscrizioneAlbo;
            this.DataIscrizioneAlbo = datiAnagraficiCedentePrestatore.DataIscrizioneAlbo;
            this.RegimeFiscale = datiAnagraficiCedentePrestatore.RegimeFiscale;
        }

        #region data structure

        public string AlboProfessionale { get; set; }

        public string ProvinciaAlbo { get; set; }

        public string NumeroIscrizioneAlbo { get; set; }

        public DateTime? DataIscrizioneAlbo { get; set; }

        /// <summary>
        /// Read-only flag that is true only when DataIscrizioneAlbo has a value; it follows
        /// XmlSerializer's NameSpecified pattern, which decides whether the date element is
        /// written.
        /// </summary>
        public bool DataIscrizioneAlboSpecified { get { return this.DataIscrizioneAlbo.HasValue; } }


        public string RegimeFiscale { get; set; }

        /// <summary>
        /// Trimmed view of RegimeFiscale, null when it is null; XmlSerializer skips it.
        /// </summary>
        [XmlIgnore]
        public string RegimeFiscaleTrim { get { return this.RegimeFiscale?.Trim(); } }

        #endregion

    }
}

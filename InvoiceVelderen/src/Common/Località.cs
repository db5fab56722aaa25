/*
 * Abstract base for a location record of six strings that subclasses fill by passing a library
 * Località to the copying constructor; each string has a trimmed read-only view that yields null
 * for a null value.
 */
using FatturaElettronica.Core;
using System;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Common
{
    /// <summary>
    /// Abstract, so instances come from subclasses, here SedeCedentePrestatore,
    /// SedeCessionarioCommittente and StabileOrganizzazione.
    /// </summary>
    public abstract class Località
    {
        public Località() { }

        /// <summary>
        /// Copies every field straight from the source, so a null source throws
        /// NullReferenceException, also when a subclass constructor forwards a missing library
        /// object.
        /// </summary>
        public Località(FatturaElettronica.Common.Località località)
        {
            this.Indirizzo = località.Indirizzo;
            this.NumeroCivico = località.NumeroCivico;
            this.CAP = località.CAP;
            this.Comune = località.Comune;
            this.Provincia = località.Provincia;
            this.Nazione = località.Nazione;
        }
        #region data structure

        [DataProperty(32)]
        public string Indirizzo { get; set; }

        [Serialization.XmlIgnore]
        public string IndirizzoTrim { get { return this.Indirizzo?.Trim(); } }


        [DataProperty(41)]
        public string NumeroCivico { get; set; }

        public string NumeroCivicoTrim { get { return this.NumeroCivico?.Trim(); } }


        [DataProperty(49)]
        public string CAP { get; set; }

        /// <summary>
        /// Trim strips leading and trailing whitespace only, e.g. " 12 3 " becomes "12 3".
        /// </summary>
        [Serialization.XmlIgnore]
        public string CAPTrim { get { return this.CAP?.Trim(); } }


        [DataProperty(58)]
        public string Comune { get; set; }

        [Serialization.XmlIgnore]
        public string ComuneTrim { get { return this.Comune?.Trim(); } }


        [DataProperty(67)]
        public string Provincia { get; set; }

        [Serialization.XmlIgnore]
        public string ProvinciaTrim { get { return this.Provincia?.Trim(); } }


        [DataProperty(76)]
        public string Nazione { get; set; }

        [Serialization.XmlIgnore]
        public string NazioneTrim { get { return this.Nazione?.Trim(); } }

        #endregion
    }
}

/*
 * Holds Telefono, Fax and Email copied from the library's Contatti; only Telefono has a trimmed
 * view, which XmlSerializer skips.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    public class Contatti
    {
        public Contatti() { }

        /// <summary>
        /// A null argument throws NullReferenceException, so callers must pass an existing
        /// Contatti, as CedentePrestatore does unconditionally.
        /// </summary>
        public Contatti(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore.Contatti contatti)
        {
            this.Telefono = contatti.Telefono;
            this.Fax = contatti.Fax;
            this.Email = contatti.Email;
        }

        #region data structure

        [DataProperty(26)]
        public string Telefono { get; set; }

        [Serialization.XmlIgnore]
        public string TelefonoTrim { get { return this.Telefono?.Trim(); } }


        [DataProperty(35)]
        public string Fax { get; set; }

        [DataProperty(41)]
        public string Email { get; set; }

        #endregion

    }
}

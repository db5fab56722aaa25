/*
 * Holds Telefono and Email copied from the library's ContattiTrasmittente; only Email has a
 * trimmed view, returning null for a null Email.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione;
using Serialization = System.Xml.Serialization;
namespace InvoiceVelderen.Header
{
    public class ContattiTrasmittente
    {
        public ContattiTrasmittente() { }

        /// <summary>
        /// Reads both values directly, so DatiTrasmissione's constructor needs the source
        /// ContattiTrasmittente to be non-null.
        /// </summary>
        public ContattiTrasmittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione.ContattiTrasmittente contattiTrasmittente)
        {
            this.Telefono = contattiTrasmittente.Telefono;
            this.Email = contattiTrasmittente.Email;
        }

        #region data structure

        [DataProperty(25)]
        public string Telefono { get; set; }


        [DataProperty(31)]
        public string Email { get; set; }

        [Serialization.XmlIgnore]
        public string EmailTrim { get { return this.Email?.Trim(); } }

        #endregion

    }
}

/*
 * Holds the transmission block: two nested objects built by their converting constructors and four
 * strings copied as is, each string paired with a trimmed view that yields null for a null value.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    public class DatiTrasmissione
    {
        public DatiTrasmissione() { }

        public DatiTrasmissione(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione.DatiTrasmissione datiTrasmissione)
        {
            // Both nested objects are built unconditionally, so the source must supply non-null
            // ContattiTrasmittente and IdTrasmittente; the IdTrasmittente constructor reuses
            // IdFiscaleIVA's copying.
            this.ContattiTrasmittente = new ContattiTrasmittente(datiTrasmissione.ContattiTrasmittente);
            this.IdTrasmittente = new IdTrasmittente(datiTrasmissione.IdTrasmittente);
            this.ProgressivoInvio = datiTrasmissione.ProgressivoInvio;
            this.FormatoTrasmissione = datiTrasmissione.FormatoTrasmissione;
            this.CodiceDestinatario = datiTrasmissione.CodiceDestinatario;
            this.PECDestinatario = datiTrasmissione.PECDestinatario;
        }

        #region data structure

        public IdTrasmittente IdTrasmittente { get; set; }


        public string ProgressivoInvio { get; set; }

        /// <summary>
        /// Trim removes leading and trailing whitespace only, so " a b " gives "a b" with the inner
        /// space kept.
        /// </summary>
        public string ProgressivoInvioTrim { get { return this.ProgressivoInvio?.Trim(); } }


        public string FormatoTrasmissione { get; set; }

        public string FormatoTrasmissioneTrim { get { return this.FormatoTrasmissione?.Trim(); } }


        public string CodiceDestinatario { get; set; }

        [Serialization.XmlIgnore]
        public string CodiceDestinatarioTrim { get { return this.CodiceDestinatario?.Trim(); } }


        public ContattiTrasmittente ContattiTrasmittente { get; set; }

        public string PECDestinatario { get; set; }

        public string PECDestinatarioTrim { get { return this.PECDestinatario?.Trim(); } }

        #endregion

    }
}

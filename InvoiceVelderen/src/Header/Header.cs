/*
 * Root of the converted invoice header: the converting constructor walks the library's
 * FatturaElettronicaHeader and builds each section through that section's own converting
 * constructor, which in turn builds its nested objects.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Header
{
    public class Header
    {
        public Header() { }

        /// <summary>
        /// Every section is converted unconditionally, so the source header must hold all five
        /// section objects, including Rappresentante and TerzoIntermediarioOSoggettoEmittente,
        /// whose DatiAnagrafici is read too; a missing one throws NullReferenceException.
        /// </summary>
        public Header(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.FatturaElettronicaHeader header)
        {
            this.DatiTrasmissione = new DatiTrasmissione(header.DatiTrasmissione);
            this.CedentePrestatore = new CedentePrestatore(header.CedentePrestatore);
            this.Rappresentante = new RappresentanteFiscale(header.Rappresentante);
            this.CessionarioCommittente = new CessionarioCommittente(header.CessionarioCommittente);
            this.TerzoIntermediarioOSoggettoEmittente = new TerzoIntermediarioOSoggettoEmittente(header.TerzoIntermediarioOSoggettoEmittente);
            this.SoggettoEmittente = header.SoggettoEmittente;
        }

        #region data structure
        public DatiTrasmissione DatiTrasmissione { get; set; }

        public CedentePrestatore CedentePrestatore { get; set; }

        public RappresentanteFiscale Rappresentante { get; set; }

        public CessionarioCommittente CessionarioCommittente { get; set; }

        public TerzoIntermediarioOSoggettoEmittente TerzoIntermediarioOSoggettoEmittente { get; set; }


        public string SoggettoEmittente { get; set; }

        #endregion

    }
}

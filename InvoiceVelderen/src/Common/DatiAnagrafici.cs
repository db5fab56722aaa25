/*
 * Holds a party's identity data as an IdFiscaleIVA, a CodiceFiscale string and an Anagrafica, each
 * built or copied from the matching library object by the converting constructor.
 */
using FatturaElettronica.Core;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Common
{
    public class DatiAnagrafici
    {
        public DatiAnagrafici() { }

        /// <summary>
        /// Reads the source's nested objects without null checks, so a null argument or a null
        /// IdFiscaleIVA or Anagrafica inside it throws NullReferenceException.
        /// </summary>
        public DatiAnagrafici(FatturaElettronica.Common.DatiAnagrafici datiAnagrafici)
        {
            this.IdFiscaleIVA = new IdFiscaleIVA(datiAnagrafici.IdFiscaleIVA);
            this.Anagrafica = new Anagrafica(datiAnagrafici.Anagrafica);
            this.CodiceFiscale = datiAnagrafici.CodiceFiscale;
        }

        #region data structure

        [DataProperty(0)]
        public IdFiscaleIVA IdFiscaleIVA { get; set; }


        [DataProperty(1)]
        public string CodiceFiscale { get; set; }

        [Serialization.XmlIgnore]
        public string CodiceFiscaleTrim { get { return this.CodiceFiscale?.Trim(); } }


        [DataProperty(2)]
        public Anagrafica Anagrafica { get; set; }

        #endregion

    }
}

/*
 * Groups a party's header data, building DatiAnagrafici, Sede, StabileOrganizzazione and
 * RappresentanteFiscale from the library's CessionarioCommittente, each through its wrapper's
 * converting constructor, which in turn builds its own nested objects.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    public class CessionarioCommittente
    {
        public CessionarioCommittente(){ }

        public CessionarioCommittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente.CessionarioCommittente cessionarioCommittente)
        {
            this.DatiAnagrafici = new DatiAnagraficiCessionarioCommittente(cessionarioCommittente.DatiAnagrafici);
            this.Sede = new SedeCessionarioCommittente(cessionarioCommittente.Sede);
            // Both this and the next object are built unconditionally: the source must hold
            // non-null StabileOrganizzazione and RappresentanteFiscale objects, and the
            // representative's DatiAnagrafici must hold non-null IdFiscaleIVA and Anagrafica,
            // because every constructor below reads its argument without a null check.
            this.StabileOrganizzazione = new InvoiceVelderen.Common.StabileOrganizzazione(cessionarioCommittente.StabileOrganizzazione);
            this.RappresentanteFiscale = new RappresentanteFiscaleCessionarioCommittente(cessionarioCommittente.RappresentanteFiscale);
        }

        #region data structure

        public DatiAnagraficiCessionarioCommittente DatiAnagrafici { get; set; }


        public SedeCessionarioCommittente Sede { get; set; }


        public InvoiceVelderen.Common.StabileOrganizzazione StabileOrganizzazione { get; set; }


        public RappresentanteFiscaleCessionarioCommittente RappresentanteFiscale { get; set; }

        #endregion
    }
}

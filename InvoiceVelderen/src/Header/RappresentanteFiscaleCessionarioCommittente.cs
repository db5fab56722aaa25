using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente;
using InvoiceVelderen.Common;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    /// <summary>
    /// Only names are copied; IdFiscaleIVA is not set by this constructor and stays null.
    /// </summary>
    public class RappresentanteFiscaleCessionarioCommittente : DenominazioneNomeCognome
    {
        public RappresentanteFiscaleCessionarioCommittente() { }

        public RappresentanteFiscaleCessionarioCommittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente.RappresentanteFiscaleCessionarioCommittente rappresentanteFiscaleCessionarioCommittente) : base(rappresentanteFiscaleCessionarioCommittente){ }

        #region data structure

        public IdFiscaleIVA IdFiscaleIVA { get; set; }
        #endregion

    }
}

/*
 * Turns the library's record of the buyer's fiscal representative into a local type: the base
 * class copies the name fields and the VAT id is rebuilt as a local IdFiscaleIVA.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente;
using InvoiceVelderen.Common;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Header
{
    /// <summary>
    /// Names and VAT id of the buyer's fiscal representative.
    /// </summary>
    public class RappresentanteFiscaleCessionarioCommittente : DenominazioneNomeCognome
    {
        public RappresentanteFiscaleCessionarioCommittente() { }

        /// <summary>
        /// The argument must not be null, because its IdFiscaleIVA is read in the body.
        /// </summary>
        public RappresentanteFiscaleCessionarioCommittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente.RappresentanteFiscaleCessionarioCommittente rappresentanteFiscaleCessionarioCommittente) : base(rappresentanteFiscaleCessionarioCommittente)
        {
            this.IdFiscaleIVA = new IdFiscaleIVA(rappresentanteFiscaleCessionarioCommittente.IdFiscaleIVA);
        }

        #region data structure

        /// <summary>
        /// Left null by the parameterless constructor and set only by the converting one.
        /// </summary>
        public IdFiscaleIVA IdFiscaleIVA { get; set; }
        #endregion

    }
}

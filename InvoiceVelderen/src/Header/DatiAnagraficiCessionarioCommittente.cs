/*
 * Subtype of DatiAnagrafici that adds no fields; its converting constructor only forwards the
 * library object to the base, which copies IdFiscaleIVA, CodiceFiscale and Anagrafica.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente;
using InvoiceVelderen.Common;
using Serialization = System.Xml.Serialization;
namespace InvoiceVelderen.Header
{
    /// <summary>
    /// Gives CessionarioCommittente a distinct type for its DatiAnagrafici property.
    /// </summary>
    public class DatiAnagraficiCessionarioCommittente : DatiAnagrafici
    {
        public DatiAnagraficiCessionarioCommittente() { }

        public DatiAnagraficiCessionarioCommittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagraficiCessionarioCommittente datiAnagraficiCessionarioCommittente) : base(datiAnagraficiCessionarioCommittente) { }
    }
}

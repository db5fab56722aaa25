/*
 * Concrete Località for CessionarioCommittente's Sede; the constructor takes the library's
 * SedeCessionarioCommittente and lets the base copy all six fields.
 */
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Header
{
    public class SedeCessionarioCommittente : Località
    {
        public SedeCessionarioCommittente() { }

        public SedeCessionarioCommittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente.SedeCessionarioCommittente sedeCessionarioCommittente) : base(sedeCessionarioCommittente) { }
    }
}

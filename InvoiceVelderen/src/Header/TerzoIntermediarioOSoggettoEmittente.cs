/*
 * Same shape as RappresentanteFiscale: the constructor forwards the library object's
 * DatiAnagrafici to RappresentanteFiscaleType, which builds a DatiAnagrafici from it; nothing else
 * is copied.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Header
{
    public class TerzoIntermediarioOSoggettoEmittente : InvoiceVelderen.Common.RappresentanteFiscaleType
    {
        public TerzoIntermediarioOSoggettoEmittente() { }

        public TerzoIntermediarioOSoggettoEmittente(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.TerzoIntermediarioOSoggettoEmittente.TerzoIntermediarioOSoggettoEmittente terzoIntermediarioOSoggettoEmittente) : base(terzoIntermediarioOSoggettoEmittente.DatiAnagrafici)  { }
    }
}

/*
 * Abstract base holding one DatiAnagrafici; the converting constructor builds it from the
 * library's DatiAnagrafici, and both RappresentanteFiscale and
 * TerzoIntermediarioOSoggettoEmittente inherit it.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Common
{
    public abstract class RappresentanteFiscaleType
    {
        public RappresentanteFiscaleType() { }

        public RappresentanteFiscaleType(FatturaElettronica.Common.DatiAnagrafici datiAnagrafici)
        {
            this.DatiAnagrafici = new DatiAnagrafici(datiAnagrafici);
        }

        [DataProperty(26)]
        public DatiAnagrafici DatiAnagrafici { get; set; }

    }
}

/*
 * Mirrors the library's Anagrafica as a plain settable object: the converting constructor lets the
 * base copy the name fields, then copies Titolo and CodEORI itself.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Common
{
    public class Anagrafica : DenominazioneNomeCognome
    {
        public Anagrafica() { }

        public Anagrafica(FatturaElettronica.Common.Anagrafica anagrafia) : base(anagrafia)
        {
            this.Titolo = anagrafia.Titolo;
            this.CodEORI = anagrafia.CodEORI;
        }

        #region data structure

        [DataProperty(24)]
        public string Titolo { get; set; }

        [DataProperty(30)]
        public string CodEORI { get; set; }

        #endregion

    }
}

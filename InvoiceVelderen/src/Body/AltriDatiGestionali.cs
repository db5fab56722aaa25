/*
 * Holds one block of extra management data for an invoice line: a TipoDato code plus optional
 * text, number and date references, copied field by field from the library's type.
 */
using FatturaElettronica.Core;
using System;

namespace InvoiceVelderen.Body
{
    public class AltriDatiGestionali
    {
        public AltriDatiGestionali()
        {

        }
        public AltriDatiGestionali(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi.AltriDatiGestionali altriDatiGestionali)
        {
            RiferimentoTesto = altriDatiGestionali.RiferimentoTesto;
            RiferimentoNumero = altriDatiGestionali.RiferimentoNumero;
            RiferimentoData = altriDatiGestionali.RiferimentoData;
            TipoDato = altriDatiGestionali.TipoDato;
        }

        [DataProperty(24)]
        public string TipoDato { get; set; }

        [DataProperty(30)]
        public string RiferimentoTesto { get; set; }

        /// <summary>
        /// In an object built with the parameterless constructor, an unset number or date reads as
        /// null rather than zero or DateTime.MinValue.
        /// </summary>
        [DataProperty(36)]
        public decimal? RiferimentoNumero { get; set; }

        [DataProperty(42)]
        public DateTime? RiferimentoData { get; set; }

    }
}

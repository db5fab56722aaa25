/*
 * Holds one transport document reference, made of its number, its date and the invoice line
 * numbers it applies to, copied from the library's DatiDDT.
 */
using FatturaElettronica.Core;
using System;
using System.Collections.Generic;

namespace InvoiceVelderen.Body
{
    public class DatiDDT
    {
        public DatiDDT()
        {

        }
        public DatiDDT(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiDDT datiDDT)
        {
            DataDDT = datiDDT.DataDDT;
            NumeroDDT = datiDDT.NumeroDDT;
            // The line-number list reference is shared with the source, not copied, so changes to
            // one show up in the other.
            RiferimentoNumeroLinea = datiDDT.RiferimentoNumeroLinea;
        }

        [DataProperty(24)]
        public string NumeroDDT { get; set; }

        public string NumeroDDTTrim => NumeroDDT?.Trim();

        [DataProperty(32)]
        public DateTime DataDDT { get; set; }

        [DataProperty(38)]
        public List<int> RiferimentoNumeroLinea { get; set; }

    }
}

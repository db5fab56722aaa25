/*
 * Carries stamp data, the BolloVirtuale text and an optional ImportoBollo amount, copied directly
 * from the library's DatiBollo in the converting constructor.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Body
{
    public class DatiBollo
    {
        public DatiBollo()
        {

        }
        public DatiBollo(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiBollo datiBollo)
        {
            BolloVirtuale = datiBollo.BolloVirtuale;
            ImportoBollo = datiBollo.ImportoBollo;
        }

        [DataProperty(21)]
        public string BolloVirtuale { get; set; }

        [DataProperty(27)]
        public decimal? ImportoBollo { get; set; }
    }
}

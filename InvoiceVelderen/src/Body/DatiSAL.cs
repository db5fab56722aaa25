/*
 * Holds the single RiferimentoFase value, copied from the library's DatiSAL type.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;

namespace InvoiceVelderen.Body
{
    public class DatiSAL
    {
        public DatiSAL()
        {
        }

        public DatiSAL(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiSAL datiSAL)
        {
            RiferimentoFase = datiSAL.RiferimentoFase;
        }

        /// <summary>
        /// This is not nullable, so an instance made with the parameterless constructor starts at
        /// 0.
        /// </summary>
        [DataProperty(20)]
        public int RiferimentoFase { get; set; }
    }
}

/*
 * Holds one Tipo code with an optional Percentuale and Importo, copied unchanged from the
 * library's ScontoMaggiorazione; neither value is derived from the other here.
 */
using FatturaElettronica.Core;

namespace InvoiceVelderen.Common
{
    public class ScontoMaggiorazione
    {
        public ScontoMaggiorazione() { }

        public ScontoMaggiorazione(FatturaElettronica.Common.ScontoMaggiorazione scontoMaggiorazione)
        {
            this.Importo=scontoMaggiorazione.Importo;
            this.Percentuale=scontoMaggiorazione.Percentuale;
            this.Tipo=scontoMaggiorazione.Tipo;
        }

        #region data structure

        [DataProperty(25)]
        public string Tipo { get; set; }


        /// <summary>
        /// Both this and Importo are nullable, so an entry may carry either value, both or neither.
        /// </summary>
        [DataProperty(31)]
        public decimal? Percentuale { get; set; }


        [DataProperty(37)]
        public decimal? Importo { get; set; }

        #endregion

    }
}

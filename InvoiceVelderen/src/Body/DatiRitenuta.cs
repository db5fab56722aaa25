/*
 * Copies the four withholding fields from the library type into a local class; the
 * DatiGeneraliDocumento copy constructor builds one of these for each list entry.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;

namespace InvoiceVelderen.Body
{
    public class DatiRitenuta
    {
        public DatiRitenuta()
        {
        }

        public DatiRitenuta(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiRitenuta datiRitenuta)
        {
            AliquotaRitenuta = datiRitenuta.AliquotaRitenuta;
            CausalePagamento = datiRitenuta.CausalePagamento;
            ImportoRitenuta = datiRitenuta.ImportoRitenuta;
            TipoRitenuta = datiRitenuta.TipoRitenuta;
        }

        [DataProperty(23)]
        public string TipoRitenuta { get; set; }

        /// <summary>
        /// Amount and rate stay nullable, so a missing source value carries over as null rather
        /// than zero.
        /// </summary>
        [DataProperty(29)]
        public decimal? ImportoRitenuta { get; set; }

        [DataProperty(35)]
        public decimal? AliquotaRitenuta { get; set; }

        [DataProperty(41)]
        public string CausalePagamento { get; set; }
    }
}

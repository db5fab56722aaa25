/*
 * Converts the library's payment data into a local class, copying the conditions string and
 * rebuilding each payment detail as a local DettaglioPagamento.
 */
using System.Collections.Generic;
using System.Linq;
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiPagamento;

namespace InvoiceVelderen.Body
{
    public class DatiPagamento
    {
        public DatiPagamento()
        {
        }

        /// <summary>
        /// The argument and its DettaglioPagamento list must not be null, because Select throws on
        /// a null source.
        /// </summary>
        public DatiPagamento(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiPagamento.DatiPagamento datiPagamento)
        {
            CondizioniPagamento = datiPagamento.CondizioniPagamento;
            DettaglioPagamento = new List<DettaglioPagamento>(datiPagamento.DettaglioPagamento.Select(x => new DettaglioPagamento(x)));
        }

        [DataProperty(23)]
        public string CondizioniPagamento { get; set; }

        [DataProperty(29)]
        public List<DettaglioPagamento> DettaglioPagamento { get; set; }
    }
}

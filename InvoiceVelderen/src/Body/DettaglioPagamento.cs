/*
 * Carries one payment detail as a standalone copy of the library's XmlForm. The converting
 * constructor reads all 21 values across, while the empty constructor leaves them for the caller
 * to set. Every property is tagged with a DataProperty attribute. ImportoPagamento is the only
 * property whose default is 0 rather than null.
 */
using FatturaElettronica.Core;
using System;
using XmlForm = FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiPagamento.DettaglioPagamento;

namespace InvoiceVelderen.Body
{
    public class DettaglioPagamento
    {
        /// <summary>
        /// Leaves every string, date and optional number null and ImportoPagamento at 0 until they
        /// are set.
        /// </summary>
        public DettaglioPagamento()
        {
        }

        /// <summary>
        /// Assigns in declaration order. Each value is a string, date, int or decimal, so this copy
        /// does not change when the source object is later edited. Passing null throws
        /// NullReferenceException at the first read.
        /// </summary>
        public DettaglioPagamento(XmlForm dettaglioPagamento)
        {
            Beneficiario = dettaglioPagamento.Beneficiario;
            ModalitaPagamento = dettaglioPagamento.ModalitaPagamento;
            DataRiferimentoTerminiPagamento = dettaglioPagamento.DataRiferimentoTerminiPagamento;
            GiorniTerminiPagamento = dettaglioPagamento.GiorniTerminiPagamento;
            DataScadenzaPagamento = dettaglioPagamento.DataScadenzaPagamento;
            ImportoPagamento = dettaglioPagamento.ImportoPagamento;
            CodUfficioPostale = dettaglioPagamento.CodUfficioPostale;
            CognomeQuietanzante = dettaglioPagamento.CognomeQuietanzante;
            NomeQuietanzante = dettaglioPagamento.NomeQuietanzante;
            CFQuietanzante = dettaglioPagamento.CFQuietanzante;
            TitoloQuietanzante = dettaglioPagamento.TitoloQuietanzante;
            IstitutoFinanziario = dettaglioPagamento.IstitutoFinanziario;
            IBAN = dettaglioPagamento.IBAN;
            ABI = dettaglioPagamento.ABI;
            CAB = dettaglioPagamento.CAB;
            BIC = dettaglioPagamento.BIC;
            ScontoPagamentoAnticipato = dettaglioPagamento.ScontoPagamentoAnticipato;
            DataLimitePagamentoAnticipato = dettaglioPagamento.DataLimitePagamentoAnticipato;
            PenalitaPagamentiRitardati = dettaglioPagamento.PenalitaPagamentiRitardati;
            DataDecorrenzaPenale = dettaglioPagamento.DataDecorrenzaPenale;
            CodicePagamento = dettaglioPagamento.CodicePagamento;
        }

        [DataProperty(41)]
        public string Beneficiario { get; set; }

        [DataProperty(47)]
        public string ModalitaPagamento { get; set; }

        [DataProperty(53)]
        public DateTime? DataRiferimentoTerminiPagamento { get; set; }

        /// <summary>
        /// Nullable int, so a missing count of days stays null and is not confused with zero days.
        /// </summary>
        [DataProperty(60)]
        public int? GiorniTerminiPagamento { get; set; }

        [DataProperty(67)]
        public DateTime? DataScadenzaPagamento { get; set; }

        /// <summary>
        /// Plain decimal, so a zero here cannot be told apart from a value that was never set.
        /// </summary>
        [DataProperty(73)]
        public decimal ImportoPagamento { get; set; }

        [DataProperty(79)]
        public string CodUfficioPostale { get; set; }

        [DataProperty(85)]
        public string CognomeQuietanzante { get; set; }

        [DataProperty(91)]
        public string NomeQuietanzante { get; set; }

        [DataProperty(97)]
        public string CFQuietanzante { get; set; }

        [DataProperty(103)]
        public string TitoloQuietanzante { get; set; }

        [DataProperty(109)]
        public string IstitutoFinanziario { get; set; }

        [DataProperty(116)]
        public string IBAN { get; set; }

        [DataProperty(122)]
        public string ABI { get; set; }

        [DataProperty(128)]
        public string CAB { get; set; }

        [DataProperty(134)]
        public string BIC { get; set; }

        /// <summary>
        /// Optional amounts and their dates are separate nullable properties, and nothing here
        /// checks that one is set when the other is.
        /// </summary>
        [DataProperty(140)]
        public decimal? ScontoPagamentoAnticipato { get; set; }

  
        [DataProperty(146)]
        public DateTime? DataLimitePagamentoAnticipato { get; set; }

 
        [DataProperty(152)]
        public decimal? PenalitaPagamentiRitardati { get; set; }
 
        [DataProperty(158)]
        public DateTime? DataDecorrenzaPenale { get; set; }
 
        [DataProperty(164)]
        public string CodicePagamento { get; set; }
    }
}

/*
 * Reference-code entries hold a code, a description and an optional validity window, for several
 * lookup kinds. The abstract GetDescrizioneTipo gives each subclass a fixed label, so code holding
 * a TipoBaseDto can name its kind without type checks.
 */
using System;

namespace InvoiceVelderen.Mapping
{
    public abstract class TipoBaseDto
    {
        /// <summary>
        /// A settable value, separate from the fixed label that GetDescrizioneTipo returns.
        /// </summary>
        public string DescrizioneTipo { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Either bound of the validity window may be null.
        /// </summary>
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }


        public abstract string GetDescrizioneTipo();

    }

    public class TipoCausalePagamentoDto : TipoBaseDto
    {
        public override string GetDescrizioneTipo()
        {
            return "Causale Pagamento";
        }
    }
    public class TipoDocumentoDto : TipoBaseDto
    {

        public int TipoDocumentoID { get; set; }

        public override string GetDescrizioneTipo()
        {
            return "Tipo Documento";
        }
    }

    public class TipoModalitaPagamentoDto : TipoBaseDto
    {
        public override string GetDescrizioneTipo()
        {
            return "Modalità Pagamento";
        }
    }

    public class TipoNaturaDto : TipoBaseDto
    {
        public override string GetDescrizioneTipo()
        {
            return "Tipo Natura";
        }
    }

    public class TipoRitenutaDto : TipoBaseDto
    {
        public override string GetDescrizioneTipo()
        {
            return "Tipo Ritenuta";
        }
    }
}

/*
 * Declares five read methods a types repository implements, each returning an IEnumerable of one
 * DTO type from InvoiceVelderen.Mapping: document, Natura, ModalitaPagamento, Ritenuta and
 * CausalePagamento types.
 */
using InvoiceVelderen.Mapping;
using System.Collections.Generic;

namespace InvoiceVelderen.Interfaces
{
    public interface ITypesReaderRepository
    {
        IEnumerable<TipoDocumentoDto> GetTipiDocumenti();

        IEnumerable<TipoNaturaDto> GetTipiNatura();

        IEnumerable<TipoModalitaPagamentoDto> GetTipiModalitaPagamento();

        IEnumerable<TipoRitenutaDto> GetTipiRitenuta();

        IEnumerable<TipoCausalePagamentoDto> GetTipiCausalePagamento();
    }
}

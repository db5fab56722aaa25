using System;
using System.Collections.Generic;
using InvoiceVelderen.Interfaces;
using InvoiceVelderen.Managers;
using InvoiceVelderen.Mapping;
using Xunit;

namespace InvoiceVelderen.Tests
{
    public class InvoiceValidatorTests
    {
        [Fact]
        public void ReportsTheWrongFieldsOfAnInvoice()
        {
            // "ABC12" is five characters long and 0 is not a valid line number, so each check
            // should report exactly one field.
            Invoice invoice = new InvoiceReader().Read(Samples.Write(Samples.Ordinary(codiceDestinatario: "ABC12", numeroLinea: 0), "wrong.xml"));
            // No date-range manager is given, because only the field checks run here.
            var validator = new InvoiceValidator(invoice, false, null);

            Assert.Equal(new[] { "Codice del destinatario non valido" }, validator.ValidateTransmissionInfo());
            Assert.Equal(new[] { "DettaglioLinee: Numero Linea non valido" }, validator.ValidateBody());
            Assert.Empty(validator.ValidateSender());
            Assert.Empty(validator.ValidateReceiver());
        }

        [Fact]
        public void ChecksCodesAgainstTheirDateRanges()
        {
            Invoice invoice = new InvoiceReader().Read(Samples.Write(Samples.Ordinary(), "ranges.xml"));
            var manager = new InvoiceDateRangeValidatorManager(new CodeTables());

            // Both bounds are inclusive: TD01 starts and N2 ends on the day received.
            Assert.Equal(new[] { "Tipo Natura N2 non è più valido dal 2020.12.31", "Modalita Pagamento MP05 non trovato" },
                new InvoiceValidator(invoice, false, manager).ValidateDateRangeInvoice(new DateTime(2021, 1, 1)));
            // MP05 is reported on both dates, because the table holds only MP01.
            Assert.Equal(new[] { "Tipo Documento TD01 è valido dal 2021.01.01", "Modalita Pagamento MP05 non trovato" },
                new InvoiceValidator(invoice, false, manager).ValidateDateRangeInvoice(new DateTime(2020, 12, 31)));
            // With the second argument true, the date-range check returns nothing even on a date
            // when TD01 is not yet valid.
            Assert.Empty(new InvoiceValidator(invoice, true, manager).ValidateDateRangeInvoice(new DateTime(2020, 12, 31)));
        }

        /// <summary>
        /// The code tables the program's caller hands in, here kept in memory.
        /// </summary>
        private class CodeTables : ITypesReaderRepository
        {
            /// <summary>
            /// Only a lower bound, so TD01 fails only on dates before 2021-01-01.
            /// </summary>
            public IEnumerable<TipoDocumentoDto> GetTipiDocumenti() =>
                new[] { new TipoDocumentoDto { Codice = "TD01", ValidFrom = new DateTime(2021, 1, 1) } };

            /// <summary>
            /// Only an upper bound, so N2 fails only on dates after 2020-12-31.
            /// </summary>
            public IEnumerable<TipoNaturaDto> GetTipiNatura() =>
                new[] { new TipoNaturaDto { Codice = "N2", ValidTo = new DateTime(2020, 12, 31) } };

            /// <summary>
            /// MP05, used by the sample's payment, is deliberately left out of this table.
            /// </summary>
            public IEnumerable<TipoModalitaPagamentoDto> GetTipiModalitaPagamento() =>
                new[] { new TipoModalitaPagamentoDto { Codice = "MP01" } };

            public IEnumerable<TipoRitenutaDto> GetTipiRitenuta() =>
                new[] { new TipoRitenutaDto { Codice = "RT01", ValidFrom = new DateTime(2000, 1, 1), ValidTo = new DateTime(2099, 1, 1) } };

            public IEnumerable<TipoCausalePagamentoDto> GetTipiCausalePagamento() =>
                new[] { new TipoCausalePagamentoDto { Codice = "A" } };
        }
    }
}

/*
 * Checks coded values in an invoice against the validity windows of lookup tables read through
 * ITypesReaderRepository, and returns Italian messages instead of throwing. Each public method
 * walks its invoice lists, skips null lists and empty codes, and sends each code to a private
 * lookup that finds the first table entry with an equal Codice. An unknown code yields a "non
 * trovato" message, and a known one goes to ValidateDateRange. An empty returned list means no
 * problem was found.
 */
using InvoiceVelderen.Body;
using InvoiceVelderen.Interfaces;
using InvoiceVelderen.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen.Managers
{
    public class InvoiceDateRangeValidatorManager
    {
        /// <summary>
        /// Source of every lookup table; it is queried again for each code checked, with nothing
        /// cached here.
        /// </summary>
        private readonly ITypesReaderRepository typesReaderRepository;

        public InvoiceDateRangeValidatorManager(ITypesReaderRepository typesReaderRepository)
        {
            this.typesReaderRepository = typesReaderRepository;
        }

        /// <summary>
        /// Returns an empty list when the code is null or empty, otherwise the messages for that
        /// one document type, e.g. an unknown code gives a single "Tipo Documento ... non trovato"
        /// line.
        /// </summary>
        public List<String> ValidateDateRangeTipiDocumenti(String invoiceTipoDocumento, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            if (!String.IsNullOrEmpty(invoiceTipoDocumento))
                listReport.AddRange(ValidateTipoDocumento(invoiceTipoDocumento, invoceDateReceived));

            return listReport;
        }

        private List<String> ValidateTipoDocumento(String invoiceTipoDocumento, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            // Codice is compared with ==, an ordinal case-sensitive match, so "ab" does not find
            // "AB"; with duplicate codes FirstOrDefault takes the first in repository order.
            TipoDocumentoDto tipoDocumento = this.typesReaderRepository.GetTipiDocumenti().
                                                Where(x => x.Codice == invoiceTipoDocumento)
                                                .FirstOrDefault();

            if (tipoDocumento == null)
                listReport.Add($"Tipo Documento {invoiceTipoDocumento} non trovato");
            else
                listReport.AddRange(ValidateDateRange(tipoDocumento, invoceDateReceived));

            return listReport;

        }

        /// <summary>
        /// Checks Natura in three lists in a fixed order: cassa entries, then lines, then
        /// summaries. Each list may be null, and each item with an empty Natura is skipped. A code
        /// that appears in several items is looked up and reported once per item, so one unknown
        /// code on three lines gives three identical messages.
        /// </summary>
        public List<String> ValidateDateRangeTipiNatura(List<DatiCassaPrevidenziale> datiCassaPrevidenziale, List<DettaglioLinee> dettaglioLinee, List<DatiRiepilogo> datiRiepilogo, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            if (datiCassaPrevidenziale != null)
            {
                foreach (DatiCassaPrevidenziale item in datiCassaPrevidenziale)
                {
                    if (!String.IsNullOrEmpty(item.Natura))
                        listReport.AddRange(ValidateTipoNatura(item.Natura, invoceDateReceived));
                }
            }

            if (dettaglioLinee != null)
            {
                foreach (DettaglioLinee item in dettaglioLinee)
                {
                    if (!String.IsNullOrEmpty(item.Natura))
                        listReport.AddRange(ValidateTipoNatura(item.Natura, invoceDateReceived));
                }
                
            }

            if (datiRiepilogo != null)
            {
                foreach (DatiRiepilogo item in datiRiepilogo)
                {
                    if (!String.IsNullOrEmpty(item.Natura))
                        listReport.AddRange(ValidateTipoNatura(item.Natura, invoceDateReceived));
                }
            }
                

            return listReport;
        }

        /// <summary>
        /// Same lookup as ValidateTipoDocumento but against GetTipiNatura, with "Tipo Natura" in
        /// the not-found message.
        /// </summary>
        private List<String> ValidateTipoNatura(String invoiceTipoNatura, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            TipoNaturaDto tipoNatura = this.typesReaderRepository.GetTipiNatura().
                                                Where(x => x.Codice == invoiceTipoNatura)
                                                .FirstOrDefault();

            if (tipoNatura == null)
                listReport.Add($"Tipo Natura {invoiceTipoNatura} non trovato");
            else
                listReport.AddRange(ValidateDateRange(tipoNatura, invoceDateReceived));

            return listReport;

        }

        /// <summary>
        /// Walks two levels, each DatiPagamento and then each of its DettaglioPagamento entries,
        /// skipping null lists at both levels and empty ModalitaPagamento codes.
        /// </summary>
        public List<String> ValidateDateRangeTipiModalitaPagamento(List<DatiPagamento> datiPagamento, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            if (datiPagamento != null)
            {
                foreach (DatiPagamento item in datiPagamento)
                {
                    List<DettaglioPagamento> dettaglioPagamento = item.DettaglioPagamento;
                    if (dettaglioPagamento != null)
                    {
                        foreach (DettaglioPagamento dettaglioItem in dettaglioPagamento)
                        {
                            if (!String.IsNullOrEmpty(dettaglioItem.ModalitaPagamento))
                                listReport.AddRange(ValidateModalitaPagamento(dettaglioItem.ModalitaPagamento, invoceDateReceived));
                        }
                    }
                    
                }
                
            }

            return listReport;
        }

        private List<String> ValidateModalitaPagamento(String invoiceModalitaPagamento, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            TipoModalitaPagamentoDto tipoModalitaPagamento = this.typesReaderRepository.GetTipiModalitaPagamento().
                                                Where(x => x.Codice == invoiceModalitaPagamento)
                                                .FirstOrDefault();

            if (tipoModalitaPagamento == null)
                listReport.Add($"Modalita Pagamento {invoiceModalitaPagamento} non trovato");
            else
                listReport.AddRange(ValidateDateRange(tipoModalitaPagamento, invoceDateReceived));

            return listReport;

        }

        /// <summary>
        /// Reads the same DatiRitenuta list as ValidateDateRangeTipiRitenuta but checks
        /// CausalePagamento instead of TipoRitenuta; calling both covers both codes of each entry.
        /// </summary>
        public List<String> ValidateDateRangeTipiCausalePagamento(List<DatiRitenuta> datiRitenuta, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            if (datiRitenuta != null)
            {
                foreach (DatiRitenuta item in datiRitenuta)
                {
                    if (!String.IsNullOrEmpty(item.CausalePagamento))
                        listReport.AddRange(ValidateCausalePagamento(item.CausalePagamento, invoceDateReceived));
                }
            }

            return listReport;
        }

        private List<String> ValidateCausalePagamento(String invoiceCausalePagamento, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            TipoCausalePagamentoDto tipoCausalePagamento = this.typesReaderRepository.GetTipiCausalePagamento().
                                                Where(x => x.Codice == invoiceCausalePagamento)
                                                .FirstOrDefault();

            if (tipoCausalePagamento == null)
                listReport.Add($"Causale Pagamento {invoiceCausalePagamento} non trovato");
            else
                listReport.AddRange(ValidateDateRange(tipoCausalePagamento, invoceDateReceived));

            return listReport;

        }

        /// <summary>
        /// Same pattern over DatiRitenuta for TipoRitenuta; entries with an empty TipoRitenuta are
        /// skipped.
        /// </summary>
        public List<String> ValidateDateRangeTipiRitenuta(List<DatiRitenuta> datiRitenuta, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            if (datiRitenuta != null)
            {
                foreach (DatiRitenuta item in datiRitenuta)
                {
                    if (!String.IsNullOrEmpty(item.TipoRitenuta))
                        listReport.AddRange(ValidateTipoRitenuta(item.TipoRitenuta, invoceDateReceived));
                }
                
            }

            return listReport;
        }

        private List<String> ValidateTipoRitenuta(String invoiceTipoRitenuta, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            TipoRitenutaDto tipoRitenuta = this.typesReaderRepository.GetTipiRitenuta().
                                                Where(x => x.Codice == invoiceTipoRitenuta)
                                                .FirstOrDefault();

            if (tipoRitenuta == null)
                listReport.Add($"Tipo Ritenuta {invoiceTipoRitenuta} non trovato");
            else
                listReport.AddRange(ValidateDateRange(tipoRitenuta, invoceDateReceived));

            return listReport;

        }

        /// <summary>
        /// Compares the received date with the entry's optional window. Both bounds are inclusive,
        /// so a date equal to ValidFrom or ValidTo passes, and a missing bound is never checked.
        /// The full DateTime is compared, so if ValidTo holds midnight, a received time later that
        /// same day is rejected.
        /// </summary>
        internal List<String> ValidateDateRange(TipoBaseDto baseType, DateTime invoceDateReceived)
        {
            List<String> listReport = new List<String>();

            // A null entry gives an empty list, since the private lookups already report unknown
            // codes themselves.
            if (baseType != null)
            {
                if (baseType.ValidFrom.HasValue)
                {
                    if (invoceDateReceived < baseType.ValidFrom.Value)
                    {
                        // The message starts with GetDescrizioneTipo's text and the code, and
                        // formats the bound with yyyy.MM.dd, which drops its time of day.
                        listReport.Add(String.Format("{0} {1} è valido dal {2:yyyy.MM.dd}", baseType.GetDescrizioneTipo(), baseType.Codice, baseType.ValidFrom.Value));
                    }
                }

                if (baseType.ValidTo.HasValue)
                {
                    // Checked independently of ValidFrom, so an entry whose ValidFrom is later
                    // than its ValidTo can yield both messages for one date.
                    if (invoceDateReceived > baseType.ValidTo.Value)
                    {
                        listReport.Add(String.Format("{0} {1} non è più valido dal {2:yyyy.MM.dd}", baseType.GetDescrizioneTipo(), baseType.Codice, baseType.ValidTo.Value));
                    }
                }
            }

            return listReport;

        }
    }
}

/*
 * Checks one Invoice against field-length and range rules and collects Italian error messages.
 * Each public Validate method replaces the shared errors field with a new list, fills it and
 * returns it, so a list returned earlier is not changed by a later call. Nearly every check calls
 * ValidateLength, which returns true when a value is out of range, so true means the error is
 * added. Only the first body is checked, and a passive invoice skips the DDT number check and the
 * whole date-range check.
 */
using InvoiceVelderen.Body;
using InvoiceVelderen.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen
{
    public class InvoiceValidator
    {
        /// <summary>
        /// Replaced, not cleared, at the start of every Validate method.
        /// </summary>
        List<string> errors;
        private readonly Invoice invoice;
        private readonly bool isPassive;
        /// <summary>
        /// May be null, in which case ValidateDateRangeInvoice returns no errors.
        /// </summary>
        private readonly InvoiceDateRangeValidatorManager invoiceDateRangeValidator;

        public InvoiceValidator(Invoice invoice, bool isPassive, InvoiceDateRangeValidatorManager invoiceDateRangeValidator)
        {
            errors = new List<string>();
            this.invoice = invoice;
            this.isPassive = isPassive;
            this.invoiceDateRangeValidator = invoiceDateRangeValidator;
        }

        /// <summary>
        /// Returns only "La fattura non contiene un body" when the body list is empty; otherwise it
        /// checks Body[0] alone.
        /// </summary>
        public List<string> ValidateBody()
        {
            errors = new List<string>();
            if (invoice.Body.Any())
            {

                // Numero must be 1 to 20 characters after trimming, so an empty or missing number
                // falls below the minimum and fails.
                if (StringExtensions.ValidateLength(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.NumeroTrim, 1, 20))
                    errors.Add("Numero del documento non valido");

                // TipoDocumento must be exactly four characters: "TD01" passes and "TD1" fails.
                if (StringExtensions.ValidateLength(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.TipoDocumentoTrim, 4, 4))
                    errors.Add("Tipo documento non valido");

                foreach (DettaglioLinee item in invoice.Body[0].DatiBeniServizi.DettaglioLinee)
                {
                    // Null lines are skipped, and NumeroLinea must lie in 1..9999, so both 0 and
                    // 10000 fail.
                    if (item != null)
                    {
                        if ((item.NumeroLinea < 1) || (item.NumeroLinea > 9999))
                            errors.Add("DettaglioLinee: Numero Linea non valido");
                    }
                }

                foreach (Allegati item in invoice.Body[0].Allegati)
                {
                    // The attachment name is required (1 to 60 characters). Description and format
                    // are optional, so only their maximums of 100 and 10 are checked.
                    if (StringExtensions.ValidateLength(item.NomeAttachmentTrim, 1, 60))
                        errors.Add("Lunghezza nome attachment non valido");
                    if (StringExtensions.ValidateLength(item.DescrizioneAttachmentTrim, 0, 100, true))
                        errors.Add("Lunghezza descrizione attachment non valido");
                    if (StringExtensions.ValidateLength(item.FormatoAttachmentTrim, 0, 10, true))
                        errors.Add("Lunghezza formato attachment non valido");
                }

                foreach (var item in invoice.Body[0].DatiGenerali.DatiDDT)
                {
                    // Checked only for active invoices.
                    if(!isPassive && StringExtensions.ValidateLength(item.NumeroDDTTrim, 1, 20))
                        errors.Add("Numero DDT non valido");
                    if (item.RiferimentoNumeroLinea.Any())
                    {
                        foreach (var refNumeroLinea in item.RiferimentoNumeroLinea)
                        {
                            if (refNumeroLinea < 1 || refNumeroLinea > 9999)
                                errors.Add("Riferimento Numero Linea non valido");
                        }
                    }
                }
            }
            else
                errors.Add("La fattura non contiene un body");

            return errors;
        }

        public List<string> ValidateTransmissionInfo()
        {
            errors = new List<string>();
            // CodiceDestinatario is tested without trimming and must be 6 or 7 characters:
            // "0000000" passes, and an empty code of length 0 fails.
            if (StringExtensions.ValidateLength(invoice.Header.DatiTrasmissione.CodiceDestinatario, 6, 7))
                errors.Add("Codice del destinatario non valido");
            if (StringExtensions.ValidateLength(invoice.Header.DatiTrasmissione.FormatoTrasmissioneTrim, 5, 5))
                errors.Add("Formato trasmissione non valido");
            // Optional, so only the 10-character maximum applies.
            if (StringExtensions.ValidateLength(invoice.Header.DatiTrasmissione.ProgressivoInvioTrim, 1, 10, true))
                errors.Add("Progressivo invio non valido");
            if (StringExtensions.ValidateLength(invoice.Header.DatiTrasmissione.IdTrasmittente.IdCodiceTrim, 1, 28))
                errors.Add("Codice trasmittente non valido");
            if (StringExtensions.ValidateLength(invoice.Header.DatiTrasmissione.IdTrasmittente.IdPaeseTrim, 2, 2))
                errors.Add("Paese trasmittente non valido");

            return errors;
        }

        public List<string> ValidateSender()
        {
            errors = new List<string>();
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodiceTrim, 1, 28))
                errors.Add("Codice del mittente non valido");
            // With isOptional set to true, the 11-character minimum is never checked. An empty
            // code passes and so does a 5-character one, while 17 characters fail.
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.DatiAnagrafici.CodiceFiscaleTrim, 11, 16, true))
                errors.Add("Codice fiscale del mittente non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.DatiAnagrafici.Anagrafica.DenominazioneTrim, 1, 80, true))
                errors.Add("Denominazione mittente non valida");
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.Sede.IndirizzoTrim, 1, 60))
                errors.Add("Indirizzo del mittente non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.Sede.ComuneTrim, 1, 60))
                errors.Add("Comune del mittente non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.Sede.ProvinciaTrim, 2, 2, true))
                errors.Add("Provincia del mittente non valida");
            // A minimum of 0 lets an empty CAP pass; only more than five characters fail.
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.Sede.CAPTrim, 0, 5))
                errors.Add("CAP del mittente non valido");
            // An empty Nazione becomes "IT" before the check, so it passes the exactly-two rule,
            // while "ITA" fails.
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.Sede.NazioneTrim, 2, 2, false, "IT"))
                errors.Add("Nazione del mittente non valida");
            if (StringExtensions.ValidateLength(invoice.Header.CedentePrestatore.DatiAnagrafici.RegimeFiscaleTrim, 4, 4))
                errors.Add("Regime fiscale non valido");

            return errors;
        }

        /// <summary>
        /// Uses the same limits as the matching sender checks, but the receiver has no VAT-code or
        /// RegimeFiscale check.
        /// </summary>
        public List<string> ValidateReceiver()
        {
            errors = new List<string>();
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.DatiAnagrafici.CodiceFiscaleTrim, 11, 16, true))
                errors.Add("Codice fiscale del destinatario non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.Sede.IndirizzoTrim, 1, 60))
                errors.Add("Indirizzo del destinatario non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.DatiAnagrafici.Anagrafica.DenominazioneTrim, 1, 80, true))
                errors.Add("Denominazione del destinatario non valida");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.Sede.ComuneTrim, 1, 60))
                errors.Add("Comune del destinatario non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.Sede.ProvinciaTrim, 2, 2, true))
                errors.Add("Provincia del destinatario non valida");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.Sede.CAPTrim, 0, 5))
                errors.Add("CAP del destinatario non valido");
            if (StringExtensions.ValidateLength(invoice.Header.CessionarioCommittente.Sede.NazioneTrim, 2, 2, false, "IT"))
                errors.Add("Nazione del destinatario non valida");

            return errors;
        }

        /// <summary>
        /// Returns an empty list for a passive invoice, when there is no manager, or when there is
        /// no body. Otherwise it gathers the manager's results in order for document type, natura
        /// codes, payment method, payment reason and ritenuta type, each checked against the
        /// received date.
        /// </summary>
        public List<string> ValidateDateRangeInvoice(DateTime invoceDateReceived)
        {
            errors = new List<string>();
            if (isPassive || invoiceDateRangeValidator == null || !invoice.Body.Any()) return errors;

            errors.AddRange(invoiceDateRangeValidator.ValidateDateRangeTipiDocumenti(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.TipoDocumentoTrim, invoceDateReceived));
            errors.AddRange(invoiceDateRangeValidator.ValidateDateRangeTipiNatura(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.DatiCassaPrevidenziale,
                invoice.Body[0].DatiBeniServizi.DettaglioLinee, invoice.Body[0].DatiBeniServizi.DatiRiepilogo, invoceDateReceived));
            errors.AddRange(invoiceDateRangeValidator.ValidateDateRangeTipiModalitaPagamento(invoice.Body[0].DatiPagamento, invoceDateReceived));
            errors.AddRange(invoiceDateRangeValidator.ValidateDateRangeTipiCausalePagamento(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.DatiRitenuta, invoceDateReceived));
            errors.AddRange(invoiceDateRangeValidator.ValidateDateRangeTipiRitenuta(invoice.Body[0].DatiGenerali.DatiGeneraliDocumento.DatiRitenuta, invoceDateReceived));

            return errors;
        }
    }
}

/*
 * Mirrors the library's general document data in a local class. The copy constructor takes each
 * scalar field as it is and wraps the stamp data in a local DatiBollo. It rebuilds the
 * withholding, pension fund and discount/surcharge lists item by item into local wrapper types.
 * The parameterless constructor leaves every reference property null, for a serializer or a caller
 * to fill in. Two XmlIgnore helpers give trimmed views of the type and number strings without
 * adding elements to the XML output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;
using InvoiceVelderen.Common;

namespace InvoiceVelderen.Body
{
    public class DatiGeneraliDocumento
    {
        public DatiGeneraliDocumento()
        {
        }

        /// <summary>
        /// The argument and its DatiRitenuta, DatiCassaPrevidenziale and ScontoMaggiorazione lists
        /// must not be null, because Select throws on a null source.
        /// </summary>
        public DatiGeneraliDocumento(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento datiGeneraliDocumento)
        {
            Arrotondamento = datiGeneraliDocumento.Arrotondamento;
            Art73 = datiGeneraliDocumento.Art73;
            Causale = datiGeneraliDocumento.Causale;
            Data = datiGeneraliDocumento.Data;
            DatiBollo = new DatiBollo(datiGeneraliDocumento.DatiBollo);
            DatiRitenuta = new List<DatiRitenuta>(datiGeneraliDocumento.DatiRitenuta.Select(x => new DatiRitenuta(x)));
            Divisa = datiGeneraliDocumento.Divisa;
            ImportoTotaleDocumento = datiGeneraliDocumento.ImportoTotaleDocumento;
            Numero = datiGeneraliDocumento.Numero;
            DatiCassaPrevidenziale = new List<DatiCassaPrevidenziale>(datiGeneraliDocumento.DatiCassaPrevidenziale.Select(x => new DatiCassaPrevidenziale(x)));
            ScontoMaggiorazione = new List<InvoiceVelderen.Common.ScontoMaggiorazione>(datiGeneraliDocumento.ScontoMaggiorazione.Select(x => new InvoiceVelderen.Common.ScontoMaggiorazione(x)));
            TipoDocumento = datiGeneraliDocumento.TipoDocumento;
        }

        public string TipoDocumento { get; set; }

        [XmlIgnore]
        public string TipoDocumentoTrim => TipoDocumento?.Trim();

        public string Divisa { get; set; }

        public DateTime Data { get; set; }

        public string Numero { get; set; }

        /// <summary>
        /// Returns null when Numero is null; " 12 " yields "12".
        /// </summary>
        [XmlIgnore]
        public string NumeroTrim => Numero?.Trim();

        public List<DatiRitenuta> DatiRitenuta { get; set; }

        public DatiBollo DatiBollo { get; set; }

        public List<DatiCassaPrevidenziale> DatiCassaPrevidenziale { get; set; }

        public List<InvoiceVelderen.Common.ScontoMaggiorazione> ScontoMaggiorazione { get; set; }

        public decimal? ImportoTotaleDocumento { get; set; }

        public decimal? Arrotondamento { get; set; }

        /// <summary>
        /// The copy constructor assigns this directly, instead of rebuilding it through Select like
        /// the other lists.
        /// </summary>
        public List<string> Causale { get; set; }

        public string Art73 { get; set; }
    }
}

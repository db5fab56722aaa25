/*
 * Converts the library's transport data into a local class. Scalar fields such as counts, weights,
 * dates and text are copied as they are. The carrier details and the delivery address are each
 * wrapped in a new local object. The parameterless constructor leaves both nested objects null.
 * Each property carries a DataProperty attribute from the FatturaElettronica core library.
 */
using System;
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali;

namespace InvoiceVelderen.Body
{
    public class DatiTrasporto
    {
        public DatiTrasporto()
        {
        }

        /// <summary>
        /// The argument must not be null. The two nested wrappers are built even when the source's
        /// carrier or address is null, so their own constructors decide how that case is handled.
        /// </summary>
        public DatiTrasporto(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali.DatiTrasporto datiTrasporto)
        {
            CausaleTrasporto = datiTrasporto.CausaleTrasporto;
            DataInizioTrasporto = datiTrasporto.DataInizioTrasporto;
            DataOraConsegna = datiTrasporto.DataOraConsegna;
            DataOraRitiro = datiTrasporto.DataOraRitiro;
            DatiAnagraficiVettore = new DatiAnagraficiVettore(datiTrasporto.DatiAnagraficiVettore);
            Descrizione = datiTrasporto.Descrizione;
            IndirizzoResa = new IndirizzoResa(datiTrasporto.IndirizzoResa);
            MezzoTrasporto = datiTrasporto.MezzoTrasporto;
            NumeroColli = datiTrasporto.NumeroColli;
            PesoLordo = datiTrasporto.PesoLordo;
            PesoNetto = datiTrasporto.PesoNetto;
            TipoResa = datiTrasporto.TipoResa;
            UnitaMisuraPeso = datiTrasporto.UnitaMisuraPeso;
        }

        [DataProperty(33)]
        public DatiAnagraficiVettore DatiAnagraficiVettore { get; set; }

        [DataProperty(39)]
        public string MezzoTrasporto { get; set; }

        [DataProperty(45)]
        public string CausaleTrasporto { get; set; }

        [DataProperty(51)]
        public int? NumeroColli { get; set; }

        [DataProperty(57)]
        public string Descrizione { get; set; }

        [DataProperty(63)]
        public string UnitaMisuraPeso { get; set; }

        [DataProperty(69)]
        public decimal? PesoLordo { get; set; }

        [DataProperty(75)]
        public decimal? PesoNetto { get; set; }

        [DataProperty(81)]
        [IgnoreXmlDateFormat]
        public DateTime? DataOraRitiro { get; set; }

        /// <summary>
        /// Unlike DataOraRitiro and DataOraConsegna, this date has no IgnoreXmlDateFormat
        /// attribute.
        /// </summary>
        [DataProperty(88)]
        public DateTime? DataInizioTrasporto { get; set; }

        [DataProperty(94)]
        public string TipoResa { get; set; }

        [DataProperty(100)]
        public IndirizzoResa IndirizzoResa { get; set; }

        [DataProperty(106)]
        [IgnoreXmlDateFormat]
        public DateTime? DataOraConsegna { get; set; }
    }
}

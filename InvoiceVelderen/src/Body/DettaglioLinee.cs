/*
 * Holds one invoice line from the body's goods-and-services data as a plain object with settable
 * properties, each tagged with a DataProperty attribute. One constructor builds an empty instance
 * and the other copies a line from the FatturaElettronica library's ordinary-invoice model. The
 * article-code and other-management-data lists are rebuilt element by element through their own
 * constructors, while every other value is assigned as it stands.
 */
using FatturaElettronica;
using FatturaElettronica.Common;
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria;
using InvoiceVelderen.Body;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InvoiceVelderen.Body
{
    public class DettaglioLinee
    {
        /// <summary>
        /// Leaves every property at its default, so the three lists stay null and the decimals stay
        /// 0 until set.
        /// </summary>
        public DettaglioLinee()
        {
        }

        /// <summary>
        /// Reads each property of the library line once. A null source list for CodiceArticolo or
        /// AltriDatiGestionali makes Select throw ArgumentNullException.
        /// </summary>
        public DettaglioLinee(FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee dettaglioLinee)
        {
            NumeroLinea = dettaglioLinee.NumeroLinea;
            TipoCessionePrestazione = dettaglioLinee.TipoCessionePrestazione;
            // Wraps each source item, so a line with two article codes yields a new list of two
            // CodiceArticolo objects.
            CodiceArticolo = new List<CodiceArticolo>(dettaglioLinee.CodiceArticolo.Select(x => new CodiceArticolo(x)));
            Descrizione = dettaglioLinee.Descrizione;
            Quantita = dettaglioLinee.Quantita;
            UnitaMisura = dettaglioLinee.UnitaMisura;
            DataInizioPeriodo = dettaglioLinee.DataInizioPeriodo;
            DataFinePeriodo = dettaglioLinee.DataFinePeriodo;
            PrezzoUnitario = dettaglioLinee.PrezzoUnitario;
            // Unlike the two wrapped lists, the discount and surcharge list is assigned as is
            // rather than rebuilt item by item.
            ScontoMaggiorazione = dettaglioLinee.ScontoMaggiorazione;
            PrezzoTotale = dettaglioLinee.PrezzoTotale;
            AliquotaIVA = dettaglioLinee.AliquotaIVA;
            Ritenuta = dettaglioLinee.Ritenuta;
            Natura = dettaglioLinee.Natura;
            RiferimentoAmministrazione = dettaglioLinee.RiferimentoAmministrazione;
            AltriDatiGestionali = new List<AltriDatiGestionali>(dettaglioLinee.AltriDatiGestionali.Select(x => new AltriDatiGestionali(x)));
        }

        [DataProperty(38)]
        public int NumeroLinea { get; set; }

        [DataProperty(44)]
        public string TipoCessionePrestazione { get; set; }

        [DataProperty(50)]
        public List<CodiceArticolo> CodiceArticolo { get; set; }

        [DataProperty(57)]
        public string Descrizione { get; set; }

        /// <summary>
        /// Quantity and the period dates are nullable, so a line without them keeps null instead of
        /// 0 or DateTime.MinValue.
        /// </summary>
        [DataProperty(63)]
        public decimal? Quantita { get; set; }

        [DataProperty(69)]
        public string UnitaMisura { get; set; }

        [DataProperty(75)]
        public DateTime? DataInizioPeriodo { get; set; }

        [DataProperty(81)]
        public DateTime? DataFinePeriodo { get; set; }

        /// <summary>
        /// Unit price, total price and VAT rate are non-nullable, so a line that omits them still
        /// holds 0.
        /// </summary>
        [DataProperty(87)]
        public decimal PrezzoUnitario { get; set; }

        [DataProperty(94)]
        public List<ScontoMaggiorazione> ScontoMaggiorazione { get; set; }

        [DataProperty(100)]
        public decimal PrezzoTotale { get; set; }

        [DataProperty(106)]
        public decimal AliquotaIVA { get; set; }

        [DataProperty(112)]
        public string Ritenuta { get; set; }

        [DataProperty(118)]
        public string Natura { get; set; }

        [DataProperty(124)]
        public string RiferimentoAmministrazione { get; set; }

        [DataProperty(131)]
        public List<AltriDatiGestionali> AltriDatiGestionali { get; set; }
    }
}

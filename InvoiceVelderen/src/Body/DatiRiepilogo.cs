/*
 * Mirrors one XmlForm summary record as a standalone object with the same eight properties, each
 * tagged with a DataProperty attribute from FatturaElettronica.Core. It is either built empty and
 * filled through the setters, or built in one step by the converting constructor.
 */
using FatturaElettronica.Core;
using XmlForm = FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi.DatiRiepilogo;

namespace InvoiceVelderen.Body
{
    public class DatiRiepilogo
    {
        public DatiRiepilogo()
        {
        }

        /// <summary>
        /// Copies field by field, and every value is a decimal or string, so later edits to the
        /// source do not reach this object. A null argument throws NullReferenceException on the
        /// first read.
        /// </summary>
        public DatiRiepilogo(XmlForm datiRiepilogo)
        {
            AliquotaIVA = datiRiepilogo.AliquotaIVA;
            Natura = datiRiepilogo.Natura;
            SpeseAccessorie = datiRiepilogo.SpeseAccessorie;
            Arrotondamento = datiRiepilogo.Arrotondamento;
            ImponibileImporto = datiRiepilogo.ImponibileImporto;
            Imposta = datiRiepilogo.Imposta;
            EsigibilitaIVA = datiRiepilogo.EsigibilitaIVA;
            RiferimentoNormativo = datiRiepilogo.RiferimentoNormativo;
        }

        [DataProperty(27)]
        public decimal AliquotaIVA { get; set; }

        [DataProperty(33)]
        public string Natura { get; set; }

        /// <summary>
        /// Nullable, unlike AliquotaIVA, so a null from the source or the empty constructor is kept
        /// instead of reading as 0.
        /// </summary>
        [DataProperty(39)]
        public decimal? SpeseAccessorie { get; set; }

 
        [DataProperty(45)]
        public decimal? Arrotondamento { get; set; }

        [DataProperty(52)]
        public decimal ImponibileImporto { get; set; }

        [DataProperty(58)]
        public decimal Imposta { get; set; }

        [DataProperty(64)]
        public string EsigibilitaIVA { get; set; }

        [DataProperty(70)]
        public string RiferimentoNormativo { get; set; }
    }
}

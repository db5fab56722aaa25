/*
 * Holds the REA registration values copied one by one from the library's IscrizioneREA: Ufficio,
 * NumeroREA, an optional CapitaleSociale, SocioUnico and StatoLiquidazione.
 */
using FatturaElettronica.Core;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore;

namespace InvoiceVelderen.Header
{
    public class IscrizioneREA
    {
        public IscrizioneREA() { }

        /// <summary>
        /// Reads every value directly, so CedentePrestatore's constructor needs a non-null
        /// IscrizioneREA in its source.
        /// </summary>
        public IscrizioneREA(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore.IscrizioneREA iscrizioneREA)
        {
            this.Ufficio = iscrizioneREA.Ufficio;
            this.NumeroREA = iscrizioneREA.NumeroREA;
            this.CapitaleSociale = iscrizioneREA.CapitaleSociale;
            this.SocioUnico = iscrizioneREA.SocioUnico;
            this.StatoLiquidazione = iscrizioneREA.StatoLiquidazione;
        }

        #region data structure

        [DataProperty(27)]
        public string Ufficio { get; set; }


        [DataProperty(33)]
        public string NumeroREA { get; set; }


        /// <summary>
        /// Nullable, so an absent value stays null rather than zero.
        /// </summary>
        [DataProperty(39)]
        public decimal? CapitaleSociale { get; set; }


        [DataProperty(45)]
        public string SocioUnico { get; set; }


        [DataProperty(51)]
        public string StatoLiquidazione { get; set; }

        #endregion

    }
}

/*
 * Groups a party's header data: DatiAnagrafici, Sede, StabileOrganizzazione, IscrizioneREA and
 * Contatti are each built by passing the matching library sub-object to that wrapper's own
 * converting constructor.
 */
namespace InvoiceVelderen.Header
{
    public class CedentePrestatore
    {
        public CedentePrestatore() { }

        public CedentePrestatore(FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore.CedentePrestatore cedentePrestatore)
        {
            this.DatiAnagrafici = new DatiAnagraficiCedentePrestatore(cedentePrestatore.DatiAnagrafici);
            this.Sede = new SedeCedentePrestatore(cedentePrestatore.Sede);
            // Built unconditionally, so the source must supply a StabileOrganizzazione object; a
            // null one throws inside the Località constructor.
            this.StabileOrganizzazione = new InvoiceVelderen.Common.StabileOrganizzazione(cedentePrestatore.StabileOrganizzazione);
            this.IscrizioneREA = new IscrizioneREA(cedentePrestatore.IscrizioneREA);
            this.Contatti = new Contatti(cedentePrestatore.Contatti);
        }

        #region data structure

        public DatiAnagraficiCedentePrestatore DatiAnagrafici { get; set; }


        public SedeCedentePrestatore Sede { get; set; }


        public InvoiceVelderen.Common.StabileOrganizzazione StabileOrganizzazione { get; set; }


        public IscrizioneREA IscrizioneREA { get; set; }


        public Contatti Contatti { get; set; }


        /// <summary>
        /// Not set by the converting constructor, so it stays null unless assigned afterwards.
        /// </summary>
        public string RiferimentoAmministrazione { get; set; }

        #endregion
    }
}

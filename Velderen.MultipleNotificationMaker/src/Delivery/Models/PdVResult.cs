using System;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    /// <summary>
    /// Classe per l'esito del pacchetto elaborato
    /// </summary>
    public class PdVResult
    {
        /// <summary>
        /// Data di elaborazione dell'elemento
        /// </summary>
        public DateTime ElaborationTime { get; set; }
        /// <summary>
        /// Codice di ritorno per l'elemento
        /// </summary>
        /// <remarks>
        /// Se specificato, si usera' il metodo ToString() per il recupero del 
        /// codice di ritorno
        /// </remarks>
        public ReturnCodeType ReturnCode { get; set; }
        /// <summary>
        /// Stringa di ritorno
        /// </summary>
        public string ReturnString { get; set; }
        /// <summary>
        /// Stringa di errore
        /// </summary>
        public string ReturnErr { get; set; }
        /// <summary>
        /// GUID associato all'elemento nella tabella FE_IN_OUT(SabSet)
        /// </summary>
        public Guid ReturnId { get; set; }
    }
}

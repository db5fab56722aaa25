using System;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    /// <summary>
    /// Classe contenente informazioni sul processo
    /// di ricezione del pacchetto
    /// </summary>
    public class PdvPackageProcess
    {
        /// <summary>
        /// Data di ricezione del pacchetto
        /// </summary>
        public DateTime ImportedTime { get; set; }
        /// <summary>
        /// Origine dell'invio del pacchetto.
        /// </summary>
        public string Origin { get; set; }
    }
}

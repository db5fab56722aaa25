using System;

namespace Velderen.MultipleNotificationMaker.Delivery.Models
{
    /// <summary>
    /// Classe per gli esiti dei file estesa a partire dal file di base
    /// </summary>
    public class PdvFileResult
    {
        /// <summary>
        /// Nome del file elaborato
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Tipo di formato del file
        /// </summary>
        /// <example>
        /// application/pdf,text/xml
        /// </example>
        public string MimeType { get; set; }
        /// <summary>
        /// Specifica se il file e' firmato
        /// </summary>
        public bool Signed { get; set; }
        /// <summary>
        /// Specifica se il file puo' essere spedito al cliente finale
        /// o meno
        /// </summary>
        public bool Send { get; set; }
        /// <summary>
        /// Tipo di hash del file generato
        /// </summary>
        /// <example>
        /// SHA-256
        /// </example>
        public string HashType { get; set; }
        /// <summary>
        /// Stringa gash del file
        /// </summary>
        /// <remarks>
        /// Va generata a livello di provider
        /// </remarks>
        public string HashValue { get; set; }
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
        /// <summary>
        /// Data di esercizio del punto in tabella FE_IN_OUT
        /// </summary>
        public DateTime ExerciseDate { get; set; }
    }
}

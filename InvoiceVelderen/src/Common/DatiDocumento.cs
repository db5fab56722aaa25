/*
 * Carries one document reference's identifying strings, optional date and list of line numbers,
 * copied field by field from the library's DatiDocumento by the converting constructor; nothing is
 * computed or checked here.
 */
using FatturaElettronica.Core;
using System;
using System.Collections.Generic;

namespace InvoiceVelderen.Common
{
    public class DatiDocumento
    {
        #region constructor
        public DatiDocumento() { }

        public DatiDocumento(FatturaElettronica.Common.DatiDocumento datiDocumento)
        {
            this.CodiceCIG = datiDocumento.CodiceCIG;
            this.CodiceCommessaConvenzione = datiDocumento.CodiceCommessaConvenzione;
            this.CodiceCUP = datiDocumento.CodiceCUP;
            this.Data = datiDocumento.Data;
            this.IdDocumento = datiDocumento.IdDocumento;
            this.NumItem = datiDocumento.NumItem;
            // The list reference returned by the source is stored as is; no new list is created
            // here.
            this.RiferimentoNumeroLinea = datiDocumento.RiferimentoNumeroLinea;
        }

        #endregion

        #region data structure

        [DataProperty(32)]
        public List<int> RiferimentoNumeroLinea { get; set; }


        [DataProperty(38)]
        public string IdDocumento { get; set; }


        /// <summary>
        /// Nullable, so a document without a date keeps null here.
        /// </summary>
        [DataProperty(44)]
        public DateTime? Data { get; set; }


        [DataProperty(52)]
        public string NumItem { get; set; }


        [DataProperty(58)]
        public string CodiceCommessaConvenzione { get; set; }


        [DataProperty(64)]
        public string CodiceCUP { get; set; }


        [DataProperty(70)]
        public string CodiceCIG { get; set; }

        #endregion

    }
}

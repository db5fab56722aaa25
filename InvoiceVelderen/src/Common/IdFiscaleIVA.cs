/*
 * Holds IdPaese and IdCodice, copied from the library's IdFiscaleIVA, with trimmed views that stay
 * null when the stored value is null and that XmlSerializer skips; IdTrasmittente reuses this
 * copying through inheritance.
 */
using FatturaElettronica.Core;
using System;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Common
{
    public class IdFiscaleIVA
    {
        public IdFiscaleIVA() { }

        public IdFiscaleIVA(FatturaElettronica.Common.IdFiscaleIVA idFiscaleIVA)
        {
            this.IdPaese = idFiscaleIVA.IdPaese;
            this.IdCodice = idFiscaleIVA.IdCodice;
        }

        #region data structure

        [DataProperty(26)]
        public string IdPaese { get; set; }

        [Serialization.XmlIgnore]
        public string IdPaeseTrim { get { return this.IdPaese?.Trim(); } }


        [DataProperty(35)]
        public string IdCodice { get; set; }

        [Serialization.XmlIgnore]
        public string IdCodiceTrim { get { return this.IdCodice?.Trim(); } }

        #endregion

    }
}

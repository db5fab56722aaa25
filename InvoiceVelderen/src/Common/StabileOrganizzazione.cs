/*
 * Concrete Località with nothing of its own: the converting constructor hands the library's
 * StabileOrganizzazione to the base, which copies all six location fields.
 */
using FatturaElettronica.Common;
using FatturaElettronica.Core;
using Serialization = System.Xml.Serialization;

namespace InvoiceVelderen.Common
{
    public class StabileOrganizzazione : Località
    {
        public StabileOrganizzazione() { }

        public StabileOrganizzazione(FatturaElettronica.Common.StabileOrganizzazione stabileOrganizzazione) : base(stabileOrganizzazione)
        {
           

        }

        #region data structure

        #endregion
    }
}

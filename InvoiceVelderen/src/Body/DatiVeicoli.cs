/*
 * Holds a copy of an XmlForm's Data and TotalePercorso, filled by the converting constructor or
 * through the setters after the empty one, where both start as null.
 */
using FatturaElettronica.Core;
using System;
using XmlForm = FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiVeicoli.DatiVeicoli;

namespace InvoiceVelderen.Body
{
    public class DatiVeicoli
    {
        public DatiVeicoli()
        {
        }

        public DatiVeicoli(XmlForm datiVeicoli)
        {
            Data = datiVeicoli.Data;
            TotalePercorso = datiVeicoli.TotalePercorso;
        }

        [DataProperty(22)]
        public DateTime? Data { get; set; }
 
        [DataProperty(28)]
        public string TotalePercorso { get; set; }
    }
}

/*
 * Holds a party's Denominazione, Nome, Cognome and CognomeNome strings, copied from the library
 * type by the converting constructor, plus read-only trimmed views that XmlSerializer skips.
 */
using FatturaElettronica.Core;
using System;

namespace InvoiceVelderen.Common
{
    public class DenominazioneNomeCognome
    {
        public DenominazioneNomeCognome() { }

        public DenominazioneNomeCognome(FatturaElettronica.Common.DenominazioneNomeCognome denominazioneNomeCognome)
        {
            this.Denominazione = denominazioneNomeCognome.Denominazione;
            this.Nome = denominazioneNomeCognome.Nome;
            this.Cognome = denominazioneNomeCognome.Cognome;
            this.CognomeNome = denominazioneNomeCognome.CognomeNome;
    }

        #region data structure

        [DataProperty(27)]
        public string Denominazione { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string DenominazioneTrim { get { return this.Denominazione?.Trim(); } }


        [DataProperty(36)]
        public string Nome { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string NomeTrim { get { return this.Nome?.Trim(); } }


        [DataProperty(45)]
        public string Cognome { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string CognomeTrim { get { return this.Cognome?.Trim(); } }


        public string CognomeNome { get; set; }

        /// <summary>
        /// Built from Cognome and Nome rather than from the stored CognomeNome: each side is
        /// trimmed and the two are joined by one space, and a null side becomes an empty string, so
        /// Cognome " Ab " with Nome null gives "Ab " and both null give a single space.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string CognomeNomeTrim { get { return this.Cognome?.Trim() + " " + this.Nome?.Trim(); } }

        #endregion
    }
}

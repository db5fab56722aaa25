// Stand-in for the FatturaElettronica library's Common namespace (the library is not served): the
// invoice parts shared by header and body, with the members InvoiceVelderen reads.
using System;
using System.Collections.Generic;
using FatturaElettronica.Core;

namespace FatturaElettronica.Common
{
    public class IdFiscaleIVA : BaseClassSerializable
    {
        public string IdPaese { get; set; }
        public string IdCodice { get; set; }
    }

    public class DenominazioneNomeCognome : BaseClassSerializable
    {
        public string Denominazione { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }

        /// <summary>
        /// Surname and name joined by a space; null when both are missing.
        /// </summary>
        public string CognomeNome
        {
            get { return Cognome == null && Nome == null ? null : (Cognome + " " + Nome).Trim(); }
        }
    }

    public class Anagrafica : DenominazioneNomeCognome
    {
        public string Titolo { get; set; }
        public string CodEORI { get; set; }
    }

    public class DatiAnagrafici : BaseClassSerializable
    {
        public IdFiscaleIVA IdFiscaleIVA { get; set; }
        public string CodiceFiscale { get; set; }
        public Anagrafica Anagrafica { get; set; }
    }

    public class DatiDocumento : BaseClassSerializable
    {
        public List<int> RiferimentoNumeroLinea { get; set; }
        public string IdDocumento { get; set; }
        public DateTime? Data { get; set; }
        public string NumItem { get; set; }
        public string CodiceCommessaConvenzione { get; set; }
        public string CodiceCUP { get; set; }
        public string CodiceCIG { get; set; }
    }

    public class Località : BaseClassSerializable
    {
        public string Indirizzo { get; set; }
        public string NumeroCivico { get; set; }
        public string CAP { get; set; }
        public string Comune { get; set; }
        public string Provincia { get; set; }
        public string Nazione { get; set; }
    }

    public class StabileOrganizzazione : Località
    {
    }

    public class ScontoMaggiorazione : BaseClassSerializable
    {
        public string Tipo { get; set; }
        public decimal? Percentuale { get; set; }
        public decimal? Importo { get; set; }
    }

    public class Allegati : BaseClassSerializable
    {
        public string NomeAttachment { get; set; }
        public string AlgoritmoCompressione { get; set; }
        public string FormatoAttachment { get; set; }
        public string DescrizioneAttachment { get; set; }
        /// <summary>Decoded from the Base64 text of the element.</summary>
        public byte[] Attachment { get; set; }
    }

    public class RappresentanteFiscale : BaseClassSerializable
    {
        public DatiAnagrafici DatiAnagrafici { get; set; }
    }
}

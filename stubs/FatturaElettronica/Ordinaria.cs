// Stand-in for the FatturaElettronica library's Ordinaria namespaces (the library is not served):
// the ordinary invoice (FPA12/FPR12) with the header and body parts InvoiceVelderen reads.
// Parts that 019 also declares in InvoiceVelderen.Common (DatiAnagrafici, Località ...) live only in
// FatturaElettronica.Common, so no name here clashes with them.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FatturaElettronica.Common;
using FatturaElettronica.Core;

namespace FatturaElettronica.Ordinaria
{
    public class FatturaOrdinaria : FatturaBase
    {
        public FatturaElettronicaHeader.FatturaElettronicaHeader FatturaElettronicaHeader { get; set; }
        public List<FatturaElettronicaBody.FatturaElettronicaBody> FatturaElettronicaBody { get; set; }

        /// <summary>
        /// A new invoice whose transmission format is the one of the given kind (FPA12 or FPR12).
        /// </summary>
        public static FatturaOrdinaria CreateInstance(Defaults.Instance instance)
        {
            FatturaOrdinaria fattura = new FatturaOrdinaria();
            fattura.FatturaElettronicaHeader.DatiTrasmissione.FormatoTrasmissione =
                instance == Defaults.Instance.PubblicaAmministrazione ? "FPA12" : "FPR12";
            return fattura;
        }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader
{
    public class FatturaElettronicaHeader : BaseClassSerializable
    {
        public DatiTrasmissione.DatiTrasmissione DatiTrasmissione { get; set; }
        public CedentePrestatore.CedentePrestatore CedentePrestatore { get; set; }
        [XmlElement("RappresentanteFiscale")]
        public RappresentanteFiscale Rappresentante { get; set; }
        public CessionarioCommittente.CessionarioCommittente CessionarioCommittente { get; set; }
        public TerzoIntermediarioOSoggettoEmittente.TerzoIntermediarioOSoggettoEmittente TerzoIntermediarioOSoggettoEmittente { get; set; }
        public string SoggettoEmittente { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader.DatiTrasmissione
{
    public class DatiTrasmissione : BaseClassSerializable
    {
        public IdTrasmittente IdTrasmittente { get; set; }
        public string ProgressivoInvio { get; set; }
        public string FormatoTrasmissione { get; set; }
        public string CodiceDestinatario { get; set; }
        public ContattiTrasmittente ContattiTrasmittente { get; set; }
        public string PECDestinatario { get; set; }
    }

    public class IdTrasmittente : IdFiscaleIVA
    {
    }

    public class ContattiTrasmittente : BaseClassSerializable
    {
        public string Telefono { get; set; }
        public string Email { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CedentePrestatore
{
    public class CedentePrestatore : BaseClassSerializable
    {
        public DatiAnagraficiCedentePrestatore DatiAnagrafici { get; set; }
        public Località Sede { get; set; }
        public StabileOrganizzazione StabileOrganizzazione { get; set; }
        public IscrizioneREA IscrizioneREA { get; set; }
        public Contatti Contatti { get; set; }
    }

    public class DatiAnagraficiCedentePrestatore : DatiAnagrafici
    {
        public string AlboProfessionale { get; set; }
        public string ProvinciaAlbo { get; set; }
        public string NumeroIscrizioneAlbo { get; set; }
        public DateTime? DataIscrizioneAlbo { get; set; }
        public string RegimeFiscale { get; set; }
    }

    public class IscrizioneREA : BaseClassSerializable
    {
        public string Ufficio { get; set; }
        public string NumeroREA { get; set; }
        public decimal? CapitaleSociale { get; set; }
        public string SocioUnico { get; set; }
        public string StatoLiquidazione { get; set; }
    }

    public class Contatti : BaseClassSerializable
    {
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader.CessionarioCommittente
{
    public class CessionarioCommittente : BaseClassSerializable
    {
        public DatiAnagraficiCessionarioCommittente DatiAnagrafici { get; set; }
        public SedeCessionarioCommittente Sede { get; set; }
        public StabileOrganizzazione StabileOrganizzazione { get; set; }
        public RappresentanteFiscaleCessionarioCommittente RappresentanteFiscale { get; set; }
    }

    public class DatiAnagraficiCessionarioCommittente : DatiAnagrafici
    {
    }

    public class SedeCessionarioCommittente : Località
    {
    }

    public class RappresentanteFiscaleCessionarioCommittente : DenominazioneNomeCognome
    {
        public IdFiscaleIVA IdFiscaleIVA { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader.TerzoIntermediarioOSoggettoEmittente
{
    public class TerzoIntermediarioOSoggettoEmittente : BaseClassSerializable
    {
        public DatiAnagrafici DatiAnagrafici { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaBody
{
    public class FatturaElettronicaBody : BaseClassSerializable
    {
        public DatiGenerali.DatiGenerali DatiGenerali { get; set; }
        public DatiBeniServizi.DatiBeniServizi DatiBeniServizi { get; set; }
        public DatiVeicoli.DatiVeicoli DatiVeicoli { get; set; }
        public List<DatiPagamento.DatiPagamento> DatiPagamento { get; set; }
        public List<Allegati> Allegati { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiGenerali
{
    public class DatiGenerali : BaseClassSerializable
    {
        public DatiGeneraliDocumento DatiGeneraliDocumento { get; set; }
        public List<DatiOrdineAcquisto> DatiOrdineAcquisto { get; set; }
        public List<DatiContratto> DatiContratto { get; set; }
        public List<DatiConvenzione> DatiConvenzione { get; set; }
        public List<DatiRicezione> DatiRicezione { get; set; }
        public List<DatiFattureCollegate> DatiFattureCollegate { get; set; }
        public List<DatiSAL> DatiSAL { get; set; }
        public List<DatiDDT> DatiDDT { get; set; }
        public DatiTrasporto DatiTrasporto { get; set; }
        public FatturaPrincipale FatturaPrincipale { get; set; }
    }

    public class DatiGeneraliDocumento : BaseClassSerializable
    {
        public string TipoDocumento { get; set; }
        public string Divisa { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }
        public List<DatiRitenuta> DatiRitenuta { get; set; }
        public DatiBollo DatiBollo { get; set; }
        public List<DatiCassaPrevidenziale> DatiCassaPrevidenziale { get; set; }
        public List<ScontoMaggiorazione> ScontoMaggiorazione { get; set; }
        public decimal? ImportoTotaleDocumento { get; set; }
        public decimal? Arrotondamento { get; set; }
        public List<string> Causale { get; set; }
        public string Art73 { get; set; }
    }

    public class DatiRitenuta : BaseClassSerializable
    {
        public string TipoRitenuta { get; set; }
        public decimal? ImportoRitenuta { get; set; }
        public decimal? AliquotaRitenuta { get; set; }
        public string CausalePagamento { get; set; }
    }

    public class DatiBollo : BaseClassSerializable
    {
        public string BolloVirtuale { get; set; }
        public decimal? ImportoBollo { get; set; }
    }

    public class DatiCassaPrevidenziale : BaseClassSerializable
    {
        public string TipoCassa { get; set; }
        public decimal AlCassa { get; set; }
        public decimal ImportoContributoCassa { get; set; }
        public decimal ImponibileCassa { get; set; }
        public decimal AliquotaIVA { get; set; }
        public string Ritenuta { get; set; }
        public string Natura { get; set; }
        public string RiferimentoAmministrazione { get; set; }
    }

    public class DatiOrdineAcquisto : DatiDocumento
    {
    }

    public class DatiContratto : DatiDocumento
    {
    }

    public class DatiConvenzione : DatiDocumento
    {
    }

    public class DatiRicezione : DatiDocumento
    {
    }

    public class DatiFattureCollegate : DatiDocumento
    {
    }

    public class DatiSAL : BaseClassSerializable
    {
        public int RiferimentoFase { get; set; }
    }

    public class DatiDDT : BaseClassSerializable
    {
        public string NumeroDDT { get; set; }
        public DateTime DataDDT { get; set; }
        public List<int> RiferimentoNumeroLinea { get; set; }
    }

    public class DatiTrasporto : BaseClassSerializable
    {
        public DatiAnagraficiVettore DatiAnagraficiVettore { get; set; }
        public string MezzoTrasporto { get; set; }
        public string CausaleTrasporto { get; set; }
        public int? NumeroColli { get; set; }
        public string Descrizione { get; set; }
        public string UnitaMisuraPeso { get; set; }
        public decimal? PesoLordo { get; set; }
        public decimal? PesoNetto { get; set; }
        public DateTime? DataOraRitiro { get; set; }
        public DateTime? DataInizioTrasporto { get; set; }
        public string TipoResa { get; set; }
        public IndirizzoResa IndirizzoResa { get; set; }
        public DateTime? DataOraConsegna { get; set; }
    }

    public class DatiAnagraficiVettore : DatiAnagrafici
    {
        public string NumeroLicenzaGuida { get; set; }
    }

    public class IndirizzoResa : Località
    {
    }

    public class FatturaPrincipale : BaseClassSerializable
    {
        public string NumeroFatturaPrincipale { get; set; }
        public DateTime? DataFatturaPrincipale { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiBeniServizi
{
    public class DatiBeniServizi : BaseClassSerializable
    {
        public List<DettaglioLinee> DettaglioLinee { get; set; }
        public List<DatiRiepilogo> DatiRiepilogo { get; set; }
    }

    public class DettaglioLinee : BaseClassSerializable
    {
        public int NumeroLinea { get; set; }
        public string TipoCessionePrestazione { get; set; }
        public List<CodiceArticolo> CodiceArticolo { get; set; }
        public string Descrizione { get; set; }
        public decimal? Quantita { get; set; }
        public string UnitaMisura { get; set; }
        public DateTime? DataInizioPeriodo { get; set; }
        public DateTime? DataFinePeriodo { get; set; }
        public decimal PrezzoUnitario { get; set; }
        public List<ScontoMaggiorazione> ScontoMaggiorazione { get; set; }
        public decimal PrezzoTotale { get; set; }
        public decimal AliquotaIVA { get; set; }
        public string Ritenuta { get; set; }
        public string Natura { get; set; }
        public string RiferimentoAmministrazione { get; set; }
        public List<AltriDatiGestionali> AltriDatiGestionali { get; set; }
    }

    public class DatiRiepilogo : BaseClassSerializable
    {
        public decimal AliquotaIVA { get; set; }
        public string Natura { get; set; }
        public decimal? SpeseAccessorie { get; set; }
        public decimal? Arrotondamento { get; set; }
        public decimal ImponibileImporto { get; set; }
        public decimal Imposta { get; set; }
        public string EsigibilitaIVA { get; set; }
        public string RiferimentoNormativo { get; set; }
    }

    public class CodiceArticolo : BaseClassSerializable
    {
        public string CodiceTipo { get; set; }
        public string CodiceValore { get; set; }
    }

    public class AltriDatiGestionali : BaseClassSerializable
    {
        public string TipoDato { get; set; }
        public string RiferimentoTesto { get; set; }
        public decimal? RiferimentoNumero { get; set; }
        public DateTime? RiferimentoData { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiVeicoli
{
    public class DatiVeicoli : BaseClassSerializable
    {
        public DateTime? Data { get; set; }
        public string TotalePercorso { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaBody.DatiPagamento
{
    public class DatiPagamento : BaseClassSerializable
    {
        public string CondizioniPagamento { get; set; }
        public List<DettaglioPagamento> DettaglioPagamento { get; set; }
    }

    public class DettaglioPagamento : BaseClassSerializable
    {
        public string Beneficiario { get; set; }
        public string ModalitaPagamento { get; set; }
        public DateTime? DataRiferimentoTerminiPagamento { get; set; }
        public int? GiorniTerminiPagamento { get; set; }
        public DateTime? DataScadenzaPagamento { get; set; }
        public decimal ImportoPagamento { get; set; }
        public string CodUfficioPostale { get; set; }
        public string CognomeQuietanzante { get; set; }
        public string NomeQuietanzante { get; set; }
        public string CFQuietanzante { get; set; }
        public string TitoloQuietanzante { get; set; }
        public string IstitutoFinanziario { get; set; }
        public string IBAN { get; set; }
        public string ABI { get; set; }
        public string CAB { get; set; }
        public string BIC { get; set; }
        public decimal? ScontoPagamentoAnticipato { get; set; }
        public DateTime? DataLimitePagamentoAnticipato { get; set; }
        public decimal? PenalitaPagamentiRitardati { get; set; }
        public DateTime? DataDecorrenzaPenale { get; set; }
        public string CodicePagamento { get; set; }
    }
}

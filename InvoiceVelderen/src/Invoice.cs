/*
 * Turns FatturaPA XML into the program's own Invoice model in two ways. Ordinary invoices, plain
 * or in signed p7m files, are parsed by the FatturaElettronica library into a FatturaOrdinaria,
 * and the Invoice constructor copies its header and bodies into Header and Body objects.
 * Simplified (FSM10) invoices are loaded into an XmlDocument and read field by field with XPath
 * queries. Each query's root step holds a "***" placeholder, which is replaced by the prefix that
 * CreateNamespaceManager binds to the root namespace. GetSignatureType probes a file to tell
 * CAdES, XAdES and unsigned apart, and the p7m helpers return the extracted XML as a string or a
 * stream.
 */
using FatturaElettronica;
using FatturaElettronica.Extensions;
using FatturaElettronica.Ordinaria;
using InvoiceVelderen.Body;
using InvoiceVelderen.Common;
using InvoiceVelderen.Header;
using InvoiceVelderen.Managers;
using InvoiceVelderen.Mapping;
using InvoiceVelderen.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace InvoiceVelderen
{

    /// <summary>
    /// Gives XmlSerializer the element name FatturaElettronica with an empty namespace for this
    /// type.
    /// </summary>
    [XmlType(TypeName = "FatturaElettronica", Namespace = "")]
    public class Invoice
    {
        public string SistemaEmittente { get; set; }

        [XmlElement(ElementName = "FatturaElettronicaHeader")]
        public Header.Header Header { get; set; }

        [XmlElement(ElementName = "FatturaElettronicaBody")]
        public List<Body.Body> Body { get; set; }

        /// <summary>
        /// Copies the library model: the header is wrapped once and each FatturaElettronicaBody
        /// becomes one Body in the same order, so a file with two bodies gives a two-item list.
        /// </summary>
        public Invoice(FatturaOrdinaria fattura)
        {
            Header = new Header.Header(fattura.FatturaElettronicaHeader);
            Body = new List<Body.Body>(fattura.FatturaElettronicaBody.Select(x => new Body.Body(x)));
            SistemaEmittente = fattura.SistemaEmittente;
        }

        /// <summary>
        /// Needed by XmlSerializer and by the FSM10 reader, which fills the properties through an
        /// object initializer.
        /// </summary>
        public Invoice() { }

    }


    public class InvoiceReader
    {
        /// <summary>
        /// Both Read overloads build an empty FatturaOrdinaria with the library's Privati defaults,
        /// let the library fill it from the XML, then wrap it. The reader drops whitespace,
        /// comments and processing instructions before the library sees them.
        /// </summary>
        public virtual Invoice Read(string filePath)
        {
            FatturaOrdinaria fatturaOrdinaria = FatturaOrdinaria.CreateInstance(FatturaElettronica.Defaults.Instance.Privati);
            using (XmlReader reader = XmlReader.Create(filePath, new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
            }))
            {
                // The reader is disposed right after parsing, because the Invoice constructor
                // needs only the filled library object.
                fatturaOrdinaria.ReadXml(reader);
            }

            return new Invoice(fatturaOrdinaria);
        }

        /// <summary>
        /// Same as the path overload, but the reader wraps the caller's stream. With default
        /// settings XmlReader does not close that stream, so the caller still owns and disposes it.
        /// </summary>
        public virtual Invoice Read(Stream stream)
        {
            FatturaOrdinaria fatturaOrdinaria = FatturaOrdinaria.CreateInstance(FatturaElettronica.Defaults.Instance.Privati);

            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
            }))
            {
                fatturaOrdinaria.ReadXml(reader);
            }

            return new Invoice(fatturaOrdinaria);
        }

        /// <summary>
        /// Loads a simplified invoice into a DOM for the XPath mapping below. With XmlResolver set
        /// to null, the load resolves no external DTDs or entities.
        /// </summary>
        public virtual Invoice ReadFSM10(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filePath);

            return GetFSM10InvoiceFromXmlDocument(xmlDoc);
        }

        public virtual Invoice ReadFSM10(Stream stream)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(stream);

            return GetFSM10InvoiceFromXmlDocument(xmlDoc);
        }

        /// <summary>
        /// Extracts a signed simplified invoice through the library, serializes it again and
        /// returns the XML as a new UTF-8 MemoryStream positioned at 0, ready for
        /// ReadFSM10(Stream).
        /// </summary>
        public virtual Stream ReadSignedP7MFSM10(string filePath, bool validateSignature = false)
        {
            var fatturaSemplificata = FatturaElettronica.Semplificata.FatturaSemplificata.CreateInstance(FatturaElettronica.Defaults.Instance.Semplificata);
            fatturaSemplificata.ReadXmlSigned(filePath, validateSignature);

            // The root-name override makes the serializer write the library object inside a
            // wrapper element named FakeXmlRootToRemove.
            var serializer = new XmlSerializer(typeof(FatturaElettronica.Semplificata.FatturaSemplificata), new XmlRootAttribute("FakeXmlRootToRemove"));

            string serializedFsm = null;

            // Utf8StringWriter makes the XML declaration say utf-8, which matches the bytes that
            // Encoding.UTF8 produces below.
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, fatturaSemplificata);
                serializedFsm = writer.ToString();
                // Strips the exact text of the wrapper's opening and closing tags from the
                // serialized output.
                serializedFsm = serializedFsm.Replace("<FakeXmlRootToRemove>", "").Replace("</FakeXmlRootToRemove>", "");
            }

            var buffer = Encoding.UTF8.GetBytes(serializedFsm);

            return new MemoryStream(buffer);
        }

        /// <summary>
        /// Builds an Invoice by hand from the simplified layout. Every field comes from ReadNode,
        /// which returns null when the node is missing or empty, so absent elements leave null
        /// properties instead of failing. Seller name, VAT id, tax code and address sit directly
        /// under CedentePrestatore. The buyer's tax ids come from IdentificativiFiscali, and its
        /// name and address from AltriDatiIdentificativi.
        /// </summary>
        private Invoice GetFSM10InvoiceFromXmlDocument(XmlDocument xml)
        {
            var ns = CreateNamespaceManager(xml);

            XmlElement root = xml.DocumentElement;

            return new Invoice
            {
                SistemaEmittente = root.GetAttribute("SistemaEmittente"),
                Header = new Header.Header
                {
                    DatiTrasmissione = new DatiTrasmissione
                    {
                        CodiceDestinatario = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/DatiTrasmissione/CodiceDestinatario", xml, ns),
                        FormatoTrasmissione = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/DatiTrasmissione/FormatoTrasmissione", xml, ns),
                        ProgressivoInvio = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/DatiTrasmissione/ProgressivoInvio", xml, ns),
                        IdTrasmittente = new IdTrasmittente
                        {
                            IdCodice = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/DatiTrasmissione/IdTrasmittente/IdCodice", xml, ns),
                            IdPaese = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/DatiTrasmissione/IdTrasmittente/IdPaese", xml, ns),
                        }
                    },
                    CedentePrestatore = new CedentePrestatore
                    {
                        DatiAnagrafici = new DatiAnagraficiCedentePrestatore
                        {
                            Anagrafica = new Anagrafica
                            {
                                Cognome = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Cognome", xml, ns),
                                Nome = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Nome", xml, ns),
                                Denominazione = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Denominazione", xml, ns),
                            },
                            IdFiscaleIVA = new IdFiscaleIVA()
                            {
                                IdPaese = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/IdFiscaleIVA/IdPaese", xml, ns),
                                IdCodice = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/IdFiscaleIVA/IdCodice", xml, ns),
                            },
                            CodiceFiscale = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/CodiceFiscale", xml, ns),
                            RegimeFiscale = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/RegimeFiscale", xml, ns),
                        },
                        Sede = new SedeCedentePrestatore
                        {
                            Indirizzo = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Sede/Indirizzo", xml, ns),
                            Comune = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Sede/Comune", xml, ns),
                            Provincia = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Sede/Provincia", xml, ns),
                            CAP = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Sede/CAP", xml, ns),
                            Nazione = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CedentePrestatore/Sede/Nazione", xml, ns),
                        }
                    },
                    CessionarioCommittente = new CessionarioCommittente
                    {
                        DatiAnagrafici = new DatiAnagraficiCessionarioCommittente
                        {
                            CodiceFiscale = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/IdentificativiFiscali/CodiceFiscale", xml, ns),
                            IdFiscaleIVA = new IdFiscaleIVA()
                            {
                                IdPaese = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/IdentificativiFiscali/IdFiscaleIVA/IdPaese", xml, ns),
                                IdCodice = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/IdentificativiFiscali/IdFiscaleIVA/IdCodice", xml, ns),
                            },
                            Anagrafica = new Anagrafica
                            {
                                Cognome = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Cognome", xml, ns),
                                Nome = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Nome", xml, ns),
                                Denominazione = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Denominazione", xml, ns),
                            }
                        },
                        Sede = new SedeCessionarioCommittente
                        {
                            Indirizzo = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Sede/Indirizzo", xml, ns),
                            Comune = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Sede/Comune", xml, ns),
                            Provincia = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Sede/Provincia", xml, ns),
                            CAP = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Sede/CAP", xml, ns),
                            Nazione = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaHeader/CessionarioCommittente/AltriDatiIdentificativi/Sede/Nazione", xml, ns),
                        },
                    }
                },
                Body = new List<Body.Body>(
                    new Body.Body[]
                    {
                        new Body.Body
                        {
                            // Only the first FatturaElettronicaBody is read, since XPath positions
                            // start at 1. Causale, DatiDDT and DettaglioLinee get empty lists, so
                            // code that loops over them, such as InvoiceValidator.ValidateBody,
                            // finds no items instead of null.
                            DatiGenerali = new DatiGenerali
                            {
                                DatiGeneraliDocumento = new DatiGeneraliDocumento
                                {
                                    Numero = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaBody[1]/DatiGenerali/DatiGeneraliDocumento/Numero", xml, ns),
                                    Data = GetNodeAsDateTime("/***:FatturaElettronicaSemplificata/FatturaElettronicaBody[1]/DatiGenerali/DatiGeneraliDocumento/Data", xml, ns),
                                    TipoDocumento = ReadNode("/***:FatturaElettronicaSemplificata/FatturaElettronicaBody[1]/DatiGenerali/DatiGeneraliDocumento/TipoDocumento", xml, ns),
                                    Causale = new List<string>(),
                                },
                                DatiDDT = new List<DatiDDT>(),
                            },
                            DatiBeniServizi = new DatiBeniServizi
                            {
                                DatiRiepilogo = GetDatiRiepilogo("/***:FatturaElettronicaSemplificata/FatturaElettronicaBody[1]/DatiBeniServizi", xml, ns),
                                DettaglioLinee = new List<DettaglioLinee>(),
                            },
                            Allegati = GetAllegati("/***:FatturaElettronicaSemplificata/FatturaElettronicaBody[1]/Allegati", xml, ns),
                        }
                    }
                ),
            };
        }

        /// <summary>
        /// Collects the text of every node the query matches, in document order; no match gives an
        /// empty list.
        /// </summary>
        private List<string> ReadCausale(string xPathQuery, XmlDocument xml, NameSpaceValue ns)
        {
            var nodes = xml.SelectNodes(xPathQuery.Replace("***", ns.Name), ns.Manager);
            var list = new List<string>();

            foreach (XmlNode n in nodes)
                list.Add(n.InnerText);

            return list;
        }

        /// <summary>
        /// Each matched DatiBeniServizi node becomes one DatiRiepilogo, with Importo as the taxable
        /// amount and DatiIVA/Imposta as the tax, both read relative to that node. For example, two
        /// DatiBeniServizi blocks give two summary rows.
        /// </summary>
        private List<DatiRiepilogo> GetDatiRiepilogo(string xPathQuery, XmlDocument xml, NameSpaceValue ns)
        {
            var nodes = xml.SelectNodes(xPathQuery.Replace("***", ns.Name), ns.Manager);
            var list = new List<DatiRiepilogo>();

            foreach (XmlNode n in nodes)
            {
                list.Add(new DatiRiepilogo
                {
                    ImponibileImporto = GetNodeAsDecimal(n, "Importo"),
                    Imposta = GetNodeAsDecimal(n, "DatiIVA/Imposta")
                });
            }

            return list;

        }

        /// <summary>
        /// Adds one Allegati per matched node; a missing optional child leaves that property null.
        /// </summary>
        private List<Allegati> GetAllegati(string xPathQuery, XmlDocument xml, NameSpaceValue ns)
        {
            var nodes = xml.SelectNodes(xPathQuery.Replace("***", ns.Name), ns.Manager);
            var list = new List<Allegati>();

            foreach (XmlNode n in nodes)
            {

                // Attachment holds the ASCII bytes of the node text exactly as written; the text
                // is not decoded.
                list.Add(new Allegati
                {
                    NomeAttachment = n.SelectSingleNode("NomeAttachment")?.InnerText,
                    AlgoritmoCompressione = n.SelectSingleNode("AlgoritmoCompressione")?.InnerText,
                    Attachment = Encoding.ASCII.GetBytes(n.SelectSingleNode("Attachment")?.InnerText),
                    DescrizioneAttachment = n.SelectSingleNode("DescrizioneAttachment")?.InnerText,
                    FormatoAttachment = n.SelectSingleNode("FormatoAttachment")?.InnerText
                });
            }

            return list;

        }
        /// <summary>
        /// Reads a child relative to n, and a missing or empty node counts as 0.00. Parsing uses
        /// the invariant culture with NumberStyles.Any, so "1,234.50" gives 1234.50 whatever the
        /// machine culture.
        /// </summary>
        private decimal GetNodeAsDecimal(XmlNode n, string xPath)
        {
            var text = n.SelectSingleNode(xPath)?.InnerText;

            if (string.IsNullOrEmpty(text))
                return 0.00M;

            return decimal.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike the decimal helper, this passes no culture, so DateTime.Parse interprets the text
        /// with the current thread culture.
        /// </summary>
        private DateTime GetNodeAsDateTime(string xPathQuery, XmlDocument xml, NameSpaceValue ns)
        {
            return DateTime.Parse(ReadNode(xPathQuery, xml, ns));
        }

        /// <summary>
        /// Puts the namespace prefix in place of the "***" placeholder before querying. Missing
        /// nodes and nodes with empty text both give null, so callers never receive an empty
        /// string.
        /// </summary>
        private string ReadNode(string xPathQuery, XmlDocument xml, NameSpaceValue ns)
        {
            var node = xml.SelectSingleNode(xPathQuery.Replace("***", ns.Name), ns.Manager);
            if (IsNodeVAlid(node))
                return node.InnerText;
            return null;
        }

        private bool IsNodeVAlid(XmlNode node)
        {
            return node != null && !string.IsNullOrEmpty(node.InnerText);
        }

        /// <summary>
        /// Binds the prefix from ReadNamespacePrefix to the root element's namespace URI so that
        /// the placeholder step can match the root. Only that step carries a prefix; the later
        /// steps have none and match elements in no namespace.
        /// </summary>
        private NameSpaceValue CreateNamespaceManager(XmlDocument xml)
        {
            string nsPrefix = ReadNamespacePrefix(xml);

            XmlNamespaceManager xmlns = new XmlNamespaceManager(xml.NameTable);
            xmlns.AddNamespace(nsPrefix, xml.DocumentElement.NamespaceURI);

            return new NameSpaceValue
            {
                Manager = xmlns,
                Name = nsPrefix
            };
        }

        private string ReadNamespacePrefix(XmlDocument xml)
        {
            return xml.DocumentElement.Prefix != "" ? xml.DocumentElement.Prefix : "fake";
        }

        /// <summary>
        /// Pairs the namespace manager with the prefix that replaces "***" in each query; both are
        /// built once per document and shared by all the query helpers.
        /// </summary>
        private class NameSpaceValue
        {
            public XmlNamespaceManager Manager { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Reads a signed p7m ordinary invoice; validateSignature is passed straight to
        /// ReadXmlSigned.
        /// </summary>
        public virtual Invoice ReadSignedP7M(string filePath, bool validateSignature = false)
        {
            FatturaOrdinaria fatturaOrdinaria = FatturaOrdinaria.CreateInstance(FatturaElettronica.Defaults.Instance.Privati);
            fatturaOrdinaria.ReadXmlSigned(filePath, validateSignature);
            return new Invoice(fatturaOrdinaria);
        }

        /// <summary>
        /// Returns the XML extracted from a p7m file as a string. A plain StringWriter reports
        /// UTF-16, so this declaration says utf-16, unlike the one from ReadSignedP7MFSM10.
        /// </summary>
        public static string GetXmlFromP7M(string filePath, bool validateSignature = false)
        {
            FatturaOrdinaria fatturaOrdinaria = FatturaOrdinaria.CreateInstance(FatturaElettronica.Defaults.Instance.Privati);
            fatturaOrdinaria.ReadXmlSigned(filePath, validateSignature);
            XmlSerializer serializer = new XmlSerializer(typeof(FatturaOrdinaria));
            using (var sww = new StringWriter())
            {
                serializer.Serialize(sww, fatturaOrdinaria);
                return sww.ToString();
            }
        }

        /// <summary>
        /// Classifies a file by trying two probes in order. If the library can open it as a signed
        /// p7m, it is CAdES; otherwise, if it loads as XML containing a ds:Signature element, it is
        /// XAdES. An exception in either probe just moves on, and a missing file or one matching
        /// neither probe is Unsigned.
        /// </summary>
        public static InvoiceSignatureType GetSignatureType(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    FatturaOrdinaria fatturaOrdinaria = new FatturaOrdinaria();
                    fatturaOrdinaria.ReadXmlSigned(filePath, false);
                    return InvoiceSignatureType.CAdES;
                }
                catch (Exception)
                {

                }

                try
                {
                    var x = new XmlDocument();
                    x.PreserveWhitespace = true;
                    x.XmlResolver = null;

                    x.Load(filePath);

                    // GetElementsByTagName matches the qualified name, so only a Signature element
                    // written with the ds prefix counts.
                    var n = x.GetElementsByTagName("ds:Signature");

                    if (n.Count > 0)
                    {
                        return InvoiceSignatureType.XAdES;
                    }
                }
                catch (Exception)
                {

                }
            }

            return InvoiceSignatureType.Unsigned;

        }


    }
}

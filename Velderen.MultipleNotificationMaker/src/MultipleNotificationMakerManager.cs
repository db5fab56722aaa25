using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Velderen.MultipleNotificationMaker.Delivery.Models;
using Velderen.MultipleNotificationMaker.Extensions;
using Velderen.MultipleNotificationMaker.Interfaces;

namespace Velderen.MultipleNotificationMaker
{
    /// <summary>
    /// Builds the PdV notification object, serializes it to XML and writes it to disk.
    /// </summary>
    public class MultipleNotificationMakerManager : IMultipleNotificationMakerManager
    {
        /// <summary>
        /// Si occupa di generare il file di notifica multipla nel formato conosciuto
        /// da SDI
        /// </summary>
        /// <param name="idPackage">Identificativo univoco del pacchetto elaborato</param>
        /// <param name="resultPackage">Oggetto che contiene il risultato dell'elaborazione
        /// a livello di pacchetto</param>
        /// <param name="fileResults">Lista di oggetti di risultato per ogni file elaborato
        /// nel pacchetto</param>
        /// <param name="packageProcess">Oggetto contenente informazioni sul processo
        /// di ricezione del pacchetto</param>
/// <returns>Oggetto di tipo PdV rappresentativo della notifica multipla in formato XML</returns>
        public PdV CreateMultipleNotification(string idPackage, PdVResult resultPackage, IEnumerable<PdvFileResult> fileResults, PdvPackageProcess packageProcess)
        {
            // Every element is filled, using empty strings where there is no data, so the
            // serializer emits each one instead of skipping null members.
            PdV notification = new PdV()
            {
                //VERSIONE DELLO SCHEMA - A CURA DEL TITOLARE DELLO SCHEMA
                version = "1.0.0",

                SelfDescription = new PdVSelfDescription()
                {
                    //NUMERAZIONE PROGRESSIVA, UNIVOCA, CRECITENTE DELLE NOTIFICHE
                    ID = idPackage,
                    CreatingApplication = new PdVSelfDescriptionCreatingApplication()
                    {
                        //NOME DELL’APPLICAZIONE CHE GENERA IL FLUSSO 
                        Name = "FE DRARIMEX",
                        //NELLA VERSIONE, LE CIFRE SIGNIFICATIVE SONO COSI’ CODIFICATE: 
                        //XY(Z), DOVE: X = MAJOR, Y = MINOR, Z = BUILD (OPZIONALE)  
                        Version = "1.0.0.0",
                        //SOCIETA’ CHE HA ISTANZIATO L’ APPLICAZIONE 
                        Producer = "VELDEREN SPA"
                    },
                    SourceIdV = new PdVSelfDescriptionSourceIdV()
                    {
                        //IDENTIFICATIVO DEL VALORE DI VERIFICA (DI FORMATO) INTERNO AL DOCUMENTO 
                        //IL FORMATO HA UN URI UNIVOCO; ES: eComGroupValidator/2.0/1/6Ll884/2abc3401 
                        //IDENTIFICA IL VALORE DI VERIFICA DI FORMATO, CIOE’ LA STRINGA GENERATA 
                        //PROGRAMMATICAMente DIALOGANDO CON L’INIZIATORE DEL PROGETTO (EXCEL), A PARTIRE 
                        //DAI DATI DEL DOCUMENTO 
                        ID = string.Empty,

                        //PATH DEL DOCUMENTO INTERNO ALLA STRUTTURA LOGICA DEL CONTENITORE 
                        Path = string.Empty,

                        //STRINGA NORMATIVA CHE CONTIENE IL CODICE ALGORITMICO E IL CHECKSUM: EspressioneRegolareDellaStringadiVerifica 
                        Hash = new PdVSelfDescriptionSourceIdVHash()
                        {
                            Type = string.Empty,
                            Value = string.Empty
                        }
                    },
                    //DEVONO ESSERE IN STRUTTURA XML
                    MoreInfo = new PdVSelfDescriptionMoreInfo()
                    {
                        PdVType = "SUBFE",
                        DataOwner = new PdVSelfDescriptionMoreInfoDataOwner()
                        {
                            Name = string.Empty,
                            FiscalCode = string.Empty, //NON DOVREBBE ESSERLO!
                            VatNumber = string.Empty,
                            IdCompany = string.Empty
                        },
                        PdvProducer = new PdVSelfDescriptionMoreInfoPdvProducer()
                        {
                            Name = string.Empty,
                            FiscalCode = string.Empty, //NON DOVREBBE ESSERLO!
                            VatNumber = string.Empty
                        }

                    }
                },

                VdV = new PdVVdV()
                {
                    //GLI ID SONO CODIFICATI COME CAMPI DI TIPO INTEGER (NUMERO INTERO)
                    ID = idPackage,
                    VdVGroup = new PdVVdVVdVGroup()
                    {
                        //GLI ID SONO FORMATI ARBITRARI
                        ID = DocumentType.FTV.ToString(),
                        Label = string.Empty,
                        Description = string.Empty,
                    },
                    //DEVONO ESSERE IN STRUTTURA XML
                    MoreInfo = new PdVVdVMoreInfo()
                    {
                        Result = new PdVVdVMoreInfoResult()
                        {
                            TimeReference = new PdVVdVMoreInfoResultTimeReference()
                            {
                                TimeInfo = resultPackage.ElaborationTime.ToStringWithLocalOffset()
                            },
                            ReturnCode = GetReturnCodeFormatted(resultPackage.ReturnCode),
                            ReturnString = resultPackage.ReturnString.FormatAsCData(),
                            ReturnErr = resultPackage.ReturnErr.FormatAsCData(),
                            ReturnId = resultPackage.ReturnId.ToString()
                        },
                    }
                },

                Process = new PdVProcess()
                {
                    TimeReference = new PdVProcessTimeReference()
                    {
                        //ISTANTE DI GENERAZIONE DELLA NOTIFICA MULTIPLA
                        TimeInfo = packageProcess.ImportedTime.ToStringWithLocalOffset(),
                        //UN QUALSIASI TIMESTAMP CHE POSSA VENIRE USATO PER RICOSTRUIRE L'ISTANTE CORRENTE (FORMATO ISO 8601, AAAA-MM-GG HH:MM:SS +02:00)
                    },
                    //DEVONO ESSERE IN STRUTTURA XML
                    MoreInfo = new PdVProcessMoreInfo()
                    {
                        IpSource =  packageProcess.Origin,
                    }
                }
            };

            // One FileGroup per file result, in input order; an empty sequence gives an empty list
            // and no FileGroup elements.
            List<PdVFileGroup> fileGroupList = new List<PdVFileGroup>();

            // A null fileResults throws here, after the header has already been built.
            foreach (PdvFileResult fileR in fileResults)
            {
                // The file-level and group-level Result blocks are filled from the same file
                // result, so both carry the same time, code and id.
                fileGroupList.Add(new PdVFileGroup()
                {
                    File = new PdVFileGroupFile()
                    {
                        Path = fileR.FileName,
                        Hash = new PdVFileGroupFileHash()
                        {
                            Type = fileR.HashType,
                            Value = fileR.HashValue
                        },
                        MoreInfo = new PdVFileGroupFileMoreInfo()
                        {

                            //VALORI POSSIBILI
                            //– ‘I’ = Inserimento della struttura tra gli oggetti elaborati
                            //– ‘D’ = DELETE
                            //– ‘U’ = UPDATE
                            Function = "I",

                            //IDENTIFICATIVO UNIVOCO DELLA STRUTTURA ALL’ INTERNO DEL PDV CONTENITORE
                            //PUO’ COINCIDERE CON IL NOME DEL FILE
                            AttachId = fileR.FileName,

                            //VALORI POSSIBILI
                            //– ‘XPA’ = XML Payslip
                            //– ‘XDT’ = XML Document
                            AttachType = AttachmentType.XPA.ToString(),

                            //VALORI POSSIBILI
                            //– ‘application/pdf’
                            //– ‘image/tiff’
                            //– ‘image/jpeg’
                            //– ‘text/xml’
                            //– ‘’ = DEFAULT
                            MimeType = fileR.MimeType,

                            //ATTO ALLA DETERMINAZIONE DELL'ARMAZIONE DEGLI ATTACHMENT
                            //– ‘1’ = SOLO NOTIFICA/CONSULTABILE
                            //– ‘2’ = NOTIFICA/CONSULTABILE E FIRMATO (DI NORMA SI TROVA IN CADES)
                            //– ‘N’ = DEFAULT
                            Signed = fileR.Signed,

                            //IL FILE DI ATTACH DOVRA’ ESSERE SPEDITO AL CLIENTE FINALE O NO
                            Send = fileR.Send,

                            //ESISTE SOLO PER GLI SCARTI (FUTURO)
                            Result = new PdVFileGroupFileMoreInfoResult()
                            {
                                TimeReference = new PdVFileGroupFileMoreInfoResultTimeReference()
                                {
                                    TimeInfo = fileR.ElaborationTime.ToStringWithLocalOffset()
                                },
                                ReturnCode = GetReturnCodeFormatted(fileR.ReturnCode),
                                ReturnString = fileR.ReturnString.FormatAsCData(),
                                ReturnErr = fileR.ReturnErr.FormatAsCData(),
                                ReturnId = fileR.ReturnId.ToString()
                            }
                        }
                    },
                    //CONTIENE LE INFORMAZIONI SUPPLEMENTARI DEL GRUPPO DI STRUTTURE FILE
                    //DEVONO ESSERE IN STRUTTURA XML
                    MoreInfo = new PdVFileGroupMoreInfo()
                    {
                        ID = string.Format("fe_in_out{0}",fileR.ReturnId),
                        DocType = DocumentType.FTV.ToString(),
                        ExerciseDate = fileR.ExerciseDate.ToString("yyyy-MM-dd"),
                        //VALORI POSSIBILI
                        //– ‘I’ = Inserimento della struttura file nel gruppo
                        //– ‘D’ = DELETE
                        //– ‘U’ = UPDATE
                        Function = "I",
                        Result = new PdVFileGroupMoreInfoResult()
                        {
                            TimeReference = new PdVFileGroupMoreInfoResultTimeReference()
                            {
                                TimeInfo = fileR.ElaborationTime.ToStringWithLocalOffset()
                            },
                            ReturnCode = GetReturnCodeFormatted(fileR.ReturnCode),
                            ReturnString = fileR.ReturnString.FormatAsCData(),
                            ReturnErr = fileR.ReturnErr.FormatAsCData(),
                            ReturnId = fileR.ReturnId.ToString()
                        },
                        MetaData = ""
                    }
                });
            }

            // Assigned after the loop so an exception while enumerating leaves no partially filled
            // notification to return.
            notification.FileGroup = fileGroupList;
            return notification;
        }

        /// <summary>
        /// Si occupa di scrivere il file di notifica multipla
        /// </summary>
        /// <param name="notification">Oggetto contente la notifica multipla</param>
        /// <param name="destinationFilePath">Percorso del file di destinazione</param>
        public void SendMultipleNotification(PdV notification, string destinationFilePath)
        {
            // Serializes before touching the file system, so a serialization failure creates no
            // folder and no file.
            string xmlNotification = GetNotificationSerialized(notification);

            // GetDirectoryName returns empty for a bare file name, and the file is then written to
            // the current directory.
            string folder = Path.GetDirectoryName(destinationFilePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // Overwrites any existing file at the destination path.
            File.WriteAllText(destinationFilePath, xmlNotification, Encoding.UTF8);
        }

        /// <summary>
        /// Si occupa di generare la stringa rappresentativa della notifica
        /// multipla
        /// </summary>
        /// <param name="notification">Oggetto contente la notifica multipla</param>
        /// <returns>Stringa rappresentativa della notifica multipla</returns>
        public string GetNotificationSerialized(PdV notification)
        {
            // Builds a new serializer on every call.
            XmlSerializer ser = new XmlSerializer(typeof(PdV));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // No XML declaration is written, so the output starts directly with the PdV root
            // element.
            settings.OmitXmlDeclaration = true;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding the
            // xsi and xsd namespace declarations.
            ns.Add(string.Empty, string.Empty);


            
            // Utf8StringWriter is used for the XmlWriter output encoding.
            string serializedResult = string.Empty;
            using (Utility.Utf8StringWriter xmlStream = new Utility.Utf8StringWriter())
            {

                using (XmlWriter writer = XmlWriter.Create(xmlStream, settings))
                {
                    ser.Serialize(writer, notification,ns);
                    // Read inside the writer's using block; this depends on the serializer having
                    // already written the whole document into the StringWriter.
                    serializedResult = xmlStream.ToString();
                }
            }

            // The serializer escapes the CDATA markers that FormatAsCData places in the text, and
            // this restores them. [^<]*? stops at the first ]]&gt;, so it never spans two
            // sections. Example: &lt;![CDATA[a&gt;b]]&gt; becomes <![CDATA[a>b]]>.
            return Regex.Replace(serializedResult, @"&lt;!\[CDATA\[([^<]*?)\]\]&gt;", new MatchEvaluator(UnescapeCDataSection));
        }

        private static string UnescapeCDataSection(Match match)
        {
            // &lt;, &gt; and, last, &amp; are unescaped, so the section holds the text as given.
            return "<![CDATA[" + match.Groups[1].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&") + "]]>";
        }

        /// <summary>
        /// Writes the enum's numeric value with at least two digits: 3 gives "03" and 12 gives
        /// "12". Values of three or more digits are written in full.
        /// </summary>
        private string GetReturnCodeFormatted(ReturnCodeType code)
        {
            return string.Format("{0:00}",(int)code);
        }
    }
}

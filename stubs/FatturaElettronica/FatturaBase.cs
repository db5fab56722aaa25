// Stand-in for the FatturaElettronica library's root, Defaults and Extensions namespaces (the library
// is not served): the invoice base class, the instance kinds, and reading of CAdES-signed (.p7m)
// files through the framework's SignedCms.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using FatturaElettronica.Core;

namespace FatturaElettronica.Defaults
{
    public enum Instance
    {
        PubblicaAmministrazione,
        Privati,
        Semplificata
    }
}

namespace FatturaElettronica
{
    /// <summary>
    /// Root of an invoice document. It keeps the root element it read, and writes that element back
    /// when serialized.
    /// </summary>
    public abstract class FatturaBase : BaseClassSerializable, IXmlSerializable
    {
        private XmlElement document;

        public string SistemaEmittente { get; set; }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            document = (XmlElement)new XmlDocument().ReadNode(reader);
            SistemaEmittente = document.GetAttribute("SistemaEmittente");
            base.ReadXml(new XmlNodeReader(document));
        }

        public void WriteXml(XmlWriter writer)
        {
            if (document != null)
                writer.WriteNode(new XmlNodeReader(document), true);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }
}

namespace FatturaElettronica.Extensions
{
    public static class FatturaBaseExtensions
    {
        /// <summary>
        /// Reads an invoice out of a CAdES envelope, in DER or as Base64 text. Throws when the file
        /// is no such envelope; with validateSignature the signature itself is checked too.
        /// </summary>
        public static void ReadXmlSigned(this FatturaBase fattura, string filePath, bool validateSignature = true)
        {
            SignedCms signedCms = new SignedCms();
            try
            {
                signedCms.Decode(File.ReadAllBytes(filePath));
            }
            catch (CryptographicException)
            {
                signedCms.Decode(Convert.FromBase64String(File.ReadAllText(filePath)));
            }

            if (validateSignature)
                signedCms.CheckSignature(true);

            using (XmlReader reader = XmlReader.Create(new MemoryStream(signedCms.ContentInfo.Content), new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            }))
            {
                fattura.ReadXml(reader);
            }
        }
    }
}

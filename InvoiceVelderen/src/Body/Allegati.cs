/*
 * Wraps one attachment of an invoice body by copying its name, compression algorithm, format,
 * description and raw bytes from the library's Allegati type. The parameterless constructor leaves
 * every property null. The *Trim properties return whitespace-trimmed text when read and never
 * change the stored values.
 */
using FatturaElettronica.Core;
using System;

namespace InvoiceVelderen.Body
{
    public class Allegati
    {
        public Allegati(FatturaElettronica.Common.Allegati allegato) 
        {
            AlgoritmoCompressione = allegato.AlgoritmoCompressione;
            // The byte array reference is assigned, not cloned, so this object and the source
            // share the same buffer.
            Attachment = allegato.Attachment;
            DescrizioneAttachment = allegato.DescrizioneAttachment;
            FormatoAttachment = allegato.FormatoAttachment;
            NomeAttachment = allegato.NomeAttachment;
        }
        public Allegati()
        {

        }

        [DataProperty(24)]
        public string NomeAttachment { get; set; }

        /// <summary>
        /// A null name stays null through ?.; for example " doc.pdf " reads back as "doc.pdf".
        /// </summary>
        public string NomeAttachmentTrim => NomeAttachment?.Trim();

        [DataProperty(32)]
        public string AlgoritmoCompressione { get; set; }

        public string AlgoritmoCompressioneTrim => AlgoritmoCompressione?.Trim();

        [DataProperty(40)]
        public string FormatoAttachment { get; set; }

        public string FormatoAttachmentTrim => FormatoAttachment?.Trim();

        [DataProperty(48)]
        public string DescrizioneAttachment { get; set; }

        public string DescrizioneAttachmentTrim => DescrizioneAttachment?.Trim();

        [DataProperty(56)]
        public byte[] Attachment { get; set; }

    }
}

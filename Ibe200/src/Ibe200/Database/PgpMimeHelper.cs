/*
 * Sorts MIME parts into plain data, PGP messages or detached signatures, and rebuilds
 * PGP-protected MIME messages as plain MIME text, or runs one armored sign or encrypt step on a
 * PgpMessageProcessor. WriteMimeMessage walks the parts and uses ClassifyPgpData to pick a path
 * for each one. It repeats decryption on PGP parts, sends detached signatures to
 * VerifyDetachedSignature, and collects the results in a new MimeBuilder. The processor is shared
 * state, so each entry point first clears the input, output, temp-file and stream settings it does
 * not want carried over from an earlier call.
 */
namespace Ibe200.Database
{
    internal class PgpMimeHelper
    {
        /// <summary>
        /// Step kinds read by ExecuteProcessStep: 0 signs, 1 encrypts, 2 encrypts and signs; any
        /// other value runs no step but still copies the processor's output.
        /// </summary>
        public const int KindPlain = 0;

        public const int KindEmbedded = 1;

        public const int KindDetached = 2;

        /// <summary>
        /// Results of ClassifyPgpData; ContainsPgpData treats any result above DataPlain as PGP
        /// content.
        /// </summary>
        private const int DataPlain = 0;

        private const int DataPgpMessage = 1;

        private const int DataDetachedSignature = 2;

        /// <summary>
        /// The signature's key id goes to the processor as the detached-signature path, then the
        /// signature name is compared with each part's _RPA value. The _mgB argument subtracts 4,
        /// the length of the ".sig" suffix ClassifyPgpData requires before it returns
        /// DataDetachedSignature.
        /// </summary>
        private static void VerifyDetachedSignature(MimeBuilder message, PgpMessageProcessor processor, byte[] signature, TextBuffer signatureName)
        {
            bool found = false;

            TextBuffer buffer = new TextBuffer();
            PgpHelper.AppendKeyId(signature, signature.Length, buffer);

            processor.SetDetachedSignaturePath(buffer._Aac());

            buffer._q3(signatureName._J3E(), signatureName._MYd());
            buffer._mgB(signatureName._MYd() - 4);

            for (int index = 0; index < message._hdf(); index++)
            {
                if (buffer._0J(message._ZXe(index)._RPA()))
                {
                    found = true;

                    try
                    {
                        // Input stream and temp file are cleared so the processor verifies the
                        // in-memory part set next.
                        processor.SetInputStream(null);
                        processor.SetTempFileName(null);

                        processor.SetInputMessage(message._ZXe(index)._aW());
                        processor.VerifyMessage();
                    }
                    catch (EdiException)
                    {
                        // A failed verification moves on to the next part with a matching name;
                        // the first success returns at once.
                        continue;
                    }
                    return;
                }
            }
            processor.SetDetachedSignaturePath("");
            // Error 137 is raised only when some part matched but none verified; when no part
            // matched, the method returns without error.
            if (found)
                throw new EdiException(137, "Cannot find a valid signature of attachment \"" + signatureName._Aac() + "\".");
        }

        /// <summary>
        /// Uses the part's _RPA value and falls back to _cbb only when that leaves a length of zero
        /// or less.
        /// </summary>
        private static void GetPartName(MimeBuilder message, int index, TextBuffer name)
        {
            name._ogD(message._ZXe(index)._RPA());
            if (name._MYd() <= 0)
                name._ENd(message._ZXe(index)._cbb());
        }

        /// <summary>
        /// Returns true at the first part classified above DataPlain, and false for a message with
        /// no parts.
        /// </summary>
        public static bool ContainsPgpData(MimeBuilder message)
        {
            TextBuffer name = new TextBuffer();

            for (int index = 0; index < message._hdf(); index++)
            {
                // The shared name buffer is reset on each pass so one part's name never carries
                // into the next.
                name._nyB();
                GetPartName(message, index, name);

                if (ClassifyPgpData(message._ZXe(index)._aW(), name) > 0)
                    return true;
            }

            return false;
        }

        public static void LoadArmoredMessage(byte[] data, TextBuffer buffer)
        {
            buffer._RGc(data);
            int start = buffer._XFc("-----BEGIN PGP MESSAGE-----");
            // A marker found at position 0, or any result that is not positive, skips the _s5d
            // call.
            if (start > 0)
                buffer._s5d(start);
        }

        /// <summary>
        /// Returns the value of the first processor header whose key matches per _0J, or "" when no
        /// key matches.
        /// </summary>
        private static string GetHeaderValue(PgpMessageProcessor processor, string headerName)
        {
            int count = processor.GetMessageHeaders()._zNE();
            TextBuffer name = new TextBuffer();
            name._ogD(headerName);
            for (int index = 0; index < count; index++)
            {
                KeyValueText header = (KeyValueText)processor.GetMessageHeaders()._ikd(index);
                if (name._0J(header.GetKey()))
                    return header.GetValue();
            }
            return "";
        }

        /// <summary>
        /// Resets the processor's temp file, output file and both streams so decryption reads and
        /// writes only in-memory messages.
        /// </summary>
        public static void WriteMimeMessage(MimeBuilder message, PgpMessageProcessor processor, bool processAttachments, string tag, TextBuffer comment, TextBuffer output)
        {
            int partCount = message._hdf();
            processor.SetTempFileName(null);
            processor.SetOutputFileName(null);
            processor.SetInputStream(null);
            processor.SetOutputStream(null);

            MimeBuilder result = new MimeBuilder(null, message._Pd);
            result._HvE(message._iBA());
            result._ReC(message._UQC());

            for (int index = 0; index < partCount; index++)
            {
                TextBuffer partName = new TextBuffer();
                byte[] data = null;
                int partFlags = message._ZXe(index)._sI();

                partName._ogD(message._ZXe(index)._ZG());
                data = message._ZXe(index)._aW();

                // With an empty _UQC value the first part is treated as the whole message: it is
                // decrypted, written raw to output, and the method returns without processing
                // later parts or building the MIME result.
                if (message._UQC().Length <= 0)
                {
                    TextBuffer armored = new TextBuffer();

                    int lenBuf = 0;
                    do
                    {
                        LoadArmoredMessage(data, armored);
                        processor.SetInputMessage(armored._J3E());
                        processor.DecryptAndVerifyMessage();
                        data = processor.GetOutputMessage();
                        lenBuf = data.Length;
                        LoadArmoredMessage(data, armored);
                    } while (armored._MYd() != lenBuf);
                    output._RGc(data);
                    comment._ogD(GetHeaderValue(processor, "comment"));
                    return;
                }

                // Part 0 is the body; every later part counts as an attachment.
                var isAttachment = index > 0;

                TextBuffer fileName = new TextBuffer();
                GetPartName(message, index, fileName);
                int dataKind = ClassifyPgpData(data, fileName);

                // With processAttachments false, attachments are forced to DataPlain and copied
                // unchanged.
                if (isAttachment && !processAttachments) dataKind = 0;

                // Detached signature parts are verified but never added to the result.
                if (dataKind == DataDetachedSignature)
                    VerifyDetachedSignature(message, processor, data, fileName);
                else
                {
                    if (dataKind == DataPgpMessage)
                    {
                        TextBuffer armored = new TextBuffer();
                        armored._RGc(data);
                        int lenBuf = 0;

                        do
                        {
                            processor.SetInputMessage(armored._J3E());
                            processor.DecryptAndVerifyMessage();
                            data = processor.GetOutputMessage();
                            lenBuf = data.Length;

                            LoadArmoredMessage(data, armored);
                        } while (armored._MYd() != lenBuf);

                        // Only the body's decryption sets the comment, so an attachment's headers
                        // cannot overwrite it.
                        if (!isAttachment)
                            comment._ogD(GetHeaderValue(processor, "comment"));
                    }
                    // The cast to object gives both branches of the conditional a common type;
                    // plain parts are kept as-is and decrypted ones become new parts.
                    result._cYe().Add((dataKind == DataPlain) ? message._ZXe(index) : (object)new MimePart(partName._Aac(), partFlags, data));
                    if ((dataKind == DataPgpMessage) & isAttachment)
                    {
                        int last = result._hdf() - 1;
                        fileName._ogD(result._0LD(last));

                        // Both the _0LD and _2bC names of a decrypted attachment are cut by 4 when
                        // they match ".pgp" or ".gpg", the length of either suffix.
                        if (fileName._wN(".pgp") || fileName._wN(".gpg"))
                            fileName._mgB(fileName._MYd() - 4);

                        result._ZXe(last)._MYb(fileName._Aac());
                        fileName._ogD(result._2bC(last));

                        if (fileName._wN(".pgp") || fileName._wN(".gpg"))
                            fileName._mgB(fileName._MYd() - 4);

                        result._ZXe(last)._rU(fileName._Aac());
                        result._ZXe(last)._49D();
                    }
                }
            }

            result._NGB();

            // A fixed preamble comes before the serialized parts, each line ending in CRLF.
            output._ogD("\r\n");
            output._ENd("This is a message encoded in MIME format.");
            output._ENd("\r\n");
            output._ENd("\r\n");
            output._81E(result._5BC());
        }

        public static void ExecuteProcessStep(PgpMessageProcessor processor, int kind, bool clearSigned, TextBuffer output)
        {
            // Armored output goes to the in-memory output message because the file and stream
            // outputs are cleared.
            processor.SetArmored(true);
            processor.SetOutputFileName(null);
            processor.SetOutputStream(null);

            if (kind == KindEmbedded)
                processor.EncryptMessage();
            else if (kind == KindPlain)
            {
                processor.SetClearSigned(clearSigned);
                // Only the sign path turns off detached signing; the other kinds leave that
                // setting as it was.
                processor.SetDetachedSignature(false);
                processor.SignMessage();
            }
            else if (kind == KindDetached)
                processor.EncryptAndSign();

            output._RGc(processor.GetOutputMessage());
            // The output message is cleared after copying so the next step cannot read it again.
            processor.SetOutputMessage(null);
        }

        public static int ClassifyPgpData(byte[] data, TextBuffer name)
        {
            TextBuffer text = new TextBuffer();
            text._ogD(StringUtil._X1e(data));
            text._L9();

            // An armored message counts when its BEGIN marker index is lower than its END marker
            // index, or when _k0B finds the signed-message marker.
            if (text._XFc("-----BEGIN PGP MESSAGE-----") < text._XFc("-----END PGP MESSAGE-----")
                    || text._k0B("-----BEGIN PGP SIGNED MESSAGE-----"))
            {
                return DataPgpMessage;
            }

            if (text._XFc("-----BEGIN PGP SIGNATURE-----") < text._XFc("-----END PGP SIGNATURE-----"))
            {
                // A signature block is a detached signature only when the name matches ".sig";
                // otherwise it is handled as a message.
                if (name._wN(".sig"))
                    return DataDetachedSignature;
                else
                    return DataPgpMessage;
            }

            // Binary data is checked by the packet tag of its first byte; empty data skips this
            // check and is treated as plain.
            if (data.Length > 0 && !PgpHelper.IsOneOctetLength(data[0]))
            {
                int tag = PgpHelper.GetPacketTag(data[0]);
                if ((tag == 2) && (name._wN(".sig")))
                    return DataDetachedSignature;

                switch (tag)
                {
                    case (9):
                    case (18):
                    case (1):
                    case (3):
                        // Tags 1, 3, 9 and 18 count as a message only when the name matches ".pgp"
                        // or "gpg"; other names fall through to DataPlain.
                        if (name._wN(".pgp") || name._wN("gpg"))
                            return DataPgpMessage;

                        break;
                }
            }

            return DataPlain;
        }

        public static void AddMimeHeaders(PgpMessageProcessor processor, string comment, string charset)
        {
            // Each header is added only when its string is non-empty; an empty comment or charset
            // adds nothing.
            if (comment.Length > 0)
            {
                KeyValueText commentHeader = new KeyValueText("Comment", comment);
                processor.GetMessageHeaders().Add(commentHeader);
            }
            if (charset.Length > 0)
            {
                KeyValueText charsetHeader = new KeyValueText("Charset", (charset.Length > 0) ? charset : "UTF-8");
                processor.GetMessageHeaders().Add(charsetHeader);
            }
        }
    }
}

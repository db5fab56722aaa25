/*
 * Declares int-backed option enums for FTP, the HL7 reader, translator, validator and writer, an
 * HTML mailer, IMAP, MLLP and OFTP. Each member has an explicit value. Many types repeat the same
 * names and numbers as separate enums, so values move between them only by cast, which keeps the
 * number and not the name.
 */
namespace nsoftware.IPWorksEDI
{
    public enum FtpSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    public enum FtpTransferModes
    {
        tmDefault = 0,
        tmASCII = 1,
        tmBinary = 2,
    }
    public enum Hl7readerXSegmentTypes
    {
        stNone = 0,
        stInterchange = 1,
        stFunctionalGroup = 2,
        stTransaction = 3,
        stInterchangeHeader = 4,
        stFunctionalGroupHeader = 5,
        stTransactionHeader = 6,
        stTransactionSegment = 7,
        stTransactionLoop = 8,
        stTransactionFooter = 9,
        stFunctionalGroupFooter = 10,
        stInterchangeFooter = 11,
    }
    public enum Hl7readerBuildDOMs
    {
        bdEntireDocument = 0,
        bdInterchange = 1,
        bdTransaction = 2,
        bdNone = 3,
    }
    public enum Hl7readerSchemaFormats
    {
        schemaAutomatic = 0,
        schemaBinary = 1,
        schemaBizTalk = 2,
        schemaSEF = 3,
        schemaBOTS = 4,
        schemaAltova = 5,
        schemaJSON = 6,
    }
    public enum Hl7translatorSuffixes
    {
        suffixNone = 0,
        suffixCR = 1,
        suffixLF = 2,
        suffixCRLF = 3,
    }
    public enum Hl7translatorSchemaFormats
    {
        schemaAutomatic = 0,
        schemaBinary = 1,
        schemaBizTalk = 2,
        schemaSEF = 3,
        schemaBOTS = 4,
        schemaAltova = 5,
        schemaJSON = 6,
    }
    /// <summary>
    /// hifHL7 is 6, not 2 as eifEDIFACT is in the EDIFACT translator. Casting any int from 2 to 5
    /// to this type gives an unnamed value, and casting eifEDIFACT to it does not yield hifHL7.
    /// </summary>
    public enum Hl7translatorInputFormats
    {
        hifXML = 0,
        hifJSON = 1,
        hifHL7 = 6,
    }
    public enum Hl7translatorOutputFormats
    {
        hofXML = 0,
        hofJSON = 1,
        hofHL7 = 6,
    }
    public enum Hl7validatorSchemaFormats
    {
        schemaAutomatic = 0,
        schemaBinary = 1,
        schemaBizTalk = 2,
        schemaSEF = 3,
        schemaBOTS = 4,
        schemaAltova = 5,
        schemaJSON = 6,
    }
    public enum Hl7writerSuffixes
    {
        suffixNone = 0,
        suffixCR = 1,
        suffixLF = 2,
        suffixCRLF = 3,
    }
    public enum Hl7writerSchemaFormats
    {
        schemaAutomatic = 0,
        schemaBinary = 1,
        schemaBizTalk = 2,
        schemaSEF = 3,
        schemaBOTS = 4,
        schemaAltova = 5,
        schemaJSON = 6,
    }
    public enum Hl7writerFileWriteModes
    {
        fwmCreate = 0,
        fwmOverwrite = 1,
        fwmAppend = 2,
    }
    public enum HtmlmailerAuthMechanisms
    {
        amUserPassword = 0,
        amCRAMMD5 = 1,
        amNTLM = 2,
        amAPOP = 3,
        amSASLPlain = 4,
        amSASLDigestMD5 = 5,
        amKerberos = 6,
        amXOAUTH2 = 7,
    }
    /// <summary>
    /// Importance and priority number their members differently: 1 is miHigh but epNormal, and 2 is
    /// miNormal but epUrgent. Converting between the two types by cast therefore changes the
    /// meaning.
    /// </summary>
    public enum HtmlmailerImportances
    {
        miUnspecified = 0,
        miHigh = 1,
        miNormal = 2,
        miLow = 3,
    }
    public enum HtmlmailerPriorities
    {
        epUnspecified = 0,
        epNormal = 1,
        epUrgent = 2,
        epNonUrgent = 3,
    }
    public enum HtmlmailerSensitivities
    {
        esUnspecified = 0,
        esPersonal = 1,
        esPrivate = 2,
        esCompanyConfidential = 3,
    }
    public enum HtmlmailerSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    public enum ImapAuthMechanisms
    {
        amUserPassword = 0,
        amCRAMMD5 = 1,
        amNTLM = 2,
        amAPOP = 3,
        amSASLPlain = 4,
        amSASLDigestMD5 = 5,
        amKerberos = 6,
        amXOAUTH2 = 7,
    }
    public enum ImapSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    /// <summary>
    /// No member is 0, so an unset field of this type, which defaults to 0, holds no named version,
    /// and Enum.IsDefined returns false for it.
    /// </summary>
    public enum MllpclientVersions
    {
        mvVersion1 = 1,
        mvVersion2 = 2,
    }
    public enum MllpserverVersions
    {
        mvVersion1 = 1,
        mvVersion2 = 2,
    }
    public enum OftpclientEncryptionAlgorithms
    {
        encra3DES = 0,
        encraAES = 1,
    }
    /// <summary>
    /// The values are positions, not version numbers: oftpVer20 is 3, so the version text cannot be
    /// derived from the int by arithmetic.
    /// </summary>
    public enum OftpclientVersions
    {
        oftpVer12 = 0,
        oftpVer13 = 1,
        oftpVer14 = 2,
        oftpVer20 = 3,
    }
    public enum OftpclientVirtualFileFormats
    {
        ffUnstructured = 0,
        ffText = 1,
        ffFixed = 2,
        ffVariable = 3,
    }
    /// <summary>
    /// In bits, slEncryptedAndSigned (3) equals slEncrypted | slSigned (1 | 2), but the enum has no
    /// Flags attribute, so its members stand as four separate choices.
    /// </summary>
    public enum OftpclientVirtualFileSecurityLevels
    {
        slNone = 0,
        slEncrypted = 1,
        slSigned = 2,
        slEncryptedAndSigned = 3,
    }
    /// <summary>
    /// These are the same values as OftpclientEncryptionAlgorithms under a conencra prefix, so a
    /// cast maps encraAES 1 to conencraAES.
    /// </summary>
    public enum OftpserverEncryptionAlgorithms
    {
        conencra3DES = 0,
        conencraAES = 1,
    }
}

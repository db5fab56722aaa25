/*
 * Declares two event-callback interfaces that extend IBaseEvents, then, in a second namespace, a
 * set of int-backed option enums for the AS1 to AS4 senders and receivers, certificate stores, the
 * EDIFACT reader, translator, validator and writer, e-mail recipients and firewalls. Every enum
 * member has an explicit value, so the numbers stay fixed even if members are reordered. Several
 * enums repeat the same member names and values under separate types. Nothing here holds state or
 * runs code; the interfaces only fix the callback signatures an implementer must supply.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// Because this inherits IBaseEvents, any implementer must supply FireSSLStatus and
    /// FireSSLServerAuthentication as well as the fourteen Report methods.
    /// </summary>
    public interface IEdiOperationEvents : IBaseEvents
    {
        void ReportDirectoryListing(string directory, string pattern, string[] names, string[] entries);
        void ReportFileSizes(string[] names, string[] sizes);
        void ReportAcknowledgement(int code, string text);
        void ReportRequest(string name, int code, string text);
        void ReportRejection(int code, string reason);
        void ReportCode(int code);
        void ReportNotice(int code, string text);
        void ReportPair(string name, string value);
        /// <summary>
        /// flags is an array, so a handler can write into its elements, and a caller holding the
        /// same array sees the change.
        /// </summary>
        void ReportFlags(string name, bool[] flags);
        void ReportEnvelope(string first, string second, string third, string fourth, string fifth, bool flag);
        void ReportTrailer(string name, int code, string text);
        void ReportDetail(int code, string text, string detail);
        void ReportCount(int count);
        void ReportChunk(int direction, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Unlike the other transfer callbacks in this code, FireStartTransfer and FireEndTransfer take
    /// no direction, and FireTransfer reports only a byte count, with no direction or percent.
    /// </summary>
    public interface ITransferEvents2 : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireEndTransfer();
        void FireError(int code, string message);
        void FireHeader(string field, string value);
        void FirePITrail(int direction, string message);
        void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void FireStartTransfer();
        void FireTransfer(long bytesTransferred);
        void FireLog(string logType, byte[] logMessage);
    }
}

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// The sender and receiver compression enums are distinct types with matching values, so moving
    /// a setting between them needs an explicit cast. The cast keeps the number, so cfZLIB 1 stays
    /// cfZLIB.
    /// </summary>
    public enum As1receiverCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    /// <summary>
    /// sslNone is 3 rather than 0, so an unset field of this type, which defaults to 0, means
    /// sslAutomatic, not sslNone.
    /// </summary>
    public enum As1receiverSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    public enum As1senderCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    public enum As1senderSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    public enum As2receiverCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    public enum As2senderCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    public enum As3receiverCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    public enum As3receiverSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    public enum As3senderCompressionFormats
    {
        cfNone = 0,
        cfZLIB = 1,
    }
    public enum As3senderSSLStartModes
    {
        sslAutomatic = 0,
        sslImplicit = 1,
        sslExplicit = 2,
        sslNone = 3,
    }
    /// <summary>
    /// Here 1 is ebcfGZIP, while the AS1 to AS3 compression enums use 1 for cfZLIB. Casting
    /// As2senderCompressionFormats.cfZLIB to this type therefore yields ebcfGZIP, a different
    /// format.
    /// </summary>
    public enum As4clientCompressionFormats
    {
        ebcfNone = 0,
        ebcfGZIP = 1,
    }
    public enum As4clientProfiles
    {
        ebpfStandard = 0,
        ebpfENTSOG = 1,
        ebpfESENS = 2,
    }
    /// <summary>
    /// rrmNone is 2, so the default value 0 selects rrmSync.
    /// </summary>
    public enum As4clientReceiptReplyModes
    {
        rrmSync = 0,
        rrmAsync = 1,
        rrmNone = 2,
    }
    public enum As4clientTokenPasswordTypes
    {
        tptDigest = 0,
        tptText = 1,
    }
    public enum EBSeverityTypes
    {
        ebstWarning = 0,
        ebstFailure = 1,
    }
    public enum As4serverProfiles
    {
        ebpfStandard = 0,
        ebpfENTSOG = 1,
        ebpfESENS = 2,
    }
    public enum As4serverReceiptReplyModes
    {
        rrmSync = 0,
        rrmAsync = 1,
        rrmNone = 2,
    }
    /// <summary>
    /// Members 0 to 22 are contiguous, and cstAuto jumps to 99. A loop over 0..22 never reaches
    /// cstAuto, and casting any int from 23 to 98 gives a value with no named member, for which
    /// Enum.IsDefined returns false.
    /// </summary>
    public enum CertStoreTypes
    {
        cstUser = 0,
        cstMachine = 1,
        cstPFXFile = 2,
        cstPFXBlob = 3,
        cstJKSFile = 4,
        cstJKSBlob = 5,
        cstPEMKeyFile = 6,
        cstPEMKeyBlob = 7,
        cstPublicKeyFile = 8,
        cstPublicKeyBlob = 9,
        cstSSHPublicKeyBlob = 10,
        cstP7BFile = 11,
        cstP7BBlob = 12,
        cstSSHPublicKeyFile = 13,
        cstPPKFile = 14,
        cstPPKBlob = 15,
        cstXMLFile = 16,
        cstXMLBlob = 17,
        cstJWKFile = 18,
        cstJWKBlob = 19,
        cstSecurityKey = 20,
        cstBCFKSFile = 21,
        cstBCFKSBlob = 22,
        cstAuto = 99,
    }
    public enum EdifactreaderSchemaFormats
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
    /// 0 means no segment, and 1 to 3 name the whole interchange, group and transaction. 4 to 11
    /// follow the nesting from the interchange header in to transaction segments and loops, then
    /// back out to the interchange footer.
    /// </summary>
    public enum EdifactreaderXSegmentTypes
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
    /// <summary>
    /// bdNone is 3, so the default value 0 is bdEntireDocument.
    /// </summary>
    public enum EdifactreaderBuildDOMs
    {
        bdEntireDocument = 0,
        bdInterchange = 1,
        bdTransaction = 2,
        bdNone = 3,
    }
    public enum EdifacttranslatorSuffixes
    {
        suffixNone = 0,
        suffixCR = 1,
        suffixLF = 2,
        suffixCRLF = 3,
    }
    public enum EdifacttranslatorSchemaFormats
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
    /// Input and output formats share their numbering: eifEDIFACT and eofEDIFACT are both 2, so a
    /// cast between the two types maps each format to itself.
    /// </summary>
    public enum EdifacttranslatorInputFormats
    {
        eifXML = 0,
        eifJSON = 1,
        eifEDIFACT = 2,
    }
    public enum EdifacttranslatorOutputFormats
    {
        eofXML = 0,
        eofJSON = 1,
        eofEDIFACT = 2,
    }
    public enum EdifactvalidatorSchemaFormats
    {
        schemaAutomatic = 0,
        schemaBinary = 1,
        schemaBizTalk = 2,
        schemaSEF = 3,
        schemaBOTS = 4,
        schemaAltova = 5,
        schemaJSON = 6,
    }
    public enum EdifactwriterSuffixes
    {
        suffixNone = 0,
        suffixCR = 1,
        suffixLF = 2,
        suffixCRLF = 3,
    }
    public enum EdifactwriterSchemaFormats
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
    /// The default value 0 is fwmCreate.
    /// </summary>
    public enum EdifactwriterFileWriteModes
    {
        fwmCreate = 0,
        fwmOverwrite = 1,
        fwmAppend = 2,
    }
    public enum EmailRecipientTypes
    {
        rtTo = 0,
        rtCc = 1,
        rtBCc = 2,
    }
    /// <summary>
    /// Values jump from fwSOCKS5 at 3 to fwSOCKS4A at 10, so casting any int from 4 to 9 gives an
    /// unnamed value.
    /// </summary>
    public enum FirewallTypes
    {
        fwNone = 0,
        fwTunnel = 1,
        fwSOCKS4 = 2,
        fwSOCKS5 = 3,
        fwSOCKS4A = 10,
    }
}

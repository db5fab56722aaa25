/*
 * Defines the class tree that XmlSerializer turns into the notification document. PdV is the root;
 * its SelfDescription, VdV, Process and repeated FileGroup children each map to nested classes,
 * and every property becomes a child element of the same name unless an attribute says otherwise.
 * CreateMultipleNotification builds the tree, filling every member (empty strings where it has no
 * data), and GetNotificationSerialized writes it out. Each class is only public get/set properties
 * over private fields, with no checks. XmlSerializer needs the implicit public parameterless
 * constructors and public setters, so adding a constructor with parameters or a private setter
 * changes or breaks serialization.
 */
using System;
using System.Xml.Serialization;

namespace Velderen.MultipleNotificationMaker.Delivery.Models {
    /// <summary>
    /// XmlSerializer model of the notification root, whose element names are the property names.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class PdV {
        
        /// <summary>
        /// CreateMultipleNotification sets ID to idPackage and fills the application, source and
        /// owner blocks, mostly with fixed literals or empty strings.
        /// </summary>
        private PdVSelfDescription selfDescriptionField;
        
        /// <summary>
        /// Package-level block: ID is idPackage again, and MoreInfo.Result is built from the
        /// resultPackage argument of CreateMultipleNotification.
        /// </summary>
        private PdVVdV vdVField;
        
        /// <summary>
        /// XmlElement on the list writes each item as a repeated FileGroup element directly under
        /// PdV, with no wrapping container element.
        /// </summary>
        private System.Collections.Generic.List<PdVFileGroup> fileGroupField;
        
        /// <summary>
        /// Filled from packageProcess: the imported time as TimeInfo and the origin as IpSource.
        /// </summary>
        private PdVProcess processField;
        
        /// <summary>
        /// Backs the lowercase version attribute; the property name is used as the attribute name,
        /// so renaming the property renames the attribute. CreateMultipleNotification sets it to
        /// "1.0.0".
        /// </summary>
        private string versionField;

        /// <summary>
        /// No XmlElement attribute, so the element is named SelfDescription after the property; a
        /// null value writes no element at all.
        /// </summary>
        public PdVSelfDescription SelfDescription {
            get {
                return this.selfDescriptionField;
            }
            set {
                this.selfDescriptionField = value;
            }
        }

        /// <summary>
        /// Written as a VdV element; renaming the property changes the element name in the output.
        /// </summary>
        public PdVVdV VdV {
            get {
                return this.vdVField;
            }
            set {
                this.vdVField = value;
            }
        }

        /// <summary>
        /// A null list writes no FileGroup elements, the same as an empty one;
        /// CreateMultipleNotification assigns a list only after every file result has been
        /// converted.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("FileGroup")]
        public System.Collections.Generic.List<PdVFileGroup> FileGroup {
            get {
                return this.fileGroupField;
            }
            set {
                this.fileGroupField = value;
            }
        }

        /// <summary>
        /// Written after the FileGroup elements in the root, as a Process element; null omits it.
        /// </summary>
        public PdVProcess Process {
            get {
                return this.processField;
            }
            set {
                this.processField = value;
            }
        }

        /// <summary>
        /// Written as an attribute of the root element rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    /// <summary>
    /// AnonymousType means no type name is written for this block; its content is the ID plus the
    /// application, source and owner sub-blocks filled by CreateMultipleNotification.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescription {
        
        /// <summary>
        /// Kept as a string, so idPackage passes through without parsing; the integer typing on the
        /// property sets the schema type it is written as.
        /// </summary>
        private string idField;
        
        /// <summary>
        /// Set to three fixed literals for name, version and producer; no caller input reaches it.
        /// </summary>
        private PdVSelfDescriptionCreatingApplication creatingApplicationField;
        
        /// <summary>
        /// CreateMultipleNotification sets its ID, Path and both hash members to empty strings, so
        /// the elements are written but empty.
        /// </summary>
        private PdVSelfDescriptionSourceIdV sourceIdVField;
        
        /// <summary>
        /// Holds the PdVType code "SUBFE" and two party blocks whose members are all set to empty
        /// strings.
        /// </summary>
        private PdVSelfDescriptionMoreInfo moreInfoField;

        /// <summary>
        /// The value is a string but is serialized as xs:integer, so it has to be a valid integer
        /// literal, and CreateMultipleNotification assigns idPackage to it directly.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public PdVSelfDescriptionCreatingApplication CreatingApplication {
            get {
                return this.creatingApplicationField;
            }
            set {
                this.creatingApplicationField = value;
            }
        }

        public PdVSelfDescriptionSourceIdV SourceIdV {
            get {
                return this.sourceIdVField;
            }
            set {
                this.sourceIdVField = value;
            }
        }

        public PdVSelfDescriptionMoreInfo MoreInfo {
            get {
                return this.moreInfoField;
            }
            set {
                this.moreInfoField = value;
            }
        }
    }

    /// <summary>
    /// Three plain string elements; nothing checks the version string against any format.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionCreatingApplication {
        
        private string nameField;
        
        private string versionField;
        
        private string producerField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        /// <summary>
        /// A child element named Version, unlike the root's version member, which is written as an
        /// attribute.
        /// </summary>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

        public string Producer {
            get {
                return this.producerField;
            }
            set {
                this.producerField = value;
            }
        }
    }

    /// <summary>
    /// Unlike SelfDescription.ID, this ID has no DataType, so any string, including the empty one
    /// the builder sets, is written as plain text.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionSourceIdV {
        
        private string idField;
        
        private string pathField;
        
        /// <summary>
        /// Same shape as PdVFileGroupFileHash but a separate type, so a change to one does not
        /// reach the other.
        /// </summary>
        private PdVSelfDescriptionSourceIdVHash hashField;

        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }

        public PdVSelfDescriptionSourceIdVHash Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
    }

    /// <summary>
    /// Groups the PdV type code with the data-owner and producer blocks.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionMoreInfo {
        
        /// <summary>
        /// CreateMultipleNotification always sets "SUBFE" here.
        /// </summary>
        private string pdVTypeField;
        
        private PdVSelfDescriptionMoreInfoDataOwner dataOwnerField;
        
        private PdVSelfDescriptionMoreInfoPdvProducer pdvProducerField;

        public string PdVType {
            get {
                return this.pdVTypeField;
            }
            set {
                this.pdVTypeField = value;
            }
        }

        public PdVSelfDescriptionMoreInfoDataOwner DataOwner {
            get {
                return this.dataOwnerField;
            }
            set {
                this.dataOwnerField = value;
            }
        }

        public PdVSelfDescriptionMoreInfoPdvProducer PdvProducer {
            get {
                return this.pdvProducerField;
            }
            set {
                this.pdvProducerField = value;
            }
        }
    }

    /// <summary>
    /// Four string elements; CreateMultipleNotification sets all of them to empty strings, so each
    /// is written as an empty element rather than dropped.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionMoreInfoDataOwner {
        
        private string nameField;
        
        private string fiscalCodeField;
        
        private string vatNumberField;
        
        private string idCompanyField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        public string FiscalCode {
            get {
                return this.fiscalCodeField;
            }
            set {
                this.fiscalCodeField = value;
            }
        }

        public string VatNumber {
            get {
                return this.vatNumberField;
            }
            set {
                this.vatNumberField = value;
            }
        }

        public string IdCompany {
            get {
                return this.idCompanyField;
            }
            set {
                this.idCompanyField = value;
            }
        }
    }

    /// <summary>
    /// The element name comes from the property PdvProducer, with its own casing, not from this
    /// class name.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionMoreInfoPdvProducer {
        
        /// <summary>
        /// Set to an empty string by CreateMultipleNotification, like the other two members here.
        /// </summary>
        private string nameField;
        
        private string fiscalCodeField;
        
        private string vatNumberField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        public string FiscalCode {
            get {
                return this.fiscalCodeField;
            }
            set {
                this.fiscalCodeField = value;
            }
        }

        public string VatNumber {
            get {
                return this.vatNumberField;
            }
            set {
                this.vatNumberField = value;
            }
        }
    }

    /// <summary>
    /// Package-level verification block: integer-typed ID, a group label and the package result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVVdV {
        
        private string idField;
        
        /// <summary>
        /// CreateMultipleNotification sets its ID to the name of DocumentType.FTV and leaves Label
        /// and Description empty.
        /// </summary>
        private PdVVdVVdVGroup vdVGroupField;
        
        /// <summary>
        /// The only child of this MoreInfo is Result, built from resultPackage.
        /// </summary>
        private PdVVdVMoreInfo moreInfoField;

        /// <summary>
        /// Same integer typing as SelfDescription.ID; here too it receives idPackage.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public PdVVdVVdVGroup VdVGroup {
            get {
                return this.vdVGroupField;
            }
            set {
                this.vdVGroupField = value;
            }
        }

        public PdVVdVMoreInfo MoreInfo {
            get {
                return this.moreInfoField;
            }
            set {
                this.moreInfoField = value;
            }
        }
    }

    

    /// <summary>
    /// Shape shared with PdVFileGroupFileMoreInfoResult and PdVFileGroupMoreInfoResult; they are
    /// separate classes, so a member added to one has to be added to the others for the three
    /// Result elements to match.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVVdVMoreInfoResult {
        
        /// <summary>
        /// TimeInfo is the package elaboration time, converted to text by ToStringWithLocalOffset.
        /// </summary>
        private PdVVdVMoreInfoResultTimeReference timeReferenceField;
        
        /// <summary>
        /// Receives GetReturnCodeFormatted output, the enum's number padded to two digits, for
        /// example "03".
        /// </summary>
        private string returnCodeField;
        
        /// <summary>
        /// Receives FormatAsCData output; XmlSerializer writes it escaped, and
        /// GetNotificationSerialized turns it back into a real CDATA section.
        /// </summary>
        private string returnStringField;
        
        /// <summary>
        /// Same handling as ReturnString: CDATA markers are placed here and restored after
        /// serialization.
        /// </summary>
        private string returnErrField;
        
        /// <summary>
        /// Set from ReturnId.ToString(), so a null ReturnId would throw in
        /// CreateMultipleNotification before this is ever assigned.
        /// </summary>
        private string returnIdField;

        public PdVVdVMoreInfoResultTimeReference TimeReference {
            get {
                return this.timeReferenceField;
            }
            set {
                this.timeReferenceField = value;
            }
        }

        public string ReturnCode {
            get {
                return this.returnCodeField;
            }
            set {
                this.returnCodeField = value;
            }
        }

        public string ReturnString {
            get {
                return this.returnStringField;
            }
            set {
                this.returnStringField = value;
            }
        }

        public string ReturnErr {
            get {
                return this.returnErrField;
            }
            set {
                this.returnErrField = value;
            }
        }

        public string ReturnId {
            get {
                return this.returnIdField;
            }
            set {
                this.returnIdField = value;
            }
        }
    }

    /// <summary>
    /// Describes one processed file; CreateMultipleNotification puts the same file name in Path and
    /// in MoreInfo.AttachId.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupFile {
        
        /// <summary>
        /// Holds fileR.FileName as given, with no path normalization.
        /// </summary>
        private string pathField;
        
        /// <summary>
        /// HashType and HashValue are copied from the file result; no hash is computed in this
        /// code.
        /// </summary>
        private PdVFileGroupFileHash hashField;
        
        private PdVFileGroupFileMoreInfo moreInfoField;

        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }

        public PdVFileGroupFileHash Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }

        public PdVFileGroupFileMoreInfo MoreInfo {
            get {
                return this.moreInfoField;
            }
            set {
                this.moreInfoField = value;
            }
        }
    }

    /// <summary>
    /// Per-file attributes: the operation code, attachment id and type, MIME type, the two flags
    /// and the file-level result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupFileMoreInfo {
        
        /// <summary>
        /// CreateMultipleNotification always sets "I" here.
        /// </summary>
        private string functionField;
        
        private string attachIdField;
        
        /// <summary>
        /// Always the name of AttachmentType.XPA in CreateMultipleNotification, whatever the file's
        /// MIME type.
        /// </summary>
        private string attachTypeField;
        
        /// <summary>
        /// Copied from fileR.MimeType; a null value drops the MimeType element, while an empty
        /// string writes it empty.
        /// </summary>
        private string mimeTypeField;
        
        /// <summary>
        /// A bool, so the serializer writes it as true or false.
        /// </summary>
        private bool signedField;
        
        /// <summary>
        /// Also a bool; value-type members have no null state and no Specified member here, so
        /// Signed and Send are always written, even when false.
        /// </summary>
        private bool sendField;
        
        /// <summary>
        /// Filled from the same file result as PdVFileGroupMoreInfo.Result, so the two hold
        /// identical values.
        /// </summary>
        private PdVFileGroupFileMoreInfoResult resultField;

        public string Function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }

        public string AttachId {
            get {
                return this.attachIdField;
            }
            set {
                this.attachIdField = value;
            }
        }

        public string AttachType {
            get {
                return this.attachTypeField;
            }
            set {
                this.attachTypeField = value;
            }
        }

        public string MimeType {
            get {
                return this.mimeTypeField;
            }
            set {
                this.mimeTypeField = value;
            }
        }

        public bool Signed {
            get {
                return this.signedField;
            }
            set {
                this.signedField = value;
            }
        }

        public bool Send {
            get {
                return this.sendField;
            }
            set {
                this.sendField = value;
            }
        }

        public PdVFileGroupFileMoreInfoResult Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }

    /// <summary>
    /// File-level counterpart of PdVFileGroupMoreInfoResult; CreateMultipleNotification fills both
    /// from the same fields of one file result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupFileMoreInfoResult {
        
        private PdVFileGroupFileMoreInfoResultTimeReference timeReferenceField;
        
        /// <summary>
        /// Two-digit text from GetReturnCodeFormatted; a code of 7 is written as "07".
        /// </summary>
        private string returnCodeField;
        
        private string returnStringField;
        
        private string returnErrField;
        
        private string returnIdField;

        public PdVFileGroupFileMoreInfoResultTimeReference TimeReference {
            get {
                return this.timeReferenceField;
            }
            set {
                this.timeReferenceField = value;
            }
        }

        public string ReturnCode {
            get {
                return this.returnCodeField;
            }
            set {
                this.returnCodeField = value;
            }
        }

        public string ReturnString {
            get {
                return this.returnStringField;
            }
            set {
                this.returnStringField = value;
            }
        }

        public string ReturnErr {
            get {
                return this.returnErrField;
            }
            set {
                this.returnErrField = value;
            }
        }

        public string ReturnId {
            get {
                return this.returnIdField;
            }
            set {
                this.returnIdField = value;
            }
        }
    }

    

    /// <summary>
    /// Group-level data for one file: a derived ID, the document type, the exercise date, the
    /// operation code, the result and an empty MetaData.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupMoreInfo {
        
        /// <summary>
        /// Built as "fe_in_out" followed by the file's ReturnId; a ReturnId of 42 gives
        /// "fe_in_out42".
        /// </summary>
        private string idField;
        
        /// <summary>
        /// The name of DocumentType.FTV, the same value used as the VdVGroup ID.
        /// </summary>
        private string docTypeField;
        
        /// <summary>
        /// A string, not a date type, so the builder's yyyy-MM-dd text is written unchanged with no
        /// time part.
        /// </summary>
        private string exerciseDateField;
        
        private string functionField;
        
        private PdVFileGroupMoreInfoResult resultField;
        
        /// <summary>
        /// Set to "", so an empty MetaData element is written; null would omit it.
        /// </summary>
        private string metaDataField;

        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public string DocType {
            get {
                return this.docTypeField;
            }
            set {
                this.docTypeField = value;
            }
        }

        public string ExerciseDate {
            get {
                return this.exerciseDateField;
            }
            set {
                this.exerciseDateField = value;
            }
        }

        public string Function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }

        public PdVFileGroupMoreInfoResult Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }

        public string MetaData {
            get {
                return this.metaDataField;
            }
            set {
                this.metaDataField = value;
            }
        }
    }

    /// <summary>
    /// Same members and filling as the file-level result; both hold the same values for a given
    /// file.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupMoreInfoResult {
        
        private PdVFileGroupMoreInfoResultTimeReference timeReferenceField;
        
        private string returnCodeField;
        
        private string returnStringField;
        
        private string returnErrField;
        
        private string returnIdField;

        public PdVFileGroupMoreInfoResultTimeReference TimeReference {
            get {
                return this.timeReferenceField;
            }
            set {
                this.timeReferenceField = value;
            }
        }

        public string ReturnCode {
            get {
                return this.returnCodeField;
            }
            set {
                this.returnCodeField = value;
            }
        }

        public string ReturnString {
            get {
                return this.returnStringField;
            }
            set {
                this.returnStringField = value;
            }
        }

        public string ReturnErr {
            get {
                return this.returnErrField;
            }
            set {
                this.returnErrField = value;
            }
        }

        public string ReturnId {
            get {
                return this.returnIdField;
            }
            set {
                this.returnIdField = value;
            }
        }
    }    

    /// <summary>
    /// Hash holder for SourceIdV; CreateMultipleNotification leaves both members empty.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVSelfDescriptionSourceIdVHash {
        
        private string typeField;
        
        private string valueField;

        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Three free-form strings; only ID receives a value, the DocumentType.FTV name.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVVdVVdVGroup {
        
        private string idField;
        
        private string labelField;
        
        private string descriptionField;

        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }

    /// <summary>
    /// Wrapper whose only child is the package Result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVVdVMoreInfo {
        
        private PdVVdVMoreInfoResult resultField;

        public PdVVdVMoreInfoResult Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }

    /// <summary>
    /// Each block that has a time reference has its own single-member TimeInfo class; the value is
    /// pre-formatted text, so no date parsing or formatting happens during serialization.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVVdVMoreInfoResultTimeReference {
        
        private string timeInfoField;

        public string TimeInfo {
            get {
                return this.timeInfoField;
            }
            set {
                this.timeInfoField = value;
            }
        }
    }

    /// <summary>
    /// One instance per file result, pairing the File description with its group-level MoreInfo.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroup {
        
        private PdVFileGroupFile fileField;
        
        private PdVFileGroupMoreInfo moreInfoField;

        public PdVFileGroupFile File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }

        public PdVFileGroupMoreInfo MoreInfo {
            get {
                return this.moreInfoField;
            }
            set {
                this.moreInfoField = value;
            }
        }
    }

    /// <summary>
    /// Per-file hash holder whose two strings are copied from the file result.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupFileHash {
        
        private string typeField;
        
        private string valueField;

        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// TimeInfo here is the file's elaboration time, the same value as in
    /// PdVFileGroupMoreInfoResultTimeReference.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupFileMoreInfoResultTimeReference {
        
        private string timeInfoField;

        public string TimeInfo {
            get {
                return this.timeInfoField;
            }
            set {
                this.timeInfoField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVFileGroupMoreInfoResultTimeReference {
        
        private string timeInfoField;

        public string TimeInfo {
            get {
                return this.timeInfoField;
            }
            set {
                this.timeInfoField = value;
            }
        }
    }

    /// <summary>
    /// Records when and from where the package came: the time reference and an origin value.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVProcess {
        
        /// <summary>
        /// TimeInfo here is packageProcess.ImportedTime, not the elaboration time used in the
        /// Result blocks.
        /// </summary>
        private PdVProcessTimeReference timeReferenceField;
        
        private PdVProcessMoreInfo moreInfoField;

        public PdVProcessTimeReference TimeReference {
            get {
                return this.timeReferenceField;
            }
            set {
                this.timeReferenceField = value;
            }
        }

        public PdVProcessMoreInfo MoreInfo {
            get {
                return this.moreInfoField;
            }
            set {
                this.moreInfoField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVProcessTimeReference {
        
        private string timeInfoField;

        public string TimeInfo {
            get {
                return this.timeInfoField;
            }
            set {
                this.timeInfoField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PdVProcessMoreInfo {
        
        /// <summary>
        /// packageProcess.Origin is copied unchanged, with no check that it is an IP address.
        /// </summary>
        private string ipSourceField;

        public string IpSource {
            get {
                return this.ipSourceField;
            }
            set {
                this.ipSourceField = value;
            }
        }
    }
}

/*
 * Keeps trading-partner profiles as small XML files under a data directory. The local side lives
 * in me.cfg at the directory's top, and each partner lives in partner.cfg inside a subdirectory
 * whose name is the partner name run through a Base64Encoder plus a few character substitutions.
 * The profile being worked on sits in an in-memory table of element name to text: the accessors
 * read and write that table, SaveProfile writes it out, and SelectPartner, the bulk walks and the
 * export refill it from disk. The data directory must be set before any load, save, delete or
 * export, and those calls otherwise throw an EngineException with one of the codes declared below.
 * Errors and partner, directory and property notifications go to the parent control when it
 * implements IPartnerDirectoryEvents.
 */
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ibe200.Database
{
    /// <summary>
    /// Passes itself to the ElementTree it owns. Of the IEdiVisitor callbacks implemented at the
    /// end of the class, only OnError forwards anywhere.
    /// </summary>
    internal class ProfileManager : ProcessorBase, IEdiVisitor
    {
        #region Constants
        /// <summary>
        /// Error codes carried by the EngineException instances this class throws.
        /// PartnerNotFoundError also covers any failure while reading a partner's file or deleting
        /// its folder.
        /// </summary>
        public const int DataDirectoryError = 601;
        public const int DataDirectoryNotSet = 602;
        public const int SaveSelfProfileError = 603;
        public const int LoadSelfProfileError = 604;
        public const int SavePartnerProfileError = 605;
        public const int PartnerNotFoundError = 606;
        public const int InvalidAggregateError = 607;

        /// <summary>
        /// File names looked up directly under the data directory for self, and under each
        /// partner's encoded subdirectory for partners.
        /// </summary>
        private const string SelfConfigFile = "me.cfg";
        private const string PartnerConfigFile = "partner.cfg";
        /// <summary>
        /// Element names that serve both as keys in _properties and as the tag names BuildConfig
        /// writes and LoadConfig reads back, so renaming one stops existing files from loading that
        /// value.
        /// </summary>
        private const string EmailKey = "Email";
        private const string EncryptionCertKey = "EncryptionCert";
        private const string SigningCertPasswordKey = "SigningCertPassword";
        private const string SigningCertSubjectKey = "SigningCertSubject";
        private const string EncryptionCertPasswordKey = "EncryptionCertPassword";
        private const string SigningCertKey = "SigningCert";
        private const string EncryptionCertSubjectKey = "EncryptionCertSubject";
        private const string UrlKey = "Url";
        private const string SslCertPasswordKey = "SSLCertPassword";
        private const string OrganizationKey = "Organization";
        private const string SslCertKey = "SSLCert";
        private const string SslCertSubjectKey = "SSLCertSubject";
        private const string OptionSignKey = "OptionSign";
        private const string OptionEncryptKey = "OptionEncrypt";
        private const string OptionCompressKey = "OptionCompress";
        private const string SslCertStoreTypeKey = "SSLCertStoreType";
        private const string RequireSignKey = "RequireSign";
        private const string RequireEncryptKey = "RequireEncrypt";
        private const string RequestMdnKey = "RequestMDN";
        private const string RequestMdnSignedKey = "RequestMDNSigned";
        private const string RequestMdnSynchronousKey = "RequestMDNSynchronous";
        private const string MdnHashAlgKey = "MDNHashAlg";
        private const string SigningCertStoreTypeKey = "SigningCertStoreType";
        private const string EncryptionCertStoreTypeKey = "EncryptionCertStoreType";
        private const string AsyncMdnUrlKey = "AsyncMDNUrl";
        #endregion Constants
        /// <summary>
        /// Parser reused for every config read; LoadConfig and ResetState reset it before use.
        /// </summary>
        private ElementTree _tree;
        /// <summary>
        /// Stays null when the parent control does not implement IPartnerDirectoryEvents, and every
        /// notification below is then skipped.
        /// </summary>
        private IPartnerDirectoryEvents _events = null;
        /// <summary>
        /// Empty means unset; the guards in the public methods test for null or zero length.
        /// </summary>
        private string _dataDir = "";
        /// <summary>
        /// Name of the profile now in _properties: "self", a partner name, or empty after
        /// DeleteProfile or ResetState. The path getters and the methods that restore the current
        /// partner depend on it.
        /// </summary>
        private string _partnerName = "";
        /// <summary>
        /// Read only by SavePartnerProfile, when it creates a new partner folder.
        /// </summary>
        private bool _createDirs = true;
        /// <summary>
        /// The current profile as element name to text. Booleans are stored as "true"/"false" and
        /// certificate store types as decimal text.
        /// </summary>
        private Hashtable _properties = new Hashtable();
        public ProfileManager (Object _parentControl, Object obj)
            : base(obj)
        {
            // Only a parent that implements IPartnerDirectoryEvents receives events; any other
            // object is ignored here.
            if (_parentControl is IPartnerDirectoryEvents) { this._events = (IPartnerDirectoryEvents) _parentControl; }
            // ResetState uses _tree, so the tree must exist before it runs.
            _tree = new ElementTree(this, obj);
            ResetState();

        }
        #region Helper Methods
        /// <summary>
        /// Maps a partner name to the folder name it is stored under. DecodePartnerDirectory is
        /// applied in the opposite direction to folder names, which is how LoadAllPartners and
        /// FirePartnerEvents recognise partner folders.
        /// </summary>
        public static string EncodePartnerDirectory (string directory)
        {
            // The encoder's format and action codes are passed through as given; only its output
            // text is post-processed below.
            Base64Encoder replacer = new Base64Encoder(null, new Object());
            replacer.SetDecodedData(StringUtil.GetBytes(directory));
            replacer.SetFormat(3);
            replacer.SetAction(2);
            string temp = StringUtil.FromBytes(replacer.GetEncodedData());

            // Post-processing of the encoded text, traced on an output of "a*b%20c.": '*' becomes
            // "%2a", "%20" becomes a space, and a final '.' becomes "%2E", giving "a%2ab c%2E".
            TextBuilder dir = new TextBuilder();
            for (int i = 0; i < temp.Length; i++)
            {
                char c = temp[i];
                if (c == '*')
                {
                    dir.Append("%2a");
                }
                else
                {
                    if (i < temp.Length - 3 && c == '%' && temp[i + 1] == '2' && temp[i + 2] == '0')
                    {
                        dir.AppendChar(' ');
                        // Skips the "2" and "0" already consumed; the loop's own increment then
                        // moves past the last of them.
                        i = i + 2;
                        continue;
                    }
                    if (i == temp.Length - 1 && c == '.')
                    {
                        dir.Append("%2E");
                    }
                    else
                    {
                        dir.AppendChar(c);
                    }
                }
            }
            return dir.ToText();
        }
        /// <summary>
        /// Builds a CertificateHandle from the four strings stored for one certificate (store type,
        /// location, password and subject). Returns null when no location is stored.
        /// </summary>
        private CertificateHandle CreateCertificate (string storetype, string storelocation, string storepassword, string storesubject)
        {
            if (storelocation == null)
                return null;

            int t = 0;
            // With no stored type, the type is inferred from whether the location names an
            // existing file and whether a password is stored.
            if (storetype == null)
            {
                FilePath certname = new FilePath(storelocation);
                if (certname.IsFile () == false && certname.IsAbsolute () == false)
                {
                    // A relative name that is not a file from the working directory is retried
                    // under the data directory. When found there, the absolute path replaces it;
                    // otherwise the original string is kept and treated as a blob.
                    certname = new FilePath(this._dataDir + FilePath.SeparatorChar + storelocation);	//this might be a file
                    if (certname.IsFile ())
                        storelocation = certname.GetAbsolutePath ();
                }

                // Example: "partner.pfx" existing under the data directory with a stored password
                // gives type 2 and its absolute path. The same name with no such file and no
                // password gives type 9, with the name itself as the blob.
                if (storepassword != null)
                {
                    if (certname.IsFile ())
                        t = 2;	//its a file & password
                    else
                        t = 3;	//its a blob & password
                }
                else
                {
                    if (certname.IsFile ())
                        t = 8;	//its a file
                    else
                        t = 9;	//its a blob
                }
            }
            else
            {
                // A stored type is the decimal text written by the Set...Cert methods; non-numeric
                // text makes int.Parse throw FormatException.
                t = int.Parse (storetype);
            }

            // A missing subject becomes "*" before the handle is built.
            if (storesubject == null)
                storesubject = "*";

            return new CertificateHandle (t, storelocation, storepassword, storesubject);
        }

        /// <summary>
        /// Turns a folder name back into a partner name. Spaces become "%20" and "%2a" becomes '*',
        /// then the text is decoded with the same format code EncodePartnerDirectory uses.
        /// </summary>
        string DecodePartnerDirectory(string directory) {
            TextBuilder dir = new TextBuilder();
            for (int i = 0; i < directory.Length; i++) {
                char c = directory[i];
                if(c == ' ') {
                    dir.Append("%20");
                    continue;
                }
                // Only the lowercase form that EncodePartnerDirectory writes is recognised.
                if(i < directory.Length - 3 && c == '%' && directory[i+1] == '2' && directory[i+2] == 'a') {
                    dir.AppendChar ('*');
                    i = i+2;
                    continue;
                }
                dir.AppendChar(c);
            }
            Base64Encoder replacer = new Base64Encoder(null, this);
            replacer.SetEncodedData(StringUtil.GetBytes(dir.ToText()));
            replacer.SetFormat(3);
            replacer.SetAction(1);
            return StringUtil.FromBytes(replacer.GetDecodedData());
        }

        /// <summary>
        /// Escapes the five XML special characters as entities and every character above 127 as a
        /// decimal character reference, so 'é' (233) becomes "&amp;#233;". Null is returned as
        /// null.
        /// </summary>
        string XmlEscape(string value) {
            string retval = value;
            if (retval == null)
                return null;
            TextBuilder temps = new TextBuilder(retval.Length);
            for (int i = 0; i < retval.Length; i++) {
                if ( retval[i] > 127 )
                    temps.Append("&#" + (int)retval[i] + ";");
                else if ( '<' == retval[i] )
                    temps.Append("&lt;");
                else if ( '>' == retval[i] )
                    temps.Append("&gt;");
                else if ( '\'' == retval[i] )
                    temps.Append("&apos;");
                else if ( '\"' == retval[i] )
                    temps.Append("&quot;");
                else if ( '&' == retval[i] )
                    temps.Append("&amp;");
                else
                    temps.AppendChar(retval[i]);
            }
            return temps.ToText();
        }
        /// <summary>
        /// Deletes a file, or a directory after first deleting its contents depth-first. Returns
        /// false as soon as any entry cannot be deleted, leaving the rest in place.
        /// </summary>
        private bool DeleteRecursive (FilePath path)
        {
            // first, try to delete contents
            if (path.IsDirectory ())
            {
                // List gives bare names, so each one is joined to the directory's absolute path.
                string[] subs = path.List ();
                for (int i = 0; i < subs.Length; i++)
                {
                    bool b = false;
                    try
                    {
                        b = DeleteRecursive (new FilePath (path.GetAbsolutePath (), subs [i]));
                    }
                    catch (Exception e) { }//ignore
                    // An exception from one entry counts as a failed deletion and stops the walk.
                    if (b == false)	//if one deletion goes wrong, end
                        return false;
                }
            }
            return path.Delete ();
        }
        /// <summary>
        /// Only a case-insensitive "true" gives true; null, empty or any other text gives false.
        /// </summary>
        private bool ParseBool (string boolstring)
        {
            if ((boolstring != null) && (StringUtil.EqualsIgnoreCase(boolstring, "true")))
                return true;
            return false;
        }
        /// <summary>
        /// Produces the exact strings ParseBool reads, so flags survive a save and reload
        /// unchanged.
        /// </summary>
        private string FormatBool (bool boolvalue)
        {
            if (boolvalue)
                return "true";
            return "false";
        }
        /// <summary>
        /// Fills _properties from an XML config. When aggregate is true, config_file is a path read
        /// as a file; otherwise it is the XML text itself. The table is not cleared here, so
        /// callers that want a fresh profile clear it first, as LoadPartner does, while
        /// LoadAggregate merges into whatever is loaded.
        /// </summary>
        private void LoadConfig(string config_file, string root, bool aggregate) {
            _tree.Reset();
            _tree.SetBuildTree(true);
            int num_nodes = 0;
            if (aggregate) _tree.SetInputFile(config_file);
            else _tree.SetInputData(config_file);
            // Root detection for pasted aggregates: MyInfo marks the self profile, PartnerInfo
            // takes the current name from its Organization child, and any other root throws
            // InvalidAggregateError.
            if(root == null) {
                _tree.SetXPath("/[1]");
                string rootname = _tree.GetXElement();
                if(rootname.Equals("MyInfo")) {
                    root = "MyInfo";
                    _partnerName = "self";
                } else if(rootname.Equals("PartnerInfo")) {
                    root = "PartnerInfo";
                    _tree.SetXPath("/PartnerInfo/Organization");
                    _partnerName = _tree.GetXText();
                } else {
                    string val = "Invalid aggregate, the root element should either be MyInfo or PartnerInfo.";
                    throw new EngineException(InvalidAggregateError, val);
                }
            }
            // Only direct children of the root are read; each child's name becomes a key and its
            // text the value.
            _tree.SetXPath("/" + root);
            ObjectList node = _tree.GetChildren();
            num_nodes = node.Size();
            for(int t = 0; t < num_nodes; t ++)
            {
                XmlNode subnode = (XmlNode) node.Get(t);
                string name = subnode.GetName();
                string value = subnode.GetText();
                // DataDir is not kept as a property. It goes through SetDataDirectory, which
                // throws DataDirectoryError for a directory that does not exist and so aborts the
                // rest of the load.
                if(name.Equals("DataDir")) 
                    this.SetDataDirectory(value);
                else
                    HashtableHelper.Put(_properties, name, value);
            }
        }

        /// <summary>
        /// A missing me.cfg is not an error; the profile simply stays empty. Any failure while
        /// reading is rethrown as LoadSelfProfileError with the underlying message appended.
        /// </summary>
        private void LoadSelfProfile() {
            try {
                FilePath t = new FilePath(_dataDir + FilePath.Separator + SelfConfigFile);
                if(t.IsFile()) {
                    LoadConfig(t.GetAbsolutePath(), "MyInfo", true);
                }
            } catch(Exception e) {
                string val = "Cannot load self profile: " + EngineException.GetMessage(e);
                throw new EngineException(LoadSelfProfileError, val);
            }
        }

        /// <summary>
        /// Serialises _properties as one element per key under rootname. Values are escaped, but
        /// keys are written as tag names as they are, so a key set through SetProperty must be a
        /// valid element name for the file to load again. Null or empty values are left out, so
        /// clearing a value and saving drops its element.
        /// </summary>
        private TextBuilder BuildConfig(string rootname, bool aggregate) {
            TextBuilder config = new TextBuilder();
            config.Append("<" + XmlEscape(rootname) + ">\n");
            IEnumerator keys = HashtableHelper.Keys(_properties);
            while(keys.MoveNext()) {
                string key = (string) keys.Current;
                string value = (string) HashtableHelper.Get(_properties, key);
                if(value == null || value.Equals(""))
                    continue;
                config.Append("<" + key + ">" + XmlEscape(value) + "</" + key + ">\n");
            }
            // Aggregates also carry a DataDir element with the data directory's absolute path,
            // left empty when that path is not an existing directory.
            if(aggregate) {
                string dir = "";
                try {
                    FilePath dataPath = new FilePath(_dataDir);
                    if(dataPath.IsDirectory()) {
                        dir = dataPath.GetAbsolutePath();
                    }
                } catch(Exception e) { //ignore 
                }
                config.Append("<DataDir>" + XmlEscape(dir) + "</DataDir>\n");
            }
            config.Append("</" + XmlEscape(rootname) + ">\n");
            return config;
        }

        /// <summary>
        /// Overwrites me.cfg in the data directory with the current table, without a DataDir
        /// element. Any failure to open or write becomes SaveSelfProfileError.
        /// </summary>
        private void SaveSelfProfile() {
            byte[] config = StringUtil.GetBytes(BuildConfig("MyInfo", false).ToText());
            string filename = _dataDir + FilePath.Separator + SelfConfigFile;
            FileOutputStream spr = null;
            try {
                spr = new FileOutputStream(filename, false);
                spr.Write(config, 0, config.Length);
            } catch(Exception e) {
                string val = "Cannot save self profile: " + EngineException.GetMessage(e);
                throw new EngineException(SaveSelfProfileError, val);
            } finally {
                // Close errors are swallowed so they cannot replace an exception already thrown by
                // the write.
                try {
                    if (spr != null)
                        spr.Close();
                } catch(IOException e) { }
            }
        }
        /// <summary>
        /// If this is "self", load it from the self config file. Else, load it from the partner's config file.
        /// </summary>
        private void LoadPartner(string partnername, bool printdir) {
            // Both checks run before the table is replaced, so a rejected call keeps the previous
            // profile. Past them, a load failure leaves the table empty and _partnerName set to
            // the requested name. "self" matches in any case and reads me.cfg; any other name
            // reads that partner's folder.
            if(_dataDir == null || _dataDir.Length == 0) 
                throw new EngineException(DataDirectoryNotSet, "This operation requires data directory to be set.");
            if(partnername == null || partnername.Equals(""))
                throw new EngineException(PartnerNotFoundError, "Partner name not specified.");
            _properties = new Hashtable();
            _partnerName = partnername;
            if(StringUtil.EqualsIgnoreCase(partnername, "self")) {
                LoadSelfProfile();
                return;
            }
            LoadPartnerProfile(partnername, printdir);
        }

        /// <summary>
        /// Clearing self means writing an empty MyInfo file, not deleting me.cfg.
        /// </summary>
        private void ClearSelfProfile() {
            _properties = new Hashtable();
            SaveSelfProfile();
        }

        /// <summary>
        /// Reads partner.cfg from the partner's encoded folder. Every failure, including a missing
        /// file, is rethrown as PartnerNotFoundError, so callers cannot tell a missing partner from
        /// an unreadable one by code.
        /// </summary>
        private void LoadPartnerProfile(string partnername, bool printdir) {
            try {
                // A one-element array lets the FirePartnerDirectory handler replace dirs[0] with
                // another folder. That replacement is used only for this read, not for saving or
                // by the path getters.
                string [] dirs = new string[1];
                dirs[0] = _dataDir + FilePath.Separator + EncodePartnerDirectory(partnername);
                // Allow user to change partner's dir
                if(printdir && this._events != null) this._events.FirePartnerDirectory(partnername, dirs);
                FilePath configPath = new FilePath(dirs[0] + FilePath.Separator + PartnerConfigFile);
                if(configPath.IsFile()) {
                    LoadConfig(configPath.GetAbsolutePath(), "PartnerInfo", true);
                }
                else {
                    // The message names the expected encoded folder, not any folder chosen by the
                    // event handler.
                    string val = "No such partner. [" + partnername + "] Directory expected [" + EncodePartnerDirectory(partnername) + "]";
                    throw new EngineException(PartnerNotFoundError, val);
                }
            } catch(Exception e) {
                string val = "Cannot load partner profile. " + EngineException.GetMessage(e);
                throw new EngineException(PartnerNotFoundError, val);
            }
        }

        /// <summary>
        /// Writes the current table as the partner's profile. Unset flags get defaults: the
        /// MDN-signed and MDN-synchronous requests become true, while RequestMDN and the five
        /// require/option flags become false. A missing partner folder is created, with its working
        /// subfolders when _createDirs is set; an existing folder is left as it is.
        /// </summary>
        private void SavePartnerProfile(string partnername) {
            string tempS = EncodePartnerDirectory(partnername);
            FilePath outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS);
            // Saving under a name makes the stored Organization match the folder, which
            // LoadAllPartners and FirePartnerEvents check.
            HashtableHelper.Put(_properties, OrganizationKey, partnername);

            // Defaults are only filled where no value exists. An empty string counts as set here,
            // though BuildConfig then leaves it out of the file.
            if(HashtableHelper.Get(_properties, RequestMdnSignedKey) == null)
                HashtableHelper.Put(_properties, RequestMdnSignedKey, "true");
            if(HashtableHelper.Get(_properties, RequestMdnSynchronousKey) == null)
                HashtableHelper.Put(_properties, RequestMdnSynchronousKey, "true");
            if(HashtableHelper.Get(_properties, RequestMdnKey) == null)
                HashtableHelper.Put(_properties, RequestMdnKey, "false");
            if(HashtableHelper.Get(_properties, RequireSignKey) == null)
                HashtableHelper.Put(_properties, RequireSignKey, "false");
            if(HashtableHelper.Get(_properties, RequireEncryptKey) == null)
                HashtableHelper.Put(_properties, RequireEncryptKey, "false");
            if(HashtableHelper.Get(_properties, OptionSignKey) == null)
                HashtableHelper.Put(_properties, OptionSignKey, "false");
            if(HashtableHelper.Get(_properties, OptionEncryptKey) == null)
                HashtableHelper.Put(_properties, OptionEncryptKey, "false");
            if(HashtableHelper.Get(_properties, OptionCompressKey) == null)
                HashtableHelper.Put(_properties, OptionCompressKey, "false");


            if(!outgoingp.IsDirectory()) { 
                if(!outgoingp.CreateDirectory())  {
                    string val = "Cannot save partner profile: cannot create the partner directory.";
                    throw new EngineException(SavePartnerProfileError, val);
                }
                // Subfolders are created only together with a new partner folder, so turning
                // _createDirs on later does not add them to existing partners.
                if(_createDirs == true) {
                    bool b = true;
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "Incoming");
                    // Each subfolder is attempted unless a file already has that name.
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "Logs");
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "Outgoing");
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "Pending");
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "PendingInfo");
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();
                    outgoingp = new FilePath(_dataDir + FilePath.Separator + tempS + FilePath.Separator + "Sent");
                    if (! outgoingp.IsFile ())
                        b = outgoingp.CreateDirectory ();

                    if (b == false)
                    {
                        string val = "Could not create partner directory structure.";
                        throw new EngineException(SavePartnerProfileError, val);
                    }
                }
            }

            // The config is written after the folder exists; if the write fails, a folder created
            // above stays.
            byte[] config = StringUtil.GetBytes(BuildConfig("PartnerInfo", false).ToText());
            string filename = _dataDir + FilePath.Separator + tempS + FilePath.Separator + PartnerConfigFile;
            FileOutputStream spr = null;
            try {
                spr = new FileOutputStream(filename, false);
                spr.Write(config, 0, config.Length);
            } catch(Exception e) {
                string val = "Cannot save partner profile: " + EngineException.GetMessage(e);
                throw new EngineException(SavePartnerProfileError, val);
            } finally {
                try {
                    if (spr != null)
                        spr.Close();
                } catch(IOException e) { }
            }
        }

        /// <summary>
        /// The table is cleared first. The whole partner folder, subfolders included, is removed
        /// only when partner.cfg is present; a folder without one is left alone. Any exception
        /// becomes PartnerNotFoundError.
        /// </summary>
        private void DeletePartnerProfile(string partnername) {
            _properties = new Hashtable();
            try {
                FilePath a = new FilePath(_dataDir + FilePath.Separator + EncodePartnerDirectory(partnername) + FilePath.Separator + PartnerConfigFile);
                if(a.IsFile()) {
                    DeleteRecursive(new FilePath(_dataDir + FilePath.Separator + EncodePartnerDirectory(partnername)));
                }
            } catch(Exception e) {
                throw new EngineException(PartnerNotFoundError, "Cannot load partner profile: no such partner.");
            }
        }
        #endregion Helper methods
        #region Properties
        /// <summary>
        /// Name of the profile currently in the table, as set by the last load, save, delete, reset
        /// or aggregate load with a detected root.
        /// </summary>
        public string GetCurrentPartner ()
        {
            return _partnerName;
        }
        /// <summary>
        /// Counts folders in the data directory whose decoded name equals, case-sensitively, the
        /// Organization stored in their partner.cfg, loading each one in turn. Folders that fail to
        /// load are skipped, and an unset data directory gives 0. Example: two saved partners plus
        /// a copied folder whose partner.cfg names another organization gives 2.
        /// </summary>
        public int LoadAllPartners ()
        {
            int count = 0;
            if(_dataDir == null || _dataDir.Length == 0)
            {
                return count;
            }
            // Loading each folder replaces the table, so the partner current on entry is reloaded
            // at the end. With no current partner, the last folder read stays loaded.
            string cachedpname = _partnerName;
            try {
                FilePath p =  new FilePath(_dataDir);
                if (p.IsDirectory()) {
                    string[] plist = p.List();
                    for (int i = 0; i < plist.Length; i++){
                        try {
                            FilePath pl =  new FilePath(p.GetAbsolutePath(), plist[i]);
                            if(pl.IsDirectory()) {
                                // printdir is false, so no redirect event fires during the walk.
                                LoadPartner(DecodePartnerDirectory(plist[i]), false);
                                if(DecodePartnerDirectory(plist[i]).Equals(GetOrganization()))
                                    count ++;
                            }
                        } catch (Exception ignoread) { }
                    }
                }
                if(cachedpname != null && false == cachedpname.Equals(""))
                    LoadPartner(cachedpname, false);
            } catch(Exception e) { }
            return count;
        }
        /// <summary>
        /// Null or empty unsets the directory without a check. Any other value must name an
        /// existing directory; otherwise DataDirectoryError is thrown and the previous value is
        /// kept.
        /// </summary>
        public void SetDataDirectory (string dir)
        {
            if(dir == null || dir.Equals("")) {
                _dataDir = dir; 
                return;
            }
            try {
                FilePath p =  new FilePath(dir);
                // Thrown inside the try, so it is caught below and rethrown with the same code and
                // message.
                if(!p.IsDirectory()) {
                    throw new EngineException(DataDirectoryError, "Cannot access data directory.");
                }
                _dataDir = dir; 
            } catch(Exception e) {
                throw new EngineException(DataDirectoryError, "Cannot access data directory.");
            }
        }

        public string GetDataDirectory ()
        {
            return _dataDir;
        }

        public bool GetCreateDirectories ()
        {
            return _createDirs;
        }
        public void SetCreateDirectories (bool value )
        {
            _createDirs = value;
        }
        /// <summary>
        /// Each path getter returns the absolute path of one fixed subfolder of the current
        /// partner's encoded folder, whether or not it exists. It returns null when the current
        /// name is empty or exactly "self", or when the path cannot be built.
        /// </summary>
        public string GetDeletedPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Deleted");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetIncomingPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Incoming");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetLogsPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Logs");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetOutgoingPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Outgoing");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetPendingPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Pending");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetPendingInfoPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "PendingInfo");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        public string GetSentPath ()
        {
            try {
                if (_partnerName.Equals ("") || _partnerName.Equals ("self"))
                    return null;
                FilePath t;
                t = new FilePath (_dataDir + FilePath.Separator + EncodePartnerDirectory (_partnerName) + FilePath.Separator + "Sent");
                return t.GetAbsolutePath ();
            } catch (Exception e) {}
            return null;
        }
        /// <summary>
        /// String properties read and write the table directly; a value that is null or empty at
        /// save time is left out of the file.
        /// </summary>
        public string GetEmail ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, EmailKey);
            return value;
        }

        public void SetEmail (string newValue)
        {

            HashtableHelper.Put(_properties, EmailKey, newValue);

        }

        public string GetAsyncMdnUrl ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, AsyncMdnUrlKey);
            return value;
        }

        public void SetAsyncMdnUrl (string newValue)
        {

            HashtableHelper.Put(_properties, AsyncMdnUrlKey, newValue);

        }

        public string GetEncryptionCertPassword ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, EncryptionCertPasswordKey);
            return value;
        }

        public void SetEncryptionCertPassword (string newValue)
        {

            HashtableHelper.Put(_properties, EncryptionCertPasswordKey, newValue);

        }

        public string GetSigningCertPassword ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, SigningCertPasswordKey);
            return value;
        }

        public void SetSigningCertPassword (string newValue)
        {

            HashtableHelper.Put(_properties, SigningCertPasswordKey, newValue);

        }

        public string GetSslCertPassword ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, SslCertPasswordKey);
            return value;
        }

        public void SetSslCertPassword (string newValue)
        {

            HashtableHelper.Put(_properties, SslCertPasswordKey, newValue);

        }

        public string GetUrl ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, UrlKey);
            return value;
        }

        public void SetUrl (string newValue)
        {

            HashtableHelper.Put(_properties, UrlKey, newValue);

        }

        public string GetOrganization ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, OrganizationKey);
            return value;
        }

        public void SetOrganization (string newValue)
        {

            HashtableHelper.Put(_properties, OrganizationKey, newValue);

        }

        /// <summary>
        /// The certificate getters rebuild a handle from four stored strings on each call. With no
        /// stored location they return null, even if a type, subject or password is set.
        /// </summary>
        public CertificateHandle GetEncryptionCert ()
        {
            string sttype, stsubject, stlocation, stpassword;
            sttype = (string) HashtableHelper.Get(_properties, EncryptionCertStoreTypeKey);
            stsubject = (string) HashtableHelper.Get(_properties, EncryptionCertSubjectKey);
            stlocation = (string) HashtableHelper.Get(_properties, EncryptionCertKey);
            if (stlocation == null)
                return null;
            stpassword = (string) HashtableHelper.Get(_properties, EncryptionCertPasswordKey);

            return CreateCertificate (sttype, stlocation, stpassword, stsubject);
        }

        /// <summary>
        /// Stores the handle as four strings: the store type as decimal text, which
        /// CreateCertificate parses back, the store bytes converted to text, the password and the
        /// subject. Once a type is stored, later reads skip the file-or-blob inference.
        /// </summary>
        public void SetEncryptionCert (CertificateHandle new_value)
        {
            HashtableHelper.Put(_properties, EncryptionCertStoreTypeKey, "" + new_value.GetStoreType());
            HashtableHelper.Put(_properties, EncryptionCertKey, StringUtil.FromBytes(new_value.GetStore()));
            HashtableHelper.Put(_properties, EncryptionCertPasswordKey, new_value.GetStorePassword());
            HashtableHelper.Put(_properties, EncryptionCertSubjectKey, new_value.GetSubject());
        }

        public CertificateHandle GetSigningCert ()
        {
            string sttype, stsubject, stlocation, stpassword;
            sttype = (string) HashtableHelper.Get(_properties, SigningCertStoreTypeKey);
            stsubject = (string) HashtableHelper.Get(_properties, SigningCertSubjectKey);
            stlocation = (string) HashtableHelper.Get(_properties, SigningCertKey);
            if (stlocation == null)
                return null;
            stpassword = (string) HashtableHelper.Get(_properties, SigningCertPasswordKey);

            return CreateCertificate (sttype, stlocation, stpassword, stsubject);
        }

        public void SetSigningCert (CertificateHandle new_value)
        {
            HashtableHelper.Put(_properties, SigningCertStoreTypeKey, "" + new_value.GetStoreType());
            HashtableHelper.Put(_properties, SigningCertKey, StringUtil.FromBytes(new_value.GetStore()));
            HashtableHelper.Put(_properties, SigningCertPasswordKey, new_value.GetStorePassword());
            HashtableHelper.Put(_properties, SigningCertSubjectKey, new_value.GetSubject());
        }

        public CertificateHandle GetSslCert ()
        {
            string sttype, stsubject, stlocation, stpassword;
            sttype = (string) HashtableHelper.Get(_properties, SslCertStoreTypeKey);
            stsubject = (string) HashtableHelper.Get(_properties, SslCertSubjectKey);
            stlocation = (string) HashtableHelper.Get(_properties, SslCertKey);
            if (stlocation == null)
                return null;
            stpassword = (string) HashtableHelper.Get(_properties, SslCertPasswordKey);

            return CreateCertificate (sttype, stlocation, stpassword, stsubject);
        }

        public void SetSslCert (CertificateHandle new_value)
        {
            HashtableHelper.Put(_properties, SslCertStoreTypeKey, "" + new_value.GetStoreType());
            HashtableHelper.Put(_properties, SslCertKey, StringUtil.FromBytes(new_value.GetStore()));
            HashtableHelper.Put(_properties, SslCertPasswordKey, new_value.GetStorePassword());
            HashtableHelper.Put(_properties, SslCertSubjectKey, new_value.GetSubject());
        }

        /// <summary>
        /// Boolean options are read through ParseBool, so an absent value reads as false.
        /// </summary>
        public bool GetOptionSign ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, OptionSignKey);
            return ParseBool (value);
        }

        public void SetOptionSign (bool new_value)
        {
            HashtableHelper.Put(_properties, OptionSignKey, FormatBool  (new_value));

        }

        public bool GetOptionEncrypt ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, OptionEncryptKey);
            return ParseBool (value);
        }

        public void SetOptionEncrypt (bool new_value)
        {
            HashtableHelper.Put(_properties, OptionEncryptKey, FormatBool  (new_value));

        }

        public bool GetOptionCompress ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, OptionCompressKey);
            return ParseBool (value);
        }

        public void SetOptionCompress (bool new_value)
        {
            HashtableHelper.Put(_properties, OptionCompressKey, FormatBool  (new_value));

        }

        public bool GetRequireSign ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, RequireSignKey);
            return ParseBool (value);
        }

        public void SetRequireSign (bool new_value)
        {
            HashtableHelper.Put(_properties, RequireSignKey, FormatBool (new_value));

        }

        public bool GetRequestMdn ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, RequestMdnKey);
            return ParseBool (value);
        }

        public void SetRequestMdn (bool new_value)
        {
            HashtableHelper.Put(_properties, RequestMdnKey, FormatBool  (new_value));

        }

        public bool GetRequireEncrypt ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, RequireEncryptKey);
            return ParseBool (value);
        }

        public void SetRequireEncrypt (bool new_value)
        {
            HashtableHelper.Put(_properties, RequireEncryptKey, FormatBool  (new_value));

        }

        /// <summary>
        /// Unlike the other flags, an absent or empty value reads as true, matching the default
        /// SavePartnerProfile writes.
        /// </summary>
        public bool GetRequestMdnSigned ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, RequestMdnSignedKey);
            if (value == null || value.Equals (""))
                return true;	//default is true
            return ParseBool (value);
        }

        public void SetRequestMdnSigned (bool new_value)
        {
            HashtableHelper.Put(_properties, RequestMdnSignedKey, FormatBool  (new_value));

        }

        public bool GetRequestMdnSynchronous ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, RequestMdnSynchronousKey);
            if (value == null || value.Equals (""))
                return true;
            return ParseBool (value);
        }

        public void SetRequestMdnSynchronous (bool new_value)
        {
            HashtableHelper.Put(_properties, RequestMdnSynchronousKey, FormatBool  (new_value));

        }

        /// <summary>
        /// The algorithm name is stored and returned as given, with no check of its value.
        /// </summary>
        public string GetMdnHashAlg ()
        {
            string value;
            value = (string) HashtableHelper.Get(_properties, MdnHashAlgKey);
            return value;
        }

        public void SetMdnHashAlg (string new_value)
        {

            HashtableHelper.Put(_properties, MdnHashAlgKey, new_value);

        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Loads a profile by name and lets the parent redirect a partner's folder through
        /// FirePartnerDirectory; "self" in any case loads me.cfg.
        /// </summary>
        public void SelectPartner (string partnername)
        {
            LoadPartner(partnername, true);
        }

        /// <summary>
        /// Saves the table under the given name, which becomes the current name even when the data
        /// directory check then throws. For a partner, the table's Organization is overwritten with
        /// the name.
        /// </summary>
        public void SaveProfile (string value)
        {
            _partnerName = value;
            if(_dataDir == null || _dataDir.Length == 0) 
                throw new EngineException(DataDirectoryNotSet, "This operation requires data directory to be set.");
            if(StringUtil.EqualsIgnoreCase(value, "self")) {
                SaveSelfProfile();
                return;
            }
            SavePartnerProfile(value);
        }

        /// <summary>
        /// Clears the current name first. "self" in any case empties the table and rewrites me.cfg
        /// as an empty MyInfo, while a partner has its folder removed. The table is empty
        /// afterwards either way.
        /// </summary>
        public void DeleteProfile (string value)
        {
            _partnerName = "";
            if(_dataDir == null || _dataDir.Length == 0) 
                throw new EngineException(DataDirectoryNotSet, "This operation requires data directory to be set.");
            if(StringUtil.EqualsIgnoreCase(value, "self")) {
                ClearSelfProfile();
                return;
            }
            DeletePartnerProfile(value);
        }

        /// <summary>
        /// Returns a profile as aggregate XML with DataDir, in the form LoadAggregate accepts. The
        /// named profile is loaded with the folder-redirect event, and the profile current on entry
        /// is reloaded in finally even when that load throws. With no current profile on entry, the
        /// exported one stays loaded.
        /// </summary>
        public string ExportProfileXml(string partnername)
        {
            string cachedpname = _partnerName;
            if(_dataDir == null || _dataDir.Length == 0) 
                throw new EngineException(DataDirectoryNotSet, "This operation requires data directory to be set.");
            string retval = "";
            try {
                LoadPartner(partnername, true);
                if(partnername.Equals("self"))
                    retval = BuildConfig("MyInfo", true).ToText();
                else
                    retval = BuildConfig("PartnerInfo", true).ToText();
            } finally {
                if(cachedpname != null && false == cachedpname.Equals(""))
                    LoadPartner(cachedpname, false);
            }
            return retval;
        }

        /// <summary>
        /// Loads a profile from XML text rather than a file, detecting MyInfo or PartnerInfo from
        /// its root. Values merge into the current table, and a DataDir element changes the data
        /// directory. Only EngineException failures are rewrapped as InvalidAggregateError; other
        /// exceptions pass through unchanged.
        /// </summary>
        public void LoadAggregate(string aggregate_string) {
            try {
                LoadConfig(aggregate_string, null, false);
            } catch(EngineException e) {
                throw new EngineException(InvalidAggregateError, "Invalid aggregate: " + EngineException.GetMessage(e));
            }
        }

        /// <summary>
        /// Calls FirePartner with the organization and URL of every folder in the data directory
        /// whose partner.cfg names the same organization, compared case-insensitively. Unreadable
        /// folders are skipped, and a data directory path that is not a directory throws
        /// DataDirectoryError. The current partner is reloaded in finally, after both a normal
        /// return and a throw.
        /// </summary>
        public void FirePartnerEvents() {
            string cachedpname = _partnerName;
            if(_dataDir == null || _dataDir.Length == 0) 
                throw new EngineException(DataDirectoryNotSet, "This operation requires data directory to be set.");
            FilePath p =  new FilePath(_dataDir);
            try {
                if (p.IsDirectory()) {
                    string[] plist = p.List();
                    // A null listing ends the walk without any events.
                    if(plist != null) {
                        for (int i = 0; i < plist.Length; i++){
                            try {
                                FilePath pl =  new FilePath(p.GetAbsolutePath(), plist[i]);
                                if(pl.IsDirectory()) {
                                    LoadPartner(DecodePartnerDirectory(plist[i]), false);
                                    string pn = GetOrganization();
                                    if(_events != null && StringUtil.EqualsIgnoreCase(pn, DecodePartnerDirectory(plist[i])))
                                        _events.FirePartner(GetOrganization(), GetUrl());
                                }
                            } catch (Exception ignoread) { }
                        }
                        return;
                    }
                } else {
                    throw new EngineException(DataDirectoryError, "Cannot access data directory.");
                }
            } finally {
                if(cachedpname != null && false == cachedpname.Equals(""))
                    LoadPartner(cachedpname, false);
            }
        }

        /// <summary>
        /// Raw access to the table by element name, for keys without a dedicated accessor; the key
        /// is not checked.
        /// </summary>
        public string GetProperty(string key) {
            return (string) HashtableHelper.Get(_properties, key);
        }

        public void SetProperty(string key, string value) {
            HashtableHelper.Put(_properties, key, value);
        }

        /// <summary>
        /// Sends every key and value in the table to the parent, including empty values that
        /// BuildConfig would leave out. Nothing happens without a listener.
        /// </summary>
        public void FireAllProperties() {
            if(_events != null)
            {
                IEnumerator keys = HashtableHelper.Keys(_properties);
                while(keys.MoveNext()) {
                    string key = (string) keys.Current;
                    string value = (string) HashtableHelper.Get(_properties, key);
                    _events.FireProperty(key, value);
                }
            }
        }

        /// <summary>
        /// Returns the manager to its constructed state: no data directory, no current name,
        /// subfolders created on save, and an empty table. Files on disk are not touched.
        /// </summary>
        public void ResetState ()
        {
            _tree.Reset();
            _tree.SetBuildTree(true);
            _dataDir = "";
            _partnerName = "";
            _createDirs = true;
            _properties.Clear();
        }
        #endregion Methods
        #region Events
        
        /// <summary>
        /// These directory, partner, certificate and message callbacks are empty; of the callbacks
        /// here, only OnError does any work.
        /// </summary>
        public void OnDirectoryChanged (string e) 
        {
        }

        public void OnPartnerLoaded (string e) 
        {
        }

        public void OnCertificateAdded (string store, string subject, string issuer, bool primary) 
        {
        }

        public void OnPartnerDeleted (string r) 
        {
        }
		/// <summary>
		/// Forwards errors to the parent's FireError; without a listener they are dropped.
		/// </summary>
		public override void ReportError(int e, string description)
        {
            if (_events != null) _events.FireError(e, description);
        }
        /// <summary>
        /// Errors reported through the IEdiVisitor interface take the same route as ReportError.
        /// </summary>
        void IEdiVisitor.OnError(int code, string description)
        {
            ReportError(code, description);
        }
        public void OnPartnerDirectory (string dir, string[] newdirs) 
        {
        }

        public void OnPartnerFailed (string e) 
        {
        }

        public void OnWarning (string target) 
        {
        }

        public void OnInfo (string target) 
        {
        }

        public void OnPartner (string value, string to) 
        {
        }

        public void OnCertificateRemoved (string store, string subject, string issuer, bool primary)
        {
        }

        public void OnProperty (string name, string value) 
        {
        }

        #endregion Events

    }
}

/*
 * Holds helpers for a remote file-transfer client. ClientSession carries per-connection state and
 * two lists, both changed under a lock on the session: an ordered queue of outgoing packets and a
 * first-in, first-out list of ids. ProtocolUtil resolves local paths against a root.
 * CanonicalizePath canonicalizes a path and then checks it with IsOutsideRoot, which compares
 * forms built by NormalizePath and JoinSegments. ProtocolUtil also copies local file metadata into
 * an attribute object and builds open, read and write request packets on top of CreateRequest. For
 * transfer mode 1, write requests can swap one byte pattern for another before the data goes out.
 */
using System;
using System.Threading;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Globalization;
using System.Reflection.Emit;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Core;
namespace Ibe200.Database
{
	#pragma warning disable CS1591
	/// <summary>
	/// Only Data is set by the constructor, so Offset starts at zero until a caller assigns it.
	/// </summary>
	internal class DataChunk{
public byte[] Data;
public long Offset;
internal DataChunk(byte[] data){
Data=data;
}
}
	/// <summary>
	/// Mutable connection state with defaults of ForceClose true, RetryCount 3, Timeout 8 and empty
	/// strings. Methods that change _queue or _ids lock on this instance, while the peek and count
	/// methods read without locking.
	/// </summary>
	internal class ClientSession{
		public int Handle;
		public int NextRequestId;
		public byte[] ReadBuffer;
		public int ReadOffset;
		public long ModifiedTime;
		public long AccessTime;
		public long CreateTime;
		public long FileSize;
		public int Uid;
		public int Gid;
		public byte[] WriteBuffer;
		public bool IsConnected;
		public bool IsAuthenticated;
		public bool UseEncryption;
		public bool SupportsLocking;
		public bool IsReadOnly;
		public bool SupportsSymlinks;
		public bool IsCaseSensitive;
		public int MaxPacketSize;
		public int Retries;
		public int ServerVersion;
		public int SessionId;
		public long Position;
		public long Length;
		public Core.StreamHelper Inbound;
		public Core.StreamHelper Outbound;
		public byte[] SessionKey;
		public byte[] ServerNonce;
		public byte[] ClientNonce;
		public DateStamper LastSync;
		public ICertificateStore CurrentInfo;
		public EngineException LastError;
		public string Username="";
		public string Password="";
		public bool ForceClose=true;
		public bool Verbose=true;
		public int RetryCount=3;
		public int Timeout=8;
		public string Host="";
		public string Share="";
		public string RemotePath="";
		public string LocalPath="";
		public string Workgroup="";
		public string Label="";
		public Core.ObjectList Requests=new Core.ObjectList();
		private Core.ObjectList _ids=new Core.ObjectList();
		private Core.ObjectList _queue=new Core.ObjectList();
		/// <summary>
		/// Searches the id list for the boxed value, using the equality that ObjectList.Contains
		/// applies.
		/// </summary>
		public bool HasPendingId(int id){
return _ids.Contains((object)id);
}
/// <summary>
/// The packet goes into the position chosen by InsertSorted, so the head of the queue is always the
/// packet that Dequeue should send next.
/// </summary>
public void Enqueue(SftpPacket packet){
lock(this){
ProtocolUtil.InsertSorted(packet,_queue);}
}
/// <summary>
/// Returns the head without removing it. Callers pair it with RemoveFirstRequest and should check
/// PendingCount first.
/// </summary>
public SftpPacket Dequeue(){
return(SftpPacket)_queue.GetAt(0);
}
public void RemoveFirstRequest(){
lock(this){
_queue.RemoveAt(0);}
}
public int PendingCount(){
return _queue.Size();
}
public void AddId(int id){
lock(this){
_ids.AddElement((object)id);}
}
/// <summary>
/// Ids are appended at the tail by AddId, so this returns the oldest one. It does not remove it;
/// RemoveFirstId does that.
/// </summary>
public int TakeId(){
return(int)_ids.GetAt(0);
}
public void RemoveFirstId(){
lock(this){
_ids.RemoveAt(0);}
}
public int IdCount(){
return _ids.Size();
}
/// <summary>
/// Inbound is flushed, and any IOException is ignored. Either stream is closed only when ForceClose
/// is set. Both references are always cleared, so a second Close call does nothing.
/// </summary>
public void Close(){
if(Inbound!=null){
try{
Inbound.Flush();
}catch(System.IO.IOException){}
if(ForceClose){
try{
Inbound.Close();
}catch(System.IO.IOException){}
}
Inbound=null;
}
if(Outbound!=null){
if(ForceClose){
try{
Outbound.Close();
}catch(System.IO.IOException){}
}
Outbound=null;
}
}
	}
	internal class ProtocolUtil{
		/// <summary>
		/// Error codes for this layer fall in the range 1100 to 1109. Path failures use the private
		/// ErrorInvalidPath, 2001, instead.
		/// </summary>
		public const int ErrorUnknown=1100;
		public const int ErrorNotFound=1101;
		public const int ErrorAccessDenied=1102;
		public const int ErrorExists=1103;
		public const int ErrorNotEmpty=1104;
		public const int ErrorIoFailure=1105;
		public const int ErrorInvalidArgument=1106;
		public const int ErrorTimeout=1107;
		public const int ErrorNotSupported=1108;
		public const int ErrorCorrupt=1109;

		/// <summary>
		/// Command codes run from 1 to 20 and response codes from 101 to 105. The Flag and Access
		/// names below share values pairwise, and the Share flags occupy bits 16 to 20.
		/// </summary>
		public const byte CmdHello=1;
		public const byte CmdAuth=2;
		public const byte CmdList=3;
		public const byte CmdRead=4;
		public const byte CmdWrite=5;
		public const byte CmdClose=6;
		public const byte CmdStat=7;
		public const byte CmdMkdir=8;
		public const byte CmdRemove=9;
		public const byte CmdRename=10;
		public const byte CmdCopy=11;
		public const byte CmdSeek=12;
		public const byte CmdFlush=13;
		public const byte CmdLock=14;
		public const byte CmdUnlock=15;
		public const byte CmdAttr=16;
		public const byte CmdLink=17;
		public const byte CmdStatFs=18;
		public const byte CmdSetSize=19;
		public const byte CmdPing=20;
		public const byte ResponseOk=101;
		public const byte ResponseError=102;
		public const byte ResponseData=103;
		public const byte ResponseEnd=104;
		public const byte ResponseProgress=105;
		public const byte MessageRequest=200;
		public const byte MessageReply=201;
		public const int FlagRead=1;
		public const int AccessRead=1;
		public const int FlagWrite=2;
		public const int AccessWrite=2;
		public const int FlagAppend=4;
		public const int AccessExecute=4;
		public const int FlagCreate=8;
		public const int FlagTruncate=16;
		public const int FlagExclusive=32;
		public const int FlagSync=64;
		public const int FlagNoFollow=128;
		public const int FlagDirectory=256;
		public const int ShareRead=65536;
		public const int ShareWrite=131072;
		public const int ShareDelete=262144;
		public const int ShareLock=524288;
		public const int ShareNone=1048576;
		public const int ValueSix=6;
		public const int ValueFive=5;
		public const int ValueFour=4;
		public const int ValueThree=3;
		public const int ValueTwo=2;
		public const int ValueOne=1;
		public const int ModeOne=1;
		public const int ModeTwo=2;
		public const int ModeFour=4;
		public const int ModeEight=8;
		public const int ModeSixteen=16;
		public const int ModeThirtyTwo=32;
		public const int ModeSixtyFour=64;
		/// <summary>
		/// Equal to ModeOne, ModeTwo and ModeFour combined, so it masks the lowest three bits.
		/// </summary>
		public const int ModeMask=7;
		public const int Kind0=0;
		public const int Kind1=1;
		public const int Kind2=2;
		public const int Kind3=3;
		public const int Kind4=4;
		public const int Kind8=8;
		public const int Kind16=16;
		public const int Kind32=32;
		public const int Kind64=64;
		public const int Kind128=128;
		public const int Kind256=256;
		public const int Kind512=512;
		public const int Kind1024=1024;
		public const int Kind2048=2048;
		public const int Attr0=0;
		public const int Attr1=1;
		public const int Attr2=2;
		public const int Attr3=3;
		public const int Attr4=4;
		public const int Attr5=5;
		public const int Attr6=6;
		public const int Attr7=7;
		public const int Attr8=8;
		public const int Attr9=9;
		public const int Attr10=10;
		public const int Attr11=11;
		public const int Attr12=12;
		public const int Attr13=13;
		public const int Attr14=14;
		public const int Attr15=15;
		public const int Attr16=16;
		public const int Attr17=17;
		public const int Attr18=18;
		public const int Attr19=19;
		public const int Attr20=20;
		public const int Attr21=21;
		public const int Attr22=22;
		public const int Attr23=23;
		public const int Attr24=24;
		public const int Attr25=25;
		public const int Attr26=26;
		public const int Attr27=27;
		public const int Attr28=28;
		public const int Attr29=29;
		public const int Attr30=30;
		public const int Attr31=31;
		public const int NoValue=-1;
		public const int Id0=0;
		public const int Id1=1;
		public const int Id2=2;
		public const int Id3=3;
		public const int Id4=4;
		public const int Id5=5;
		public const int Id6=6;
		public const int Id7=7;
		public const int Id8=8;
		public const int Id9=9;
		public const int Id10=10;
		public const int Id11=11;
		public const int Id12=12;
		public const int Id13=13;
		public const int Id14=14;
		public const int Id15=15;
		public const int Id16=16;
		public const int Id17=17;
		public const int Id18=18;
		public const int Id19=19;
		public const int Id20=20;
		public const int Id21=21;
		public const int Id22=22;
		public const int Id23=23;
		public const int Id24=24;
		public const int Id25=25;
		public const int Id26=26;
		public const int Level0=0;
		public const int Level1=1;
		public const int Pos0=0;
		public const int Pos1=1;
		public const int Pos3=3;
		public const string NewlineKey="newline";
		/// <summary>
		/// Used as the read buffer size in ComputeFileHash. ChunkSize, 131072, is 128 KiB.
		/// </summary>
		public const int BufferSize=4096;
		public const int ChunkSize=131072;
		/// <summary>
		/// 420 and 493 are octal 0644 and 0755, the default permissions given by FillInfoFromFile
		/// to files and directories.
		/// </summary>
		public const int ModeRegular=420;
		public const int ModeDirectory=493;
		private const int ErrorInvalidPath=2001;
public static bool IsValidPath(Core.FilePath file){
return file.IsValid();
}
/// <summary>
/// One leading separator is removed so the path resolves beneath root instead of replacing it. A
/// root ending in ":" gets "/" appended. For example, root "/data" with "/../etc" becomes "../etc";
/// if canonicalization yields "/etc", IsOutsideRoot rejects it and the method throws.
/// </summary>
public static string CanonicalizePath(string root,string path){
string result=path;
if(StartsWithSeparator(result)){
result=StringUtil.SubstringFrom(result,1);
}
if(root.EndsWith(":",StringComparison.Ordinal)){
root+="/";
}
Core.FilePath file=new FilePath(root,result);
try{
result=file.GetCanonicalPath();
}catch(System.IO.IOException ex){
string message="Could not get canonical path for\""+path+"\": "+EngineException.GetMessage(ex);
throw new EngineException(ErrorInvalidPath,message);
}
if(IsOutsideRoot(result,root)){
string message="Specified path is invalid (\""+path+"\")";
throw new EngineException(ErrorInvalidPath,message);
}
return result;
}
/// <summary>
/// A raw path shorter than root counts as outside. Otherwise both sides are lowercased with the
/// invariant culture and normalized, and the path must equal root or start with root plus "/". That
/// way root "/data" does not contain "/data2/x", because "/data2/x" does not start with "/data/".
/// </summary>
public static bool IsOutsideRoot(string path,string root){
if(path.Length<root.Length){
return true;
}
path=NormalizePath(path.ToLower(System.Globalization.CultureInfo.InvariantCulture));
root=NormalizePath(root.ToLower(System.Globalization.CultureInfo.InvariantCulture));
string prefix=root.EndsWith("/",StringComparison.Ordinal)?root:root+"/";
return!(path.Equals(root)||path.StartsWith(prefix,StringComparison.Ordinal));
}
public static bool StartsWithSeparator(string path){
return path.StartsWith("/",StringComparison.Ordinal)||path.StartsWith("\\",StringComparison.Ordinal);
}
/// <summary>
/// Returns true only when the path exists and is a directory.
/// </summary>
public static bool PathExistsAsDirectory(string path){
Core.FilePath file=new FilePath(path);
return file.Exists()&&file.IsDirectory();
}
/// <summary>
/// When stripLeading is false, an absolute path is returned unchanged and basePath is ignored.
/// Otherwise one leading and one trailing separator are dropped and "/" joins the two. For example,
/// ("a/", "\\b", true) gives "a/b".
/// </summary>
internal static string JoinPath(string basePath,string path,bool stripLeading){
if(StartsWithSeparator(path)){
if(stripLeading){
path=StringUtil.SubstringFrom(path,1);
}else{
return path;
}
}
if(basePath.EndsWith("/",StringComparison.Ordinal)||basePath.EndsWith("\\",StringComparison.Ordinal)){
basePath=StringUtil.SubstringRange(basePath,0,basePath.Length-1);
}
return basePath+"/"+path;
}
/// <summary>
/// Every part is joined with stripLeading set, so each is treated as relative. An empty array
/// returns basePath unchanged.
/// </summary>
internal static string JoinPaths(string basePath,string[] parts){
for(int i=0;i<parts.Length;i++){
basePath=JoinPath(basePath,parts[i],true);
}
return basePath;
}
/// <summary>
/// Expects the canonical path to begin with root, which is what CanonicalizePath ensures, because
/// it cuts root.Length characters without checking them. For example, root "/srv" and canonical
/// "/srv/a/b" give "/a/b", and a path equal to root gives "/".
/// </summary>
internal static string RelativePath(string root,string path){
Core.FilePath file=new FilePath(path);
try{
string canonical=file.GetCanonicalPath();
if(canonical.Length==root.Length){
return"/";
}
canonical=StringUtil.SubstringFrom(canonical,root.Length);
return canonical.Replace("\\","/");
}catch(System.IO.IOException ex){
string message="Could not get canonical path for\""+path+"\": "+EngineException.GetMessage(ex);
throw new EngineException(ErrorInvalidPath,message);
}
}
/// <summary>
/// Splits on both separator kinds. "." clears its own slot, and ".." clears its own slot and the
/// one before it. For example, "/a/b/../c" leaves a and c, giving "/a/c".
/// </summary>
internal static string NormalizePath(string path){
string[] segments=StringUtil.Split(path,"/\\",false,false);
for(int i=0;i<segments.Length;i++){
if(segments[i].Equals(".")){
segments[i]=null;
}else if(segments[i].Equals("..")){
segments[i]=null;
if(i>0){
segments[i-1]=null;
}
}
}
return JoinSegments(segments);
}
/// <summary>
/// Each non-null segment is prefixed with "/", so the result starts with "/" and has no trailing
/// separator. If every segment is null, the result is "/".
/// </summary>
internal static string JoinSegments(string[] segments){
Core.TextBuilder builder=new TextBuilder();
for(int i=0;i<segments.Length;i++){
if(segments[i]!=null){
builder.Append("/");
builder.Append(segments[i]);
}
}
if(builder.Length==0){
return"/";
}
return builder.ToString();
}
/// <summary>
/// An explicit format wins, then a non-empty default. Otherwise a stamp from an earlier calendar
/// year than now shows its year, and one from the current year shows the time of day. format must
/// not be null.
/// </summary>
internal static string FormatTimestamp(long time,string format,string defaultFormat){
DateStamper now=new DateStamper();
DateStamper stamp=new DateStamper(time);
if(format.Length>0){
return stamp.Format(format);
}
if(defaultFormat!=null&&defaultFormat.Length>0){
return stamp.Format(defaultFormat);
}
if(stamp.GetYear()<now.GetYear()){
return stamp.Format("MMM dd  yyyy");
}
return stamp.Format("MMM dd HH:mm");
}
internal static bool FillInfoFromPath(string path,ICertificateStore info,int version,bool followLinks){
return FillInfoFromFile(new FilePath(path),info,version,followLinks);
}
/// <summary>
/// Skips offset bytes, then reads at most min(remaining, 4096) per pass. For length 10000, that is
/// 4096, 4096, then 1808, after which the requested count is zero. If the file ends before length
/// bytes are hashed, error 305 is thrown.
/// </summary>
internal static byte[] ComputeFileHash(string path,long offset,long length,string algorithm){
HashProvider hash=new HashProvider(algorithm);
FileInputStream stream=new FileInputStream(path);
byte[] buffer=new byte[BufferSize];
int read=0;
stream.Skip(offset);
while((read=stream.Read(buffer,0,(int)System.Math.Min(length,4096L)))>0){
hash.Update(buffer,0,read);
length-=read;
}
stream.Close();
if(length>0L){
throw new EngineException(305,"Failed to calculator hash.");
}
return hash.Digest();
}
/// <summary>
/// Returns false for a missing file and leaves info untouched. A directory gets kind 2 and 0755,
/// plus 16384 (octal 040000) for version 3 or lower. A file gets kind 1 and 0644, minus bit 128
/// (octal 0200) when it is not writable, plus 32768 (octal 0100000) for version 3 or lower. Only
/// files get a size.
/// </summary>
internal static bool FillInfoFromFile(FilePath file,ICertificateStore info,int version,bool followLinks){
if(!file.Exists()){
return false;
}
int permissions=0;
if(file.IsDirectory()){
info.SetKind(2);
permissions=ModeDirectory;
if(version<=3){
permissions|=16384;
}
}else{
info.SetKind(1);
permissions=ModeRegular;
if(!file.CanWrite()){
permissions&=~128;
}
if(version<=3){
permissions|=32768;
}
info.SetSize(file.Length);
}
info.SetPermissions(permissions);
// The modified time is used for all three timestamps. The nanosecond part is (ms % 1000) ×
// 1,000,000, so 1234567 ms gives 567000000.
long modified=file.LastModified();
int nanoseconds=(int)(modified%1000L*1000000L);
info.SetModifiedTime(modified);
info.SetModifiedTimeNs(nanoseconds);
info.SetCreateTime(modified);
info.SetCreateTimeNs(nanoseconds);
info.SetAccessTime(modified);
info.SetAccessTimeNs(nanoseconds);
return true;
}
/// <summary>
/// Converts the nanoseconds to milliseconds and adds them to the modified time. For example, 1000
/// with 5000000 ns sets 1005.
/// </summary>
public static void SetModifiedTime(string path,ICertificateStore info){
Core.FilePath file=new FilePath(path);
long time=info.GetModifiedTime()+info.GetModifiedTimeNs()/1000000;
file.SetLastModified(time);
}
/// <summary>
/// Reads the same keys that FormatExtendedAttributes writes, so its output can be parsed back.
/// Unknown keys are ignored, and a repeated key keeps its last value.
/// </summary>
public static void ParseExtendedAttributes(ICertificateStore info,string attributes){
foreach(string entry in StringUtil.Split(attributes,";",true,false)){
ConfigItem item=new ConfigItem(entry);
if(item.Is("MIMEType")){
info.SetMimeType(item.StringValue());
}else if(item.Is("AllocationSize")){
info.SetAllocationSize(item.LongValue());
}else if(item.Is("ATimeNS")){
info.SetAccessTimeNs(item.IntValue());
}else if(item.Is("MTimeNS")){
info.SetModifiedTimeNs(item.IntValue());
}else if(item.Is("CreateTimeNS")){
info.SetCreateTimeNs(item.IntValue());
}else if(item.Is("TextHint")){
info.SetTextHint(item.IntValue());
}else if(item.Is("LinkCount")){
info.SetLinkCount(item.IntValue());
}else if(item.Is("UntranslatedName")){
info.SetUntranslatedName(item.StringValue());
}
}
}
/// <summary>
/// Always writes all eight keys in a fixed order, separated by ";" with none after the last.
/// </summary>
public static string FormatExtendedAttributes(ICertificateStore info){
Core.TextBuilder builder=new TextBuilder();
builder.Append("MIMEType").Append("=").Append(info.GetMimeType()).Append(";");
builder.Append("AllocationSize").Append("=").AppendValue((object)info.GetAllocationSize()).Append(";");
builder.Append("ATimeNS").Append("=").AppendValue((object)info.GetAccessTimeNs()).Append(";");
builder.Append("MTimeNS").Append("=").AppendValue((object)info.GetModifiedTimeNs()).Append(";");
builder.Append("CreateTimeNS").Append("=").AppendValue((object)info.GetCreateTimeNs()).Append(";");
builder.Append("TextHint").Append("=").AppendValue((object)info.GetTextHint()).Append(";");
builder.Append("LinkCount").Append("=").AppendValue((object)info.GetLinkCount()).Append(";");
builder.Append("UntranslatedName").Append("=").Append(info.GetUntranslatedName());
return builder.ToString();
}
/// <summary>
/// Codes with no case of their own, such as 4 or any negative value, fall through to "Server
/// error.". Codes 25 and 26 share one message.
/// </summary>
public static string DescribeStatus(int status){
switch(status){
case 0:
return"OK";
case 1:
return"End of file reached.";
case 2:
return"File does not exist.";
case 3:
return"Permission denied.";
case 5:
return"Bad message received.";
case 6:
return"No connection.";
case 7:
return"Connection lost";
case 8:
return"Operation not supported.";
case 9:
return"The handle value was invalid.";
case 10:
return"The file path does not exist or is invalid.";
case 11:
return"File already exists.";
case 12:
return"The file is on read-only media, or the media is write protected.";
case 13:
return"The requested operation cannot be completed because there is nomedia available in the drive.";
case 14:
return"Out of space.";
case 15:
return"Quota exceeded.";
case 16:
return"The principal specified is unknown.";
case 17:
return"The file could not be opened because it is locked by another process.";
case 18:
return"The directory is not empty.";
case 19:
return"The specified file is not a directory.";
case 20:
return"The filename is not valid.";
case 21:
return"Too many symbolic links.";
case 22:
return"The file cannot be deleted.";
case 23:
return"One of the parameters was invalid.";
case 24:
return"The specified file is a directory.";
case 25:
case 26:
return"The byte range could not be locked.";
case 27:
return"An operation was attempted on a file for which a delete operation is pending.";
case 28:
return"File is corrupt.";
case 29:
return"The specified owner is not valid.";
case 30:
return"The specified group is not valid.";
case 31:
return"The byte range lock could not be obtained.";
default:
return"Server error.";
}
}
/// <summary>
/// A backslash becomes "/" only in Unix style; any other separator passes through unchanged.
/// </summary>
public static string NormalizeSeparator(bool unixStyle,string separator){
if(unixStyle&&separator.Equals("\\")){
return"/";
}
return separator;
}
/// <summary>
/// In Unix style, null inputs become "", an absolute path is returned as is, and "/" is added only
/// after a non-empty base that lacks one. For example, "/home/u" with "docs" gives "/home/u/docs",
/// and "" with "docs" gives "docs".
/// </summary>
public static string CombineRemotePath(bool unixStyle,string basePath,string path){
if(unixStyle){
if(basePath==null){
basePath="";
}
if(path==null){
path="";
}
if(path.StartsWith("/",StringComparison.Ordinal)){
return path;
}
if(basePath.Length>0&&!basePath.EndsWith("/",StringComparison.Ordinal)){
basePath+="/";
}
return basePath+path;
}
return HashtableHelper.Combine(basePath,path).Replace("\\",PathConstants.Separator);
}
/// <summary>
/// True only when both arrays are non-null, non-empty and different. A missing or empty pattern
/// therefore turns off replacement in BuildWriteRequest.
/// </summary>
public static bool BytesDiffer(byte[] first,byte[] second){
return first!=null&&first.Length!=0&&second!=null&&second.Length!=0&&!StringUtil.BytesEqual(first,second);
}
/// <summary>
/// Scans one byte at a time. A full match writes the replacement and skips the matched bytes;
/// otherwise one byte is copied. For example, "a\nb" with "\n"→"\r\n" writes "a\r\nb".
/// </summary>
public static void WriteReplaced(StreamHelper output,byte[] data,byte[] search,byte[] replacement){
int position=0;
while(position<data.Length){
bool match=true;
if(position+search.Length>data.Length){
match=false;
}else{
for(int i=0;i<search.Length;i++){
match=(data[position+i]==search[i]);
if(!match){
break;
}
}
}
if(match){
output.Write(replacement);
position+=search.Length;
}else{
output.Write(data,position,1);
position++;
}
}
}
/// <summary>
/// Scans the first length bytes, and growth tracks how much each replacement changes the size. For
/// example, "a\nb" with "\n"→"\r\n" gives growth 1 and a 4-byte result copied out of the buffer.
/// </summary>
public static byte[] ReplaceBytes(byte[] data,byte[] search,byte[] replacement,int length){
ByteBuffer buffer=new ByteBuffer();
int position=0;
int growth=0;
byte[] result;
while(position<length){
bool match=true;
if(position+search.Length>data.Length){
match=false;
}else{
for(int i=0;i<search.Length;i++){
match=(data[position+i]==search[i]);
if(!match){
break;
}
}
}
if(match){
for(int j=0;j<replacement.Length;j++){
buffer.Append(replacement[j]);
}
growth+=replacement.Length-search.Length;
position+=search.Length;
}else{
buffer.Append(data[position]);
position++;
}
}
result=new byte[length+growth];
ArrayCopyHelper.Copy(buffer.ToArray(),0,result,0,result.Length);
return result;
}
/// <summary>
/// Keeps the list ascending by the int that GetIntAt(1) reads. An empty list, a key of 2, or a key
/// above the tail's key appends at the end. Otherwise the scan walks backward for the first smaller
/// key and inserts after it. For example, keys [1,3,3] plus a new 3 put the new packet at index 1,
/// ahead of the existing 3s.
/// </summary>
public static void InsertSorted(SftpPacket packet,ObjectList list){
if(list.Size()==0){
list.Add((object)packet);
return;
}
int priority=packet.GetIntAt(1);
if(priority==2){
list.Add((object)packet);
return;
}
if(((SftpPacket)list.LastElement()).GetIntAt(1)<priority){
list.Add((object)packet);
return;
}
for(int i=list.Size()-2;i>=0;i--){
if(((SftpPacket)list.Get(i)).GetIntAt(1)<priority){
list.Insert(packet,i+1);
return;
}
}
list.Insert(packet,0);
}
/// <summary>
/// A zero int precedes the type byte, and a second zero int follows for every type except 1.
/// </summary>
public static SftpPacket CreateRequest(byte type){
SftpPacket packet=new SftpPacket();
packet.WriteInt(0);
packet.WriteByte(type);
if(type!=1){
packet.WriteInt(0);
}
return packet;
}
/// <summary>
/// Maps overwrite to 1 or 0. The full variant also accepts other values, which select other flag
/// sets there.
/// </summary>
public static SftpPacket BuildOpenRequest(string basePath,string path,int operation,long offset,int version,int transferMode,bool overwrite,bool unixStyle,string separator,string charset){
return BuildOpenRequestFull(basePath,path,operation,offset,version,transferMode,overwrite?1:0,unixStyle,separator,charset);
}
/// <summary>
/// A path already starting with the normalized separator is used as is. The packet then holds the
/// path, an access int for version 5 and above (operations 3, 17, 12, 4, 14, 18 and 5 only), the
/// flags int and the attributes.
/// </summary>
public static SftpPacket BuildOpenRequestFull(string basePath,string path,int operation,long offset,int version,int transferMode,int overwrite,bool unixStyle,string separator,string charset){
string fullPath=path;
if(!fullPath.StartsWith(NormalizeSeparator(unixStyle,separator),StringComparison.Ordinal)){
fullPath=CombineRemotePath(unixStyle,basePath,path);
}
SftpPacket packet=CreateRequest(3);
packet.WriteString(fullPath,charset);
int flags=0;
switch(operation){
case 3:
case 17:
if(version>=5){
packet.WriteInt(129);
}
if(version<=4){
flags=1;
}else{
flags=2;
}
break;
case 12:
if(version>=5){
int access=258;
packet.WriteInt(access);
flags=2;
}else{
flags=2;
}
break;
// For version 4 and lower with offset 0, overwrite 1 gives 2|8|16 = 26, and overwrite 0 gives
// 2|8|32 = 42. A non-zero offset leaves just 2. For version 5 and above, access is 258, or 262
// when offset is positive, and flags are 1, 0 or 3 depending on overwrite.
case 4:
case 14:
case 18:
if(version>=5){
int access=258;
if(offset>0L){
access|=4;
}
packet.WriteInt(access);
}
if(version<=4){
flags=2;
if(offset==0L){
flags|=8;
if(overwrite==1){
flags|=16;
}else if(overwrite==0){
flags|=32;
}
}
}else if(overwrite==1){
flags=1;
}else if(overwrite==0){
flags=0;
}else{
flags=3;
}
break;
case 5:
if(version>=5){
packet.WriteInt(262);
}
if(version<=4){
flags=14;
}else{
flags=11;
}
break;
case 15:
flags=1;
break;
case 13:
break;
case 16:
break;
}
// Transfer mode 1 adds 64 at version 4 and 32 at version 5 and above; versions below 4 add
// nothing.
if(transferMode==1&&version>=4){
if(version==4){
flags|=64;
}else{
flags|=32;
}
}
packet.WriteInt(flags);
ICertificateStore attributes=new ICertificateStore();
attributes.SetKind(1);
attributes.SetFlags(0);
attributes.WriteTo(packet,version);
return packet;
}
public static SftpPacket BuildReadRequest(byte[] handle,long offset,int length){
SftpPacket packet=CreateRequest(5);
packet.WriteBytes(handle);
packet.WriteLong(offset);
packet.WriteInt(length);
return packet;
}
/// <summary>
/// Replacement runs only for transfer mode 1 when BytesDiffer holds. length is then reset to the
/// replaced size, so the packet carries the rewritten bytes instead of the original slice.
/// </summary>
public static SftpPacket BuildWriteRequest(byte[] handle,long offset,byte[] data,int dataOffset,int length,int transferMode,byte[] search,byte[] replacement){
SftpPacket packet=CreateRequest(6);
packet.WriteBytes(handle);
packet.WriteLong(offset);
byte[] payload=null;
if(transferMode==1&&BytesDiffer(search,replacement)){
byte[] slice=new byte[length];
ArrayCopyHelper.Copy(data,dataOffset,slice,0,length);
payload=ReplaceBytes(slice,search,replacement,length);
length=payload.Length;
packet.WriteData(payload,0,length);
}else{
packet.WriteData(data,dataOffset,length);
payload=new byte[length];
ArrayCopyHelper.Copy(data,dataOffset,payload,0,length);
}
return packet;
}
	}
	/// <summary>
	/// Integer levels one to six, matching the values of ValueOne to ValueSix in ProtocolUtil.
	/// </summary>
	internal class ModeCodes{
		public const int LevelSix=6;
		public const int LevelFive=5;
		public const int LevelFour=4;
		public const int LevelThree=3;
		public const int LevelTwo=2;
		public const int LevelOne=1;
	}
	#pragma warning restore CS1591
}

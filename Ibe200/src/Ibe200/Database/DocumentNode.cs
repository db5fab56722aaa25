/*
 * Holds a schema document node carrying a spec name, a version and a document type, and resolves
 * slash-separated paths to its segment or composite descendants. FindSegment and FindComposite
 * both walk the tree through FindNode and then filter the result by kind. CreateMetadata wraps the
 * XML descriptor from CreateDescriptor in an ElementTree that is marked as loaded.
 */
using Ibe200.Database;
namespace Ibe200.Database {
internal class DocumentNode : SchemaNode2 {
private string specName="";
private string version="";
private string docType="";
public DocumentNode() {
Initialize(0);
}
public void Clear() {
Initialize(0);
specName="";
version="";
docType="";
}
public string GetVersionKey() {
// The version and the document type are joined with a dash; for example, version 5010 and type 850
// give 5010-850.
return version+"-"+docType;
}
public string GetDocType() {
return docType;
}
public void SetDocType(string value) {
docType=value;
}
public string GetSpecName() {
return specName;
}
public void SetSpecName(string value) {
specName=value;
}
public string GetVersion() {
return version;
}
public void SetVersion(string value) {
version=value;
}
public SegmentNode FindSegment(string path) {
SchemaNode2 node=FindNode(this,path);
// Kind 1 marks a segment node; a matching node of any other kind yields null.
if(node!=null&&node.GetKind()==1) {
return (SegmentNode)node;
}
return null;
}
public CompositeSpec FindComposite(string path) {
SchemaNode2 node=FindNode(this,path);
if(node!=null&&node.GetKind()==2) {
return (CompositeSpec)node;
}
return null;
}
public ElementTree CreateMetadata() {
ElementTree tree=new ElementTree(null,new object());
tree.SetLoaded(true);
tree.SetRoot(CreateDescriptor());
return tree;
}
public override XmlNode CreateDescriptor() {
Core.ObjectList attributes=new Core.ObjectList();
attributes.Add(XmlNodeFactory.CreateAttribute("name",GetName()));
attributes.Add(XmlNodeFactory.CreateAttribute("docType",GetDocType()));
attributes.Add(XmlNodeFactory.CreateAttribute("specName",GetSpecName()));
attributes.Add(XmlNodeFactory.CreateAttribute("version",GetVersion()));
XmlNode node=XmlNodeFactory.CreateNode("ts",attributes,"");
CollectDescriptors(node);
return node;
}
private static string TrimLeadingSlash(string path) {
if(path.StartsWith("/",System.StringComparison.Ordinal)) {
return StringUtil.Substring(path,1);
}
return path;
}
private static SchemaNode2 FindNode(SchemaNode2 parent,string path) {
// Each call consumes one path step: for /LOOP/SEG the head is LOOP and SEG goes to the recursive
// call, while a path with no later slash ends the walk at this level.
path=TrimLeadingSlash(path);
string head=path;
int slash=path.IndexOf('/');
if(slash>0) {
head=StringUtil.Substring(head,0,slash);
path=StringUtil.Substring(path,slash+1);
}
else {
path=null;
}
SchemaNode2 child=null;
for(int i=0;i<parent.GetChildCount();i++) {
child=parent.GetChild(i);
if(head.Equals(child.GetName())) {
break;
}
child=null;
}
// Names are searched before tags, so a child whose name matches wins over an earlier child whose
// tag matches.
if(child==null) {
for(int i=0;i<parent.GetChildCount();i++) {
child=parent.GetChild(i);
if(head.Equals(child.GetTag())) {
break;
}
child=null;
}
}
if(child==null) {
return null;
}
if(path==null) {
return child;
}
return FindNode(child,path);
}
}
}

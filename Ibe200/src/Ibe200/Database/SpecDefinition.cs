/*
 * Plain data classes that describe specification elements through public fields, with no behaviour
 * of their own. ElementKinds supplies numeric kind and level constants that ElementBase and its
 * subclasses inherit. SizedElement adds length bounds. ElementGroup, CompositeElement and
 * SpecDefinition link these elements together through direct references and untyped ArrayList
 * collections.
 */
using Ibe200.Database;
namespace Ibe200.Database {
internal class ElementKinds {
public ElementKinds() {
}
/// <summary>
/// Kind values 1 and 2 match the GetKind checks that DocumentNode.FindSegment and FindComposite use
/// for segments and composites.
/// </summary>
public static int KindSegment=1;
public static int KindComposite=2;
public static int KindSimple=3;
public static int LevelOne=1;
public static int LevelTwo=2;
}
internal class ElementBase : ElementKinds {
public int kind;
public string name;
public ElementBase() {
}
}
internal class SizedElement : ElementBase {
public int minLength;
public int maxLength;
public SizedElement() {
}
}
internal class ElementGroup {
public ElementBase head;
public SizedElement sizeSpec;
/// <summary>
/// Every ArrayList is created with its instance, so it starts empty rather than null, unlike the
/// single reference fields.
/// </summary>
public System.Collections.ArrayList items=new System.Collections.ArrayList();
public ElementGroup() {
}
}
internal class CompositeElement : ElementBase {
public ElementBase primaryChild;
public SizedElement sizeSpec;
public ElementBase secondaryChild;
public ElementBase tertiaryChild;
public ElementBase quaternaryChild;
public System.Collections.ArrayList components=new System.Collections.ArrayList();
public System.Collections.ArrayList elements=new System.Collections.ArrayList();
public CompositeElement() {
}
}
internal class SpecDefinition {
public string code;
public string title;
public string description;
public string format;
public string prefix;
public string suffix;
public string defaultValue;
public string sampleValue;
public bool isRequired;
public bool isRepeatable;
public bool isNumeric;
public bool isFixed;
public string minValue;
public string maxValue;
public string unit;
public string note;
public string source;
public bool isHidden;
public bool isDeprecated;
public bool isNullable;
public bool isSigned;
public byte[] rawBytes;
public ElementGroup leftGroup;
public ElementGroup rightGroup;
public CompositeElement startComposite;
public CompositeElement endComposite;
public ElementBase child;
public bool isRoot;
public bool isLoaded;
public System.Collections.ArrayList entries=new System.Collections.ArrayList();
public System.Collections.ArrayList references=new System.Collections.ArrayList();
public SpecDefinition() {
}
}
}

// MusicXML 3.0 document classes in the shape xsd.exe gives them (global namespace), with the
// fields this project adds for layout and playback marked [XmlIgnore]: the score and its header.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[XmlRoot("score-partwise", Namespace = "", IsNullable = false)]
public partial class scorepartwise
{
    public work work;
    [XmlElement("movement-title")] public string movementtitle;
    public identification identification;
    public defaults defaults;
    [XmlElement("credit")] public credit[] credit;
    [XmlElement("part-list")] public partlist partlist;
    [XmlElement("part")] public scorepartwisePart[] part;
    /// <summary>
    /// Set before reading, so a file without the version attribute leaves "1.0". With no
    /// DefaultValue attribute, XmlSerializer writes it on every save.
    /// </summary>
    [XmlAttribute(DataType = "token")] public string version = "1.0";

    /// <summary>
    /// Not read from or written to the file; null until it is filled in.
    /// </summary>
    [XmlIgnore] public List<groupsymbol> groupSymbols;
    /// <summary>Playback speed in percent of the written tempos</summary>
    [XmlIgnore] public int playSpeed = 100;
}

[XmlType(AnonymousType = true)]
public partial class scorepartwisePart
{
    /// <summary>
    /// One entry per measure child of part, in document order, with no wrapper element around them.
    /// </summary>
    [XmlElement("measure")] public scorepartwisePartMeasure[] measure;
    /// <summary>
    /// Holds the id of the score-part in part-list whose music this part carries.
    /// </summary>
    [XmlAttribute(DataType = "IDREF")] public string id;

    /// <summary>
    /// Not taken from the file; stays 1 until set.
    /// </summary>
    [XmlIgnore] public int staves = 1;
}

[XmlType(AnonymousType = true)]
public partial class scorepartwisePartMeasure
{
    /// <summary>
    /// The serializer picks the class by element name, so every entry read is one of these seven
    /// types and the array keeps document order. That order matters because backup and forward move
    /// the time position for the items after them. Other child elements of measure are skipped when
    /// reading.
    /// </summary>
    [XmlElement("attributes", typeof(attributes))]
    [XmlElement("backup", typeof(backup))]
    [XmlElement("barline", typeof(barline))]
    [XmlElement("direction", typeof(direction))]
    [XmlElement("forward", typeof(forward))]
    [XmlElement("note", typeof(note))]
    [XmlElement("sound", typeof(sound))]
    public object[] Items;
    /// <summary>
    /// Kept as the text token the file gives, not parsed to a number.
    /// </summary>
    [XmlAttribute(DataType = "token")] public string number;
    /// <summary>
    /// Stays 0 when the file has no width attribute.
    /// </summary>
    [XmlAttribute] public decimal width;

    /// <summary>
    /// Layout results that are never read or written: X and Y start at 0, the lists and flags below
    /// at null and false.
    /// </summary>
    [XmlIgnore] public float X;
    [XmlIgnore] public float Y;
    [XmlIgnore] public List<double> YStaves;
    [XmlIgnore] public bool NewLine;
    [XmlIgnore] public bool NewPage;
    [XmlIgnore] public List<object> MeasureExtraData;
}

public partial class work
{
    [XmlElement("work-number")] public string worknumber;
    [XmlElement("work-title")] public string worktitle;
}

public partial class identification
{
    [XmlElement("creator")] public typedtext[] creator;
    [XmlElement("rights")] public typedtext[] rights;
    public encoding encoding;
    /// <summary>
    /// Read from a miscellaneous element whose miscellaneous-field children become the entries.
    /// </summary>
    [XmlArrayItem("miscellaneous-field", IsNullable = false)] public miscellaneousfield[] miscellaneous;
}

public partial class typedtext
{
    [XmlAttribute(DataType = "token")] public string type;
    /// <summary>
    /// The element's text, while type names its role, such as composer.
    /// </summary>
    [XmlText] public string Value;
}

public partial class miscellaneousfield
{
    [XmlAttribute(DataType = "token")] public string name;
    [XmlText] public string Value;
}

public partial class encoding
{
    /// <summary>
    /// The element name of each entry sits in ItemsElementName at the same index, so on writing
    /// both arrays must be the same length.
    /// </summary>
    [XmlElement("software", typeof(string))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    /// <summary>
    /// XmlIgnore keeps this out of the XML; the XmlChoiceIdentifier on Items reads it only to name
    /// each entry.
    /// </summary>
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType[] ItemsElementName;
}

/// <summary>
/// Left out of generated schemas; its member names must match the element names listed on Items.
/// </summary>
[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType
{
    software,
}

public partial class defaults
{
    [XmlElement("page-layout")] public pagelayout pagelayout;
}

[XmlType("page-layout")]
public partial class pagelayout
{
    /// <summary>
    /// In tenths, the MusicXML layout unit; 0 when absent.
    /// </summary>
    [XmlElement("page-height")] public decimal pageheight;
    [XmlElement("page-width")] public decimal pagewidth;
}

public partial class credit
{
    [XmlElement("credit-type")] public string[] credittype;
    /// <summary>
    /// Each credit-words element becomes a formattedtext.
    /// </summary>
    [XmlElement("credit-words", typeof(formattedtext))]
    public object[] Items;
}

public partial class formattedtext
{
    /// <summary>
    /// An absent attribute gives 0 or the zero value of its enum, which cannot be told apart from a
    /// written 0.
    /// </summary>
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
    [XmlAttribute("font-style")] public fontstyle fontstyle;
    [XmlAttribute("font-size")] public float fontsize;
    [XmlAttribute("font-weight")] public fontweight fontweight;
    [XmlAttribute] public leftcenterright justify;
    [XmlAttribute] public leftcenterright halign;
    [XmlAttribute] public topbottom valign;
    [XmlText] public string Value;
}

[XmlType("part-list")]
public partial class partlist
{
    /// <summary>
    /// Groups and parts stay mixed in file order, so a part-group start and its matching stop
    /// bracket the score-parts between them.
    /// </summary>
    [XmlElement("part-group", typeof(partgroup))]
    [XmlElement("score-part", typeof(scorepart))]
    public object[] Items;

    /// <summary>The first score-part of the list, null when it has none</summary>
    [XmlIgnore]
    public scorepart scorepart
    {
        // Builds a new list on each read.
        get { return getScoreParts().FirstOrDefault(); }
    }

    /// <summary>The part-groups and score-parts in document order</summary>
    public object[] getMusicData()
    {
        // Hands out the array itself, so changes to it change this part list.
        return Items;
    }

    public List<scorepart> getScoreParts()
    {
        // A fresh list on each call: null Items gives an empty list, and part-groups are dropped
        // while parts keep their order.
        List<scorepart> result = new List<scorepart>();
        if (Items != null)
            result.AddRange(Items.OfType<scorepart>());
        return result;
    }
}

[XmlType("part-group")]
public partial class partgroup
{
    [XmlElement("group-symbol")] public groupsymbol groupsymbol;
    [XmlAttribute] public startstop type;
    /// <summary>
    /// Pairs a start with its stop, so groups open at the same time need different numbers; "1"
    /// when the attribute is absent.
    /// </summary>
    [XmlAttribute(DataType = "token")] public string number = "1";
}

[XmlType("group-symbol")]
public partial class groupsymbol
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlText] public groupsymbolvalue Value;

    /// <summary>
    /// Neither read nor written; null until set.
    /// </summary>
    [XmlIgnore] public int? startIndex;
    [XmlIgnore] public int? endIndex;
}

[XmlType("score-part")]
public partial class scorepart
{
    [XmlElement("part-name")] public partname partname;
    [XmlElement("part-abbreviation")] public partname partabbreviation;
    [XmlElement("score-instrument")] public scoreinstrument[] scoreinstrument;
    [XmlElement("midi-instrument")] public midiinstrument[] midiinstrument;
    /// <summary>
    /// Must be unique in the file; the part element holding this part's measures carries the same
    /// value in its id.
    /// </summary>
    [XmlAttribute(DataType = "ID")] public string id;

    /// <summary>Drawn on the score (TracksModal's show switch, the hide/show miscellaneous fields)</summary>
    [XmlIgnore] public bool show = true;
    /// <summary>One of Constants.PLAY_MODE_NORMAL, _MUTE, _SOLO (see scorepartPlayMode)</summary>
    [XmlIgnore] public int playMode = (int)playModes.normal;
}

[XmlType("part-name")]
public partial class partname
{
    [XmlText] public string Value;
}

[XmlType("score-instrument")]
public partial class scoreinstrument
{
    [XmlElement("instrument-name")] public string instrumentname;
    [XmlAttribute(DataType = "ID")] public string id;
}

[XmlType("midi-instrument")]
public partial class midiinstrument
{
    /// <summary>
    /// XmlSerializer maps positiveInteger to string, so the value stays text, null when absent, and
    /// callers parse it.
    /// </summary>
    [XmlElement("midi-channel", DataType = "positiveInteger")] public string midichannel;
    [XmlElement("midi-bank", DataType = "positiveInteger")] public string midibank;
    [XmlElement("midi-program", DataType = "positiveInteger")] public string midiprogram;
    [XmlElement("midi-unpitched", DataType = "positiveInteger")] public string midiunpitched;
    /// <summary>
    /// With no attribute on it, this is read from a volume element. -1 stays when there is none,
    /// which tells a missing volume from 0.
    /// </summary>
    public decimal volume = -1;
    public decimal pan;
    /// <summary>
    /// Refers to the id of a score-instrument of the same score-part.
    /// </summary>
    [XmlAttribute(DataType = "IDREF")] public string id;
}

/// <summary>A part's play mode, as TracksModal sets it (valued as Constants.PLAY_MODE_*)</summary>
public enum playModes
{
    /// <summary>
    /// Because these take the values of the Constants fields, an int playMode compares the same way
    /// against the enum cast to int or against the constants.
    /// </summary>
    normal = WelteRix.utilities.Constants.PLAY_MODE_NORMAL,
    mute = WelteRix.utilities.Constants.PLAY_MODE_MUTE,
    solo = WelteRix.utilities.Constants.PLAY_MODE_SOLO,
}

/// <summary>The scorepart.playMode values that MusicXMLDataReader.getAudibleTracks tells apart:
/// when some part is mono (played alone) only the mono parts are heard; a solo part is the one
/// the musician plays himself, so it is not heard</summary>
public static class scorepartPlayMode
{
    /// <summary>
    /// Equals playModes.solo, the mode set for a part to be heard alone.
    /// </summary>
    public const int mono = (int)playModes.solo;
    /// <summary>
    /// Equals playModes.mute, so a part whose playMode is mute counts as this one.
    /// </summary>
    public const int solo = (int)playModes.mute;
}

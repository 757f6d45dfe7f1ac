// MusicXML 3.0 document classes (xsd.exe shape, global namespace): directions.
using System.Xml.Serialization;

public partial class direction
{
    /// <summary>
    /// One entry per direction-type element, kept in the order the file gives them.
    /// </summary>
    [XmlElement("direction-type")] public directiontype[] directiontype;
    public offset offset;
    /// <summary>
    /// Kept as the text the file holds; getStaffN turns it into a number.
    /// </summary>
    [XmlElement(DataType = "positiveInteger")] public string staff;
    public sound sound;
    /// <summary>
    /// An absent placement reads as above, the first member of abovebelow.
    /// </summary>
    [XmlAttribute] public abovebelow placement;

    /// <summary>The staff of the direction in its part, 1 when absent</summary>
    public int getStaffN()
    {
        // Text that is not an integer also gives 1, so "x" gives 1 and "2" gives 2.
        return musicxmlNumber.toInt(staff);
    }
}

[XmlType("direction-type")]
public partial class directiontype
{
    /// <summary>
    /// Coda and segno both deserialize to the empty type, so an item's type cannot tell them apart;
    /// the entry of ItemsElementName at the same index names its element.
    /// </summary>
    [XmlElement("coda", typeof(empty))]
    [XmlElement("dynamics", typeof(dynamics))]
    [XmlElement("metronome", typeof(metronome))]
    [XmlElement("octave-shift", typeof(octaveshift))]
    [XmlElement("pedal", typeof(pedal))]
    [XmlElement("segno", typeof(empty))]
    [XmlElement("wedge", typeof(wedge))]
    [XmlElement("words", typeof(formattedtext))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    /// <summary>
    /// The serializer fills this in step with Items, one name per item at the same index; XmlIgnore
    /// keeps it from being an element of its own.
    /// </summary>
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType7[] ItemsElementName;
}

/// <summary>
/// Member names must match the element names of the choices, with XmlEnum for the hyphenated one;
/// the type stays out of any generated schema.
/// </summary>
[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType7
{
    coda,
    dynamics,
    metronome,
    [XmlEnum("octave-shift")] octaveshift,
    pedal,
    segno,
    wedge,
    words,
}

public partial class offset
{
    /// <summary>
    /// The element's text, read as a decimal; text that is not a number makes the whole read fail.
    /// </summary>
    [XmlText] public decimal Value;
}

public partial class dynamics
{
    /// <summary>
    /// Every mark maps to the empty type, so only ItemsElementName tells an ff from a p; one
    /// dynamics element may hold several marks.
    /// </summary>
    [XmlElement("f", typeof(empty))]
    [XmlElement("ff", typeof(empty))]
    [XmlElement("fff", typeof(empty))]
    [XmlElement("ffff", typeof(empty))]
    [XmlElement("fffff", typeof(empty))]
    [XmlElement("ffffff", typeof(empty))]
    [XmlElement("fp", typeof(empty))]
    [XmlElement("fz", typeof(empty))]
    [XmlElement("mf", typeof(empty))]
    [XmlElement("mp", typeof(empty))]
    [XmlElement("p", typeof(empty))]
    [XmlElement("pp", typeof(empty))]
    [XmlElement("ppp", typeof(empty))]
    [XmlElement("pppp", typeof(empty))]
    [XmlElement("ppppp", typeof(empty))]
    [XmlElement("pppppp", typeof(empty))]
    [XmlElement("rf", typeof(empty))]
    [XmlElement("rfz", typeof(empty))]
    [XmlElement("sf", typeof(empty))]
    [XmlElement("sffz", typeof(empty))]
    [XmlElement("sfp", typeof(empty))]
    [XmlElement("sfpp", typeof(empty))]
    [XmlElement("sfz", typeof(empty))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    /// <summary>
    /// Names the mark of each Items entry at the same index.
    /// </summary>
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType5[] ItemsElementName;
    [XmlAttribute] public abovebelow placement;
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType5
{
    /// <summary>
    /// The member names are the element names verbatim, so none needs an XmlEnum.
    /// </summary>
    f, ff, fff, ffff, fffff, ffffff, fp, fz, mf, mp, p, pp, ppp, pppp, ppppp, pppppp, rf, rfz, sf, sffz, sfp, sfpp, sfz,
}

public partial class metronome
{
    /// <summary>
    /// Each child has a type of its own, so Items needs no choice identifier: beat units come back
    /// as notetypevalue values, dots as empty, tempos as perminute.
    /// </summary>
    [XmlElement("beat-unit", typeof(notetypevalue))]
    [XmlElement("beat-unit-dot", typeof(empty))]
    [XmlElement("per-minute", typeof(perminute))]
    public object[] Items;
    [XmlAttribute] public yesno parentheses;
    /// <summary>
    /// Nullable so that an absent attribute stays apart from 0; XmlSerializer cannot put a Nullable
    /// on an attribute, so the string properties below carry them.
    /// </summary>
    [XmlIgnore] public decimal? defaultx;
    [XmlIgnore] public decimal? defaulty;

    /// <summary>
    /// Null text leaves the attribute out on writing and gives null on reading; other text is
    /// parsed with the invariant culture, so "12.5" is 12.5 in any locale.
    /// </summary>
    [XmlAttribute("default-x")]
    public string defaultxText
    {
        get { return musicxmlNumber.toText(defaultx); }
        set { defaultx = musicxmlNumber.toDecimal(value); }
    }

    [XmlAttribute("default-y")]
    public string defaultyText
    {
        get { return musicxmlNumber.toText(defaulty); }
        set { defaulty = musicxmlNumber.toDecimal(value); }
    }
}

[XmlType("per-minute")]
public partial class perminute
{
    /// <summary>
    /// Kept as text, not parsed as a number.
    /// </summary>
    [XmlText] public string Value;
}

public partial class wedge
{
    /// <summary>
    /// An absent type reads as crescendo, the first member of wedgetype.
    /// </summary>
    [XmlAttribute] public wedgetype type;
    /// <summary>
    /// Stays "1" when the attribute is absent, since the serializer only overwrites it when the
    /// attribute is present.
    /// </summary>
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    /// <summary>
    /// Plain decimals: an absent attribute reads as 0 and cannot be told from a written 0.
    /// </summary>
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>
    /// XmlIgnore fields: layout state that is never read from the file or written to it.
    /// </summary>
    [XmlIgnore] public short stave;
    [XmlIgnore] public offset offset;
    /// <summary>A copy that carries the wedge on at the start of a new line</summary>
    [XmlIgnore] public bool added;
    /// <summary>The wedge is cut by a line break</summary>
    [XmlIgnore] public bool divided;
    /// <summary>The type of the wedge at the other end</summary>
    [XmlIgnore] public wedgetype? otherType;
    /// <summary>Drawn length, null while its end is not placed</summary>
    [XmlIgnore] public decimal? spacelength;

    public bool isSpaceLenghtNull()
    {
        return spacelength == null;
    }

    /// <summary>
    /// An absent number attribute gives 1 through the default above.
    /// </summary>
    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

[XmlType("octave-shift")]
public partial class octaveshift
{
    /// <summary>
    /// An absent type reads as up.
    /// </summary>
    [XmlAttribute] public updownstopcontinue type;
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    /// <summary>
    /// The default "8" holds when size is absent.
    /// </summary>
    [XmlAttribute(DataType = "positiveInteger")] public string size = "8";
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>
    /// XmlIgnore layout state; spacelength stays null until something sets it.
    /// </summary>
    [XmlIgnore] public short stave;
    [XmlIgnore] public bool added;
    [XmlIgnore] public bool divided;
    [XmlIgnore] public updownstopcontinue? otherType;
    [XmlIgnore] public decimal? spacelength;

    public bool isSpaceLenghtNull()
    {
        return spacelength == null;
    }

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

public partial class pedal
{
    /// <summary>
    /// An absent type reads as start.
    /// </summary>
    [XmlAttribute] public startstopchangecontinue type;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

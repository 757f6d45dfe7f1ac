// MusicXML 3.0 document classes (xsd.exe shape, global namespace): the note and its notations.
using System;
using System.Xml.Serialization;

public partial class note
{
    /// <summary>
    /// Chord and cue both map to the empty type, so items are told apart only by ItemsElementName
    /// at the same index; duration items are boxed decimals.
    /// </summary>
    [XmlElement("chord", typeof(empty))]
    [XmlElement("cue", typeof(empty))]
    [XmlElement("duration", typeof(decimal))]
    [XmlElement("grace", typeof(grace))]
    [XmlElement("pitch", typeof(pitch))]
    [XmlElement("rest", typeof(rest))]
    [XmlElement("tie", typeof(tie))]
    [XmlElement("unpitched", typeof(unpitched))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    /// <summary>
    /// One name per Items entry; getItem and hasItem read it.
    /// </summary>
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType1[] ItemsElementName;
    public instrument instrument;
    /// <summary>
    /// Kept as text, unparsed.
    /// </summary>
    public string voice;
    public notetype type;
    /// <summary>
    /// One entry per dot element, so a note with two dots has two entries.
    /// </summary>
    [XmlElement("dot")] public emptyplacement[] dot;
    public accidental accidental;
    [XmlElement("time-modification")] public timemodification timemodification;
    public stem stem;
    /// <summary>
    /// Kept as the file's text; getStaffN converts it.
    /// </summary>
    [XmlElement(DataType = "positiveInteger")] public string staff;
    [XmlElement("beam")] public beam[] beam;
    [XmlElement("notations")] public notations[] notations;
    [XmlElement("lyric")] public lyric[] lyric;
    /// <summary>
    /// Plain decimals: absent attributes read as 0.
    /// </summary>
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>Index of the shown part the note was laid out in</summary>
    [XmlIgnore] public short stave;
    /// <summary>Where the note starts in its measure</summary>
    [XmlIgnore] public double durAcumulada;
    /// <summary>Beams (flags) the note's stem carries</summary>
    [XmlIgnore] public int corcheas;
    /// <summary>
    /// XmlIgnore, so both are null after reading until something sets them.
    /// </summary>
    [XmlIgnore] public double? xAddStick;
    [XmlIgnore] public double? yAddStick;

    /// <summary>
    /// Scans only the length both arrays share and returns the first match; null when either array
    /// is missing or no name matches. For example, names [chord, pitch, duration] with items
    /// [empty, pitch, 4] give 4 for duration and null for rest.
    /// </summary>
    private object getItem(ItemsChoiceType1 choice)
    {
        if (Items != null && ItemsElementName != null)
            for (int i = 0; i < Items.Length && i < ItemsElementName.Length; i++)
                if (ItemsElementName[i] == choice)
                    return Items[i];
        return null;
    }

    /// <summary>
    /// Looks only at the names, so an element such as chord, which carries no data, still counts.
    /// </summary>
    private bool hasItem(ItemsChoiceType1 choice)
    {
        return ItemsElementName != null && Array.IndexOf(ItemsElementName, choice) >= 0;
    }

    /// <summary>
    /// Unboxes the stored decimal; a note without a duration element gives null.
    /// </summary>
    public decimal? getDuration()
    {
        return (decimal?)getItem(ItemsChoiceType1.duration);
    }

    /// <summary>
    /// Null when the note has no pitch element, as for a rest.
    /// </summary>
    public pitch getPitch()
    {
        return (pitch)getItem(ItemsChoiceType1.pitch);
    }

    public unpitched getUnpitched()
    {
        return (unpitched)getItem(ItemsChoiceType1.unpitched);
    }

    public bool hasChord()
    {
        return hasItem(ItemsChoiceType1.chord);
    }

    public bool isRest()
    {
        return hasItem(ItemsChoiceType1.rest);
    }

    public bool isGraceNote()
    {
        return hasItem(ItemsChoiceType1.grace);
    }

    /// <summary>The staff of the note in its part, 1 when absent</summary>
    public int getStaffN()
    {
        return musicxmlNumber.toInt(staff);
    }

    /// <summary>Marks the note's rest as one that fills the whole measure, or not</summary>
    public void setRestMeasure(yesno measure)
    {
        // Does nothing when the note has no rest item, so on a pitched note it is a no-op.
        rest rest = (rest)getItem(ItemsChoiceType1.rest);
        if (rest != null)
            rest.measure = measure;
    }

    public bool isRestMeasureYes()
    {
        // False for a pitched note and for a rest whose measure is absent or no.
        rest rest = (rest)getItem(ItemsChoiceType1.rest);
        return rest != null && rest.measure == yesno.yes;
    }
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType1
{
    chord,
    cue,
    duration,
    grace,
    pitch,
    rest,
    tie,
    unpitched,
}

public partial class empty
{
    /// <summary>
    /// Shared by every mark that carries no content; only the position attributes are read, and
    /// absent ones read as 0.
    /// </summary>
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

[XmlType("empty-placement")]
public partial class emptyplacement
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class grace
{
}

public partial class pitch
{
    public step step;
    /// <summary>
    /// Nullable backing field, so an absent alter stays apart from a written 0; the serializer only
    /// sees public members and goes through the alter property.
    /// </summary>
    private decimal? alterValue;
    /// <summary>
    /// The octave is kept as text.
    /// </summary>
    [XmlElement(DataType = "integer")] public string octave;

    public decimal alter
    {
        // An absent alter reads as 0; callers that must know whether it was written check
        // isAlterNull.
        get { return alterValue ?? 0; }
        set { alterValue = value; }
    }

    public bool isAlterNull()
    {
        return alterValue == null;
    }
}

public partial class unpitched
{
    [XmlElement("display-step")] public step displaystep;
    [XmlElement("display-octave", DataType = "integer")] public string displayoctave;

    /// <summary>Index of the part the note belongs to</summary>
    [XmlIgnore] public int track;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor, and declaring the other constructor
    /// removes the implicit one.
    /// </summary>
    public unpitched()
    {
    }

    /// <summary>
    /// For building an unpitched note in code; track stays 0 until it is set.
    /// </summary>
    public unpitched(step displaystep, string displayoctave)
    {
        this.displaystep = displaystep;
        this.displayoctave = displayoctave;
    }
}

public partial class rest
{
    /// <summary>
    /// Reads as nullVal when absent; setRestMeasure and isRestMeasureYes change and read it.
    /// </summary>
    [XmlAttribute] public yesno measure;
}

public partial class tie
{
    /// <summary>
    /// An absent type reads as start.
    /// </summary>
    [XmlAttribute] public startstop type;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>Drawn length of the tie, null while its end is not placed</summary>
    [XmlIgnore] public double? lenght;
    /// <summary>
    /// XmlIgnore layout state, never part of the file.
    /// </summary>
    [XmlIgnore] public double measureX;
    [XmlIgnore] public bool orientationUp;
}

public partial class instrument
{
    [XmlAttribute(DataType = "IDREF")] public string id;
}

[XmlType("note-type")]
public partial class notetype
{
    [XmlText] public notetypevalue Value;
}

public partial class accidental
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
    /// <summary>
    /// Nullable backing field, as for pitch.alter; the public Value hides whether a value was set.
    /// </summary>
    private accidentalvalue? value;

    [XmlText]
    public accidentalvalue Value
    {
        // An unset value reads as natural; isAccidentalValueNull tells that case from a written
        // natural.
        get { return value ?? accidentalvalue.natural; }
        set { this.value = value; }
    }

    public bool isAccidentalValueNull()
    {
        return value == null;
    }
}

[XmlType("time-modification")]
public partial class timemodification
{
    /// <summary>
    /// Both counts are kept as text, unparsed.
    /// </summary>
    [XmlElement("actual-notes", DataType = "nonNegativeInteger")] public string actualnotes;
    [XmlElement("normal-notes", DataType = "nonNegativeInteger")] public string normalnotes;
}

public partial class stem
{
    [XmlText] public stemvalue Value;
}

public partial class beam
{
    /// <summary>
    /// Stays "1" when the attribute is absent.
    /// </summary>
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    [XmlText] public beamvalue Value;

    /// <summary>
    /// Layout points that never go into the XML.
    /// </summary>
    [XmlIgnore] public WelteRix.utilities.PointF startPoint;
    [XmlIgnore] public WelteRix.utilities.PointF endPoint;
}

public partial class notations
{
    /// <summary>
    /// Each child element has its own type here, so an item's runtime type identifies it and no
    /// choice identifier is needed; a note may carry several notations elements.
    /// </summary>
    [XmlElement("arpeggiate", typeof(arpeggiate))]
    [XmlElement("articulations", typeof(articulations))]
    [XmlElement("dynamics", typeof(dynamics))]
    [XmlElement("fermata", typeof(fermata))]
    [XmlElement("glissando", typeof(glissando))]
    [XmlElement("ornaments", typeof(ornaments))]
    [XmlElement("slur", typeof(slur))]
    [XmlElement("technical", typeof(technical))]
    [XmlElement("tied", typeof(tied))]
    [XmlElement("tuplet", typeof(tuplet))]
    public object[] Items;
}

public partial class arpeggiate
{
    /// <summary>
    /// An absent direction reads as up.
    /// </summary>
    [XmlAttribute] public updown direction;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>Height of the arpeggio line</summary>
    [XmlIgnore] public double stick;
}

public partial class articulations
{
    /// <summary>
    /// Five marks share emptyplacement, and doit and scoop share emptyline, so an item's element
    /// comes only from ItemsElementName.
    /// </summary>
    [XmlElement("accent", typeof(emptyplacement))]
    [XmlElement("detached-legato", typeof(emptyplacement))]
    [XmlElement("doit", typeof(emptyline))]
    [XmlElement("scoop", typeof(emptyline))]
    [XmlElement("staccatissimo", typeof(emptyplacement))]
    [XmlElement("staccato", typeof(emptyplacement))]
    [XmlElement("strong-accent", typeof(strongaccent))]
    [XmlElement("tenuto", typeof(emptyplacement))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType4[] ItemsElementName;
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType4
{
    accent,
    [XmlEnum("detached-legato")] detachedlegato,
    doit,
    scoop,
    staccatissimo,
    staccato,
    [XmlEnum("strong-accent")] strongaccent,
    tenuto,
}

[XmlType("empty-line")]
public partial class emptyline
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

[XmlType("strong-accent")]
public partial class strongaccent
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class fermata
{
    /// <summary>
    /// An absent type reads as upright.
    /// </summary>
    [XmlAttribute] public uprightinverted type;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class glissando
{
    /// <summary>
    /// An absent type reads as start; an absent number stays "1".
    /// </summary>
    [XmlAttribute] public startstop type;
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>The glissando at the other end of this one</summary>
    [XmlIgnore] public glissando otherGlissando;
    [XmlIgnore] public double xMeasure;
    [XmlIgnore] public double yMeasure;
    [XmlIgnore] public double xLineStart;
    [XmlIgnore] public double xLineEnd;

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

public partial class ornaments
{
    /// <summary>
    /// Mordent and inverted-mordent share one type, as do turn and inverted-turn, so
    /// ItemsElementName is what separates them.
    /// </summary>
    [XmlElement("inverted-mordent", typeof(mordent))]
    [XmlElement("inverted-turn", typeof(horizontalturn))]
    [XmlElement("mordent", typeof(mordent))]
    [XmlElement("tremolo", typeof(tremolo))]
    [XmlElement("trill-mark", typeof(emptytrillsound))]
    [XmlElement("turn", typeof(horizontalturn))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType2[] ItemsElementName;
    /// <summary>
    /// Accidental marks sit beside the choice items, one entry per element.
    /// </summary>
    [XmlElement("accidental-mark")] public accidentalmark[] accidentalmark;
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType2
{
    [XmlEnum("inverted-mordent")] invertedmordent,
    [XmlEnum("inverted-turn")] invertedturn,
    mordent,
    tremolo,
    [XmlEnum("trill-mark")] trillmark,
    turn,
}

[XmlType("horizontal-turn")]
public partial class horizontalturn
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class mordent
{
    /// <summary>
    /// The @ escapes the keyword; the attribute is still long, and when absent it reads as nullVal.
    /// </summary>
    [XmlAttribute] public yesno @long;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

[XmlType("empty-trill-sound")]
public partial class emptytrillsound
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class tremolo
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
    /// <summary>
    /// The element's text, kept unparsed.
    /// </summary>
    [XmlText(DataType = "integer")] public string Value;
}

[XmlType("accidental-mark")]
public partial class accidentalmark
{
    [XmlText] public accidentalvalue Value;
}

public partial class slur
{
    /// <summary>
    /// An absent type reads as start.
    /// </summary>
    [XmlAttribute] public startstopcontinue type;
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>
    /// XmlIgnore layout state: never read from the file, so lenght stays null and the rest keep
    /// their defaults until set.
    /// </summary>
    [XmlIgnore] public short stave;
    /// <summary>A copy that carries the slur on at the start of a new line</summary>
    [XmlIgnore] public bool added;
    /// <summary>The slur is cut by a line break</summary>
    [XmlIgnore] public bool divided;
    [XmlIgnore] public double? lenght;
    [XmlIgnore] public double high;
    [XmlIgnore] public double measureX;
    [XmlIgnore] public overunder orientation;

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

public partial class technical
{
    /// <summary>
    /// Most technical marks share emptyplacement, so ItemsElementName names each one.
    /// </summary>
    [XmlElement("bend", typeof(bend))]
    [XmlElement("double-tongue", typeof(emptyplacement))]
    [XmlElement("down-bow", typeof(emptyplacement))]
    [XmlElement("harmonic", typeof(harmonic))]
    [XmlElement("other-technical", typeof(placementtext))]
    [XmlElement("snap-pizzicato", typeof(emptyplacement))]
    [XmlElement("stopped", typeof(emptyplacement))]
    [XmlElement("triple-tongue", typeof(emptyplacement))]
    [XmlElement("up-bow", typeof(emptyplacement))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType3[] ItemsElementName;
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType3
{
    bend,
    [XmlEnum("double-tongue")] doubletongue,
    [XmlEnum("down-bow")] downbow,
    harmonic,
    [XmlEnum("other-technical")] othertechnical,
    [XmlEnum("snap-pizzicato")] snappizzicato,
    stopped,
    [XmlEnum("triple-tongue")] tripletongue,
    [XmlEnum("up-bow")] upbow,
}

public partial class bend
{
    /// <summary>
    /// A plain decimal, so a bend without bend-alter reads 0.
    /// </summary>
    [XmlElement("bend-alter")] public decimal bendalter;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

public partial class harmonic
{
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

[XmlType("placement-text")]
public partial class placementtext
{
    [XmlText] public string Value;
}

public partial class tied
{
    [XmlAttribute] public startstopcontinue type;
}

public partial class tuplet
{
    [XmlAttribute] public startstop type;
    [XmlAttribute(DataType = "positiveInteger")] public string number = "1";
    /// <summary>
    /// Reads as nullVal when absent.
    /// </summary>
    [XmlAttribute] public yesno bracket;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>The tuplet at the other end of this one</summary>
    [XmlIgnore] public tuplet otherTuplet;

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

public partial class lyric
{
    /// <summary>
    /// Items keep the file's order, and ItemsElementName names each one at the same index.
    /// </summary>
    [XmlElement("syllabic", typeof(syllabic))]
    [XmlElement("text", typeof(textelementdata))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType6[] ItemsElementName;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType6
{
    syllabic,
    text,
}

[XmlType("text-element-data")]
public partial class textelementdata
{
    [XmlText] public string Value;
}

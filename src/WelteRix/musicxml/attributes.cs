// MusicXML 3.0 document classes (xsd.exe shape, global namespace): attributes, barlines,
// backup/forward and sound.
using System.Collections.Generic;
using System.Xml.Serialization;

public partial class attributes
{
    private decimal? divisionsValue;
    [XmlElement("key")] public key[] key;
    [XmlElement("time")] public time[] time;
    [XmlElement(DataType = "nonNegativeInteger")] public string staves;
    [XmlElement("clef")] public clef[] clef;
    [XmlElement("transpose")] public transpose[] transpose;

    /// <summary>
    /// Reads 0 when divisions is absent; check isNullDivisions before dividing by it.
    /// </summary>
    public decimal divisions
    {
        get { return divisionsValue ?? 0; }
        set { divisionsValue = value; }
    }

    public bool isNullDivisions()
    {
        return divisionsValue == null;
    }

    /// <summary>Number of staves of the part, null when not given here</summary>
    public int? getStaves()
    {
        int n;
        // A staves text that is not a valid int is treated as absent.
        if (staves != null && int.TryParse(staves, out n))
            return n;
        return null;
    }
}

public partial class clef
{
    public clefsign sign;
    [XmlElement(DataType = "integer")] public string line;
    [XmlElement("clef-octave-change", DataType = "integer")] public string clefoctavechange;
    [XmlAttribute(DataType = "positiveInteger")] public string number;
    [XmlAttribute] public symbolsize size;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

public partial class key
{
    /// <summary>
    /// XmlSerializer records in ItemsElementName which element each Items entry came from. The
    /// ItemsChoiceType8 member names have to match the element names fifths and mode.
    /// </summary>
    [XmlElement("fifths", typeof(string), DataType = "integer")]
    [XmlElement("mode", typeof(string))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;
    [XmlElement("ItemsElementName")] [XmlIgnore] public ItemsChoiceType8[] ItemsElementName;
    [XmlElement("key-octave")] public keyoctave[] keyoctave;
    [XmlAttribute(DataType = "positiveInteger")] public string number;
    [XmlAttribute("default-x")] public decimal defaultX;
    [XmlAttribute("default-y")] public decimal defaultY;

    /// <summary>The accidentals the key signature draws</summary>
    [XmlIgnore] public List<accidental> accidentals;

    /// <summary>The fifths of the key as an int, 0 (C major) when absent</summary>
    public int getFifthsInt()
    {
        // Items and ItemsElementName are parallel, and the first fifths entry wins. A fifths text
        // that is not an integer makes int.Parse throw.
        if (Items != null && ItemsElementName != null)
            for (int i = 0; i < Items.Length && i < ItemsElementName.Length; i++)
                if (ItemsElementName[i] == ItemsChoiceType8.fifths)
                    return int.Parse((string)Items[i]);
        return 0;
    }

    public int getNumberInt()
    {
        return musicxmlNumber.toInt(number);
    }
}

[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType8
{
    fifths,
    mode,
}

[XmlType("key-octave")]
public partial class keyoctave
{
    [XmlAttribute(DataType = "positiveInteger")] public string number;
    [XmlText(DataType = "integer")] public string Value;
}

public partial class time
{
    [XmlElement("beats")] public string[] beats;
    [XmlElement("beat-type")] public string[] beatType;
    [XmlAttribute(DataType = "positiveInteger")] public string number;
    private timesymbol? symbolValue;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    [XmlAttribute]
    public timesymbol symbol
    {
        // Reads common when the attribute is absent; isNullSymbol tells the two cases apart.
        get { return symbolValue ?? timesymbol.common; }
        set { symbolValue = value; }
    }

    public bool isNullSymbol()
    {
        return symbolValue == null;
    }
}

public partial class transpose
{
    public decimal chromatic;
}

public partial class barline
{
    [XmlElement("bar-style")] public barstyle? barstyle;
    public ending ending;
    public repeat repeat;
    /// <summary>
    /// A barline without a location attribute counts as right.
    /// </summary>
    [XmlAttribute] public rightleftmiddle location = rightleftmiddle.right;

    /// <summary>
    /// Set by the layout: X is the offset inside the measure and Y is set to 0.
    /// </summary>
    [XmlIgnore] public float X;
    [XmlIgnore] public float Y;
}

public partial class ending
{
    [XmlAttribute(DataType = "token")] public string number;
    [XmlAttribute] public startstopdiscontinue type;
    [XmlAttribute("end-length")] public decimal endlength;
    [XmlAttribute("default-x")] public decimal defaultx;
    [XmlAttribute("default-y")] public decimal defaulty;

    /// <summary>
    /// Part index used to pair a start with its stop.
    /// </summary>
    [XmlIgnore] public short stave;
    /// <summary>The ending is cut by a line break</summary>
    [XmlIgnore] public bool divided;
}

public partial class repeat
{
    [XmlAttribute] public backwardforward direction;
    [XmlAttribute(DataType = "nonNegativeInteger")] public string times;
}

public partial class backup
{
    public decimal duration;
}

public partial class forward
{
    public decimal duration;
}

public partial class sound
{
    private decimal? tempoValue;
    [XmlAttribute] public string segno;
    [XmlAttribute] public string dalsegno;
    [XmlAttribute] public yesno dacapo;
    [XmlAttribute] public string coda;
    [XmlAttribute] public string tocoda;
    [XmlAttribute] public string fine;

    /// <summary>Order of the jump (da capo, dal segno) in the play order, -1 until it is counted</summary>
    [XmlIgnore] public int id = -1;

    /// <summary>Measure of the tempo change</summary>
    [XmlIgnore] public int measureN;
    /// <summary>Where the tempo change falls in its measure</summary>
    [XmlIgnore] public double durAcumuladaInMeasure;

    [XmlAttribute]
    public decimal tempo
    {
        // Reads 0 when no tempo is given; check isNullTempo first.
        get { return tempoValue ?? 0; }
        set { tempoValue = value; }
    }

    public bool isNullTempo()
    {
        return tempoValue == null;
    }

    /// <summary>The tempo played at playSpeed percent of the written one</summary>
    public decimal getTempoValue(int playSpeed)
    {
        // Tempo 120 at playSpeed 50 gives 60. The decimal result is not rounded to whole beats.
        return tempo * playSpeed / 100;
    }
}

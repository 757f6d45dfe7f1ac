// MusicXML 3.0 document classes (xsd.exe shape, global namespace): the simple types, and the
// number conversions the classes share.
using System.Globalization;
using System.Xml.Serialization;

public enum step { A, B, C, D, E, F, G }

[XmlType("note-type-value")]
public enum notetypevalue
{
    /// <summary>
    /// Identifiers cannot start with a digit, so these members take an Item prefix and XmlEnum maps
    /// them back to "1024th" and the rest.
    /// </summary>
    [XmlEnum("1024th")] Item1024th,
    [XmlEnum("512th")] Item512th,
    [XmlEnum("256th")] Item256th,
    [XmlEnum("128th")] Item128th,
    [XmlEnum("64th")] Item64th,
    [XmlEnum("32nd")] Item32nd,
    [XmlEnum("16th")] Item16th,
    eighth,
    quarter,
    half,
    whole,
    breve,
    /// <summary>
    /// The @ only escapes the C# keyword; the serializer reads and writes it as long.
    /// </summary>
    @long,
    maxima,
}

[XmlType("accidental-value")]
public enum accidentalvalue
{
    sharp,
    natural,
    flat,
    [XmlEnum("double-sharp")] doublesharp,
    [XmlEnum("sharp-sharp")] sharpsharp,
    [XmlEnum("flat-flat")] flatflat,
    koron,
}

public enum clefsign { G, F, C, percussion }

public enum symbolsize { full, cue }

public enum timesymbol { common, cut }

/// <summary>nullVal: the attribute is not given</summary>
[XmlType("yes-no")]
public enum yesno { nullVal, yes, no }

[XmlType("start-stop")]
public enum startstop { start, stop }

[XmlType("start-stop-continue")]
public enum startstopcontinue { start, stop, @continue }

[XmlType("start-stop-discontinue")]
public enum startstopdiscontinue { start, stop, discontinue }

[XmlType("start-stop-change-continue")]
public enum startstopchangecontinue { start, stop, change, @continue }

[XmlType("up-down-stop-continue")]
public enum updownstopcontinue { up, down, stop, @continue }

[XmlType("up-down")]
public enum updown { up, down }

[XmlType("above-below")]
public enum abovebelow { above, below }

[XmlType("over-under")]
public enum overunder { over, under }

/// <summary>Top or bottom, as the calculator aligns credits; also read from the valign attribute, so
/// it holds valign's middle and baseline too</summary>
[XmlType("top-bottom")]
public enum topbottom { top, middle, bottom, baseline }

[XmlType("left-center-right")]
public enum leftcenterright { left, center, right }

[XmlType("right-left-middle")]
public enum rightleftmiddle { right, left, middle }

[XmlType("backward-forward")]
public enum backwardforward { backward, forward }

[XmlType("upright-inverted")]
public enum uprightinverted { upright, inverted }

[XmlType("wedge-type")]
public enum wedgetype { crescendo, diminuendo, stop, @continue }

[XmlType("font-style")]
public enum fontstyle { normal, italic }

[XmlType("font-weight")]
public enum fontweight { normal, bold }

[XmlType("stem-value")]
public enum stemvalue { down, up, @double, none }

[XmlType("beam-value")]
public enum beamvalue
{
    begin,
    [XmlEnum("continue")] @continue,
    end,
    /// <summary>
    /// XmlEnum carries the space in "forward hook", which no identifier can hold.
    /// </summary>
    [XmlEnum("forward hook")] forwardhook,
    [XmlEnum("backward hook")] backwardhook,
}

[XmlType("group-symbol-value")]
public enum groupsymbolvalue { none, brace, line, bracket, square }

public enum syllabic { single, begin, end, middle }

[XmlType("bar-style")]
public enum barstyle
{
    regular,
    dotted,
    dashed,
    heavy,
    [XmlEnum("light-light")] lightlight,
    [XmlEnum("light-heavy")] lightheavy,
    [XmlEnum("heavy-light")] heavylight,
    [XmlEnum("heavy-heavy")] heavyheavy,
    tick,
    @short,
    none,
}

/// <summary>The number conversions the MusicXML classes share</summary>
internal static class musicxmlNumber
{
    /// <summary>A number attribute as an int, 1 when absent</summary>
    public static int toInt(string number)
    {
        // Null, and any text int.TryParse rejects such as "abc", give 1; "0" gives 0, because only
        // a failed parse falls back.
        int n;
        if (number != null && int.TryParse(number, out n))
            return n;
        return 1;
    }

    /// <summary>
    /// Null passes through as null, which the nullable properties use for an absent attribute.
    /// </summary>
    public static decimal? toDecimal(string text)
    {
        if (text == null)
            return null;
        // Uses the invariant culture, so "1.5" reads as 1.5 whatever the device locale; text that
        // is not a number throws a FormatException and does not default.
        return decimal.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Inverse of toDecimal: null gives null, and 12.50 gives "12.50" because a decimal keeps its
    /// scale, so the text round-trips unchanged.
    /// </summary>
    public static string toText(decimal? value)
    {
        return value == null ? null : value.Value.ToString(CultureInfo.InvariantCulture);
    }
}

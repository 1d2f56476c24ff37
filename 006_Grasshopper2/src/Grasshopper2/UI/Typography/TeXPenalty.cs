namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// This class implements a line breaking penalty. There are a large number of penalties in the TeX engine but in this library we simplify it a bit.
  /// Please note that there is not a one-to-one correspondence between this class and TeX penalties, as our class also encodes the optional hyphen character, and the largest penalties
  /// have been adjusted.
  /// </summary>
  public sealed class TeXPenalty: ITeXElement
  {
    /// <summary>
    /// Encodes the following:
    /// Width of the penalty is used to measure the width of a line when line-breaking on a penalty without a hyphenated glyph.
    /// The width is not used to compensate for line size when adding a piece of glue.
    /// Demerits is a total demerits penalty to add to any line that breaks at this piece of content.
    /// Two exemplars that have their own distinct functionality:
    /// a penalty of -1,000,000 indicates a forced break, i.e. this is unconditionally where the line must end.
    /// A penalty of +1,000,000 is prohibitive, and disallows line breaking at this point.
    /// Values in between can have enormous penalties, but such values need not be absolute- they only indicate relative penalty compared to other penalties in the solution.
    /// Hyphenation is interpreted as meaning that we line-break at this point with an explicit hyphenation character.
    /// If this is the case, the width parameter is used to measure the width of a line that breaks here.
    /// </summary>
    public TeXPenalty(long demerits = 0, double width = 0, bool hyphenation = false) {
      // Width is the line width when breaking here without a hyphen glyph; when Hyphenation is set
      // it measures a hyphenated break.
      Width = width;
      Demerits = demerits;
      Hyphenation = hyphenation;
    }

    /// <summary>
    /// Always returns TeXType.Penalty.
    /// </summary>
    public TeXType Type { 
      get {
        return TeXType.Penalty;
      } 
    }

    /// <summary>
    /// Width of the piece of line that would terminate at this splitting point, if a hyphenated glyph is needed, but no hyphenation point is provided.
    /// </summary>
    public double Width {
      get;
    }

    /// <summary>
    /// A penalty of +1,000,000 means never break here, and -1,000,000 means always break here. Other values are ordinary penalties to be added to the line.
    /// </summary>
    public long Demerits {
      get;
    }

    /// <summary>
    /// Is this penalty marked as being for a hyphenation point? This means that the width of the line if broken here is given by the above parameter specifically.
    /// </summary>
    public bool Hyphenation {
      get;
    }

    /// <summary>
    /// Convenience query to detect a forced line break.
    /// </summary>
    public bool MustBreak {
      get {
        // Uses a threshold instead of equality, so any value at or beyond -1,000,000 forces a
        // break; CantBreak applies the same at +1,000,000.
        return Demerits <= -1000000;
      }
    }

    /// <summary>
    /// Convenience query to detect a prohibitive line break penalty.
    /// </summary>
    public bool CantBreak {
      get {
        return Demerits >= 1000000;
      }
    }

    /// <summary>
    /// String representation of the content, in the form "‼w:777 d:777‼"
    /// </summary>
    public override string ToString() {
      string k = Demerits.ToString();
      if (Demerits <= -1000000) {
        k = "-∞";
      }
      else if (Demerits >= 1000000) {
        k = "+∞";
      }

      return $"‼w:{Width:0.#} d:{k}‼";
    }
  }


}

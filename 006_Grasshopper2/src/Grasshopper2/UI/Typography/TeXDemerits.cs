namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Various linebreaking demerit parameters for TeX typesetting.
  /// </summary>
  public sealed class TeXDemerits
  {
    /// <summary>
    /// Default demerit structure.
    /// </summary>
    public static TeXDemerits Default {
      get {
        // Argument order differs from the property order: line ending, binary, relation, explicit,
        // implicit, consecutive, penultimate, incompatibility.
        return new TeXDemerits(10, 700, 500, 50, 50, 10000, 5000, 10000);
      }
    }

    /// <summary>
    /// Private, so Default is the only way to get an instance and every value is fixed.
    /// </summary>
    private TeXDemerits(int lineEndingDemerit = 10,
      int binaryOperatorDemerits = 700,
      int relationOperatorDemerits = 500,
      int explicitHyphenationDemerits = 50,
      int implicitHyphenationDemerits = 50,
      int consecutiveHyphenationDemerits = 10000,
      int penultimateHyphenationDemerits = 5000,
      int lineIncompatibilityDemerits = 10000)
    {
      LineEndingDemerit = lineEndingDemerit;
      ExplicitHyphenationDemerits = explicitHyphenationDemerits;
      ImplicitHyphenationDemerits = implicitHyphenationDemerits;
      ConsecutiveHyphenationDemerits = consecutiveHyphenationDemerits;
      PenultimateHyphenationDemerits = penultimateHyphenationDemerits;
      BinaryOperatorDemerits = binaryOperatorDemerits;
      RelationOperatorDemerits = relationOperatorDemerits;
      LineIncompatibilityDemerits = lineIncompatibilityDemerits;
    }

    /// <summary>
    /// Each intermediate line that ends with something other than a manual break \\ incurs this.
    /// </summary>
    public int LineEndingDemerit {
      get;
    }

    /// <summary>
    /// Lines that end with an explicit hyphenation point will incur these demerits (in addition to any other Hyphenation demerits!).
    /// </summary>
    public int ExplicitHyphenationDemerits {
      get;
    }

    /// <summary>
    /// Lines that end implicitly (have to guess a hyphenation after-the-fact) incur this.
    /// </summary>
    public int ImplicitHyphenationDemerits {
      get;
    }

    /// <summary>
    /// Demerit for consecutive hyphenated line-breaks (two hyphens syllables on lines).
    /// </summary>
    public int ConsecutiveHyphenationDemerits {
      get;
    }

    /// <summary>
    /// Demerit for a penultimate hyphenated line-break.
    /// </summary>
    public int PenultimateHyphenationDemerits {
      get;
    }

    /// <summary>
    /// This demerit is incurred for various hyphenation situations (e.g, two explicit hyphens back-to-back).
    /// </summary>
    public int LineIncompatibilityDemerits {
      get;
    }

    /// <summary>
    /// Any line that ends with a binary operator (+ - * / etc) incurs this demerits penalty on top of other things.
    /// </summary>
    public int BinaryOperatorDemerits {
      get;
    }

    /// <summary>
    /// Any line that ends with a relational operator (&lt; &gt;= etc) incurs this demerits penalty on top of other things.
    /// </summary>
    public int RelationOperatorDemerits {
      get;
    }
  }
}

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Operator for comparing values.
  /// </summary>
  public enum Operator
  {
    /// <summary>
    /// Zero means no operator; the remaining members follow in implicit order from one, so
    /// reordering them changes stored values.
    /// </summary>
    None = 0,

    /// <summary>
    /// Equals, Left side must be equal to Right side.
    /// </summary>
    Equals,

    /// <summary>
    /// Not Equals, left side must be different from Right side.
    /// </summary>
    NotEquals,

    /// <summary>
    /// Smaller than, left side must be smaller than right side.
    /// </summary>
    SmallerThan,

    /// <summary>
    /// Smaller or equal, left side must be smaller than the right side or equal.
    /// </summary>
    SmallerThanOrEqual,

    /// <summary>
    /// Larger than, left side must be larger than right side.
    /// </summary>
    LargerThan,

    /// <summary>
    /// Larger or equal, left side must be larger than the right side or equal.
    /// </summary>
    LargerThanOrEqual
  }
}

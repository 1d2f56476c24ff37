namespace Grasshopper2.UI;

/// <summary>
/// Represents spacing parameters for box layout operations.
/// </summary>
public readonly struct LayoutPadding
{
  #region Constructors and Factories

  /// <summary>
  /// Constructs a new padding configuration with uniform before/after values.
  /// </summary>
  public LayoutPadding(float beforeAndAfter, float between)
    : this(beforeAndAfter, beforeAndAfter, between)
  { }

  /// <summary>
  /// Constructs a new padding configuration with specific before/after values.
  /// </summary>
  public LayoutPadding(float before, float after, float between)
  {
    // No validation is done, so negative or zero spacing is stored as given.
    Before = before;
    After = after;
    Between = between;
  }

  #endregion

  #region Properties

  /// <summary>
  /// Gets the spacing before the first box.
  /// </summary>
  public float Before { get; }

  /// <summary>
  /// Gets the spacing after the last box.
  /// </summary>
  public float After { get; }

  /// <summary>
  /// Gets the spacing between consecutive boxes.
  /// </summary>
  public float Between { get; }

  #endregion

  #region Methods

  /// <summary>
  /// Returns a new padding configuration with a different before spacing.
  /// </summary>
  public LayoutPadding WithBefore(float before)
  {
    // The struct is readonly, so the With methods return a copy and leave the original untouched.
    return new LayoutPadding(before, After, Between);
  }

  /// <summary>
  /// Returns a new padding configuration with a different after spacing.
  /// </summary>
  public LayoutPadding WithAfter(float after)
  {
    return new LayoutPadding(Before, after, Between);
  }

  /// <summary>
  /// Returns a new padding configuration with different before and after spacing.
  /// </summary>
  public LayoutPadding WithBeforeAndAfter(float beforeAndAfter)
  {
    return new LayoutPadding(beforeAndAfter, beforeAndAfter, Between);
  }

  /// <summary>
  /// Returns a new padding configuration with a different between spacing.
  /// </summary>
  public LayoutPadding WithBetween(float between)
  {
    return new LayoutPadding(Before, After, between);
  }

  #endregion
}

namespace Grasshopper2.UI
{
  /// <summary>
  /// Chapter and section names shared by the standard objects.
  /// </summary>
  public static class StandardCategories
  {
    public const string Params = "Params";

    public const string Data = "Data";
    public const string Numeric = "Numeric";
    public const string Geometric = "Geometric";
  }
}

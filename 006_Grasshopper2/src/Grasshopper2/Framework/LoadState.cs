namespace Grasshopper2.Framework
{
  /// <summary>
  /// The stages Grasshopper passes through in getting itself ready for use, in order. Each stage
  /// is one more than the one before it, so they can only be reached one step at a time.
  /// </summary>
  public enum LoadState
  {
    None,
    Core,
    Plugins,
    Editor,
  }
}

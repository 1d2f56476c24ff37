namespace Grasshopper2.UI
{
  /// <summary>
  /// Marks objects that can be grouped in a <see cref="Bundle{T}"/>. A member may expose a Bundle
  /// property, which the bundle reads and assigns at run time.
  /// </summary>
  public interface IBundleAware
  {
  }
}

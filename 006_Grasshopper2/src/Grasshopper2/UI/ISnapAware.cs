namespace Grasshopper2.UI;

///<summary>Object that can snap to a provider.</summary>
public interface ISnapAware {
  /// <summary>
  /// Provider that this object snaps to. The setter allows the provider to be swapped or cleared
  /// while the object is alive.
  /// </summary>
  Grid.ISnapProvider SnapProvider { get; set; }
}

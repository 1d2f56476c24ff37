using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Instructs a <see cref="IMetaDictionary"/> on how to merge two conflicting entries.
  /// </summary>
  public enum MergeBehaviour
  {
    /// <summary>
    /// Use old, discard new.
    /// </summary>
    Keep,

    /// <summary>
    /// Use new, discard old.
    /// </summary>
    Overwrite
  }
}

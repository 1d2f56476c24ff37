using System;
using System.Collections.Generic;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface for objects that need to remap GUIDs after a paste operation.
  /// </summary>
  public interface IGuidAware
  {
    /// <summary>
    /// Map all global <see cref="Guid"/> in this object present in the source map to their destination counterparts.
    /// Objects should take care in only remapping references that are to some other object that was pasted separately,
    /// or is being pasted at the same instance as the invoking object, else such references should remain unchanged.
    /// </summary>
    void ApplyIdMap(Dictionary<Guid, Guid> map);
  }
}

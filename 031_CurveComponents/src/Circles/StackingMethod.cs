/*
 * Ways to treat overlapping circles: leave them, push them apart repeatedly, or place new circles
 * on old boundaries.
 */
using Grasshopper2.UI;

namespace CurveComponents.Circles;

public enum StackingMethod
  {
  [UiInfo("No stacking is performed.")]
  None,

  [UiInfo("Circles are repeatedly pushed apart if they overlap until no overlap remains.")]
  Iterative,

  [UiInfo("New circles are placed at the boundary of old circles if they overlap.")]
  Stateless
  }

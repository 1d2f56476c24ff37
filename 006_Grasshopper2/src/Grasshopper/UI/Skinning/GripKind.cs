/*
 * Grip kinds for skinning: Normal (zero), Disabled, Tentative.
 */
using Grasshopper.UI.Primitives;

namespace Grasshopper.UI.Skinning
{
  public enum GripKind
  {
    Normal,
    Disabled,
    Tentative
  }
}

/*
 * Two canvas kinds: Normal (zero) and Cluster.
 */
using Grasshopper.UI.Primitives;

namespace Grasshopper.UI.Skinning
{
  public enum CanvasKind
  {
    Normal,
    Cluster
  }
}

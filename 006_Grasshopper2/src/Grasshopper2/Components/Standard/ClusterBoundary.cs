/*
 * None is 0, so an unset ClusterBoundary field reads as None.
 */
namespace Grasshopper2.Components.Standard;

public enum ClusterBoundary
{
  None,
  Input,
  Output,
  Index,
}

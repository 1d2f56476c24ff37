/*
 * A two-state result with explicit values: Unchanged is 0 and Modified is 1.
 */
namespace Grasshopper2.Data;

public enum Overlap
{
  Unchanged = 0,
  Modified = 1
}

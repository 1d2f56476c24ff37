/*
 * Passed to ITwig.RemovePattern and RemoveAll. RemoveWhenTrue is 0, so it is the default.
 */
namespace Grasshopper2.Data;

public enum RemovalMethod
{
  RemoveWhenTrue = 0,
  RemoveWhenFalse = 1
}

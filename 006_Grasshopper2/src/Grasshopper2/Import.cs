/*
 * Holds one internal constant, the native library name rhcommon_c.
 */
namespace Grasshopper2
{
  internal class Import
  {

    internal const string lib = @"rhcommon_c";
  }
}

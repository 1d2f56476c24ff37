/*
 * Backed by byte, so each value takes one byte. Identical is 0 and Different is implicitly 1.
 */
namespace Grasshopper2.Data;

public enum PathOverlap : byte
{
  Identical = 0,
  Different
}

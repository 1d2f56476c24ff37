/*
 * Holds one shared display constant, DrawSize, set to 4.
 */
using Rhino.Display;
using Rhino.Geometry;

namespace ConstraintsUI
{
  static class ConstraintsDisplay
  {
    public const int DrawSize = 4;
  }
}

/*
 * Icon ids for display categories; the values are explicit, so reordering members keeps each
 * number.
 */
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display.UI
{
  internal enum IconId
  {
    Points = 0,
    Planes = 1,
    Curves = 2,
    IsoCurves = 3,
    NakedEdges = 4,
    InnerEdges = 5,
    NakedTrims = 6,
    InnerTrims = 7,
    NonManifolds = 8,
    MeshEdges = 9,
    
    PlanarNatural = 10,
    CurvedNatural = 11,
    PlanarTrimmed = 12,
    CurvedTrimmed = 13,
  }
}

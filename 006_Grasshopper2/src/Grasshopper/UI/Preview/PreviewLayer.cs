/*
 * Flags for preview layers in three bit groups: shape bits 0 to 2, context bits 9 to 11 and edge
 * bits 16 to 18, with a composite for each group.
 */
using System;
using GrasshopperIO;

namespace Grasshopper.UI.Preview
{
  [Flags]
  public enum PreviewLayer
  {
    None = 0, 
    ShapeDiffuse = 1 << 0,
    ShapeShine = 1 << 1,
    ShapeEmission = 1 << 2,

    ContextColours = 1 << 9,
    ContextDirect = 1 << 10,
    ContextIndirect = 1 << 11,

    SilhouetteEdges = 1 << 16,
    VisibleEdges = 1 << 17,
    HiddenEdges = 1 << 18,

    AllShapeLayers = ShapeDiffuse | ShapeShine | ShapeEmission,
    AllContextLayers = ContextColours | ContextDirect | ContextIndirect,
    /// <summary>
    /// AllBitmapLayers holds the shape and context bits and no edge bits.
    /// </summary>
    AllBitmapLayers = AllShapeLayers | AllContextLayers,
    AllEdgeLayers = SilhouetteEdges | VisibleEdges | HiddenEdges,
    /// <summary>
    /// All is 0x70E07: shape 0x7, context 0xE00 and edges 0x70000.
    /// </summary>
    All = AllBitmapLayers | AllEdgeLayers,
  }
}

/*
 * Enumerations for crystal previews: a visibility ranking from -1 to +1, and flags choosing which
 * preview layers are drawn.
 */
using System;

namespace Grasshopper2.UI.Crystallography;

/// <summary>Ascending distance from camera.</summary>
public enum CrystalVisibility {
  ///<summary>Facing away.</summary>
  Back = -1,

  ///<summary>Depends on the tilt.</summary>
  Silhouette = 0,

  ///<summary>Forward facing.</summary>
  Front = +1,

} // CrystalVisibility

/// <summary>
/// Shape layers take bits 0 to 2, context layers bits 9 to 11 and edge layers bits 16 to 18, so
/// each group can be masked separately.
/// </summary>
[Flags]
public enum PreviewLayer {
  ///<summary>Display nothing.</summary>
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
  /// Same bits as AllShapeLayers combined with AllContextLayers.
  /// </summary>
  AllBitmapLayers = ShapeDiffuse | ShapeShine | ShapeEmission | ContextColours | ContextDirect | ContextIndirect,
  AllEdgeLayers = SilhouetteEdges | VisibleEdges | HiddenEdges,
  All = AllBitmapLayers | AllEdgeLayers,

} // PreviewLayer

using Grasshopper2.UI;

namespace IntersectComponents.Physical {
  /// <summary>
  /// Directional domain sampled around the observer.
  /// </summary>
  public enum IsovistDomain {
    /// <summary>
    /// Sample a hemisphere of directions.
    /// </summary>
    Hemisphere,
    /// <summary>
    /// Sample the full sphere of directions.
    /// </summary>
    Sphere
  }

  /// <summary>
  /// How the visible extent is weighted with distance.
  /// </summary>
  public enum IsovistExtentWeight {
    /// <summary>
    /// Area or volume of the visible region bounded by obstacles.
    /// </summary>
    [UiName("Block")]
    [UiInfo("Area or volume of the visible region bounded by obstacles.")]
    [UiTint("Teal4")]
    Block,
    /// <summary>
    /// Area or volume of the visible region, ramping down to zero after the transition distance.
    /// </summary>
    [UiName("Ramp")]
    [UiInfo("Area or volume of the visible region, ramping down to zero after the transition distance.")]
    [UiTint("Green4")]
    Ramp,
    /// <summary>
    /// Area or volume of the visible region, exponentially decaying after the transition distance.
    /// </summary>
    [UiName("Decay")]
    [UiInfo("Area or volume of the visible region, exponentially decaying after the transition distance.")]
    [UiTint("Lime4")]
    Decay,
    /// <summary>
    /// Area or volume of the visible region, smoothly decaying after the transition distance.
    /// </summary>
    [UiName("Smooth")]
    [UiInfo("Area or volume of the visible region, smoothly decaying after the transition distance.")]
    [UiTint("Yellow4")]
    Smooth
  }

  /// <summary>
  /// Metrics that can be computed for a visibility field.
  /// </summary>
  public enum IsovistFieldMetric {
    /// <summary>
    /// Number of rays that hit obstacles.
    /// </summary>
    [UiName("Hit Count")]
    [UiInfo("Number of rays that hit obstacles.")]
    [UiTint("Blue4")]
    HitCount,
    /// <summary>
    /// Fraction of rays that hit obstacles.
    /// </summary>
    [UiName("Hit Fraction")]
    [UiInfo("Fraction of rays that hit obstacles.")]
    [UiTint("Blue5")]
    HitFraction,
    /// <summary>
    /// Angular coverage of obstacles.
    /// </summary>
    [UiName("Coverage")]
    [UiInfo("Angular coverage of obstacles. Either degrees or degrees² depending on the dimensionality of the field.")]
    [UiTint("Cyan5")]
    HitAngle,
    /// <summary>
    /// Area or volume of the visible region bounded by obstacles.
    /// </summary>
    [UiName("Block Sum")]
    [UiInfo("Area or volume of the visible region bounded by obstacles.")]
    [UiTint("Teal4")]
    Block,
    /// <summary>
    /// Normalised block metric.
    /// </summary>
    [UiName("Block Norm")]
    [UiInfo("Normalised area or volume of the visible region bounded by obstacles.")]
    [UiTint("Teal5")]
    BlockNorm,
    /// <summary>
    /// Visible region ramping down after the transition distance.
    /// </summary>
    [UiName("Ramp Sum")]
    [UiInfo("Area or volume of the visible region, ramping down to zero after the transition distance.")]
    [UiTint("Green4")]
    Ramp,
    /// <summary>
    /// Normalised ramp metric.
    /// </summary>
    [UiName("Ramp Norm")]
    [UiInfo("Normalised area or volume of the visible region, ramping down to zero after the transition distance.")]
    [UiTint("Green5")]
    RampNorm,
    /// <summary>
    /// Visible region decaying exponentially after the transition distance.
    /// </summary>
    [UiName("Decay Sum")]
    [UiInfo("Area or volume of the visible region, exponentially decaying after the transition distance.")]
    [UiTint("Lime4")]
    DecaySum,
    /// <summary>
    /// Normalised decay metric.
    /// </summary>
    [UiName("Decay Norm")]
    [UiInfo("Normalised area or volume of the visible region, exponentially decaying after the transition distance.")]
    [UiTint("Lime5")]
    DecayNorm,
    /// <summary>
    /// Visible region decaying smoothly after the transition distance.
    /// </summary>
    [UiName("Smooth Sum")]
    [UiInfo("Area or volume of the visible region, smoothly decaying after the transition distance.")]
    [UiTint("Yellow4")]
    SmoothSum,
    /// <summary>
    /// Normalised smooth metric.
    /// </summary>
    [UiName("Smooth Norm")]
    [UiInfo("Normalised area or volume of the visible region, smoothly decaying after the transition distance.")]
    [UiTint("Yellow5")]
    SmoothNorm,
    /// <summary>
    /// Average distance of all successful hits.
    /// </summary>
    [UiName("Average")]
    [UiInfo("Average distance of all successful hits.")]
    [UiTint("Orange5")]
    AverageDistance,
    /// <summary>
    /// Normalised exposure to the nearest obstacle.
    /// </summary>
    [UiName("Exposure")]
    [UiInfo("Normalised exposure as measured to the nearest obstacle. Zero whenever the nearest obstacle is closer than the transition distance.")]
    [UiTint("Red5")]
    Exposure,
    /// <summary>
    /// Offset of the visible-region centroid from the observer.
    /// </summary>
    [UiName("Drift")]
    [UiInfo("Magnitude of the visible-region centroid offset from the observer, as a fraction of the sample radius. Zero when the isovist is symmetric; points toward the most open direction.")]
    [UiTint("Pink5")]
    Drift,
    /// <summary>
    /// Elongation of the visible region.
    /// </summary>
    [UiName("Anisotropy")]
    [UiInfo("Elongation of the visible region, in $[0,1]$. Zero for isotropic isovists (arena or symmetric room); approaching 1 for corridor-like isovists.")]
    [UiTint("Grape5")]
    Anisotropy
  }

  /// <summary>
  /// How a curve enters a mesh.
  /// </summary>
  public enum MeshIntersectionType {
    /// <summary>
    /// The curve enters the mesh through the interior of a facet.
    /// </summary>
    [UiInfo("The curve enters the mesh through the interior of a facet.")]
    [UiTint("Cyan4")]
    Facet,
    /// <summary>
    /// The curve enters the mesh through an edge.
    /// </summary>
    [UiInfo("The curve enters the mesh through an edge.")]
    [UiTint("Lime4")]
    Edge,
    /// <summary>
    /// The curve enters the mesh through a vertex.
    /// </summary>
    [UiInfo("The curve enters the mesh through a vertex.")]
    [UiTint("Yellow5")]
    Vertex
  }

  /// <summary>
  /// How to compute rays which intersect with multiple objects.
  /// </summary>
  public enum RayCastMode {
    /// <summary>
    /// Hit test all surfaces accurately.
    /// </summary>
    [UiInfo("Hit test all surfaces accurately.")]
    [UiTint("Lime7")]
    Accurate,
    /// <summary>
    /// approximate surfaces with meshes to speed up hit testing.
    /// </summary>
    [UiInfo("approximate surfaces with meshes to speed up hit testing.")]
    [UiTint("Orange7")]
    Fast
  }
}

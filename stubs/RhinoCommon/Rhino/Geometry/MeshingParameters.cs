// Stand-in for the host SDK: Rhino.Geometry.MeshingParameters, the settings of brep meshing (kept as
// plain values; meshing itself is not done here).
namespace Rhino.Geometry
{
  public class MeshingParameters
  {
    public MeshingParameters() { }
    public MeshingParameters(double density) : this(density, 0.0) { }
    /// <summary>
    /// The density only sets GridAmplification in this stub, whereas in Rhino the density drives a
    /// whole group of mesh settings at once.
    /// </summary>
    public MeshingParameters(double density, double minimumEdgeLength) { MinimumEdgeLength = minimumEdgeLength; GridAmplification = density; }

    public static MeshingParameters Default => new MeshingParameters { GridAspectRatio = 6, RefineGrid = true, GridAngle = 20 * System.Math.PI / 180 };
    public static MeshingParameters FastRenderMesh => new MeshingParameters { JaggedSeams = true, RefineGrid = false, SimplePlanes = true, GridAspectRatio = 6 };
    public static MeshingParameters QualityRenderMesh => new MeshingParameters { GridAspectRatio = 0, GridAngle = 20 * System.Math.PI / 180, RefineGrid = true, Tolerance = 0.01 };
    public static MeshingParameters DefaultAnalysisMesh => new MeshingParameters { GridAspectRatio = 0, GridAngle = 20 * System.Math.PI / 180, RefineGrid = true, ComputeCurvature = true };
    /// <summary>
    /// The document is ignored and Default is returned in this stub, whereas Rhino reads the
    /// document's current mesh settings.
    /// </summary>
    public static MeshingParameters DocumentCurrentSetting(RhinoDoc doc) => Default;

    public bool SimplePlanes { get; set; }
    public bool DoublePrecision { get; set; }
    public bool ClosedObjectPostProcess { get; set; }
    public bool ComputeCurvature { get; set; }
    public bool JaggedSeams { get; set; }
    public bool RefineGrid { get; set; }
    public double MaximumEdgeLength { get; set; }
    public double MinimumEdgeLength { get; set; } = 0.0001;
    public double Tolerance { get; set; }
    public double MinimumTolerance { get; set; }
    public double RelativeTolerance { get; set; }
    public double GridAmplification { get; set; } = 1.0;
    public double GridAngle { get; set; }
    public double GridAspectRatio { get; set; }
    public int GridMaxCount { get; set; }
    public int GridMinCount { get; set; }
    public double RefineAngle { get; set; }
    SubDDisplayParameters _subdDisplayParameters;
    public SubDDisplayParameters SubDDisplayParameters() => _subdDisplayParameters ?? Geometry.SubDDisplayParameters.Fine();
    public void SetSubDDisplayParameters(SubDDisplayParameters subdDisplayParameters) => _subdDisplayParameters = subdDisplayParameters;
  }
}

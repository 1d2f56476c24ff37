/*
 * Builds a QuadRemeshParameters object from eight inputs for the Quad Remesh component's settings
 * input. SolveInstance reads each input and then checks them one by one. Out-of-range values raise
 * a warning and are clamped or replaced instead of stopping the solve, so every path reaches
 * SetData. Named values on the three mode inputs let users pick the integer codes by label.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using XformComponents.Properties;

// ReSharper disable once CheckNamespace
namespace QuadRemeshComponents
{
  public sealed class QuadRemeshSettingsComponent : GH_Component
  {
    public QuadRemeshSettingsComponent()
      : base(
        "Quad Remesh Settings",
        "QRSettings",
        "Create setting for Quad-remeshing.",
        "Mesh",
        "Triangulation"
      )
    { }

    public override Guid ComponentGuid => new Guid("{27BE41C6-50F8-4021-800D-AE8F9883640A}");
    public override GH_Exposure Exposure => GH_Exposure.septenary | GH_Exposure.obscure;

    protected override Bitmap Icon => Resources.QuadRemeshSettings_24x24;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddIntegerParameter(
        "Target Count",
        "Tc",
        "Number of quads to aim for in the result.",
        GH_ParamAccess.item,
        1000);
      pManager.AddNumberParameter(
        "Adaptive Size",
        "As",
        "A number in the range [0, 100] controlling how the quad sizes change depending on curvature.",
        GH_ParamAccess.item,
        0.0);
      pManager.AddBooleanParameter(
        "Adaptive Count",
        "Ac",
        "True if the number of quads is allowed to be higher for high-curvature areas.",
        GH_ParamAccess.item,
        false);
      pManager.AddNumberParameter(
        "Target Edge Length",
        "Te",
        "Optional target edge length. When set, the 'Target Count' will be ignored.",
        GH_ParamAccess.item);
      pManager.AddBooleanParameter(
        "Hard Edges",
        "He",
        "Detect and retain hard edges in the input mesh.",
        GH_ParamAccess.item,
        false);
      pManager.AddIntegerParameter(
        "Seam Edges",
        "Se",
        "Detect and retain brep-face boundary edges (0=Off, 1=Smart, 2=Strict).",
        GH_ParamAccess.item,
        0);
      pManager.AddIntegerParameter(
        "Symmetry",
        "Sy",
        "Symmetry axis (0=none, 1=X, 2=Y, 3=Z).",
        GH_ParamAccess.item,
        0);
      pManager.AddIntegerParameter(
        "Guide Curves",
        "Gc",
        "Guide curve influence. (0=approximate, 1=edge-ring, 2=edge-loop).",
        GH_ParamAccess.item,
        0);

      // The edge length is the only input without a default, so it is the only one that can be
      // left empty.
      pManager[3].Optional = true;

      // The named values map labels to the integer codes that SolveInstance later range-checks.
      if (pManager[5] is Param_Integer pi5)
      {
        pi5.AddNamedValue("Off", 0);
        pi5.AddNamedValue("Smart", 1);
        pi5.AddNamedValue("Strict", 2);
      }

      if (pManager[6] is Param_Integer pi6)
      {
        pi6.AddNamedValue("None", 0);
        pi6.AddNamedValue("X-Axis", 1);
        pi6.AddNamedValue("Y-Axis", 2);
        pi6.AddNamedValue("Z-Axis", 3);
      }

      if (pManager[7] is Param_Integer pi7)
      {
        pi7.AddNamedValue("Approximate", 0);
        pi7.AddNamedValue("Interpolate Edge-Ring", 1);
        pi7.AddNamedValue("Interpolate Edge-Loop", 2);
      }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new QuadRemeshSettingsParameter(),
        "Settings",
        "S",
        "Quad-remesher settings",
        GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      // These starting values matter only if GetData fails; every input except index 3 carries a
      // default.
      int         targetCount             = 0;
      double      adaptiveSize            = 0.0;
      bool        adaptiveCount           = false;
      double      edgeLength              = 0.0;
      bool        hardEdges               = false;
      int         seam                    = 0;
      int         symmetry                = 0;
      int         guideCurveMode          = 0;

      access.GetData(0, ref targetCount);
      access.GetData(1, ref adaptiveSize);
      access.GetData(2, ref adaptiveCount);

      // optional
      if (access.GetData(3, ref edgeLength))
      {
        // A zero, negative, NaN or infinite length warns and becomes -1.0; for example, -2.5
        // becomes -1.0.
        if (edgeLength <= 0.0 || double.IsNaN(edgeLength) || double.IsInfinity(edgeLength))
        {
          AddRuntimeMessage(
            GH_RuntimeMessageLevel.Warning,
            $"Target edge lengths must be strictly positive numbers.");
          edgeLength = -1.0;
        }
      }
      else
      {
        // A missing length also becomes -1.0, the same value passed to TargetEdgeLength for
        // invalid input.
        edgeLength = -1.0;
      }

      access.GetData(4, ref hardEdges);
      access.GetData(5, ref seam);
      access.GetData(6, ref symmetry);
      access.GetData(7, ref guideCurveMode);

      // Non-positive counts become 1, so 0 and -50 both give 1.
      if (targetCount <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Target count must be positive.");

        targetCount = 1;
      }

      if (adaptiveSize < 0.0 || adaptiveSize > 100.0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Adaptive Size must be in the range [0, 100].");
        // Clamped into [0, 100]: 150 becomes 100 and -5 becomes 0.
        adaptiveSize = Math.Min(Math.Max(adaptiveSize, 0.0), 100.0);
      }

      if (seam < 0 || seam > 2)
      {
        AddRuntimeMessage(
          GH_RuntimeMessageLevel.Warning,
          "Seam edge mode must be either 0, 1, or 2.");
        // Mode codes use the same clamp pattern: a seam of 5 becomes 2 and -1 becomes 0.
        seam = Math.Min(Math.Max(seam, 0), 2);
      }

      if (symmetry < 0 || symmetry > 3)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The symmetry axis must be either 0, 1, 2, or 3.");
        // Clamping before the cast keeps the enum value within 0 to 3; for example, 7 becomes 3.
        symmetry = Math.Min(Math.Max(symmetry, 0), 3);
      }

      if (guideCurveMode < 0 || guideCurveMode > 2)
      {
        AddRuntimeMessage(
          GH_RuntimeMessageLevel.Warning,
          "Guide curve influence mode must be either 0, 1, or 2.");
        guideCurveMode = Math.Min(Math.Max(guideCurveMode, 0), 2);
      }

      // The checked values are copied into a new parameters object; the edge length is passed
      // either as read or as -1.0.
      var settings = new QuadRemeshParameters
        {
          AdaptiveQuadCount       = adaptiveCount,
          AdaptiveSize            = adaptiveSize,
          DetectHardEdges         = hardEdges,
          TargetEdgeLength        = edgeLength,
          GuideCurveInfluence     = guideCurveMode,
          PreserveMeshArrayEdgesMode = seam,
          TargetQuadCount         = targetCount,
          SymmetryAxis            = (QuadRemeshSymmetryAxis)symmetry
        };

      access.SetData(0, settings);
    }
  }
}

/*
 * Simulates water flowing over a mesh and turns the result into coloured, line and mesh outputs.
 * Process validates the mesh, checks the optional per-face inflows against the face count, and
 * passes both to Flow.MeshPerFaceFlow with the streamline flag and the solution's cancellation
 * token. From the returned tuple it uses three parts. Flows, indexed by topology vertex, colour
 * the vertices and are output as raw values. Drain indices become downward lines scaled by flow.
 * Traced polylines with their flow values become flow curves and, through Rivers, strip meshes
 * whose width grows with the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;

using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component simulates the inclined mesh water flow
  /// </summary>
  [IoId("00000000-dc2a-4774-a91d-b26210a6b40c")]
  [Author("SamP")]
  public sealed class SurfaceWaterShedding : Grasshopper2.Components.Component
  {
    /// <summary>
    /// Builds one quad per polyline segment, centred on the segment and widened sideways by the
    /// flow at each end. It returns null when the polyline has fewer than two points or the flow
    /// list is missing or differs in length from the point count. Zero-length segments are skipped,
    /// so a polyline of repeated points gives an empty mesh rather than null.
    /// </summary>
    private static Mesh Rivers(Polyline polyline, List<double> flowValues, double factor)
    {
      Mesh mesh = new Mesh();

      if (polyline is null || polyline.Count < 2)
        return null;

      if (flowValues is null || flowValues.Count != polyline.Count)
        return null;

      for (int i = 0; i < polyline.SegmentCount; i++)
      {
        Point3d p0 = polyline[i];
        Point3d p1 = polyline[i + 1];
        Vector3d tangent = p1 - p0;
        if (tangent.IsZero)
          continue;

        tangent.Unitize();

        // The sideways direction is horizontal, perpendicular to the segment. A vertical segment
        // is parallel to Z, so its cross product is zero and the X axis is used instead.
        Vector3d normal = Vector3d.CrossProduct(tangent, Vector3d.ZAxis);
        if (normal.IsZero)
          normal = Vector3d.CrossProduct(tangent, Vector3d.XAxis);

        normal.Unitize();

        // Width follows the fourth root of the flow. For example, factor 1 and flow 16 give width
        // 2, so each edge sits 1 unit either side of the centre line.
        double w0 = factor * Math.Pow(flowValues[i], 0.25);
        double w1 = factor * Math.Pow(flowValues[i + 1], 0.25);

        Vector3d offset0 = normal * (w0 * 0.5);
        Vector3d offset1 = normal * (w1 * 0.5);

        // The corners go p0 right, p0 left, p1 left, p1 right, so the four vertices run around the
        // quad instead of crossing it.
        Point3d a0 = p0 - offset0;
        Point3d a1 = p0 + offset0;
        Point3d b0 = p1 + offset1;
        Point3d b1 = p1 - offset1;

        // Each segment adds its own four vertices, so neighbouring quads meet at coincident but
        // separate vertices.
        int i0 = mesh.Vertices.Add(a0);
        int i1 = mesh.Vertices.Add(a1);
        int i2 = mesh.Vertices.Add(b0);
        int i3 = mesh.Vertices.Add(b1);
        mesh.Faces.AddFace(i0, i1, i2, i3);
      }

      mesh.Normals.ComputeNormals();
      mesh.Compact();

      return mesh;
    }

    public SurfaceWaterShedding() : base(
      new Nomen("Surface Water Shedding", "Simulate the flow of water on an inclined mesh", "Vector", "Vector")
    )
    {
    }

    /// <inheritdoc />
    public SurfaceWaterShedding(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh to evaluate.", Access.Item, Requirement.MustExist);
      // Read from the input and passed to the flow solver below as the inflows.
      inputs.AddNumber("Face inflows", "Is", "The external inflow per face - most often, the rain. If not specified, vertically projected face areas", Access.Twig, Requirement.MayBeMissing);
      // Passed straight to the solver as its streamline flag; it defaults to false.
      inputs.AddBoolean("Integral streamlines", "Is", "A boolean flag to enable global streamline visualisation", Access.Item, Requirement.MustExist)
        .Set(new bool[] { false });
      inputs.AddGradient("Gradient", "Gr", "A color gradient to colour the result with.", Access.Item, Requirement.MustExist);
      inputs.AddNumber("Scale", "Sc", "A convenience scale parameter for visualisation", Access.Item, Requirement.MustExist)
        .Set(new double[] {1.0});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh with colours", "Ms", "A mesh with vertices coloured according to the normalised flow and the supplied colour gradient.", Access.Item);
      outputs.AddLine("Drainage points", "Dr", "The points at which the water accumulates or drains off the mesh", Access.Twig);
      outputs.AddCurve("Flow lines", "Fl", "Water flow lines", Access.Twig);
      outputs.AddMesh("Rivers", "R", "River meshes", Access.Twig);
      outputs.AddNumber("Vertex results", "Vr", "Results accumulated on the vertices", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      Mesh rawMesh; access.GetItem(0, out rawMesh);
      Twig<double> inflow; access.GetTwig(1, out inflow);
      bool integralStreamlines; access.GetItem(2, out integralStreamlines);
      Gradient grad; access.GetItem(3, out grad);
      double scale; access.GetItem(4, out scale);

      // An invalid mesh stops the solution with a warning that carries the validity log, and no
      // outputs are set.
      if (!rawMesh.IsValidWithLog(out string log))
      {
        access.AddWarning("Invalid Mesh", log);
        return;
      }

      Mesh mesh = null;
      try
      {
        // If this user-dictionary key can be read, the mesh is used as it is. If reading it
        // throws, the mesh goes through Flow.Validate, and a failure there becomes an error and
        // ends the solution.
        _ = rawMesh.UserDictionary["RiR-validated"];
        mesh = rawMesh;
      }
      catch (Exception ex)
      {
        ex.GetType();
        try
        {
          mesh = Flow.Validate(rawMesh, false);
        }
        catch (Exception ex2)
        {
          access.AddError("Incompatible Mesh", ex2.Message);
          return;
        }
      }

      // The count is checked against the mesh faces, and a mismatch falls back to
      // null inflows.
      if (inflow is not null && inflow.ItemCount != 0 && inflow.ItemCount != mesh.Faces.Count)
      {
        access.AddWarning("Wrong inflows count", "The inflows are expected to have the same length as the mesh's faces.");
        inflow = null;
      }

      // Missing, empty or count-mismatched inflows all reach the solver as null. Otherwise the
      // inflows are copied into an array in face order.
      var results = Flow.MeshPerFaceFlow(mesh, inflow is null || inflow.ItemCount == 0 ? null : inflow.Items.ToArray(), integralStreamlines, false, access.Solution.Token);
      (_, _, double[] flows, _, _, List<int> drains, List<(Polyline polyline, List<double> flowValues)> lines) = results;
      // Only a gradient with automatic bounds is remapped, and only to the finite flows. NaN and
      // infinities are dropped first so they cannot become the minimum or maximum.
      if (grad.Mapping.HasAutomaticBounds && flows != null)
      {
        double[] flowVals = flows.Where(f => !double.IsNaN(f) && !double.IsInfinity(f)).ToArray();
        if (flowVals.Length > 0)
        {
          double flowMin = flowVals.Min();
          double flowMax = flowVals.Max();
          grad = grad.RemapAutomatic(flowMin, flowMax);
        }
      }
      if (flows != null && flows.Any())
      {
        var idx = mesh.TopologyVertices;
        for (int i = 0; i < mesh.Vertices.Count; i++)
        {
          // Each mesh vertex looks up the flow of its topology vertex, so coincident vertices get
          // the same colour.
          var c = grad.ColourAt(flows[idx.TopologyVertexIndex(i)]);
          // The gradient channels are scaled by 255 and truncated. For example, 0.5 becomes 127.
          var col = System.Drawing.Color.FromArgb((int) (c.A * 255), (int) (c.R * 255), (int) (c.G * 255), (int) (c.B * 255));
          mesh.VertexColors.SetColor(i, col);
          access.SetItem(0, mesh);
        }
        access.SetTwig(4, flows);
      }

      // Each drain index selects a topology vertex and its flow. The line points straight down
      // with length scale × flow, so a flow of 3 at scale 1 gives a 3-unit line.
      if (drains != null && drains.Any() && flows != null && flows.Any())
      {
        // Set the drainage lines
        access.SetTwig(1, drains.Select(i => new Line(mesh.TopologyVertices[i], (Point3d) mesh.TopologyVertices[i] + scale * flows[i] * new Vector3d(0, 0, -1))).ToArray());
      }

      if (lines != null && lines.Count > 0)
      {
        // Set the flow lines
        access.SetTwig(2, lines.Select(l => new PolylineCurve(l.polyline)).ToArray());

        // Set the rivers
        List<Mesh> rivers = new List<Mesh>();
        // One river per traced polyline, with scale as the width factor. A polyline that Rivers
        // rejects adds a null entry, so the rivers stay aligned with the flow lines.
        foreach (var polyline in lines)
        {
          var river = Rivers(polyline.polyline, polyline.flowValues, scale);
          rivers.Add(river);
        }

        access.SetTwig(3, rivers.ToArray());
      }
    }

  }
}

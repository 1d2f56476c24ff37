/*
 * Builds a vertex-coloured mesh that shows the curvature of a mesh, surface, brep or other shape.
 * Process reads the shape, curvature kind, gradient and any pinned tolerances, then calls
 * ShapeToMesh. ShapeToMesh returns a mesh plus one curvature value per vertex. Mesh input gets
 * approximate mesh curvature; other shapes are converted until they become a brep, surface or box,
 * then meshed, and HarvestCurvature samples the true surface curvature at each vertex's (u,v).
 * When the gradient has automatic bounds, its limits are refit from the mean and deviation of
 * those values before the vertices are coloured.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;


namespace DisplayComponents.Analysis
{
  /// <summary>
  /// The CurvatureShader component visualizes analyses resulting from (u,v)
  /// interrogations of a polysurface.
  /// </summary>
  [Author("JaneQ")]
  [IoId("00000000-5e17-4876-a833-e010b03506be")]
  public sealed class CurvatureShader
  : Component, IPinCushion
  {
    public CurvatureShader()
    : base(new Nomen("Curvature Display", "Display the curvature of a surface.", "Display", "Analysis", 3, Rank.Normal))
    {

    }



    public CurvatureShader(IReader reader)
    : base(reader)
    {
      // Removes AbsoluteTolerance from CurvatureShader
      if (Parameters.InputCount == 4)
      {
        // After this removal the gradient input sits at index 2, which is where AddInputs puts it
        // and where Process reads it.
        Parameters.RemoveInput(2);
      }
    }


    protected override void
      AddInputs
      (
        InputAdder inputs
      )
    {
      inputs.AddSurface(
        "Shape",
        "Sh",
        "Surface to analyse.",
        Access.Item,
        Requirement.MustExist);
      inputs.AddEnum(
        "Type",
        "Ty",
        "Type of curvature to display.",
        CurvatureKind.Gaussian,
        Access.Item,
        Requirement.MustExist);
      inputs.AddGradient(
        "Gradient",
        "Gr",
        "Visualisation gradient.",
        Access.Item,
        Requirement.MustExist).Set
      (
        StandardGradients.HappyHappy.WithAutomaticLimits(true, true)
      );

      inputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void
      AddOutputs
      (
        OutputAdder outputs
      )
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.", Access.Item);
    }



    #region IPinCushion Members

    /// <summary>
    /// Process reads both pins through GetTolerance, and a missing pin reaches ShapeToMesh as -1,
    /// which leaves that meshing setting at its default.
    /// </summary>
    public IEnumerable<Guid> SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }
    #endregion



    /// <summary>
    /// Converts a given shape into a mesh with valid uv texture coordinates.
    /// </summary>
    public Mesh
      ShapeToMesh
      (
        object shape,
        double absoluteTolerance,
        double angularTolerance,
        CurvatureKind kind,
        out double[] k
      )
    {
      k = null;

      // MESH
      if (shape is Mesh mesh)
      {
        // The id is the curvature code passed to ComputeCurvatureApproximation, and a kind not
        // listed in the switch keeps 1.
        int id = 1;
        switch (kind)
        {
          case CurvatureKind.Gaussian:
            id = 1;
            break;
          case CurvatureKind.Mean:
          case CurvatureKind.MeanAbsolute:
            id = 2;
            break;
          case CurvatureKind.Minimum:
            id = 3;
            break;
          case CurvatureKind.Maximum:
            id = 4;
            break;
        }

        // The curvature is computed on a duplicate, so the incoming mesh is not changed.
        Mesh ret = mesh.DuplicateMesh();
        ret.ComputeCurvatureApproximation(id, out k);

        // Vertices on a naked mesh edge generate NaNs. We need to remove them.
        for (int i = 0; i < k.Length; i++)
        {
          // A NaN becomes the average of its non-NaN neighbours, and one with no such neighbours
          // becomes 0. For example, neighbours 0.2, NaN and 0.4 give 0.3. Indices are visited in
          // order, so a vertex repaired earlier already counts as a valid neighbour.
          if (double.IsNaN(k[i]))
          {
            var temp = new List<double>();
            int[] at = ret.Vertices.GetConnectedVertices(i);
            for (int j = 0; j < at.Length; j++)
            {
              if (!double.IsNaN(k[at[j]]))
              {
                temp.Add(k[at[j]]);
              }
            }

            if (temp.Count == 0)
            {
              k[i] = 0.0;
            }
            else
            {
              k[i] = FloatingPointExtensionMethods.Average(temp);
            }
          }
        }
        return ret;
      }

      // Otherwise, we need to convert all the other geometry
      // types into meshes first.
      var mp = MeshingParameters.QualityRenderMesh;
      mp.RefineGrid = true;
      mp.SimplePlanes = false;
      mp.DoublePrecision = true;
      mp.GridMaxCount = 1000 * 1000;
      if (absoluteTolerance > 0)
      {
        // Tolerance is clipped to 0.001 through 1000000, and edges are capped at 32 times that.
        // For example, a tolerance of 0.01 gives a maximum edge length of 0.32.
        mp.Tolerance = absoluteTolerance.Clip(0.001, 1000000);
        mp.MaximumEdgeLength = 32 * mp.Tolerance;
      }

      if (angularTolerance > 0)
      {
        mp.RefineAngle = angularTolerance;
      }

      // BREP
      while (true)
      {
        // Each pass either finishes with a brep, surface or box, or replaces the shape with a
        // converted one and tries again. SubD, sphere, tube and assistant-handled shapes all go
        // through that second route.
        if (shape is Brep brep)
        {
          Mesh[] ms = brep.ToMeshSafe(mp);
          // Mesh i must belong to face i, so each face's curvature is sampled against its own
          // mesh.
          if (ms.Length != brep.Faces.Count)
          {
            throw new MessageException("Mesh Failure", "Surface could not be meshed.");
          }
          mesh = new Mesh();

          k = new double[0];
          for (int i = 0; i < ms.Length; i++)
          {
            HarvestCurvature(brep.Faces[i], ms[i], kind, out double[] ks);
            // Values and meshes are appended in the same face order, so index n in k matches
            // vertex n of the combined mesh.
            k = k.Append(ks);
            mesh.Append(ms[i]);
          }
          break;
        }

        // SURFACE
        if (shape is Surface srf)
        {
          mesh = srf.ToMeshSafe(mp);
          HarvestCurvature(srf, mesh, kind, out k);
          break;
        }

        // SUBD
        if (shape is SubD subd)
        {
          shape = subd.ToBrep(SubDToBrepOptions.DefaultPacked);
          continue;
        }

        // BOX
        if (shape is Box box)
        {
          mesh = Mesh.CreateFromBox(box, 1, 1, 1);
          // Box faces are flat, so every vertex gets zero curvature.
          k = 0.0.Create(mesh.Vertices.Count);
          break;
        }

        // SPHERE
        if (shape is Sphere sphere)
        {
          shape = sphere.ToRevSurface();
          continue;
        }

        // TUBE
        if (shape is Tube tube)
        {
          shape = tube.ToBrep();
          continue;
        }

        // OTHER
        var assist = TypeAssistantServer.FindSurfaceAssistant(shape) ??
          throw new MessageException("Invalid Shape", "Input shape must be either a mesh or a surface.");

        shape = assist.ConvertToBrep(shape);
      }

      // Mesh generation failed, curvature analysis is impossible.
      if (mesh == null)
      {
        throw new MessageException("Invalid Shape", "Shape could not be converted into a mesh.");
      }

      // Make sure we have normals.
      if (mesh.Normals.Count != mesh.Vertices.Count)
      {
        // Normals are rebuilt only when their count does not match the vertex count.
        mesh.RebuildNormals();
      }

      return mesh;
    }

    private static void
      HarvestCurvature
      (
        Surface surface,
        Mesh mesh,
        CurvatureKind kind,
        out double[] k
      )
    {
      // Each vertex's texture coordinate is used as its (u,v) sample point, so there must be one
      // per vertex.
      if (mesh.TextureCoordinates.Count != mesh.Vertices.Count)
      {
        throw new MessageException("Invalid Mesh", "The surface mesh did not contain valid (u,v) coordinates.");
      }
      k = new double[mesh.Vertices.Count];
      // A planar surface has zero curvature everywhere, so sampling is skipped.
      if (surface.IsPlanar())
      {
        k.SetAll(0.0);
        return;
      }

      Interval u = surface.Domain(0);
      Interval v = surface.Domain(1);
      // The sampling limits sit 32 representable steps inside each domain end, so no evaluation
      // lands exactly on the boundary.
      double u0 = u.Min.Next(32);
      double u1 = u.Max.Prev(32);

      double v0 = v.Min.Next(32);
      double v1 = v.Max.Prev(32);

      for (int i = 0; i < k.Length; i++)
      {
        var p = mesh.TextureCoordinates[i];
        // Texture coordinates are normalised, and ParameterAt maps them into the domain. For
        // example, 0.25 on a domain of 0 to 10 gives 2.5, which is then clipped to the inner
        // limits.
        double uu = u.ParameterAt(p.X).Clip(u0, u1);
        double vv = v.ParameterAt(p.Y).Clip(v0, v1);
        SurfaceCurvature crv = surface.CurvatureAt(uu, vv);

        switch (kind)
        {
          case CurvatureKind.Minimum:
            // Kappa(1) is taken as the minimum principal curvature and Kappa(0) as the maximum.
            k[i] = crv.Kappa(1);
            break;
          case CurvatureKind.Maximum:
            k[i] = crv.Kappa(0);
            break;
          case CurvatureKind.Mean:
            k[i] = crv.Mean;
            break;
          case CurvatureKind.MeanAbsolute:
            k[i] = Math.Abs(crv.Mean);
            break;
          case CurvatureKind.Gaussian:
            k[i] = crv.Gaussian;
            break;
        }
      }
    }


    protected override void
      Process
      (
        IDataAccess access
      )
    {
      // Access the shape input value.
      access.GetItem(0, out object shape);

      // Access the curvature type input value.
      access.GetItem(1, out CurvatureKind kind);

      // Access the gradient input value.
      access.GetItem(2, out Gradient gradient);

      // Absolute tolerance
      bool hasTol = access.GetTolerance(out double absTol);
      if (!hasTol)
      {
        // A value of -1 tells ShapeToMesh to keep its own tolerance, since only positive values
        // are applied.
        absTol = -1;
      }

      // Angular tolerance.
      double angTol = -1;
      hasTol = access.GetTolerance(out Angle a);
      if (hasTol)
      {
        angTol = a.Radians;
      }

      // x holds one curvature value per vertex of ms, in vertex order, and the colour loop relies
      // on that.
      Mesh ms = ShapeToMesh(shape, absTol, angTol, kind, out double[] x);

      // If gradient has a true automatic mapping, we decide
      // the limits based on the output values.
      if (gradient.Mapping.HasAutomaticBounds)
      {
        // The current limits are kept for any kind the switch does not handle.
        double a0 = gradient.Mapping.WorldLower;
        double a1 = gradient.Mapping.WorldUpper;

        Maths.Statistics(x, out double avg, out double dev);
        double min = x.Min();
        // Flooring the deviation keeps the range non-empty when all values are equal. For example,
        // all values at 0.5 give 0.499998 to 0.500002.
        dev = Math.Max(Math.Abs(dev), 0.000001);
        switch (kind)
        {
          case CurvatureKind.Minimum:
          case CurvatureKind.Maximum:
          case CurvatureKind.Mean:
            // The range is the mean plus or minus two deviations. For example, an average of 1 and
            // a deviation of 0.25 give 0.5 to 1.5.
            a0 = avg - 2*dev;
            a1 = avg + 2*dev;
            break;
          case CurvatureKind.MeanAbsolute:
            // Absolute values cannot be negative, so the lower limit is clamped at zero.
            a0 = Math.Max(0, avg - 2*dev);
            a1 = avg + 2*dev;
            break;
          case CurvatureKind.Gaussian:
            // The Gaussian range is made symmetric about zero, so a zero value sits at the
            // gradient's centre. For example, an average of -0.2 and a deviation of 0.05 give -0.3
            // to 0.3.
            double l0 = Math.Abs(avg+2*dev);
            double l1 = Math.Abs(avg-2*dev);
            a0 = -Math.Max(l0,l1);
            a1 = Math.Max(l0,l1);
            break;
        }

        // Only the automatic limits are replaced with the computed range.
        gradient = gradient.RemapAutomatic(a0, a1);
      }

      // Convert the output to colours.
      System.Drawing.Color[] clrs = new System.Drawing.Color[ms.Vertices.Count];
      for (int i = 0; i < clrs.Length; i++)
      {
        // Each vertex colour is looked up from that vertex's curvature value in the remapped
        // gradient.
        var c = gradient.ColourAt(x[i]);
        clrs[i] = c.ToGdi();
      }
      ms.VertexColors.SetColors(clrs);

      // Write output.
      access.SetItem(0, ms);
    }
  }
}

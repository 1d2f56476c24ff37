/*
 * Tests whether a surface locus lies on a surface-like input and returns a flag plus a text
 * reason. Process branches on the locus kind. Point loci go to CheckPoint, which projects through
 * the surface assistant and compares distances. The four UV kinds go to CheckLocus, which converts
 * the shape through SurfaceBroker and checks parameter domains or trim boundaries. Any other kind
 * reports false, with the kind named in the message.
 */
using System;
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Assistants;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  [IoId("00000000-f251-4329-a008-89e5d4616a42")]
  [Author("JaneDoe")]
  public sealed class LocusInTrim : Component
  {
    public LocusInTrim() : base (new Nomen("Locus In Trim", "Test whether a locus is within the boundaries of a surface.", "Surface", "Analysis", 3, Rank.Normal)) { }
    public LocusInTrim(IReader reader) : base (reader) { }
    #region Arguments
    protected override void AddInputs(InputAdder inputs)
    {
      var surface = inputs.AddSurface("Surface", "Sf", "Surface to examine.", Access.Item);
      surface.Set(new Sphere(Plane.WorldXY, 2));

      var locus = inputs.AddSurfaceLocus("Locus", "Lc", "Surface locus to test.", Access.Item);
      locus.Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Includes", "In", "True when the locus is within the surface boundaries.", Access.Item);
      outputs.AddText("Explanation", "Ex", "Reason why the locus was not coincident with the surface.", Access.Item);
    }
    #endregion

    protected override void Process(IDataAccess access)
    {
      // inputs
      object s;
      ISurfaceAssistant assistant;
      // The assistant is fetched alongside the shape and is used only for point loci.
      access.GetItemWithSurfaceAssistant(0, out s, out assistant);

      SurfaceLocus locus;
      access.GetItem(1, out locus);

      bool includes;
      string message;

      // Every branch writes both outputs, so the flag and the explanation always arrive as a pair.
      switch (locus.Kind)
      {
        case(SurfaceLocusKind.Point):
          // check the nearest surface position is within a reasonable distance from the prospective coordinates
          includes = CheckPoint(s, assistant, locus.XYZ, out message);
          access.SetItem(0, includes);
          access.SetItem(1, message);
        break; 
        case(SurfaceLocusKind.IntrinsicUV):
        case(SurfaceLocusKind.NormalisedUV):
        case(SurfaceLocusKind.IntrinsicUVFace):
        case(SurfaceLocusKind.NormalisedUVFace):
          // check the uv-parameter for validity    
          includes = CheckLocus(s, locus, out message);
          access.SetItem(0, includes);
          access.SetItem(1, message);
        break;
        default:
          access.SetItem(0, false);
          access.SetItem(1, "Unrecognised surface locus type: " + locus.Kind);
          return;
      }
    }

    /// <summary>
    /// Projects to the closest position, then applies a fixed 0.1 distance test in model units that
    /// ignores the document tolerance. For example, a point 0.05 from its closest surface position
    /// returns true, and one 0.2 away returns false.
    /// </summary>
    private static bool CheckPoint(object shape, ISurfaceAssistant assistant, Point3d point, out string message)
    {
      SurfaceLocus nearestLocus = assistant.FindClosestParameter(shape, point);
      // Unset is compared by reference, so only the shared Unset instance counts as a failed
      // projection.
      if (ReferenceEquals(nearestLocus, SurfaceLocus.Unset))
      {
        message = "Locus (x,y,z) coordinate could not be projected onto the surface.";
        return false;
      }

      if (assistant.EvaluatePosition(shape, nearestLocus).DistanceTo(point) < 0.1)
      {
        message = "Locus (x,y,z) coordinate is near the surface.";
        return true;
      }
      else
      {
        message = "Locus (x,y,z) coordinate is some distance away from the surface.";
        return false;
      }
    }

    private static bool CheckLocus(object shape, SurfaceLocus locus, out string message)
    {
      // IndexAt(0) supplies the face index. The value -1 is read as no index given and falls back
      // to face 0, so UV loci without a face address the first face.
      int faceIndex = locus.IndexAt(0);
      if (faceIndex is -1)
        faceIndex = 0;

      Interval domain;
      Surface surface;
      Brep brep;
      SubD subd;
      SurfaceLikeType sf_type = SurfaceBroker.CastOrConvert(shape, out surface, out brep, out subd);

      switch (sf_type)
      {
        case (SurfaceLikeType.Surf):
          if (faceIndex != 0)
          {
            message = "The locus face index does not match any of the faces of the surface.";
            return false;
          }

          // Intrinsic UV values are checked against the raw U and V domains, and IncludesParameter
          // accepts the end values. For example, domain 0..2 accepts u = 2 but rejects 2.01.
          if (locus.Kind is SurfaceLocusKind.IntrinsicUV or SurfaceLocusKind.IntrinsicUVFace)
          {
            domain = surface.Domain(0);
            if (!domain.IncludesParameter(locus.UV.X))
            {
              message = "Locus U-parameter exceeds the surface U-domain.";
              return false;
            }
            domain = surface.Domain(1);

            if (!domain.IncludesParameter(locus.UV.Y))
            {
              message = "Locus V-parameter exceeds the surface V-domain.";
              return false;
            }
          }
          else
          {
            // SurfaceLocusKind.NormalisedUV or SurfaceLocusKind.NormalisedUVFace
            if (locus.UV.X is < 0 or > 1)
            {
              message = "Locus normalised U-parameter exceeds the surface U-domain.";
              return false;
            }
            if (locus.UV.Y is < 0 or > 1)
            {
              message = "Locus normalised V-parameter exceeds the surface V-domain.";
              return false;
            }
          }

          // Reached only after both checks pass. The normalised bounds 0 and 1 are inclusive, so
          // 1.0 passes and 1.2 fails.
          message = "Locus UV-parameter falls within the surface U and V domains.";
          return true;
        case (SurfaceLikeType.Brep):
          // The face index must address an existing brep face. Negative values other than the -1
          // already replaced, such as -2, fail here.
          if (faceIndex < 0 || faceIndex >= brep.Faces.Count)
          {
            message = "The locus face index does not match any of the faces of the surface.";
            return false;
          }

          BrepFace face = brep.Faces[faceIndex];
          double u = locus.UV.X;
          double v = locus.UV.Y;

          // Normalised values are mapped into the face's own domain; for example, domain 2..6 with
          // u 0.5 gives 4. Intrinsic values are used unchanged.
          if (locus.Kind is SurfaceLocusKind.NormalisedUV or SurfaceLocusKind.NormalisedUVFace)
          {
            domain = face.Domain(0);
            u = domain.ParameterAt(u);

            domain = face.Domain(1);
            v = domain.ParameterAt(v);
          }

          // IsPointOnFace respects trim curves, so a parameter inside the untrimmed domain can
          // still be Exterior. Interior and boundary results both count as inside.
          if(face.IsPointOnFace(u, v) is PointFaceRelation.Exterior)
          {
            message = $"The locus (uv) coordinate exceeds the boundary of the surface.";
            return false;
          }
          else
          {
            message = $"The locus (uv) coordinate lies on the surface boundary or interior.";
            return true;
          }
        case (SurfaceLikeType.SubD):
          // A SubD is checked through its cached brep conversion by jumping to the brep branch,
          // which applies the locus face index to that brep's faces.
          brep = SubDSurfaceAssistant.RiskyButCachedBrepConversion(subd);
          goto case (SurfaceLikeType.Brep);
        default:
          // Reached for SurfaceLikeType.None and any other kind.
          message = "Unknown surface type. This component cannot evaluate the validity of the locus.";
          return false;
      }
    }
  }
}

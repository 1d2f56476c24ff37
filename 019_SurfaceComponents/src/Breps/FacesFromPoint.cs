/*
 * Finds the faces of a surface or Brep that lie within the absolute tolerance of a point. The
 * component advertises the absolute tolerance pin, and Process reads that value through
 * GetTolerance. Each candidate face projects the point to its closest parameters, evaluates that
 * location, and is kept only if the distance back to the point is at most the tolerance. SubD
 * input is reported as unsupported but still produces empty outputs, whereas unrecognised input
 * returns without setting any outputs.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// Defines the found faces component.
  /// </summary>
  [IoId("00000000-0f80-407c-91da-1d82b051bb9c"), Author("ObleDor")]
  public sealed class FacesFromPoint : Component, IPinCushion
  {
    #region (con/de)structors
    /// <inheritdoc />
    public FacesFromPoint()
      : base(new Nomen
             (
               "Faces From Point",
               "Find all surface faces coincident with a point.",
               "Surface",
               "Topology",
               11,
               Rank.Normal, null
             ))
    {
    }
    
    /// <inheritdoc />
    public FacesFromPoint(IReader reader) 
      : base(reader)
    {
    }
    #endregion

    #region inputs/outputs
    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The default point is the origin, which is a corner of this 5 by 3 by 1 box where its
      // bottom face and two side faces meet.
      inputs.AddSurface("Surface", "Sf", "Surface for face search.")
        .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0),
          new Interval(0.0, 1.0)));

      inputs.AddPoint("Point", "Pt", "Point coincident with faces.")
        .Set(Point3d.Origin);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
      outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }
    #endregion

    #region process
    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object geo);
      access.GetItem(1, out Point3d pt);
      // t is a distance in model units, used as the largest allowed gap between the point and a
      // face.
      access.GetTolerance(out double t);

      var faces = new List<object>();
      var indices = new List<int>();

      switch (SurfaceBroker.CastOrConvert(geo, out Surface surface, out Brep brep, out SubD subd))
      {
        case SurfaceLikeType.Surf:

          // If the projection fails, the surface is skipped and the outputs stay empty.
          if (!surface.ClosestPoint(pt, out double u, out double v))
            break;

          var line1 = surface.PointAt(u, v);

          // Only a strictly greater distance rejects the face, so a point exactly t away still
          // counts.
          if (line1.DistanceTo(pt) > t)
            break;
         
          faces.Add(surface);
          indices.Add(0);
          break;
        case SurfaceLikeType.Brep:

          // s and r are overwritten by each ClosestPointToInterior call, so no value carries over
          // between faces.
          double s = 0.0, r = 0.0;

          foreach (var face in brep.Faces)
          {
            var ok = face.ClosestPointToInterior(pt, out s, out r);

            // If no interior closest point is found, that face is skipped while the others are
            // still tested.
            if (ok is false)
              continue;

            var line2 = face.PointAt(s, r);

            if (line2.DistanceTo(pt) > t)
              continue;

            // The face is copied into its own Brep for output and reported by its FaceIndex.
            faces.Add(face.DuplicateFace(true));
            indices.Add(face.FaceIndex);
          }

          break;
        case SurfaceLikeType.SubD:

          // Unlike the case below, this breaks instead of returning, so both outputs are still set
          // to empty twigs.
          access.AddError("Unsupported Type", "SubDs are not yet supported in face selections.");
          break;
        case SurfaceLikeType.None:
          access.AddError("Invalid Type", "This surface type is not supported.");
          // This returns before any output is set.
          return;
      }

      access.SetTwig(0, Garden.TwigFromList(faces));
      access.SetTwig(1, Garden.TwigFromList(indices));
    }
    #endregion
  }
}

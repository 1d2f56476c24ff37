/*
 * Builds Region values from Rhino document objects and curve-like geometry, and turns Regions back
 * into curves, Breps and meshes, grading each result with a Merit. Rectangles, polylines, circles,
 * arcs and ellipses become Curve objects and are all funnelled into the Curve overload. A Guid is
 * looked up in the active Rhino document and dispatched on its geometry type. Exceptions thrown
 * while creating a Region become Zilch results that carry the exception text as the message.
 */
using Grasshopper.Types.Conversion;
using Rhino;
using Rhino.Geometry;
using System;

using Grasshopper.Types.Shapes;
using Rhino.DocObjects;
using V2d = Rhino.Geometry.Vector2d;
using vec = Grasshopper.Extensions.VectorExtensionMethods;

namespace Grasshopper.Types.ConversionMethods
{
  public class RegionConversions : ConversionRepository
  {
    #region Messaging
    static readonly string IdentifierFailedMessage =
      FormatMessage("Id", "Curve", "This identifier does not point to an available object.");
    #endregion

    public static Merit Convert(Guid from, out Region to, out string message)
    {
      // With no active document, the null-conditional makes obj null, which gives the same Zilch
      // as an unknown id.
      var obj = RhinoDoc.ActiveDoc?.Objects.Find(from);
      if (obj is null)
      {
        to = null;
        message = IdentifierFailedMessage;
        return Merit.Zilch;
      }

      // Only curve, Brep and hatch geometry are dispatched. Any other object type falls through to
      // the identifier failure message.
      if (obj.Geometry is Curve curve)
        return Convert(curve, out to, out message);

      if (obj.Geometry is Brep brep)
        return Convert(brep, out to, out message);

      if (obj.Geometry is Hatch hatch)
        return Convert(hatch, out to, out message);

      to = null;
      message = IdentifierFailedMessage;
      return Merit.Zilch;
    }
    public static Merit Convert(Rectangle3d from, out Region to, out string message) =>
      Convert(from.ToPolyline(), out to, out message);
    public static Merit Convert(Polyline from, out Region to, out string message) =>
      Convert(new PolylineCurve(from), out to, out message);
    public static Merit Convert(Circle from, out Region to, out string message) =>
      Convert(new ArcCurve(from), out to, out message);
    public static Merit Convert(Arc from, out Region to, out string message) =>
      Convert(new ArcCurve(from), out to, out message);
    public static Merit Convert(Ellipse from, out Region to, out string message) =>
      Convert(from.ToNurbsCurve(), out to, out message);

    public static Merit Convert(Curve curve, out Region to, out string message)
    {
      try
      {
        // Any exception here is caught and turned into a Zilch result, with the exception text as
        // the message.
        to = Region.CreateFromCurves(curve, null);
      }
      catch (Exception ex)
      {
        to = null;
        message = ex.Message;
        return Merit.Zilch;
      }

      message = "Planar closed curves become the outer boundary of regions.";
      return Merit.Fair;
    }
    public static Merit Convert(Brep brep, out Region to, out string message)
    {
      try
      {
        to = Region.CreateFromBrep(brep);
      }
      catch (Exception ex)
      {
        to = null;
        message = ex.Message;
        return Merit.Zilch;
      }

      message = "The Brep trims are converted into region boundaries.";
      return Merit.Fair;
    }
    public static Merit Convert(Hatch hatch, out Region to, out string message)
    {
      // The first outer loop of the hatch becomes the outer boundary, and all of its inner loops
      // become holes. Any further outer loops are not used.
      to = Region.CreateFromCurves(hatch.Plane, hatch.Get3dCurves(true)[0], hatch.Get3dCurves(false));
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Region region, out Curve to, out string message)
    {
      // Only a single outer boundary can convert. With holes, the outer curve is still returned
      // but graded Strange; with none, the result is Direct.
      if (region.OuterCount == 1)
      {
        to = region.ToCurve(0);
        if (region.InnerCount > 0)
        {
          message = "Holes in regions are dropped when converting to curves.";
          return Merit.Strange;
        }
        message = null;
        return Merit.Direct;
      }

      to = null;
      message = "Only regions with a single outer boundary can be converted to curves.";
      return Merit.Zilch;
    }
    public static Merit Convert(Region region, out Brep to, out string message)
    {
      if (region.OuterCount == 1)
      {
        to = region.ToBrep(0);
        message = null;
        return Merit.Direct;
      }

      to = null;
      message = "Only regions with a single outer boundary can be converted to breps.";
      return Merit.Zilch;
    }
    public static Merit Convert(Region region, out Mesh to, out string message)
    {
      // Meshing uses a fixed value of 0.01, and, unlike the curve and Brep conversions, it does
      // not check the outer boundary count.
      to = region.ToMesh(0.01);
      message = null;
      return Merit.Fair;
    }
  }
}

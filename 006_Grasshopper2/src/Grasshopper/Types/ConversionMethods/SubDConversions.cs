/*
 * Turns Rhino geometry and document object ids into SubD objects. Curve-like inputs are reduced
 * step by step to a closed Polyline, which is meshed and then converted. Round shapes go through
 * revolution surfaces, boxes and breps go through meshes, and an id is looked up in the active
 * document. Failed lookups and failed polyline conversions return Merit.Zilch with a null SubD.
 */
using System;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Maths;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class SubDConversions : ConversionRepository
  {
    private static readonly string CurveMessage = FormatMessage("Curve", "SubD", "The interior of a closed region is created.");
    
    private static readonly string IdentifierMessage = FormatMessage("Id", "SubD", "A subd object with the specified identifier is referenced from the Rhino document.");
    private static readonly string IdentifierFailedMessage = FormatMessage("Id", "SubD", "This identifier does not point to an available subd object.");

    public static Merit Convert(Guid from, out SubD to, out string message)
    {
      // With no active document, the null-conditional yields null, which lands in the same failure
      // branch as an unknown id.
      var obj = RhinoDoc.ActiveDoc?.Objects.Find(from);
      
      if (obj is null)
      {
        to = null;
        message = IdentifierFailedMessage;
        return Merit.Zilch;
      }

      // An object that is found but holds other geometry, such as a brep, also fails.
      if (obj.Geometry is SubD subd)
      {
        // A copy is returned, so later edits to it do not reach the geometry owned by the document
        // object.
        to = subd.Duplicate() as SubD;
        message = IdentifierMessage;
        return Merit.Fair;
      }

      to = null;
      message = IdentifierFailedMessage;
      return Merit.Zilch;
    }

    // Curvesque

    public static Merit Convert(Rectangle3d from, out SubD to, out string message)
    {
      return Convert(from.ToPolyline(), out to, out message);
    }

    public static Merit Convert(Triangle from, out SubD to, out string message)
    {
      return Convert(from.ToPolyline(), out to, out message);
    }

    public static Merit Convert(Polyline from, out SubD to, out string message)
    {
      // An open polyline is closed by appending its first point, so A, B, C becomes A, B, C, A.
      // The copy is made because Polyline is a reference type, and adding to it directly would
      // change the caller's polyline.
      if (!from.IsClosed)
      {
        from = from.Duplicate();
        from.Add(from[0]);
      }

      var mesh = Mesh.CreateFromClosedPolyline(from);
      to = SubD.CreateFromMesh(mesh);

      // A null result from SubD.CreateFromMesh is the only failure signal checked here.
      if (to is null)
      {
        to = null;
        message = "Curve to SubD conversion failed for unknown reasons.";
        return Merit.Zilch;
      }

      message = CurveMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Circle from, out SubD to, out string message)
    {
      // Circles and arcs are wrapped as curves so they go through the Curve overload's sampling.
      return Convert(new ArcCurve(from), out to, out message);
    }

    public static Merit Convert(Arc from, out SubD to, out string message)
    {
      return Convert(new ArcCurve(from), out to, out message);
    }

    public static Merit Convert(Ellipse from, out SubD to, out string message)
    {
      return Convert(from.ToNurbsCurve(), out to, out message);
    }

    public static Merit Convert(BezierCurve from, out SubD to, out string message)
    {
      return Convert(from.ToNurbsCurve(), out to, out message);
    }

    public static Merit Convert(Curve from, out SubD to, out string message)
    {
      // The main segment count scales with the span count, so a 3-span curve asks for 30 segments,
      // each limited to a 5 degree turn. The returned PolylineCurve is then unwrapped to a
      // Polyline for the Polyline overload.
      var polyline = from.ToPolyline(from.SpanCount * 10, 10, 5.0.DegreesToRadians(), 1, 0, 1, 0, 0, true);
      return Convert(polyline.ToPolyline(), out to, out message);
    }

    // Uninterpretable SubD Constructors

    public static Merit Convert(Sphere from, out SubD to, out string message)
    {
      to = SubD.CreateFromSurface(from.ToRevSurface(), SubDFromSurfaceMethods.SubDFriendlyFit, false);
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Cylinder from, out SubD to, out string message)
    {
      // The cylinder gets six faces around and one along its height, with n-gon end caps and
      // creased edges.
      to = SubD.CreateFromCylinder(from, 6, 1, SubDEndCapStyle.Ngon, SubDEdgeTag.Crease, SubDComponentLocation.Surface);
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Cone from, out SubD to, out string message)
    {
      to = SubD.CreateFromSurface(from.ToRevSurface(), SubDFromSurfaceMethods.SubDFriendlyFit, false);
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Tube from, out SubD to, out string message)
    {
      to = SubD.CreateFromMesh(from.ToMesh(6, 1, 1));
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Torus from, out SubD to, out string message)
    {
      to = SubD.CreateFromSurface(from.ToRevSurface(), SubDFromSurfaceMethods.SubDFriendlyFit, false);
      message = null;
      return Merit.Direct;
    }

    // Solids

    public static Merit Convert(Box from, out SubD to, out string message)
    {
      // One division per side makes a six-quad mesh, which becomes a six-face SubD.
      to = SubD.CreateFromMesh(Mesh.CreateFromBox(from, 1, 1, 1));
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(BoundingBox from, out SubD to, out string message)
    {
      to = SubD.CreateFromMesh(Mesh.CreateFromBox(from, 1, 1, 1));
      message = null;
      return Merit.Direct;
    }

    // 3d-ish

    public static Merit Convert(Surface from, out SubD to, out string message)
    {
      to = SubD.CreateFromSurface(from, SubDFromSurfaceMethods.SubDFriendlyFit, true);
      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Extrusion from, out SubD to, out string message)
    {
      return Convert(from.ToBrep(), out to, out message);
    }

    public static Merit Convert(Brep from, out SubD to, out string message)
    {
      // Each brep face may come back as its own mesh; they are all appended into the first, so a
      // single SubD results.
      var temp = Mesh.CreateFromBrep(from, MeshingParameters.FastRenderMesh);
      var mesh = temp[0] as Mesh;

      for (var i = 1; i < temp.Length; ++i)
        mesh.Append(temp[i]);

      to = SubD.CreateFromMesh(mesh);

      message = null;
      return Merit.Direct;
    }

    public static Merit Convert(Mesh from, out SubD to, out string message)
    {
      to = SubD.CreateFromMesh(from);
      message = null;
      return Merit.Direct;
    }
  }
}

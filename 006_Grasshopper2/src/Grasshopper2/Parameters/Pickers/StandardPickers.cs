/*
 * Interactive Rhino command-line pickers that let a user draw geometry, fields and transforms.
 * Each returns a Rhino Result and hands the picked value back through an out parameter. Most are
 * GetPoint or GetObject loops. Multi-item variants repeat a single-item picker, keep earlier picks
 * visible through a CustomDisplay or a DynamicDraw handler, and end on Enter with Success if
 * anything was collected. The field pickers share an origin, radius and amplitude sequence and
 * preview the field live by sampling it on a disc fitted to the viewport. The transform pickers
 * share a preview list and use Result.UnknownCommand to restart under a different transform type.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using static System.Math;
using ArcCurve = Rhino.Geometry.ArcCurve;
using Color = System.Drawing.Color;

#endregion

namespace Grasshopper2.Parameters.Pickers
{
  public static class StandardPickers
  {
    /// <summary>
    /// Read from Rhino's appearance settings on every access, so a change of the feedback colour
    /// shows up in the next preview frame without restarting a picker.
    /// </summary>
    internal static Color Feedback => global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor;
    /// <summary>
    /// Passes RhinoGet.GetBox's result straight through. On anything but Success the out box is
    /// overwritten with Box.Unset, so a caller that only checks the box still sees an invalid box
    /// rather than a partial one.
    /// </summary>
    public static Result GetBox(out Box box, string? promptFirstPoint = null)
    {
      var result = RhinoGet.GetBox(out box);
      if (result != Result.Success)
      {
        box = Box.Unset;
        return result;
      }

      return Result.Success;
    }
    /// <summary>
    /// Uses Rhino's circle getter with deformable circles turned off, so the pick stays an exact
    /// Circle; whatever Result the getter reports is returned unchanged.
    /// </summary>
    public static Result GetCircle(out Circle circle)
    {
      var getter = new GetCircle
      {
        AllowDeformable = false
      };
      return getter.Get(out circle);
    }
    /// <summary>
    /// Repeats GetCircle until it reports anything other than Success. Each accepted circle goes
    /// into the list and into a CustomDisplay, so it stays visible while the next one is drawn; the
    /// using block disposes that display however the loop ends. Ending with at least one circle
    /// gives Success even when the final result was Cancel, so three circles followed by Escape
    /// still returns all three. Ending with none gives Result.Nothing and a null array.
    /// </summary>
    public static Result GetCircles(out Circle[] circles)
    {
      // A nested picker cannot start while another Rhino get is running on the active document, so
      // this returns Cancel with a null array instead of opening a second prompt.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        circles = null!;
        return Result.Cancel;
      }
      using (var display = new CustomDisplay(true))
      {
        var list = new List<Circle>();
        while (true)
        {
          // Redraws before every prompt so the display conduit shows circles added in the previous
          // pass.
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
          Result result = GetCircle(out var circle);
          switch (result)
          {
            case Result.Success:
              list.Add(circle);
              display.AddCircle(circle);
              RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
              break;
            default:
              {
                if (list.Count > 0)
                {
                  circles = list.ToArray();
                  return Result.Success;
                }
                circles = null!;
                return Result.Nothing;
              }
          }
        }
      }
    }
    /// <summary>
    /// The first circle sets a template plane and radius, and each later click adds a copy of that
    /// template centred on the clicked point. Typing a number changes the radius for later circles.
    /// Rebase picks a brand-new circle and adopts its plane and radius. Undo drops the newest
    /// circle and takes the template from the one before it. Enter ends with every circle
    /// collected; Escape or any other failure returns Cancel and leaves the out array null,
    /// discarding the picks.
    /// </summary>
    public static Result GetRelatedCircles(out Circle[]? circles)
    {
      circles = null;
      Result rc = GetCircle(out Circle circle);
      if (rc != Result.Success)
        return rc;

      // rvec holds the accepted circles in pick order. pl and r are the template for the next
      // circle and change only through a typed radius, Rebase or Undo.
      var rvec = new List<Circle> { circle };
      var pl = circle.Plane;
      double r = circle.Radius;

      while (true)
      {
        // A new GetPoint on each pass, so the prompt ordinal and whether Undo is offered follow
        // the current count.
        var gp = new GetPoint();
        gp.DynamicDraw += (sender, e) =>
        {
          foreach (var c in rvec)
            e.Display.DrawCircle(c, Feedback);

          // Candidate circle uses the template plane and radius with its centre moved to the
          // cursor, so the preview matches what a click would add.
          var cc = new Circle(pl, r) { Center = e.CurrentPoint };
          e.Display.DrawCircle(cc, Feedback);
        };

        gp.AcceptNothing(true);
        gp.SetCommandPrompt($"Centre point for {(rvec.Count + 1).ToEnglishOrdinal()} circle or enter a new radius value.");
        gp.AddOption("Rebase");
        // Undo is offered only with more than one circle, so the first circle cannot be removed
        // and rvec.Last() in the Undo branch always has an element to read.
        gp.AcceptUndo(rvec.Count > 1);
        // Typed numbers are accepted but zero is refused by the getter. Negative numbers pass and
        // are made positive below, so entering -3 sets a radius of 3.
        gp.AcceptNumber(true, false);

        switch (gp.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            circles = rvec.ToArray();
            return circles.Length == 0 ? Result.Cancel : Result.Success;

          case GetResult.Point:
          {
            // Plane is a struct, so q is a copy of the template; moving its origin to the click
            // keeps the template's orientation without altering pl.
            var q = pl;
            q.Origin = gp.Point();
            var c = new Circle(q, r);
            rvec.Add(c);
            continue;
          }

          case GetResult.Number:
            r = Abs(gp.Number());
            continue;

          case GetResult.Option:
            // While the nested GetCircle runs, this loop's DynamicDraw is not active, so the
            // accepted circles are shown through a temporary display instead. If the nested pick
            // fails, nothing changes and the loop resumes.
            using (var disp = new CustomDisplay(true))
            {
              foreach (var c in rvec)
                disp.AddCircle(c);
              Result q = GetCircle(out var circle2);
              if (q == Result.Success)
              {
                rvec.Add(circle2);
                pl = circle2.Plane;
                r = circle2.Radius;
              }
            }
            continue;

          case GetResult.Undo:
            rvec.RemoveAt(rvec.Count - 1);
            // After the newest circle is removed, the template is restored from the new last
            // circle, so Rebase followed by Undo returns to the previous orientation and radius.
            pl = rvec.Last().Plane;
            r = rvec.Last().Radius;
            continue;

          default:
            return Result.Cancel;
        }
      }
    }
    public static Result GetArc(out Arc arc)
    {
      var getter = new GetArc
      {
        AllowDeformable = false
      };
      return getter.Get(out arc);
    }
    /// <summary>
    /// Same pattern as GetCircles. Arcs are collected until GetArc reports anything but Success and
    /// are kept visible in a CustomDisplay. The result is Success if at least one arc was
    /// collected, otherwise Result.Nothing with a null array.
    /// </summary>
    public static Result GetArcs(out Arc[] arcs)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        arcs = null!;
        return Result.Cancel;
      }
      using (var display = new CustomDisplay(true))
      {
        var list = new List<Arc>();
        while (true)
        {
          Result result = GetArc(out var item);
          switch (result)
          {
            case Result.Success:
              list.Add(item);
              display.AddArc(item);
              RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
              break;
            default:
              {
                if (list.Count > 0)
                {
                  arcs = list.ToArray();
                  return Result.Success;
                }
                arcs = null!;
                return Result.Nothing;
              }
          }
        }
      }
    }
    public static Result GetSphere(out Sphere sphere)
    {
      return new GetSphere().Get(out sphere);
    }
    /// <summary>
    /// Sphere counterpart of GetRelatedCircles. The template is the first sphere's equatorial plane
    /// and radius, and clicks add copies centred on the click. A typed number changes the radius,
    /// Rebase adopts a freshly picked sphere, and Undo restores the template from the previous
    /// sphere.
    /// </summary>
    public static Result GetRelatedSpheres(out Sphere[]? spheres)
    {
      spheres = null;
      Result rc = GetSphere(out Sphere sphere);
      if (rc != Result.Success)
        return rc;

      var rvec = new List<Sphere> { sphere };
      var pl = sphere.EquatorialPlane;
      double r = sphere.Radius;

      while (true)
      {
        var gp = new GetPoint();
        gp.DynamicDraw += (sender, e) =>
        {
          foreach (var c in rvec)
            e.Display.DrawSphere(c, Feedback);
          // Preview sphere of the template radius centred on the cursor, drawn after the accepted
          // spheres.
          var cc = new Sphere(pl, r) { Center = e.CurrentPoint };
          e.Display.DrawSphere(cc, Feedback);
        };

        gp.AcceptNothing(true);
        gp.SetCommandPrompt($"Centre point for {(rvec.Count + 1).ToEnglishOrdinal()} sphere or enter a new radius value.");
        gp.AddOption("Rebase");
        // As with the circles, Undo needs more than one sphere, which keeps at least the first
        // sphere in rvec.
        gp.AcceptUndo(rvec.Count > 1);
        gp.AcceptNumber(true, false);

        switch (gp.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            spheres = rvec.ToArray();
            return spheres.Length == 0 ? Result.Cancel : Result.Success;

          case GetResult.Point:
          {
            var q = pl;
            q.Origin = gp.Point();
            var s = new Sphere(q, r);
            rvec.Add(s);
            continue;
          }

          case GetResult.Number:
            r = Abs(gp.Number());
            continue;

          case GetResult.Option:
            // Accepted spheres are shown through a temporary display while the nested GetSphere
            // call runs; a failed nested pick leaves both the list and the template unchanged.
            using (var disp = new CustomDisplay(true))
            {
              foreach (var s in rvec)
                disp.AddSphere(s);
              Result q = GetSphere(out var sphere2);
              if (q == Result.Success)
              {
                rvec.Add(sphere2);
                pl = sphere2.EquatorialPlane;
                r = sphere2.Radius;
              }
            }
            continue;

          case GetResult.Undo:
            rvec.RemoveAt(rvec.Count - 1);
            pl = rvec.Last().EquatorialPlane;
            r = rvec.Last().Radius;
            continue;

          default:
            return Result.Cancel;
        }
      }
    }

    /// <summary>
    /// Top-level field picker. A typed number gives a constant scalar field of that value. A
    /// clicked point followed by a second point gives a constant vector field equal to their
    /// difference, so (0,0,0) then (3,4,0) yields a vector of length 5. Each option hands over to a
    /// specialised picker whose Result is returned as is. Enter at the first prompt gives
    /// Result.Nothing with a null field.
    /// </summary>
    public static Result GetField(out Field? field)
    {
      field = null;

      var getter = new GetPoint();
      getter.SetCommandPrompt("Magnitude of constant scalar field, or anchor point for constant vector field");
      // Zero is not accepted as a typed magnitude.
      getter.AcceptNumber(true, false);
      getter.AddOption("ScalarNoise");
      getter.AddOption("VectorNoise");
      getter.AddOption("PointCharge");
      getter.AddOption("Distance");
      getter.AddOption("Spin");
      getter.AddOption("Drag");
      getter.AddOption("Plate");

      switch (getter.Get())
      {
        case GetResult.Number:
          field = new ConstantScalarField(getter.Number());
          return Result.Success;

        case GetResult.Point:
          var anchor = getter.Point();

          var second = new GetPoint();
          second.SetCommandPrompt("Magnitude and direction of constant vector field");
          // The base point and rubber-band line show the vector being defined from the anchor.
          second.SetBasePoint(anchor, true);
          second.DrawLineFromPoint(anchor, true);
          if (second.Get() == GetResult.Point)
          {
            field = new ConstantVectorField(second.Point() - anchor);
            return Result.Success;
          }
          // Anything other than a point at the second prompt, Enter included, cancels, because a
          // constant vector field needs both ends.
          return Result.Cancel;

        case GetResult.Option:
          // Options are matched on their English names, so each string here must stay identical to
          // the name passed to AddOption above.
          switch (getter.Option().EnglishName)
          {
            case "ScalarNoise":
              return GetScalarNoiseField(out field);

            case "VectorNoise":
              return GetVectorNoiseField(out field);

            case "PointCharge":
              return GetPointChargeField(out field);

            case "Distance":
              return GetDistanceField(out field);

            case "Spin":
              return GetSpinField(out field);

            case "Drag":
              // Drag and Plate share one picker. The flag selects VectorInterpolationField for
              // Plate and DragField for Drag.
              return GetMotionField(false, out field);
            
            case "Plate":
              return GetMotionField(true, out field);

            default:
              return Result.Cancel;
          }

        case GetResult.NoResult:
        case GetResult.Nothing:
          return Result.Nothing;

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Collects an origin plane, a wavelength and lower and upper amplitudes through
    /// GetScalarFieldExtents, then builds a simplex scalar field whose remaining constructor
    /// arguments are fixed here. Any result from the extents picker other than Success,
    /// Result.Nothing included, ends as Cancel with a null field.
    /// </summary>
    private static Result GetScalarNoiseField(out Field? field)
    {
      field = null;
      if (GetScalarFieldExtents("Origin of scalar noise field", "Wavelength of scalar noise field", out var plane, out var wavelength, out var min, out var max) != Result.Success)
        return Result.Cancel;
      
      field = new SimplexScalarField(plane, 1, min, max, 0.5, wavelength, 0.5);
      return Result.Success;
    }
    /// <summary>
    /// Vector counterpart: GetVectorFieldExtents supplies the plane, wavelength and one signed
    /// amplitude, and any non-success ends as Cancel.
    /// </summary>
    private static Result GetVectorNoiseField(out Field? field)
    {
      field = null;
      if (GetVectorFieldExtents("Origin of vector noise field", "Wavelength of vector noise field (radius around origin)", out var plane, out var wavelength, out var amplitude) != Result.Success)
        return Result.Cancel;

      field = new SimplexVectorField(plane, 1, amplitude, 0.5, wavelength, 0.5);
      return Result.Success;
    }

    /// <summary>
    /// Collects point charges one click at a time; each takes the value of the Charge option at the
    /// moment of the click. The live preview evaluates a PointChargeField built from the committed
    /// charges plus one at the cursor, drawn as a normalised scalar cloud on a disc fitted to the
    /// viewport. Enter after at least one charge builds the field; Escape returns Cancel and drops
    /// every charge.
    /// </summary>
    private static Result GetPointChargeField(out Field? field)
    {
      field = null;

      var points  = new List<Point3d>();
      var charges = new List<double>();
      // The OptionDouble lives outside the loop and is bound by reference, so a charge value set
      // on the command line carries over to every later point until it is changed again.
      var charge  = new OptionDouble(1.0);

      // The sample grid depends only on screen scaling, so it is built once and reused by every
      // preview frame.
      var samples = BuildNormalisedScalarSamples();

      while (true)
      {
        var getter = new GetPoint();
        getter.SetCommandPrompt(points.Count == 0 ? "Location of point charge" : "Location of next point charge, or press Enter to accept");
        getter.AddOptionDouble("Charge", ref charge);
        // Enter is accepted only once a charge exists.
        getter.AcceptNothing(points.Count > 0);

        // Per-pass cursor captured by the closures. It stays Unset until the mouse moves, so early
        // frames show only the committed charges.
        var cursor = Point3d.Unset;
        getter.MouseMove += (_, e) => cursor = e.Point;
        getter.DynamicDraw += (_, e) =>
        {
          foreach (var point in points)
            e.Display.DrawPoint(point, PointStyle.X, 4, Feedback);

          // The copies keep the cursor charge out of the committed lists, which change only on a
          // click.
          var samplePoints  = new List<Point3d>(points);
          var sampleCharges = new List<double>(charges);
          if (cursor.IsValid)
          {
            samplePoints.Add(cursor);
            sampleCharges.Add(charge.CurrentValue);
          }

          if (samplePoints.Count == 0)
            return;

          // The preview disc is centred on the centroid of the sampled charges; for example,
          // charges at (0,0,0) and (2,0,0) centre it at (1,0,0).
          var centroid = Point3d.Origin;
          foreach (var p in samplePoints)
            centroid += p;
          centroid /= samplePoints.Count;

          // No cloud is drawn when the viewport cannot host a disc, for example a view looking
          // along the construction plane or a viewport under two pixels wide.
          if (!TryComputeViewportDisc(e.Viewport, centroid, out var disc, out var radius))
            return;

          var preview = new PointChargeField(samplePoints, sampleCharges);
          // Elevation is 0.2 of the disc radius. Soften keeps each normalised height at most 3, so
          // points rise or sink by at most 0.6 disc radii.
          var scalars = BuildNormalisedScalarCloud(disc, radius, preview, 0.2 * radius, samples);
          try
          {
            e.Display.DrawPoints(scalars);
          }
          finally
          {
            // Each frame builds a new DisplayPointSet, so the finally block disposes it as soon as
            // it is drawn.
            scalars?.Dispose();
          }
        };

        switch (getter.Get())
        {
          case GetResult.Nothing:
            field = new PointChargeField(points, charges);
            return Result.Success;

          case GetResult.Option:
            // The Charge option has already updated the bound value, so the loop just prompts
            // again.
            continue;

          case GetResult.Point:
            points.Add(getter.Point());
            charges.Add(charge.CurrentValue);
            continue;

          default:
            return Result.Cancel;
        }
      }
    }
    /// <summary>
    /// Builds a distance field from selected document objects. Preselection counts and there is no
    /// upper limit on the count. Each selected geometry is duplicated or converted to a Brep,
    /// wrapped with metadata carrying its Rhino object id and attributes, and passed to a
    /// DistanceField with an identity function. Enter gives Result.Nothing; a selection in which no
    /// object matches a handled geometry type gives Cancel.
    /// </summary>
    private static Result GetDistanceField(out Field? field)
    {
      field = null;

      var raw = new GetObject();
      raw.SetCommandPrompt("Shapes to measure distance to");
      raw.GeometryFilter = ObjectType.Point | ObjectType.Curve | ObjectType.Surface | 
                           ObjectType.Brep | ObjectType.Mesh | ObjectType.Extrusion;
      raw.SubObjectSelect = false;
      raw.EnablePreSelect(true, true);

      // At least one object is required, and the maximum of zero lifts the upper limit.
      var result = raw.GetMultiple(1, 0);
      switch (result)
      {
        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Object:
          var shapes = new List<IPear>();
          foreach (ObjRef iobj in raw.Objects())
          {
            // Metadata carries the Rhino object id and attributes with each shape.
            var meta = MetaData.Empty.AddRhinoId(iobj.ObjectId, iobj.Object().Attributes);
            switch (iobj.Geometry())
            {
              // Case order matters: Extrusion derives from Surface in RhinoCommon, so its branch
              // must come before the Surface branch to get the ToBrep(true) conversion.
              case global::Rhino.Geometry.Point pt:
                shapes.Add(Garden.Pear(pt.Location, meta));
                continue;

              case Curve crv:
                // Duplicates so the field holds its own geometry rather than sharing the document
                // object's instance.
                shapes.Add(Garden.Pear(crv.DuplicateCurve(), meta));
                continue;

              case Extrusion ext:
                shapes.Add(Garden.Pear(ext.ToBrep(true), meta));  // this might be a large conversion to swallow silently
                continue;

              case Surface srf:
                shapes.Add(Garden.Pear(srf.ToBrep(), meta));  // this might be a large conversion to swallow silently
                continue;

              case Brep brp:
                shapes.Add(Garden.Pear(brp.DuplicateBrep(), meta));
                continue;
              
              case Mesh msh:
                shapes.Add(Garden.Pear(msh.DuplicateMesh(), meta));
                continue;
            }
          }
          // Reached with an empty list when every selected object had a geometry type that none of
          // the cases handle.
          if (shapes.Count == 0)
            return Result.Cancel;
          field = new DistanceField(new IdentityFunction(), true, shapes.ToArray());
          return Result.Success;

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Builds a SpinField in three steps. GetFieldOrigin gives the centre and the
    /// construction-plane orientation. A point or number on that plane then gives the radius and
    /// the plane's X direction, and a point on the axis line or a number gives the signed spin
    /// strength. Each step previews the field as a vector cloud. Result.Nothing at the origin step
    /// passes through; every other failure returns Cancel.
    /// </summary>
    private static Result GetSpinField(out Field? field)
    {
      field = null;

      Result cres = GetFieldOrigin("Centre of spin field", out var origin, out var basePlane);
      // Nothing at the origin prompt is passed on, so callers can tell Enter from Escape.
      if (cres != Result.Success)
        return cres == Result.Nothing ? Result.Nothing : Result.Cancel;

      double radius = 0.0;
      // picked is the plane whose X axis points from the origin toward the cursor; MouseMove
      // rewrites it together with radius.
      var picked = basePlane;

      var samples = BuildNormalisedVectorSamples();

      // Viewport provides the depth axis for the cursory volume preview.
      var sizer = new GetPoint();
      sizer.SetCommandPrompt("Half-life radius of spin field (spin strength halves with every radius)");
      sizer.SetBasePoint(origin, true);
      sizer.DrawLineFromPoint(origin, true);
      // Keeps radius picks in the construction plane through the origin.
      sizer.Constrain(basePlane, false);
      sizer.AcceptNumber(true, false);
      sizer.MouseMove += (_, e) => picked = PlaneFromCursor(basePlane, e.Point, out radius);
      sizer.DynamicDraw += (_, e) =>
      {
        // Radius is zero until the mouse first moves, and a zero-radius preview is skipped.
        if (radius <= 0.0) return;

        e.Display.DrawCircle(new Circle(picked, radius), Feedback);

        if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
        {
          // The preview strength of a quarter of the radius matches the default spin used below.
          double preview = 0.25 * radius;
          var spinPreview = new SpinField(picked, new DecayFunction(0, preview, radius));
          DrawVectorCloud(e.Display, BuildVectorCloud(disc, discRadius, spinPreview, preview, samples));
        }
      };

      switch (sizer.Get())
      {
        // A typed radius has no cursor direction, so the base plane's own axes are used. Zero is
        // refused by the getter and negatives are made positive.
        case GetResult.Number:
          radius = Abs(sizer.Number());
          picked = basePlane;
          break;

        case GetResult.Point:
          picked = PlaneFromCursor(basePlane, sizer.Point(), out radius);
          break;

        default:
          return Result.Cancel;
      }
      // A click exactly on the origin yields radius zero, which cannot define a field.
      if (radius <= 0.0)
        return Result.Cancel;

      // Default spin strength, kept if Enter is pressed at the next prompt; for example, a radius
      // of 4 gives a spin of 1.
      double spin = 0.25 * radius;
      double current = spin;
      // The axis guide reaches three radii either side of the origin, so a radius of 4 gives a
      // 24-unit line along the plane normal.
      double extension = radius * 3.0;
      var zLine = new Line(origin - extension * picked.ZAxis, origin + extension * picked.ZAxis);

      // Snapshot the radial plane for use inside the preview closure.
      var fieldPlane = picked;
      double fieldRadius = radius;

      // Signed cursor distance along `fieldPlane.ZAxis` drives the live preview.
      var spinRunner = new GetPoint();
      spinRunner.SetCommandPrompt("Spin strength (signed distance along the spin axis)");
      spinRunner.SetBasePoint(origin, true);
      spinRunner.Constrain(zLine);
      // Here zero is accepted, so a spin strength of 0 can be typed, and signs are kept.
      spinRunner.AcceptNumber(true, true);
      spinRunner.AcceptNothing(true);
      // The dot product with the unit normal gives the signed height along the axis; a cursor 2
      // units below the origin gives -2.
      spinRunner.MouseMove += (_, e) => current = (e.Point - origin) * fieldPlane.ZAxis;
      spinRunner.DynamicDraw += (_, e) =>
      {
        e.Display.DrawLine(zLine, Feedback);
        e.Display.DrawCircle(new Circle(fieldPlane, fieldRadius), Feedback);

        if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
        {
          var preview = new SpinField(fieldPlane, new DecayFunction(0, current, fieldRadius));
          DrawVectorCloud(e.Display, BuildVectorCloud(disc, discRadius, preview, current, samples));
        }
      };

      switch (spinRunner.Get())
      {
        case GetResult.Number:
          spin = spinRunner.Number();
          break;

        case GetResult.Nothing:
          break;

        case GetResult.Point:
          // Same signed projection as the preview, applied to the final point.
          spin = (spinRunner.Point() - origin) * fieldPlane.ZAxis;
          break;

        default:
          return Result.Cancel;
      }

      field = new SpinField(fieldPlane, new DecayFunction(0, spin, fieldRadius));
      return Result.Success;
    }
    /// <summary>
    /// Collects anchor and motion pairs: an anchor click, then a second click whose offset from the
    /// anchor is the motion vector. Enter at an anchor prompt after at least one pair builds the
    /// field with Built. Anything other than a point at a motion prompt breaks the loop and returns
    /// Cancel, dropping every pair. The preview evaluates the same Built field as the final result,
    /// so what is drawn matches what is returned.
    /// </summary>
    private static Result GetMotionField(bool interpolated, out Field? field)
    {
      field = null;

      // Noun used in the prompts; the motion prompt capitalises its first letter.
      string F = interpolated ? "interpolated motion" : "drag motion";

      var anchors = new List<Point3d>();
      var motions = new List<Vector3d>();

      var samples = BuildNormalisedVectorSamples();

      // The one place that turns the two parallel lists into a field, shared by the preview and
      // the result.
      Field Built(List<Point3d> pts, List<Vector3d> mvs)
      {
        if (interpolated)
          return new VectorInterpolationField(pts.ToArray(), mvs.ToArray());
        
        // DragField takes the pairs as tuples, matched index for index.
        var source = new (Point3d, Vector3d)[pts.Count];
        for (int j = 0; j < source.Length; j++)
          source[j] = (pts[j], mvs[j]);
        return new DragField(null, source);
      }

      // Draws each pair as an arrow from the anchor to anchor plus motion. It then draws a vector
      // cloud on a disc centred on the anchor centroid, coloured over the range 0 to the longest
      // motion.
      void Draw(DisplayPipeline display, RhinoViewport viewport, List<Point3d> points, List<Vector3d> vectors)
      {
        for (int i = 0; i < points.Count; i++)
          display.DrawArrow(new Line(points[i], points[i] + vectors[i]), Feedback);

        // The arrow loop handles the empty case on its own, but the centroid needs at least one
        // point to divide by.
        if (points.Count == 0) return;
        var centroid = Point3d.Origin;
        foreach (var p in points)
          centroid += p;
        centroid /= points.Count;

        if (!TryComputeViewportDisc(viewport, centroid, out var disc, out var discRadius))
          return;

        // The longest motion sets the colour range; a zero maximum is lifted to 1e-12 inside
        // BuildVectorCloud.
        double maximum = 0.0;
        foreach (var v in vectors)
          maximum = Max(maximum, v.Length);

        Field preview = Built(points, vectors);
        DrawVectorCloud(display, BuildVectorCloud(disc, discRadius, preview, maximum, samples));
      }

      while (true)
      {
        var anchorGet = new GetPoint();
        anchorGet.SetCommandPrompt(anchors.Count == 0 ? $"Anchor point of {F}" : $"Anchor point of next {F}, or press Enter to accept");
        anchorGet.AcceptNothing(anchors.Count > 0);

        // Draw reads the live lists, so the anchor prompt shows every committed pair.
        anchorGet.DynamicDraw += (_, e) => Draw(e.Display, e.Viewport, anchors, motions);

        switch (anchorGet.Get())
        {
          case GetResult.Nothing:
            field = Built(anchors, motions);
            return Result.Success;

          case GetResult.Point:
            break;

          default:
            return Result.Cancel;
        }

        var anchor = anchorGet.Point();
        // Starts at the anchor, so the candidate motion is zero until the mouse moves.
        var cursor = anchor;

        var vectorGet = new GetPoint();
        vectorGet.SetCommandPrompt($"{char.ToUpperInvariant(F[0])}{F.Substring(1)} at anchor point");
        vectorGet.SetBasePoint(anchor, true);
        vectorGet.DrawLineFromPoint(anchor, true);
        vectorGet.MouseMove += (_, e) => cursor = e.Point;
        vectorGet.DynamicDraw += (_, e) =>
        {
          // Committed pairs plus the candidate pair, built fresh each frame so the committed lists
          // are untouched.
          var previewAnchors = new List<Point3d>(anchors) { anchor };
          var previewMotions = new List<Vector3d>(motions) { cursor - anchor };

          Draw(e.Display, e.Viewport, previewAnchors, previewMotions);
        };

        // Enter and Escape at the motion prompt both break out to the final Cancel.
        if (vectorGet.Get() != GetResult.Point)
          break;

        anchors.Add(anchor);
        motions.Add(vectorGet.Point() - anchor);
      }

      return Result.Cancel;
    }

    /// <summary>
    /// Picks a field origin and returns it with the construction plane of the last viewport the
    /// cursor moved over, re-centred on that origin. Enter gives Result.Nothing and any other
    /// non-point result gives Cancel.
    /// </summary>
    private static Result GetFieldOrigin(string prompt, out Point3d origin, out Plane basePlane)
    {
      origin = Point3d.Unset;
      // Defaults used when no MouseMove fired, for example when the origin is typed; basePlane
      // then has world XY orientation.
      basePlane = Plane.WorldXY;

      var originGetter = new GetPoint();
      originGetter.SetCommandPrompt(prompt);

      // Capture the cplane at MouseMove: by the time Get() returns, Rhino has
      // re-aligned the cplane to the just-picked origin (so cPlane.Origin
      // equals the picked point and yields a zero-length reference radius).
      var cplane = Plane.WorldXY;
      originGetter.MouseMove += (_, e) =>
      {
        cplane = e.Viewport.GetConstructionPlane().Plane;
      };

      switch (originGetter.Get())
      {
        case GetResult.Nothing: return Result.Nothing;
        case GetResult.Point:
          origin    = originGetter.Point();
          basePlane = cplane;
          // Only the construction plane's axes are kept; its origin is replaced by the pick.
          basePlane.Origin = origin; // orientation only
          return Result.Success;

        default: return Result.Cancel;
      }
    }

    /// <summary>
    /// Projects the cursor onto basePlane and returns a plane at the same origin whose X axis
    /// points at that projection, with the projection's distance as radius. For WorldXY at the
    /// origin and a cursor at (3,4,7), the projection is (3,4,0), the radius 5, the X axis
    /// (0.6,0.8,0) and the Y axis (-0.8,0.6,0). The normal stays that of basePlane because Y is
    /// built as the normal crossed with X.
    /// </summary>
    private static Plane PlaneFromCursor(Plane basePlane, Point3d cursor, out double radius)
    {
      var d = basePlane.ClosestPoint(cursor) - basePlane.Origin;
      radius = d.Length;
      // A cursor on or next to the origin gives no usable direction, so the base plane is returned
      // unrotated.
      if (radius < 1e-12)
        return basePlane;

      d.Unitize();
      var y = Vector3d.CrossProduct(basePlane.ZAxis, d);
      return new Plane(basePlane.Origin, d, y);
    }

    /// <summary>
    /// Runs four prompts in order. The origin comes from GetFieldOrigin. A radius on the origin's
    /// plane sets both the wavelength and the returned plane's X direction. Then a lower and an
    /// upper amplitude are picked as signed distances along the plane normal. Result.Nothing at the
    /// origin prompt passes through; every other failure returns Cancel with the out values left at
    /// Unset and zero.
    /// </summary>
    private static Result GetScalarFieldExtents(string originPrompt, string radiusPrompt, out Plane plane, out double wavelength, out double min, out double max)
    {
      plane      = Plane.Unset;
      wavelength = 0.0;
      min        = 0.0;
      max        = 0.0;

      Result originResult = GetFieldOrigin(originPrompt, out var origin, out var basePlane);
      if (originResult != Result.Success)
        return originResult == Result.Nothing ? Result.Nothing : Result.Cancel;

      double radius = 0.0;
      var picked = basePlane;

      // Viewport provides the depth axis for the scalar volume preview.
      var radiusOptionGetter = new GetPoint();
      radiusOptionGetter.SetCommandPrompt(radiusPrompt);
      radiusOptionGetter.SetBasePoint(origin, true);
      radiusOptionGetter.DrawLineFromPoint(origin, true);
      radiusOptionGetter.Constrain(basePlane, false);
      radiusOptionGetter.AcceptNumber(true, false);

      // Built once, before the handlers capture it, and reused by both the radius and the
      // amplitude previews.
      var samples = BuildNormalisedScalarSamples();
      // Updates both picked and radius on every mouse move; the click handling below recomputes
      // them from the final point.
      radiusOptionGetter.MouseMove += (_, e) => picked = PlaneFromCursor(basePlane, e.Point, out radius);
      radiusOptionGetter.DynamicDraw += (_, e) =>
      {
        if (radius <= 0.0) return;

        e.Display.DrawCircle(new Circle(picked, radius), Feedback);

        if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
        {
          // The pink circle marks the edge of the sampling disc.
          var circle = new Circle(disc, discRadius);
          e.Display.DrawCircle(circle, OpenColor.Pink7.ToGdi());

          // Preview amplitudes of ±0.2 of the radius match the defaults proposed for the amplitude
          // prompts below.
          var preview = new SimplexScalarField(picked, 1, -radius * 0.2, radius * 0.2, 0.5, radius, .5);
          using (DisplayPointSet scalars = BuildScalarCloud(disc, discRadius, preview, radius * 0.2, samples))
          {
            e.Display.DrawPoints(scalars);
          }
        }
      };

      switch (radiusOptionGetter.Get())
      {
        case GetResult.Number:
          // Typed radius: zero is refused by the getter, negatives are made positive, and the base
          // plane's axes are kept.
          radius = Abs(radiusOptionGetter.Number());
          picked = basePlane;
          break;

        case GetResult.Point:
          picked = PlaneFromCursor(basePlane, radiusOptionGetter.Point(), out radius);
          break;

        default:
          return Result.Cancel;
      }

      // A zero radius, for example from a click on the origin, cannot give a wavelength.
      if (radius <= 0.0) return Result.Cancel;

      double amplitudeMin = -radius * 0.2;          // Signed distance offsets relative to the origin
      double amplitudeMax = +radius * 0.2;          // which is the centre of the scalar field.
      double extension    = radius * 3.0;           // Extends along the local z-axis to get a cursory volume display.

      var zLine = new Line(origin - extension * picked.ZAxis, origin + extension * picked.ZAxis);

      // Snapshot the radial plane for use inside the preview closures.
      var fieldPlane  = picked;
      double fieldRadius = radius;

      // Picks one amplitude bound as a signed distance along zLine. The preview replaces only the
      // bound being edited with the cursor value and takes the other from the captured
      // amplitudeMin or amplitudeMax. So while the upper bound is picked, the preview already uses
      // the lower bound just chosen. Enter keeps the initial value, and both Enter and a pick
      // return Success.
      Result GetAmplitude(string prompt, double initial, bool isLowerBound, out double value)
      {
        // Starts at the proposed default, so the first frames preview it before the mouse moves.
        double current = initial;

        var getter = new GetPoint();
        getter.SetCommandPrompt(prompt);
        getter.SetBasePoint(origin, true);
        getter.Constrain(zLine);
        getter.AcceptNumber(true, true);
        getter.AcceptNothing(true);

        getter.MouseMove += (_, e) => current = (e.Point - origin) * fieldPlane.ZAxis;
        getter.DynamicDraw += (_, e) =>
        {
          e.Display.DrawLine(zLine, Feedback);
          e.Display.DrawCircle(new Circle(fieldPlane, fieldRadius), Feedback);

          if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
          {
            double minimum = isLowerBound ? current : amplitudeMin;
            double maximum = isLowerBound ? amplitudeMax : current;

            var preview = new SimplexScalarField(fieldPlane, 1, minimum, maximum, 0.5, fieldRadius, 0.5);
            // The colour and height range spans the larger bound magnitude; bounds of -1 and 3
            // give ±3.
            using var scalars = BuildScalarCloud(disc, discRadius, preview, Max(Abs(minimum), Abs(maximum)), samples);
            e.Display.DrawPoints(scalars);
          }
        };

        switch (getter.Get())
        {
          case GetResult.Number:
            value = getter.Number();
            return Result.Success;

          case GetResult.Nothing:
            value = initial;
            return Result.Success;

          case GetResult.Point:
            value = (getter.Point() - origin) * fieldPlane.ZAxis;
            return Result.Success;

          default:
            value = initial;
            return Result.Cancel;
        }
      }

      // The lower bound is picked first. Its out value lands in amplitudeMin, which the
      // upper-bound preview reads through the closure.
      if (GetAmplitude("Lower amplitude (signed distance from circle plane)", amplitudeMin, isLowerBound: true,  out amplitudeMin) != Result.Success)
        return Result.Cancel;

      if (GetAmplitude("Upper amplitude (signed distance from circle plane)", amplitudeMax, isLowerBound: false, out amplitudeMax) != Result.Success)
        return Result.Cancel;

      // Only reached after all four prompts succeeded.
      plane      = picked;
      wavelength = radius;
      min        = amplitudeMin;
      max        = amplitudeMax;

      return Result.Success;
    }
    /// <summary>
    /// Like GetScalarFieldExtents but with a single signed amplitude: an origin, a radius on the
    /// origin's plane, then a point on the normal axis or a typed value. The default amplitude is a
    /// tenth of the radius, and Enter at the amplitude prompt keeps it.
    /// </summary>
    private static Result GetVectorFieldExtents(
      string originPrompt, string radiusPrompt,
      out Plane plane, out double wavelength, out double amplitude)
    {
      plane      = Plane.Unset;
      wavelength = 0.0;
      amplitude  = 0.0;

      Result originResult = GetFieldOrigin(originPrompt, out var origin, out var basePlane);
      if (originResult != Result.Success)
        return originResult == Result.Nothing ? Result.Nothing : Result.Cancel;

      double radius    = 0.0;
      var picked = basePlane;

      // Viewport provides the depth axis for the vector cloud preview.
      var radiusOptionGetter = new GetPoint();
      radiusOptionGetter.SetCommandPrompt(radiusPrompt);
      radiusOptionGetter.SetBasePoint(origin, true);
      radiusOptionGetter.DrawLineFromPoint(origin, true);
      radiusOptionGetter.Constrain(basePlane, false);
      radiusOptionGetter.AcceptNumber(true, false);

      var samples = BuildNormalisedVectorSamples();

      radiusOptionGetter.MouseMove += (_, e) => picked = PlaneFromCursor(basePlane, e.Point, out radius);
      radiusOptionGetter.DynamicDraw += (_, e) =>
      {
        if (radius <= 0.0) return;

        e.Display.DrawCircle(new Circle(picked, radius), Feedback);

        if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
        {
          // The colour range is √3 times the amplitude, the length of a vector whose three
          // components each equal that amplitude; a radius of 10 gives amplitude 1 and a range of
          // about 1.73.
          var preview = new SimplexVectorField(picked, 1, radius * 0.1, 0.5, radius, .5);
          DrawVectorCloud(e.Display, BuildVectorCloud(disc, discRadius, preview, Sqrt(3.0) * radius * 0.1, samples));
        }
      };

      switch (radiusOptionGetter.Get())
      {
        case GetResult.Number:
          radius = Abs(radiusOptionGetter.Number());
          picked = basePlane;
          break;

        case GetResult.Point:
          picked = PlaneFromCursor(basePlane, radiusOptionGetter.Point(), out radius);
          break;

        default:
          return Result.Cancel;
      }

      if (radius <= 0.0) return Result.Cancel;

      // Default amplitude, for example 0.5 for a radius of 5; the prompt below may replace it with
      // a signed value.
      amplitude = radius * .1;
      double extension    = radius * 3.0;                  // Extends along the local z-axis to get a cursory volume display.
      var zLine = new Line(origin - extension * picked.ZAxis, origin + extension * picked.ZAxis);

      // Snapshot the radial plane for use inside the preview closure.
      var fieldPlane  = picked;
      double fieldRadius = radius;
      // Single-value version of GetAmplitude. The cursor's signed height along zLine drives the
      // preview and becomes the result, while Enter keeps the initial value.
      Result GetSignedAmplitude(string prompt, double initial, out double value)
      {
        double current = initial;

        var getter = new GetPoint();
        getter.SetCommandPrompt(prompt);
        getter.SetBasePoint(origin, true);
        getter.Constrain(zLine);
        getter.AcceptNumber(true, true);
        getter.AcceptNothing(true);

        getter.MouseMove += (_, e) => current = (e.Point - origin) * fieldPlane.ZAxis;
        getter.DynamicDraw += (_, e) =>
        {
          e.Display.DrawLine(zLine, Feedback);
          e.Display.DrawCircle(new Circle(fieldPlane, fieldRadius), Feedback);

          if (TryComputeViewportDisc(e.Viewport, origin, out var disc, out var discRadius))
          {
            // The preview uses the signed cursor value as the amplitude and its absolute value for
            // the colour range, so the range stays positive below the plane.
            var preview = new SimplexVectorField(fieldPlane, 1, current, .5, fieldRadius, .5);
            DrawVectorCloud(e.Display, BuildVectorCloud(disc, discRadius, preview,
              Sqrt(3.0) * Abs(current), samples));
          }
        };

        switch(getter.Get())
        {
          case GetResult.Number:
            value = getter.Number();
            return Result.Success;

          case GetResult.Nothing:
            value = initial;
            return Result.Success;

          case GetResult.Point:
            value = (getter.Point() - origin) * fieldPlane.ZAxis;
            return Result.Success;

          default:
            value = initial;
            return Result.Cancel;
        }
      }
      // The result may be negative when the point lies below the plane or a negative number is
      // typed.
      if (GetSignedAmplitude("Maximum vector amplitude", amplitude, out amplitude) != Result.Success)
        return Result.Cancel;
      

      plane      = picked;
      wavelength = radius;

      return Result.Success;
    }

    // Builds a fine-grained sample grid of normalised points [-1, 1] x [-1, 1] with sizes.
    private static ScalarSample[] BuildNormalisedScalarSamples()
    {
      // Point sizes scale with the screen's logical pixel size, so the cloud looks the same on
      // high-density displays.
      float dpi = (float)Screen.PrimaryScreen.LogicalPixelSize;
      var samples = new List<ScalarSample>(10000);

      // The step is 2/99 over 100 positions, so both -1 and 1 are sampled exactly. Only points
      // inside the unit disc survive, about π/4 of the 10000 slots, and the list capacity matches
      // the full grid.
      double step  = 2.0 / (100 - 1.0);

      for (int iu = 0; iu < 100; iu++)
      {
        double u = -1.0 + iu * step;
        for (int iv = 0; iv < 100; iv++)
        {
          double v = -1.0 + iv * step;

          double q = u * u + v * v;
          // Drops the grid corners so the cloud is round rather than square.
          if (q > 1.0) continue;

          double p       = q / 1.0;
          // Diameter is three logical pixels scaled by one minus Maths.SmootherStep of the squared
          // distance from the centre, so size varies with distance from the disc centre.
          double w       = 1.0 - Maths.SmootherStep(p, 0.5, 1);
          float radius   = (float)(w * 3.0) * dpi;
          samples.Add(new ScalarSample(u, v, radius));
        }
      }

      return samples.ToArray();
    }
    /// <summary>
    /// Same construction as the scalar samples on a coarser 50 by 50 grid with step 2/49, keeping
    /// the points inside the unit disc. The size is used as an arrow line width instead of a point
    /// diameter.
    /// </summary>
    private static VectorSample[] BuildNormalisedVectorSamples()
    {
      float dpi = (float)Screen.PrimaryScreen.LogicalPixelSize;
      var samples = new List<VectorSample>(2500);

      double step  = 2.0 / (50 - 1.0);

      for (int iu = 0; iu < 50; iu++)
      {
        double u = -1.0 + iu * step;
        for (int iv = 0; iv < 50; iv++)
        {
          double v = -1.0 + iv * step;

          double q = u * u + v * v;
          if (q > 1.0) continue;

          double p     = q / 1.0;
          double w     = 1.0 - Maths.SmootherStep(p, 0.5, 1);
          float width  = (float)(w * 3.0) * dpi;
          samples.Add(new VectorSample(u, v, width));
        }
      }

      return samples.ToArray();
    }

    // Builds a fine-grained scalar preview cloud by sampling `field` on `disc`.
    // Scalar magnitude maps to signed displacement along the disc normal.
    // Colour is derived from the actual magnitude with the diverging gradient,
    // normalised over the bidirectional range of the preview.
    private static DisplayPointSet BuildScalarCloud(
      Plane disc, double discRadius, Field field, double amplitude, ScalarSample[] samples)
    {
      var x = disc.XAxis;
      var y = disc.YAxis;
      var z = disc.ZAxis;
      // Colours span -amplitude to +amplitude, so a magnitude equal to -amplitude takes the low
      // end of the divergent gradient and zero takes the middle.
      var gradient = StandardGradients.Divergent.Remap(-amplitude, +amplitude);

      var points = new List<DisplayPoint>(samples.Length);
      foreach (var sample in samples)
      {
        var position = disc.Origin + (sample.U * discRadius) * x
                                   + (sample.V * discRadius) * y;
        double magnitude = field.ScalarAt(position);
        // Non-finite samples are skipped, so the cloud can hold fewer points than there are
        // samples.
        if (double.IsNaN(magnitude) || double.IsInfinity(magnitude)) continue;

        // The height is the raw field value along the disc normal, unscaled, so a value of 2 lifts
        // the point 2 units off the disc.
        var cloudPoint = position + magnitude * z;
        var attributes = new DisplayPointAttributes
        {
          PointStyle = PointStyle.Circle,
          Diameter   = sample.Radius,
          FillColor  = gradient.ColourAt(magnitude).ToGdi()
        };
        points.Add(new DisplayPoint(cloudPoint).WithAttributes(attributes));
      }

      return DisplayPointSet.Create(points.ToArray());
    }

    // Like BuildScalarCloud, but magnitudes are normalised against a high percentile
    // of the current sample set and the elevation is fed through `Soften` so values
    // beyond that range are compressed rather than clipped.
    private static DisplayPointSet BuildNormalisedScalarCloud(
      Plane disc, double discRadius, Field field, double elevation, ScalarSample[] samples)
    {
      var x = disc.XAxis;
      var y = disc.YAxis;
      var z = disc.ZAxis;

      // Two passes — sample values first, then normalise against a robust ceiling
      // (0.9 percentile of |magnitudes|) so the colour range uses its full
      // dynamic regardless of the field's natural peak. NaN/Inf samples drop out.
      var positions = new Point3d[samples.Length];
      var magnitudes = new double[samples.Length];
      var absolutes = new List<double>(samples.Length);
      for (int i = 0; i < samples.Length; i++)
      {
        var sample = samples[i];
        positions[i] = disc.Origin + (sample.U * discRadius) * x + (sample.V * discRadius) * y;
        magnitudes[i] = field.ScalarAt(positions[i]);
        if (!double.IsNaN(magnitudes[i]) && !double.IsInfinity(magnitudes[i]))
          absolutes.Add(Abs(magnitudes[i]));
      }

      double scale = 0.0;
      if (absolutes.Count > 0)
      {
        absolutes.Sort();
        // The 0.9 percentile is taken by index. With 11 finite values the index is (int)(0.9·10) =
        // 9, the second largest, so a single extreme spike does not set the range.
        scale = absolutes[(int)(0.9 * (absolutes.Count - 1))];
      }
      // With no finite samples or an all-zero field, the division below would be by zero; a unit
      // scale avoids that.
      if (scale <= 0d) scale = 1.0;

      var gradient = StandardGradients.Divergent.Remap(-scale, +scale);

      var points = new List<DisplayPoint>(samples.Length);
      for (int i = 0; i < samples.Length; i++)
      {
        double magnitude = magnitudes[i];
        // Only NaN is dropped here. An infinite value gets the end colour through the clamp and a
        // height of ±3 times elevation through Soften.
        if (double.IsNaN(magnitude)) continue;

        double clamped  = Max(-scale, Min(scale, magnitude));
        // The height uses the unclamped ratio through Soften, so values past the scale keep
        // rising, but more slowly.
        var position    = positions[i] + Soften(magnitude / scale) * elevation * z;
        var attributes  = new DisplayPointAttributes
        {
          PointStyle = PointStyle.Circle,
          Diameter   = samples[i].Radius,
          FillColor  = gradient.ColourAt(clamped).ToGdi()
        };
        points.Add(new DisplayPoint(position).WithAttributes(attributes));
      }

      return DisplayPointSet.Create(points.ToArray());
    }

    /// <summary>
    /// Identity within [-1,1]. Beyond that, the magnitude becomes 1 + 2·tanh((|v|-1)/2), which
    /// matches both value and slope at 1 and never exceeds 3. For example, 3 becomes about 2.52 and
    /// 5 about 2.93.
    /// </summary>
    private static double Soften(double value)
    {
      double magnitude = Abs(value);
      if (magnitude <= 1.0) return value;
      return Sign(value) * (1.0 + 2.0 * Tanh(0.5 * (magnitude - 1.0)));
    }

    // Builds the per-sample arrow list for the vector preview.
    private static VectorArrow[] BuildVectorCloud(
      Plane disc, double discRadius, Field field, double range, VectorSample[] samples)
    {
      var x = disc.XAxis;
      var y = disc.YAxis;
      // The sign is dropped and a floor of 1e-12 applied, so the gradient never spans a zero-width
      // range.
      range = Max(Abs(range), 1e-12);
      var gradient = StandardGradients.Matter.Remap(0, range);

      var arrows = new List<VectorArrow>(samples.Length);
      foreach (var sample in samples)
      {
        var position = disc.Origin + (sample.U * discRadius) * x
                                   + (sample.V * discRadius) * y;
        var vector = field.VectorAt(position);
        // Invalid vectors are skipped rather than drawn.
        if (!vector.IsValid) continue;

        // The shaft is centred on the sample point and as long as the vector itself, so a vector
        // of length 2 draws a line from 1 unit behind to 1 unit ahead of the sample.
        var half = vector * 0.5;
        var shaft = new Line(position - half, position + half);
        // Colour follows the vector length within [0, range].
        var colour = gradient.ColourAt(vector.Length).ToGdi();
        arrows.Add(new VectorArrow(shaft, colour, sample.Width));
      }

      return arrows.ToArray();
    }

    /// <summary>
    /// Draws each arrow as a round-capped line whose thickness is in screen pixels, so the width
    /// stays constant while zooming.
    /// </summary>
    private static void DrawVectorCloud(DisplayPipeline display, VectorArrow[] arrows)
    {
      foreach (var arrow in arrows)
      {
        var pen = new DisplayPen
        {
          Color = arrow.Colour,
          Thickness = arrow.Width,
          ThicknessSpace = CoordinateSystem.Screen,
          CapStyle = LineCapStyle.Round
        };

        display.DrawLine(arrow.Shaft, pen);
      }
    }

    // Builds a viewport-aligned disc plane centred on `origin` with normal matching
    // the active CPlane, and radius set so the disc lies entirely inside the visible
    // viewport. Returns `false` if the viewport can't be sampled.
    private static bool TryComputeViewportDisc(RhinoViewport viewport, Point3d origin, out Plane disc, out double radius)
    {
      radius = double.PositiveInfinity;
      // The disc takes the active construction plane's orientation. Its origin is first set to the
      // requested point, so the rays are intersected with a plane through that point.
      disc = viewport.GetConstructionPlane().Plane;
      disc.Origin = origin;

      // The arguments are fractions of the viewport width and height: top middle, left middle,
      // right middle, bottom middle and centre.
      if (!ShootCPlane(viewport, disc, 0.5, 0.0, out var top)) return false;
      if (!ShootCPlane(viewport, disc, 0.0, 0.5, out var left)) return false;
      if (!ShootCPlane(viewport, disc, 1.0, 0.5, out var right)) return false;
      if (!ShootCPlane(viewport, disc, 0.5, 1.0, out var bottom)) return false;
      if (!ShootCPlane(viewport, disc, 0.5, 0.5, out var center)) return false;

      // The smallest centre-to-edge distance keeps the disc inside the view; 10 units to the sides
      // and 6 to the top give a radius of 6.
      radius = Min(radius, center.DistanceTo(left));
      radius = Min(radius, center.DistanceTo(right));
      radius = Min(radius, center.DistanceTo(top));
      radius = Min(radius, center.DistanceTo(bottom));
      // A near-zero radius means the plane is seen edge-on or the view is degenerate.
      if (radius < 1e-8) return false;

      // Move the disc origin to the screen-centre intersection.
      disc.Origin = center;
      return true;
    }

    /// <summary>
    /// Converts the fractional screen position to pixels, takes the viewport frustum line through
    /// that pixel and intersects it with the plane. It fails for a viewport under two pixels in
    /// either direction, when the frustum line cannot be built, or when the line does not meet the
    /// plane, for example because it runs parallel to it.
    /// </summary>
    private static bool ShootCPlane(RhinoViewport viewport, Plane plane, double x, double y, out Point3d point)
    {
      point = default;
      var size = viewport.Size;
      if (size.Width < 2 || size.Height < 2)
        return false;

      if (!viewport.GetFrustumLine(x * size.Width, y * size.Height, out var l))
        return false;

      if (!Intersection.LinePlane(l, plane, out double t))
        return false;

      point = l.PointAt(t);
      return true;
    }

    /// <summary>
    /// Wraps Rhino's GetLine with the three prompts and all line-creation variations enabled; the
    /// getter's Result is returned unchanged.
    /// </summary>
    public static Result GetLine(out Line line,
      string promptFirstPoint = "Start of line", string promptSecondPoint = "End of line", string promptMidPoint = "Middle of line")
    {
      var getter = new GetLine
      {
        FirstPointPrompt = promptFirstPoint,
        SecondPointPrompt = promptSecondPoint,
        MidPointPrompt = promptMidPoint
      };
      getter.EnableAllVariations(true);
      return getter.Get(out line);
    }
    /// <summary>
    /// Collects lines through two prompts per line on a single reused GetPoint: a start point, then
    /// an end point drawn as a rubber band from the start. Endpoints of earlier lines are snap
    /// points. Undo at the start prompt removes the newest line and rebuilds the display; Undo at
    /// the end prompt abandons only the half-drawn line. Enter at either prompt ends the loop, with
    /// Result.Nothing if no line exists, otherwise Success with the lines collected so far.
    /// </summary>
    public static Result GetLines(out Line[] lines)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        lines = null!;
        return Result.Cancel;
      }
      // The out array is kept current on every pass, so each return below hands back exactly the
      // lines collected so far without a final copy.
      lines = new Line[0];
      using (var display = new CustomDisplay(true))
      {
        while (true)
        {
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
          var getter = new GetPoint();
          getter.SetCommandPrompt("Start of " + (lines.Length + 1).ToEnglishOrdinal() + " line.");
          getter.AcceptNothing(true);
          // Undo is offered only when there is a line to remove. The setting carries over to the
          // end-point prompt because the getter is reused.
          getter.AcceptUndo(lines.Length != 0);
          if (lines.Length != 0)
          {
            getter.AddSnapPoints(lines.Convert(l => l.From));
            getter.AddSnapPoints(lines.Convert(l => l.To));
          }

          var actionA = Point3d.Unset;
          var result1 = getter.Get();
          switch (result1)
          {
            case GetResult.NoResult:
            case GetResult.Nothing:
            {
              if (lines.Length == 0)
                return Result.Nothing;
              return Result.Success;
            }
            case GetResult.Undo:
            {
              // These extension methods return the resulting array, so lines is reassigned. The
              // display is rebuilt from scratch because it has no way to remove a single line.
              lines = lines.RemoveAt(lines.Length - 1);
              display.Clear();
              foreach (Line line2 in lines)
                display.AddLine(line2);
              RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
              continue;
            }
            case GetResult.Point:
            {
              actionA = getter.Point();
              break;
            }
            default:
            {
              return Result.Cancel;
            }
          }
          // The same getter is reconfigured for the end point, keeping its snap points and its
          // Enter and Undo settings from the start prompt.
          getter.SetCommandPrompt("End of " + (lines.Length + 1).ToEnglishOrdinal() + " line.");
          getter.SetBasePoint(actionA, true);
          getter.DrawLineFromPoint(actionA, true);
          result1 = getter.Get();
          switch (result1)
          {
            case GetResult.NoResult:
            case GetResult.Nothing:
              {
                if (lines.Length == 0)
                  return Result.Nothing;
                return Result.Success;
              }
            // Undo here drops the start point without adding a line, and the loop asks for a new
            // start.
            case GetResult.Undo:
              break;
            case GetResult.Point:
              {
                var item = new Line(actionA, getter.Point());
                lines = lines.Append(item);
                display.AddLine(item);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
                break;
              }
            default:
              {
                return Result.Cancel;
              }
          }
        }
      }
    }
    /// <summary>
    /// Collects a chain of connected segments; each click adds a segment from the previous point.
    /// Once two or more points exist, Rebase makes the next click start a fresh chain without a
    /// segment, and Close adds a segment back to the very first point picked and ends. Undo removes
    /// the newest point along with any segment ending on it. Enter ends with Success even when no
    /// segment exists yet. The prompt formats receive {0} as the next segment ordinal, plus {1},
    /// {2} and {3} for the following ordinal and the two numerals.
    /// </summary>
    public static Result GetConsecutiveLines(out Line[] lines,
      string promptFirstPoint = "Start of {0} line",
      string promptConsecutivePoint = "End of {0} line")
    {
      lines = null!;
      var lines2 = new List<Line>();
      var points = new List<Point3d>();
      Result result = RhinoGet.GetPoint(string.Format(promptFirstPoint, "first"), false, out var origin);
      if (result != Result.Success)
        return result;

      points.Add(origin);
      // cnct marks rebase mode: the next click opens a new chain instead of extending the current
      // one.
      bool cnct = false;
      while (true)
      {
        var gp = new GetPoint();
        gp.AcceptNothing(true);
        gp.SetBasePoint(points.Last(), true);
        gp.DrawLineFromPoint(points.Last(), true);
        gp.DynamicDraw += (sender, e) =>
        {
          foreach (Line l in lines2)
            e.Display.DrawLine(l, Feedback);
          foreach (Point3d p in points)
            e.Display.DrawPoint(p);
        };
        if (points.Count > 0)
          gp.AddConstructionPoints(points.ToArray());
        // Rebase, Close and Undo need at least two points and are withheld while a rebase is
        // pending.
        if (points.Count > 1 && !cnct)
        {
          gp.AddOption("Rebase");
          gp.AddOption("Close");
          gp.AcceptUndo(true);
        }

        // num is the count of segments so far, used for the ordinals in the prompt.
        int num = lines2.Count;
        if (cnct)
        {
          gp.EnableDrawLineFromPoint(false);
          gp.SetCommandPrompt(string.Format(promptFirstPoint, (num + 1).ToEnglishOrdinal()));
        }
        else
        {
          gp.EnableDrawLineFromPoint(true);
          gp.SetCommandPrompt(string.Format(promptConsecutivePoint, (num + 1).ToEnglishOrdinal(), (num + 2).ToEnglishOrdinal(), (num + 1).ToEnglishNumeral(" "), (num + 2).ToEnglishNumeral(" ")));
        }

        switch (gp.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            lines = lines2.ToArray();
            return Result.Success;
          case GetResult.Point:
            {
              // After Rebase the clicked point only starts the new chain; no segment joins it to
              // the old chain.
              if (!cnct)
                lines2.Add(new Line(points.Last(), gp.Point()));
              points.Add(gp.Point());
              cnct = false;
              continue;
            }
          case GetResult.Undo:
            {
              // Only a segment ending at the removed point goes; a chain start point has no segment.
              if (lines2.Count > 0 && points.Count > 1 && lines2.Last().From == points[points.Count - 2] && lines2.Last().To == points.Last())
                lines2.RemoveAt(lines2.Count - 1);
              if (points.Count > 0)
                points.RemoveAt(points.Count - 1);
              continue;
            }
          case GetResult.Option:
            break;
          default:
            return Result.Cancel;
        }

        // Reached only for option results, since every other case continues or returns.
        CommandLineOption option = gp.Option();
        if (option.EnglishName == "Rebase")
        {
          cnct = true;
          continue;
        }

        if (option.EnglishName == "Close")
        {
          // Closes to points[0], the first point of the whole pick, which after a Rebase belongs
          // to an earlier chain.
          lines2.Add(new Line(points.Last(), points[0]));
          points.Add(points[0]);
        }

        lines = lines2.ToArray();
        return Result.Success;
      }
    }

    /// <summary>
    /// Builds a plane in up to three steps, with the origin prompt previewing the construction
    /// plane at the cursor. At the X-axis step, a clicked point rotates that plane about its origin
    /// so X points at the click, and a typed angle in degrees rotates it about its normal. A
    /// world-plane option swaps in a world plane at the picked origin, and Enter keeps the
    /// construction plane. The Y-axis step, reached after a point or a typed angle, turns the plane
    /// about its new X axis toward the cursor; Enter there keeps the plane from the X step.
    /// </summary>
    public static Result GetPlane(out Plane plane)
    {
      plane = Plane.Unset;

      var pickO = Plane.Unset;
      var originRunner = new GetPoint();
      originRunner.SetCommandPrompt("Plane origin");
      originRunner.MouseMove += (_, e) =>
      {
        pickO = e.Viewport.GetConstructionPlane().Plane;
        pickO.Origin = e.Point;
      };
      originRunner.PostDrawObjects += (_, e) =>
      {
        if (pickO.IsValid)
          e.Display.DrawPlane(pickO,
            OpenColor.Red8, 2, OpenColor.Green8, 2, OpenColor.Flat7, 1, 3);
      };
      switch (originRunner.Get())
      {
        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          // No MouseMove means no captured construction plane, for example with typed coordinates,
          // so the active viewport's plane is used instead.
          if (!pickO.IsValid)
            pickO = originRunner.View().ActiveViewport.ConstructionPlane();
          pickO.Origin = originRunner.Point();
          Plane pickX = pickO;

          var xAxisRunner = new GetPoint();
          xAxisRunner.SetCommandPrompt("Plane X-axis.");
          xAxisRunner.AddOption(nameof(Plane.WorldXY));
          xAxisRunner.AddOption(nameof(Plane.WorldYZ));
          xAxisRunner.AddOption(nameof(Plane.WorldZX));
          xAxisRunner.SetBasePoint(pickO.Origin, false);
          xAxisRunner.DrawLineFromPoint(pickO.Origin, false);
          xAxisRunner.AcceptNothing(true);
          // Typed values are angles in degrees and may be zero or negative; 90 turns the X axis
          // onto the former Y axis.
          xAxisRunner.AcceptNumber(true, true);
          xAxisRunner.MouseMove += (_, e) =>
          {
            Vector3d v = e.Point - pickO.Origin;
            if (v.Length < 1.0e-8) return;

            // A rotation that carries the current X axis onto the cursor direction about the
            // origin. It is applied to a fresh copy of pickO on each move, so rotations never
            // accumulate.
            Transform xform = Transform.Rotation(pickO.XAxis, v, pickO.Origin);
            pickX = pickO;
            pickX.Transform(xform);
          };
          xAxisRunner.PostDrawObjects += (_, e) =>
          {
            if (pickX.IsValid)
              e.Display.DrawPlane(pickX,
                OpenColor.Red8, 2, OpenColor.Green8, 2, OpenColor.Flat7, 1, 3);
          };

          switch (xAxisRunner.Get())
          {
            case GetResult.Number:
              pickX = pickO;
              // Converts degrees to radians before rotating about the plane normal; the typed
              // result then continues into the Y-axis step as if a point had been clicked.
              pickX.Transform(Transform.Rotation(Math.PI / 180 * xAxisRunner.Number(), pickO.ZAxis, pickO.Origin));
              goto case GetResult.Point;

            case GetResult.Option:
              // Option names are lower-cased before matching. Each world plane keeps only the
              // picked origin; WorldZX, for example, uses world Z as X and world X as Y.
              switch (xAxisRunner.Option().EnglishName.ToLower())
              {
                case "worldxy":
                  plane = new Plane(pickO.Origin, Vector3d.XAxis, Vector3d.YAxis);
                  return Result.Success;
                case "worldyz":
                  plane = new Plane(pickO.Origin, Vector3d.YAxis, Vector3d.ZAxis);
                  return Result.Success;
                case "worldzx":
                  plane = new Plane(pickO.Origin, Vector3d.ZAxis, Vector3d.XAxis);
                  return Result.Success;

                default:
                  return Result.Cancel;
              }

            case GetResult.Nothing:
              plane = pickO;
              return Result.Success;

            case GetResult.Point:
              var pickY = pickX;

              var yAxisRunner = new GetPoint();
              yAxisRunner.SetCommandPrompt("Plane Y-axis.");
              yAxisRunner.SetBasePoint(pickO.Origin, false);
              yAxisRunner.DrawLineFromPoint(pickO.Origin, false);
              // The cursor is held to the plane through the origin spanned by the current Y and Z
              // axes. That plane is perpendicular to the chosen X axis, so the cursor only chooses
              // a rotation about X.
              yAxisRunner.Constrain(new Plane(pickX.Origin, pickX.YAxis, pickX.ZAxis), false);
              yAxisRunner.AcceptNothing(true);
              yAxisRunner.MouseMove += (_, e) =>
              {
                var v = e.Point - pickO.Origin;
                if (v.Length < 1.0e-8) return;

                // Plane(origin, x, v) keeps X and turns v into the new Y axis.
                pickY = new Plane(pickX.Origin, pickX.XAxis, v);
              };
              yAxisRunner.PostDrawObjects += (_, e) =>
              {
                if (pickY.IsValid)
                  e.Display.DrawPlane(pickY,
                    OpenColor.Red8, 2, OpenColor.Green8, 2, OpenColor.Flat7, 1, 3);
              };

              switch (yAxisRunner.Get())
              {
                case GetResult.Nothing:
                  plane = pickX;
                  return Result.Success;

                case GetResult.Point:
                  plane = pickY;
                  return Result.Success;
              }
              // Escape or any other result at the Y-axis step cancels the whole plane.
              return Result.Cancel;

            default:
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }

    /// <summary>
    /// Collects points on the world XY plane as Point2d values and returns them as a tree. Each
    /// click is drawn with a line from the previous point, which is also the base point and one of
    /// the snap points. Enter ends through Finalise, giving Result.Nothing and an empty tree when
    /// nothing was picked. Undo removes the newest point. Any other result clears and disposes the
    /// display and returns Cancel.
    /// </summary>
    public static Result GetManyUvPoints(out Tree<Point2d> tree)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        tree = null!;
        return Result.Cancel;
      }

      var pears = new List<Pear<Point2d>>();
      // Not in a using block: each exit path clears and disposes this display itself, the Enter
      // path through Finalise.
      var display = new CustomDisplay(true);

      var rDoc = RhinoDoc.ActiveDoc;
      while (true)
      {
        rDoc.RedrawAndReturnImmediately();

        var getter = new GetPoint();
        getter.SetCommandPrompt("Pick the next point.");
        // Picks are held on the world XY plane before being stored as Point2d values.
        getter.Constrain(Plane.WorldXY, false);
        getter.AcceptUndo(true);
        getter.AcceptNothing(true);
        getter.AddSnapPoints(pears.ToArray().Convert(p => p.Item.To3d()));
        if (pears.Count > 0)
          getter.SetBasePoint(pears.Last().Item.To3d(), true);

        switch (getter.Get())
        {
          case GetResult.Nothing:
            // Finalise clears and disposes the custom display.
            return Finalise(out tree, ref pears, ref display);

          case GetResult.Undo:
            Undo(ref pears, ref display);
            continue;

          case GetResult.Point:
            display.AddPoint(getter.Point());
            if (getter.TryGetBasePoint(out var s1))
              display.AddLine(new Line(s1, getter.Point()));

            pears.Add(Pear<Point2d>.Create(getter.Point().To2d()));
            continue;
        }
        // Reached for results the switch does not handle, such as Escape.
        break;
      }

      display.Clear();
      display.Dispose();
      tree = null!;
      return Result.Cancel;

      // Clears and disposes the display before building the result. The list and display are
      // passed by reference because a static local function cannot capture the enclosing method's
      // variables.
      static Result Finalise(out Tree<Point2d> τ, ref List<Pear<Point2d>> a, ref CustomDisplay b)
      {
        b.Clear();
        b.Dispose();
        if (a.Count == 0)
        {
          τ = Garden.TreeEmpty<Point2d>();
          return Result.Nothing;
        }
        τ = Garden.TreeFromPears(a);
        return Result.Success;
      }

      // Removes the newest point and redraws the remaining points joined in pick order, matching
      // how they were drawn while picking.
      static void Undo(ref List<Pear<Point2d>> a, ref CustomDisplay b)
      {
        if (a.Count == 0)
          return;
        a.RemoveAt(a.Count - 1);

        b.Clear();
        for (int i = 0; i < a.Count; i++)
        {
          b.AddPoint(a[i].Item.To3d());
          if (i > 0)
            b.AddLine(new Line(a[i - 1].Item.To3d(), a[i].Item.To3d()));
        }
      }
    }
    /// <summary>
    /// Collects 3D points into a tree in one of two modes, switched by the Reference option. One
    /// mode selects existing point objects, whose pears carry metadata with the Rhino object id and
    /// attributes; the other clicks free points. It starts in selection mode when the document has
    /// selectable point objects. A preselection finishes at once with Success. Enter ends through
    /// Finalise, Undo removes the newest point, and any unhandled result clears the display and
    /// returns Cancel.
    /// </summary>
    public static Result GetManyPoints(out Tree<Point3d> tree)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        tree = null!;
        return Result.Cancel;
      }

      var pears = new List<Pear<Point3d>>();
      var display = new CustomDisplay(true);

      bool hasP = false;
      var rDoc = RhinoDoc.ActiveDoc;
      if (rDoc != null)
        hasP = rDoc.Objects.HasSelectableObjects(ObjectType.Point);

      while (true)
      {
        rDoc.RedrawAndReturnImmediately();
        if (hasP)
        {
          var getter = new GetObject();
          getter.AddOption("Reference", "Yes");
          getter.AcceptUndo(true);
          getter.AcceptNothing(true);
          getter.SetCommandPrompt("Select the next point(s) to reference.");
          getter.GeometryFilter = ObjectType.Point;
          getter.EnablePreSelect(true, true);
          getter.OneByOnePostSelect = false;

          // A post-selection may return several points at once; each selected object is added in
          // index order.
          switch (getter.GetMultiple(0, -1))
          {
            case GetResult.Object:
              bool presel = getter.ObjectsWerePreselected;
              for (int i = 0; i < getter.ObjectCount; i++)
              {
                var pt3d = getter.Object(i);
                var pntL = pt3d.Point().Location;

                // Only post-selected points are drawn, because a preselection ends the picker
                // right after this loop and there is no later prompt to show them in.
                if (!presel)
                {
                  display.AddPoint(pntL, OpenColor.Pink8.ToGdi(), PointStyle.ActivePoint, 5);
                  if (pears.Count > 0)
                    display.AddLine(new Line(pears.Last().Item, pntL), OpenColor.Pink8.ToGdi(), 2);
                }

                var pear = Pear<Point3d>.Create(pntL,
                  MetaData.Empty.AddRhinoId(pt3d.ObjectId, pt3d.Object().Attributes));
                pears.Add(pear);
              }

              // A post-selection keeps the loop going so further points can be referenced.
              if (!presel)
                continue;

              // The result of Finalise is ignored and Success is returned, after Finalise has
              // cleared and disposed the display and built the tree.
              Finalise(out tree, ref pears, ref display);
              return Result.Success;

            case GetResult.Undo:
              UndoPear(ref pears, ref display);
              continue;
            case GetResult.Nothing:
              return Finalise(out tree, ref pears, ref display);
            case GetResult.Option:
              // Switches to free picking; the next pass builds a GetPoint instead.
              if (getter.Option().EnglishName == "Reference")
                hasP = false;
              continue;
          }

          display.Clear();
          display.Dispose();
          tree = null!;
          return Result.Cancel;
        }
        else
        {
          var getter = new GetPoint();
          // The option's value label shows the current mode: No here and Yes in selection mode.
          getter.AddOption("Reference", "No");
          getter.SetCommandPrompt("Pick the next point.");
          getter.AcceptUndo(true);
          getter.AcceptNothing(true);
          // Earlier points are snap targets and the newest one is the base point.
          getter.AddSnapPoints(pears.ToArray().Convert(p => p.Item));
          if (pears.Count > 0)
            getter.SetBasePoint(pears.Last().Item, true);

          switch (getter.Get())
          {
            case GetResult.Nothing:
              return Finalise(out tree, ref pears, ref display);

            case GetResult.Undo:
              UndoPear(ref pears, ref display);
              continue;

            case GetResult.Point:
              display.AddPoint(getter.Point());
              if (getter.TryGetBasePoint(out var s1))
                display.AddLine(new Line(s1, getter.Point()));

              pears.Add(Pear<Point3d>.Create(getter.Point()));
              continue;

            case GetResult.Option:
              if (getter.Option().EnglishName == "Reference")
                hasP = true;
              continue;
          }

          display.Clear();
          display.Dispose();
          tree = null!;
          return Result.Cancel;
        }
      }

      // Same as the UV version: clears and disposes the display, then returns Result.Nothing with
      // an empty tree or Success with a tree built from the pears.
      static Result Finalise(out Tree<Point3d> τ, ref List<Pear<Point3d>> a, ref CustomDisplay b)
      {
        b.Clear();
        b.Dispose();
        if (a.Count == 0)
        {
          τ = Garden.TreeEmpty<Point3d>();
          return Result.Nothing;
        }
        τ = Garden.TreeFromPears(a);
        return Result.Success;
      }

      // Removes the newest point and rebuilds the display in the default styles, joining the
      // remaining points in order.
      static void UndoPear(ref List<Pear<Point3d>> a, ref CustomDisplay b)
      {
        if (a.Count == 0)
          return;
        a.RemoveAt(a.Count - 1);

        b.Clear();
        for (int i = 0; i < a.Count; i++)
        {
          b.AddPoint(a[i].Item);
          if (i > 0)
            b.AddLine(new Line(a[i - 1].Item, a[i].Item));
        }
      }
    }

    /// <summary>
    /// Collects points that can be pulled onto a snap grid. The Orthogonal and Triangular options
    /// build a grid from the points picked so far; Unconstrained removes it. With a grid, each pick
    /// is moved by the grid's ProjectToSpace and then its ProjectToVertex, and the preview shows
    /// the pulled location whenever it differs from the cursor. Enter ends with Result.Nothing if
    /// no point exists, otherwise Success.
    /// </summary>
    public static Result GetConstrainedPoints(out Point3d[] points)
    {
      var ps = new Point3d[0];

      // grid, picked and pulled live across passes, so each new getter's handlers keep using the
      // current grid.
      SnapGrid? grid = null;
      var picked = Point3d.Unset;
      var pulled = Point3d.Unset;

      while (true)
      {
        var getter = new GetPoint();
        getter.AcceptNothing(true);
        // Undo is offered only when there is a point to remove.
        getter.AcceptUndo(ps.Length != 0);
        getter.MouseMove += (sender, e) =>
        {
          picked = e.Point;
          pulled = picked;
          if (grid != null)
          {
            pulled = grid.ProjectToSpace(pulled);
            pulled = grid.ProjectToVertex(pulled);
          }
        };
        getter.DynamicDraw += (sender, e) =>
        {
          grid?.Draw(e.Viewport, e.Display, Feedback, 1);

          if (picked != pulled)
            e.Display.DrawPoint(pulled);

          foreach (var p in ps)
            e.Display.DrawPoint(p);
        };
        getter.SetCommandPrompt("Location of " + (ps.Length + 1).ToEnglishOrdinal() + " point.");

        // Snap and construction points are set from the current list; a fresh getter on each pass
        // keeps them in step with Undo.
        getter.ClearSnapPoints();
        getter.ClearConstructionPoints();
        if (ps.Length != 0)
        {
          getter.SetBasePoint(ps.Last(), true);
          getter.DrawLineFromPoint(ps.Last(), true);
          getter.AddSnapPoints(ps);
          getter.AddConstructionPoints(ps);
        }

        getter.AddOption("Unconstrained");
        getter.AddOption("Orthogonal");
        getter.AddOption("Triangular");
        switch (getter.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            points = ps;
            return points.Length == 0 ? Result.Nothing : Result.Success;

          case GetResult.Point:
            // The pull is recomputed from the final point, so typed coordinates, which raise no
            // MouseMove, are pulled as well.
            picked = getter.Point();
            pulled = picked;
            if (grid != null)
            {
              pulled = grid.ProjectToSpace(pulled);
              pulled = grid.ProjectToVertex(pulled);
            }
            ps = ps.Append(pulled);
            continue;

          case GetResult.Undo:
            ps = ps.RemoveAt(ps.Length - 1);
            continue;

          case GetResult.Option:
            switch (getter.Option().EnglishName)
            {
              case "Unconstrained":
                grid = null;
                break;

              case "Orthogonal":
                // If Pick returns null, the previous grid stays, so a failed grid build does not
                // drop an existing constraint.
                grid = SnapGridOrthogonal.Pick(ps) ?? grid;
                break;

              case "Triangular":
                grid = SnapGridTriangular.Pick(ps) ?? grid;
                break;

              case "Hexagonal":
                break;
            }
            continue;
        }

        // Any other result, Escape included, cancels.
        points = null!;
        return Result.Cancel;
      }
    }

    /// <summary>
    /// Wraps Rhino's GetPolyline with four prompts and refuses to start while another get is
    /// active.
    /// </summary>
    public static Result GetPolyline(out Polyline line,
      string promptFirstPoint = "Start of polyline", string promptSecondPoint = "Second point of polyline",
      string promptThirdPoint = "Third point of polyline", string promptFourthPoint = "Fourth point of polyline")
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        line = null!;
        return Result.Cancel;
      }
      var getter = new GetPolyline
      {
        FirstPointPrompt = promptFirstPoint,
        SecondPointPrompt = promptSecondPoint,
        ThirdPointPrompt = promptThirdPoint,
        FourthPointPrompt = promptFourthPoint
      };
      return getter.Get(out line);
    }
    /// <summary>
    /// Repeats GetPolyline with ordinal prompts, drawing each accepted polyline through a
    /// CustomDisplay as a polyline curve. Cancel or Nothing ends the loop, with Success if at least
    /// one polyline was collected and Result.Nothing otherwise.
    /// </summary>
    public static Result GetPolylines(out Polyline[] polylines)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        polylines = null!;
        return Result.Cancel;
      }
      polylines = new Polyline[0];
      using (var display = new CustomDisplay(true))
      {
        while (true)
        {
          Result result = GetPolyline(out var line,
            "Start point for " + (polylines.Length + 1).ToEnglishOrdinal() + " polyline",
            "Second point for " + (polylines.Length + 1).ToEnglishOrdinal() + " polyline",
            "Third point for " + (polylines.Length + 1).ToEnglishOrdinal() + " polyline",
            "Fourth point for " + (polylines.Length + 1).ToEnglishOrdinal() + " polyline");

          switch (result)
          {
            case Result.Success:
              polylines = polylines.Append(line);
              display.AddCurve(line.ToPolylineCurve());
              RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
              break;
            case Result.Cancel:
            case Result.Nothing:
              return polylines.Length == 0 ? Result.Nothing : Result.Success;
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the four corners from RhinoGet.GetRectangle as a Rectangle3d on a plane centred at
    /// the corners' average, with axes along the first two edges. For corners (0,0), (4,0), (4,2),
    /// (0,2), the plane sits at (2,1) with world X and Y axes; corner 0 has parameters (-2,-1) and
    /// corner 2 has (2,1), so the result spans [-2,2] by [-1,1]. An optional prompt replaces
    /// Rhino's default first-point prompt.
    /// </summary>
    public static Result GetRectangle(out Rectangle3d rectangle, string? promptFirstPoint = null)
    {
      var rc = string.IsNullOrWhiteSpace(promptFirstPoint) ?
        RhinoGet.GetRectangle(out var corners) :
        RhinoGet.GetRectangle(promptFirstPoint, out corners);

      if (rc != Result.Success)
      {
        rectangle = Rectangle3d.Unset;
        return rc;
      }

      var e = corners[1] - corners[0];
      var f = corners[3] - corners[0];
      // The average of the four corners, which is the rectangle's centre.
      var o = 0.25 * corners[0] + 0.25 * corners[1] + 0.25 * corners[2] + 0.25 * corners[3];

      // When all corners coincide, the result is a zero-size rectangle at corner 0 with world XY
      // orientation.
      if (e.IsZero && f.IsZero)
      {
        rectangle = new Rectangle3d(new Plane(corners[0], Vector3d.XAxis, Vector3d.YAxis), 0, 0);
        return Result.Success;
      }

      // When one edge has collapsed, a perpendicular stands in so the plane is still defined.
      if (e.IsZero)
        e = f.CreatePerpendicular();

      if (f.IsZero)
        f = e.CreatePerpendicular();

      var u = new Plane(o, e, f);
      u.ClosestParameter(corners[0], out double xR0, out double yR0);
      u.ClosestParameter(corners[2], out double xR2, out double yR2);
      // Opposite corners 0 and 2 are sorted per axis so both intervals increase.
      Maths.Sort(ref xR0, ref xR2);
      Maths.Sort(ref yR0, ref yR2);
      var yrH = new Interval(xR0, xR2);
      var xR1 = new Interval(yR0, yR2);
      rectangle = new Rectangle3d(u, yrH, xR1);
      return Result.Success;
    }
    /// <summary>
    /// Builds a set of rectangles that attach to edges of earlier ones. An EdgeTracker follows
    /// every edge, each mouse move recomputes the candidate next rectangle through FindNext, and a
    /// click commits it. A typed number fixes the width of later rectangles until ClearWidth.
    /// Rebase adds a freely drawn rectangle and Undo removes the newest one. Enter ends with every
    /// rectangle; Escape returns Cancel and a null array.
    /// </summary>
    public static Result GetAdjacentRectangles(out Rectangle3d[]? rectangles)
    {
      rectangles = null;

      Result rc = GetRectangle(out Rectangle3d rectangle);
      if (rc != Result.Success)
        return rc;

      var rvec = new List<Rectangle3d>() { rectangle };
      var tracker = new EdgeTracker();

      void Track(Rectangle3d rec)
      {
        tracker.Add(rec.Corner(0), rec.Corner(1));
        tracker.Add(rec.Corner(1), rec.Corner(2));
        tracker.Add(rec.Corner(2), rec.Corner(3));
        tracker.Add(rec.Corner(3), rec.Corner(0));
      }
      void TrackAll()
      {
        foreach (var rec in rvec)
          Track(rec);
      }
      Track(rectangle);

      // next is the candidate shown in the preview and committed on a click; it is Unset when no
      // edge was found.
      Rectangle3d next = Rectangle3d.Unset;
      // NaN means no width constraint; any typed value replaces the width derived from the cursor.
      double nextWidthConstraint = double.NaN;

      while (true)
      {
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

        var gp = new GetPoint();
        // The local handlers are attached to a fresh getter on each pass and read next, rvec and
        // the tracker through the closure.
        gp.MouseMove += OnMouse;
        gp.DynamicDraw += Display;
        gp.DynamicDraw += TrackCrossEdge;
        gp.AcceptNothing(true);
        // Zero is not accepted as a width.
        gp.AcceptNumber(true, false);
        gp.AcceptUndo(rvec.Count > 1);
        gp.AddOption("Rebase");
        if (!double.IsNaN(nextWidthConstraint))
          gp.AddOption("ClearWidth");
        gp.SetCommandPrompt($"Coincidence point for {(rvec.Count + 1).ToEnglishOrdinal()} rectangle or width.");
        foreach (var rec in rvec)
        for (int j = 0; j < 4; j++) 
          gp.AddSnapPoint(rec.Corner(j));

        switch (gp.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            rectangles = rvec.ToArray();
            return rectangles.Length == 0 ? Result.Cancel : Result.Success;

          case GetResult.Point:
            // Crossing state is reset after each click, so the next rectangle needs fresh edge
            // crossings.
            tracker.Wipe();
            // A click without a candidate, for example before the mouse has moved, adds nothing.
            if (next.IsValid)
            {
              rvec.Add(next);
              Track(next);
            }

            continue;

          case GetResult.Number:
            nextWidthConstraint = gp.Number();
            continue;

          case GetResult.Option:

            string o = gp.Option().EnglishName;
            switch (o)
            {
              case "Rebase":
                tracker.Wipe();
                // While the nested rectangle getter runs, the existing rectangles are drawn
                // through a temporary display because this loop's DynamicDraw is inactive.
                using (var disp = new CustomDisplay(true))
                {
                  foreach (var c in rvec)
                    disp.AddPolygon(c.ToPolyline(), Feedback, Feedback, false, true);

                  Result q = GetRectangle(out var rectangle2, "Start of newly oriented rectangle.");
                  if (q == Result.Success)
                  {
                    rvec.Add(rectangle2);
                    Track(rectangle2);
                  }
                }
                continue;

              case "ClearWidth":
                nextWidthConstraint = double.NaN;
                continue;
            }

            // Other option names are ignored and the prompt repeats.
            continue;

          case GetResult.Undo:
            // EdgeTracker cannot remove single edges, so it is emptied and refilled from the
            // remaining rectangles.
            rvec.RemoveAt(rvec.Count - 1);
            tracker.Wipe();
            tracker.Clear();
            TrackAll();
            continue;

          default:
            return Result.Cancel;
        }
      }

      // Feeds the move to the tracker first, so FindNext sees the crossing state for this move.
      void OnMouse(object sender, GetPointMouseEventArgs e)
      {
        tracker.Update(e);
        FindNext(e.Point);
      }

      // Chooses the edge the next rectangle grows from, in priority order. First comes an edge the
      // cursor trail has crossed repeatedly, then the closest edge whose span contains the
      // cursor's perpendicular foot, then the closest edge by segment distance. The chosen edge's
      // endpoints and the cursor go to RectangleFrom3Points with the current width constraint.
      void FindNext(Point3d ρ)
      {
        double minD = double.PositiveInfinity;
        var minE = Line.Unset;

        // A crossing valence above one pins the rectangle to that edge regardless of where the
        // cursor is now.
        if (tracker.CrossingValence > 1)
        {
          next = RectangleFrom3Points(tracker.CrossingEdge.From, tracker.CrossingEdge.To, ρ, nextWidthConstraint);
          return;
        }

        // Edges whose span contains the projection of the cursor.
        foreach (var q in rvec)
        {
          TestProjection(q.Corner(0), q.Corner(1));
          TestProjection(q.Corner(1), q.Corner(2));
          TestProjection(q.Corner(2), q.Corner(3));
          TestProjection(q.Corner(3), q.Corner(0));
        }

        // A cursor beside any edge wins over the distance fallback, even if a corner is closer.
        if (minE.IsValid)
        {
          next = RectangleFrom3Points(minE.From, minE.To, ρ, nextWidthConstraint);
          return;
        }

        // Distance measurement
        foreach (var q in rvec)
        {
          TestDistance(q.Corner(0), q.Corner(1));
          TestDistance(q.Corner(1), q.Corner(2));
          TestDistance(q.Corner(2), q.Corner(3));
          TestDistance(q.Corner(3), q.Corner(0));
        }

        if (minE.IsValid)
        {
          next = RectangleFrom3Points(minE.From, minE.To, ρ, nextWidthConstraint);
          return;
        }
        next = Rectangle3d.Unset;

        // Accepts only edges whose closest parameter lies within [0,1], with a 1e-12 tolerance.
        // Ties go to the edge tested later, since only a strictly greater distance is rejected.
        void TestProjection(Point3d α, Point3d β)
        {
          var line = new Line(α, β);
          double t = line.ClosestParameter(ρ);
          if (t < -1e-12 || t > 1.0 + 1e-12)
            return;

          double distance = line.PointAt(t).DistanceTo(ρ);
          if (distance > minD) return;
          minD = distance;
          minE = line;
        }

        // Fallback when the cursor lies past the ends of every edge, for example diagonally beyond
        // a corner; the distance is measured to the finite segment.
        void TestDistance(Point3d α, Point3d β)
        {
          var line = new Line(α, β);
          double distance = line.DistanceTo(ρ, true);
          if (distance > minD) return;
          minD = distance;
          minE = line;
        }
      }
      // Draws every committed rectangle in the feedback colour.
      void Display(object sender, GetPointDrawEventArgs e)
      {
        foreach (var rec in rvec)
          e.Display.DrawPolyline(rec.ToPolyline(), Feedback);
      }
      // Draws the candidate rectangle in a thicker line, then the pinned crossing edge if there is
      // one.
      void TrackCrossEdge(object sender, GetPointDrawEventArgs e)
      {
        if (next.IsValid)
          e.Display.DrawPolyline(next.ToPolyline(), Feedback, 2);
        tracker.DrawEdge(e.Display);
      }
    }
    /// <summary>
    /// a is the corner, b fixes the X axis and its length, and c fixes the side and the width. The
    /// plane's Y axis is built from c - a, so c never has a negative Y parameter; without a width
    /// the rectangle grows toward c. For a=(0,0,0), b=(4,0,0), c=(1,3,0) the result is 4 by 3 from
    /// a, and passing width 2 gives 4 by 2. An invalid input point returns Rectangle3d.Unset.
    /// </summary>
    public static Rectangle3d RectangleFrom3Points(Point3d a, Point3d b, Point3d c, double width = double.NaN)
    {
      if (!a.IsValid || !b.IsValid || !c.IsValid)
        return Rectangle3d.Unset;

      // Degeneracy: collapse the missing vector to the other, or default an axis if both are zero.
      var e = b - a;
      var f = c - a;
      if (e.IsZero)
      {
        if (f.IsZero) { e = Vector3d.XAxis; f = Vector3d.YAxis; }
        else          { e = f.CreatePerpendicular(); }
      }
      else if (f.IsZero) 
      { 
        f = e.CreatePerpendicular(); 
      }

      // The plane orthonormalises e and f, so X runs from a toward b and Y is the part of a-to-c
      // perpendicular to it.
      var o = new Plane(a, e, f);
      // Only b's X parameter and c's Y parameter are used: the edge length and the perpendicular
      // distance of c from line ab.
      o.ClosestParameter(b, out double xR0, out double _);
      o.ClosestParameter(c, out _, out double yR0);

      if (!double.IsNaN(width))
        yR0 = width;

      var xR1 = new Interval(0, xR0);
      var yR1 = new Interval(0, yR0);
      return new Rectangle3d(o, xR1, yR1);
    }

    /// <summary>
    /// Picks one transform with a preview list of its own, which the finally block clears however
    /// the picker ends.
    /// </summary>
    public static Result GetTransform(ref TransformType type, out Transform transform)
    {
      // Single-use wrapper — `GetTransforms` calls the private core overload
      // directly so its preview session spans every per-transform invocation.
      var previews = new TransformPreviewList();
      try
      {
        return GetTransform(previews, ref type, out transform);
      }
      finally
      {
        previews.Clear();
      }
    }
    /// <summary>
    /// Dispatches on type to a picker. A picker returns Result.UnknownCommand after an option has
    /// changed type, and this method then recurses with the new type. All starts with translation,
    /// Rotation3D shares the rotation picker, and both Reflect and Orient types use the orient
    /// picker. A value outside the enum gives Result.Nothing with a default transform.
    /// </summary>
    private static Result GetTransform(TransformPreviewList previews, ref TransformType type, out Transform transform)
    {
      Result rc;
      switch (type)
      {
        case TransformType.All:
        case TransformType.Translation:
          rc = GetTranslation(previews, ref type, out transform);
          if (rc == Result.UnknownCommand)
            return GetTransform(previews, ref type, out transform);
          return rc;

        case TransformType.Rotation2D:
        case TransformType.Rotation3D:
          rc = GetRotation2D(previews, ref type, out transform);
          if (rc == Result.UnknownCommand)
            return GetTransform(previews, ref type, out transform);
          return rc;

        case TransformType.Dilate1D:
        case TransformType.Dilate2D:
        case TransformType.Dilate3D:
          rc = GetDilation3D(previews, ref type, out transform);
          if (rc == Result.UnknownCommand)
            return GetTransform(previews, ref type, out transform);
          return rc;

        case TransformType.Reflect2D:
        case TransformType.Reflect3D:
        case TransformType.Orient2D:
        case TransformType.Orient3D:
          rc = GetOrient2D(previews, ref type, out transform);
          if (rc == Result.UnknownCommand)
            return GetTransform(previews, ref type, out transform);
          return rc;
      }
      transform = default;
      return Result.Nothing;
    }

    /// <summary>
    /// Collects transforms until a picker reports Result.Nothing; Cancel discards the whole list.
    /// type is shared by reference across iterations, so switching to Rotate keeps rotating for the
    /// following transforms. Promoted previews accumulate in one list, so earlier transforms stay
    /// drawn in grey.
    /// </summary>
    public static Result GetTransforms(ref TransformType type, out Transform[] transforms)
    {
      transforms = null!;

      var previews = new TransformPreviewList();
      var list = new List<Transform>();
      try
      {
        while (true)
        {
          Result rc = GetTransform(previews, ref type, out var transform);
          if (rc == Result.Nothing)
            break;
          if (rc == Result.Cancel)
            return Result.Cancel;

          list.Add(transform);
        }

        transforms = list.ToArray();
        return transforms.Length == 0 ? Result.Nothing : Result.Success;
      }
      finally
      {
        previews.Clear();
      }
    }

    /// <summary>
    /// Adds the four type-switch options to a first prompt; HarvestType turns the chosen name back
    /// into a type.
    /// </summary>
    private static void AppendTypes(GetPoint getter)
    {
      getter.AddOption("Move");
      getter.AddOption("Rotate");
      getter.AddOption("Scale");
      getter.AddOption("Orient");
    }
    /// <summary>
    /// Maps an option name to a transform type, ignoring case; unknown names map to All.
    /// </summary>
    private static TransformType HarvestType(CommandLineOption option)
    {
      switch (option.EnglishName.ToLowerInvariant())
      {
        case "move": return TransformType.Translation;
        case "rotate": return TransformType.Rotation2D;
        case "scale": return TransformType.Dilate3D;
        case "mirror": return TransformType.Reflect2D;
        case "orient": return TransformType.Orient2D;
        default: return TransformType.All;
      }
    }
    /// <summary>
    /// Asks for a start point, then an end point; the result translates by end minus start. The
    /// preview line with an arrowhead follows the cursor and is promoted to the committed previews
    /// on success.
    /// </summary>
    private static Result GetTranslation(TransformPreviewList previews, ref TransformType type, out Transform transform)
    {
      transform = default;

      var base_Point = new GetPoint();
      AppendTypes(base_Point);
      base_Point.AcceptNothing(true);
      base_Point.SetCommandPrompt("Translation start");
      base_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);

      switch (base_Point.Get())
      {
        case GetResult.Option:
          // A type option restarts the dispatch with the new type through Result.UnknownCommand.
          var bvalue = HarvestType(base_Point.Option());
          if (bvalue != TransformType.All)
          {
            type = bvalue;
            return Result.UnknownCommand;
          }
          goto case GetResult.Point;

        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          var disp_Point = new GetPoint();
          disp_Point.AcceptNothing(true);
          disp_Point.SetCommandPrompt("Translation motion");
          disp_Point.SetBasePoint(base_Point.Point(), true);
          disp_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
          // Rebuilt on every move: a marker at the start and a line to the cursor with an
          // arrowhead at its end.
          disp_Point.MouseMove += (sender, e) => previews.Intermediate = TransformPreview.Empty
            .Add(base_Point.Point())
            .Add(new Line(base_Point.Point(), e.Point), 1);

          switch (disp_Point.Get())
          {
            case GetResult.Nothing:
              // Discards the in-progress preview so later prompts do not draw it.
              previews.Intermediate = null;
              return Result.Nothing;

            case GetResult.Point:
              transform = Transform.Translation(disp_Point.Point() - base_Point.Point());
              previews.PromoteIntermediate();
              return Result.Success;

            default:
              previews.Intermediate = null;
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Asks for the centre first. Then either a typed angle in degrees rotates about the active
    /// construction plane's normal, or two reference points rotate the direction to the first onto
    /// the direction to the second about the centre. A typed 90 becomes π/2 radians.
    /// </summary>
    private static Result GetRotation2D(TransformPreviewList previews, ref TransformType type, out Transform transform)
    {
      transform = default;

      var base_Point = new GetPoint();
      base_Point.AcceptNothing(true);
      base_Point.SetCommandPrompt("Centre of rotation");
      base_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
      AppendTypes(base_Point);

      switch (base_Point.Get())
      {
        case GetResult.Option:
          var bvalue = HarvestType(base_Point.Option());
          if (bvalue != TransformType.All)
          {
            type = bvalue;
            return Result.UnknownCommand;
          }
          goto case GetResult.Point;

        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          var disp_Point = new GetPoint();
          disp_Point.AcceptNothing(true);
          disp_Point.SetCommandPrompt("Angle or first reference point");
          // Zero and negative angles are accepted.
          disp_Point.AcceptNumber(true, true);
          disp_Point.SetBasePoint(base_Point.Point(), true);
          disp_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
          disp_Point.MouseMove += (sender, e) => previews.Intermediate = TransformPreview.Empty
            .Add(base_Point.Point())
            .Add(new Line(base_Point.Point(), e.Point), 1);

          switch (disp_Point.Get())
          {
            case GetResult.Number:
              var plane  = disp_Point.View().ActiveViewport.ConstructionPlane();
              var angle  = disp_Point.Number();
              transform  = Transform.Rotation(angle * (Math.PI / 180), plane.Normal, base_Point.Point());
              return Result.Success;

            case GetResult.Nothing:
              previews.Intermediate = null;
              return Result.Nothing;

            case GetResult.Point:
              var bect_Point = new GetPoint();
              bect_Point.AcceptNothing(true);
              bect_Point.SetCommandPrompt("Second reference point");
              bect_Point.SetBasePoint(base_Point.Point(), true);
              bect_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
              bect_Point.MouseMove += (sender, e) =>
              {
                // Preview arc on the construction plane moved to the centre. Its radius is the
                // distance from the centre to the first reference point's projection, and it
                // sweeps from the first reference angle to the cursor angle; a first reference at
                // (1,0) and a cursor at (0,1) give a quarter arc from 0 to π/2.
                var pl = e.Viewport.ConstructionPlane();
                pl.Origin = base_Point.Point();
                var α       = disp_Point.Point();
                pl.ClosestParameter(α, out var xRo, out var yRo);
                var β       = e.Point;
                pl.ClosestParameter(β, out var α0, out var β0);
                var circle  = new Circle(pl, pl.Origin.DistanceTo(pl.ClosestPoint(disp_Point.Point())));
                var refAngle = new Interval(Atan2(yRo, xRo), Atan2(β0, α0));
                var arc0    = new Arc(circle, refAngle);

                previews.Intermediate = TransformPreview.Empty
                  .Add(base_Point.Point())
                  .Add(disp_Point.Point())
                  .Add(new Line(base_Point.Point(), disp_Point.Point()), 0)
                  .Add(new Line(base_Point.Point(), e.Point), 0)
                  .Add(arc0, 1);
              };

              switch (bect_Point.Get())
              {
                case GetResult.Nothing:
                  previews.Intermediate = null;
                  return Result.Nothing;

                case GetResult.Point:
                  // Rotation from one direction onto the other about the centre. The arc preview
                  // lies on the construction plane, but the rotation uses the full 3D directions.
                  transform = Transform.Rotation(disp_Point.Point() - base_Point.Point(), bect_Point.Point() - base_Point.Point(), base_Point.Point());
                  previews.PromoteIntermediate();
                  return Result.Success;

                default:
                  previews.Intermediate = null;
                  return Result.Cancel;
              }

            default:
              previews.Intermediate = null;
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Asks for the centre first, then either a typed factor or two reference points whose
    /// distances from the centre give the factor. With the centre at the origin, a first reference
    /// 2 units away and a second 5 units away, the factor is 2.5. The second prompt also accepts a
    /// typed factor.
    /// </summary>
    private static Result GetDilation3D(TransformPreviewList previews, ref TransformType type, out Transform transform)
    {
      transform = default;

      var base_Point = new GetPoint();
      base_Point.AcceptNothing(true);
      base_Point.SetCommandPrompt("Centre of scaling");
      base_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
      AppendTypes(base_Point);

      switch (base_Point.Get())
      {
        case GetResult.Option:
          var bvalue = HarvestType(base_Point.Option());
          if (bvalue != TransformType.All)
          {
            type = bvalue;
            return Result.UnknownCommand;
          }
          goto case GetResult.Point;

        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          var disp_Point = new GetPoint();
          disp_Point.AcceptNothing(true);
          disp_Point.SetCommandPrompt("Scaling factor or first reference point");
          // Zero is refused as a scale factor; negative factors pass through unchanged.
          disp_Point.AcceptNumber(true, false);
          disp_Point.SetBasePoint(base_Point.Point(), true);
          disp_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
          // Preview circle centred on the base point and passing through the cursor, with an
          // arrowed radius line.
          disp_Point.MouseMove += (sender, e) => previews.Intermediate = TransformPreview.Empty
            .AddViewPortCircle(e.Viewport, base_Point.Point(), e.Point);

          switch (disp_Point.Get())
          {
            case GetResult.Number:
              var scale = disp_Point.Number();
              transform = Transform.Scale(base_Point.Point(), scale);
              previews.Intermediate = null;
              return Result.Success;

            case GetResult.Nothing:
              previews.Intermediate = null;
              return Result.Nothing;

            case GetResult.Point:
              var bect_Point = new GetPoint();
              bect_Point.AcceptNothing(true);
              bect_Point.AcceptNumber(true, false);
              bect_Point.SetBasePoint(base_Point.Point(), true);
              bect_Point.SetCommandPrompt("Second reference point");
              bect_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
              bect_Point.MouseMove += (sender, e) =>
              {
                previews.Intermediate = TransformPreview.Empty
                  .AddViewPortCircle(e.Viewport, base_Point.Point(), disp_Point.Point())
                  .AddViewPortCircle(e.Viewport, base_Point.Point(), e.Point);
              };

              switch (bect_Point.Get())
              {
                case GetResult.Number:
                  var factr = bect_Point.Number();
                  transform = Transform.Scale(base_Point.Point(), factr);
                  previews.Intermediate = null;
                  return Result.Success;

                case GetResult.Nothing:
                  previews.Intermediate = null;
                  return Result.Nothing;

                case GetResult.Point:
                  // The ratio of the second reference distance to the first.
                  transform = Transform.Scale(base_Point.Point(), base_Point.Point().DistanceTo(bect_Point.Point()) / base_Point.Point().DistanceTo(disp_Point.Point()));
                  previews.PromoteIntermediate();
                  return Result.Success;

                default:
                  previews.Intermediate = null;
                  return Result.Cancel;
              }

            default:
              previews.Intermediate = null;
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Picks a reference axis from two points, then one more point. The result rotates the
    /// reference direction onto the direction from the reference start to that point, about the
    /// reference start. This is the same construction as the two-point rotation: the target start
    /// point contributes only its direction, and the preview is the same arc as in GetRotation2D.
    /// </summary>
    private static Result GetOrient2D(TransformPreviewList previews, ref TransformType type, out Transform transform)
    {
      transform = default;

      var base_Point = new GetPoint();
      base_Point.AcceptNothing(true);
      base_Point.SetCommandPrompt("Start of reference axis");
      base_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
      AppendTypes(base_Point);

      switch (base_Point.Get())
      {
        case GetResult.Option:
          var bvalue = HarvestType(base_Point.Option());
          if (bvalue != TransformType.All)
          {
            type = bvalue;
            return Result.UnknownCommand;
          }
          goto case GetResult.Point;

        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          var disp_Point = new GetPoint();
          disp_Point.AcceptNothing(true);
          disp_Point.SetCommandPrompt("End of reference axis");
          disp_Point.SetBasePoint(base_Point.Point(), true);
          disp_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
          disp_Point.MouseMove += (sender, e) => previews.Intermediate = TransformPreview.Empty
            .Add(base_Point.Point())
            .Add(new Line(base_Point.Point(), e.Point), 1);

          switch (disp_Point.Get())
          {
            case GetResult.Nothing:
              previews.Intermediate = null;
              return Result.Nothing;

            case GetResult.Point:
              var bect_Point = new GetPoint();
              bect_Point.AcceptNothing(true);
              bect_Point.SetCommandPrompt("Start of target axis");
              bect_Point.DynamicDraw += (sender, e) => previews.Draw(e.Display);
              bect_Point.MouseMove += (sender, e) =>
              {
                var pl = e.Viewport.ConstructionPlane();
                pl.Origin = base_Point.Point();
                var α = disp_Point.Point();
                pl.ClosestParameter(α, out var xRo, out var yRo);
                var β = e.Point;
                pl.ClosestParameter(β, out var α0, out var β0);
                var circle = new Circle(pl, pl.Origin.DistanceTo(pl.ClosestPoint(disp_Point.Point())));
                var refAngle = new Interval(Atan2(yRo, xRo), Atan2(β0, α0));
                var arc0 = new Arc(circle, refAngle);

                previews.Intermediate = TransformPreview.Empty
                  .Add(base_Point.Point())
                  .Add(disp_Point.Point())
                  .Add(new Line(base_Point.Point(), disp_Point.Point()), 0)
                  .Add(new Line(base_Point.Point(), e.Point), 0)
                  .Add(arc0, 1);
              };

              switch (bect_Point.Get())
              {
                case GetResult.Nothing:
                  previews.Intermediate = null;
                  return Result.Nothing;

                case GetResult.Point:
                  transform = Transform.Rotation(
                    disp_Point.Point() - base_Point.Point(),
                    bect_Point.Point() - base_Point.Point(),
                    base_Point.Point());
                  previews.PromoteIntermediate();
                  return Result.Success;

                default:
                  previews.Intermediate = null;
                  return Result.Cancel;
              }

            default:
              previews.Intermediate = null;
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Three prompts: the base start, the base end with a rubber band, then the apex with the base
    /// and both sides previewed. Enter at any prompt gives Result.Nothing and discards the partial
    /// triangle; Escape gives Cancel.
    /// </summary>
    public static Result GetTriangle(out Triangle triangle,
      string promptFirstPoint = "Start of triangle base", string promptSecondPoint = "End of triangle base",
      string promptThirdPoint = "Third point of triangle")
    {
      triangle = default;

      var gp = new GetPoint();
      gp.AcceptNothing(true);
      gp.SetCommandPrompt(promptFirstPoint);
      switch (gp.Get())
      {
        case GetResult.NoResult:
        case GetResult.Nothing:
          return Result.Nothing;

        case GetResult.Point:
          var incr = new GetPoint();
          incr.AcceptNothing(true);
          incr.SetCommandPrompt(promptSecondPoint);
          incr.SetBasePoint(gp.Point(), true);
          incr.DrawLineFromPoint(gp.Point(), true);
          switch (incr.Get())
          {
            case GetResult.NoResult:
            case GetResult.Nothing:
              return Result.Nothing;

            case GetResult.Point:
              var line = new Line(gp.Point(), incr.Point());

              var thrd = new GetPoint();
              thrd.AcceptNothing(true);
              thrd.SetCommandPrompt(promptThirdPoint);
              // The base endpoints are snap targets for the apex.
              thrd.AddSnapPoint(line.From);
              thrd.AddSnapPoint(line.To);
              thrd.DynamicDraw += (sender, e) =>
              {
                e.Display.DrawLine(line, Feedback, 2);
                e.Display.DrawLine(line.To, e.CurrentPoint, Feedback, 2);
                e.Display.DrawLine(line.From, e.CurrentPoint, Feedback, 2);
              };

              switch (thrd.Get())
              {
                case GetResult.NoResult:
                case GetResult.Nothing:
                  return Result.Nothing;

                case GetResult.Point:
                  triangle = new Triangle(line.From, line.To, thrd.Point());
                  return Result.Success;

                default:
                  return Result.Cancel;
              }

            default:
              return Result.Cancel;
          }

        default:
          return Result.Cancel;
      }
    }
    /// <summary>
    /// Repeats GetTriangle and draws each accepted triangle's three edges through a CustomDisplay.
    /// Enter ends with Success if there is at least one triangle; Enter with none, and any other
    /// result, return Cancel with a null array.
    /// </summary>
    public static Result GetTriangles(out Triangle[]? triangles)
    {
      triangles = null;

      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
      {
        return Result.Cancel;
      }

      var tvec = new List<Triangle>();
      using (var disp = new CustomDisplay(true))
      {
        while (true)
        {
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

          Result rc = GetTriangle(out Triangle triangle, 
            "Start of triangle base", "End of triangle base", "Third point of triangle");
          switch(rc)
          {
            case Result.Success:
              tvec.Add(triangle);
              disp.AddLine(triangle.AB);
              disp.AddLine(triangle.BC);
              disp.AddLine(triangle.CA);
              continue;
            
            case Result.Nothing:
              if (tvec.Count == 0)
                return Result.Cancel;
              triangles = tvec.ToArray();
              return Result.Success;

            default:
              return Result.Cancel;
          }
        }
      }
    }
    /// <summary>
    /// Builds a strip of triangles that each share an edge with an earlier one. After the first
    /// triangle, each click sets the new apex, and OnMouse chooses the shared edge. It uses an edge
    /// the cursor trail crossed repeatedly, otherwise the edge of the newest triangle that a ray
    /// from its incentre toward the cursor passes through. Undo removes the newest triangle, Enter
    /// returns all of them and Escape returns Cancel.
    /// </summary>
    public static Result GetTriangleStrip(out Triangle[]? triangles)
    {
      triangles = null;

      Result rc = GetTriangle(out var first, 
          "Start of triangle base", "End of triangle base", "Third point of triangle");
      if (rc != Result.Success)
        return rc;

      var tvec = new List<Triangle>() { first };
      var tracker = new EdgeTracker();
      void Track(Triangle triangle)
      {
        tracker.Add(triangle.AB);
        tracker.Add(triangle.BC);
        tracker.Add(triangle.CA);
      }
      void TrackAll()
      {
        foreach (var t in tvec)
          Track(t);
      }
      Track(first);

      Triangle next = Triangle.Unset;
      while (true)
      {
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

        var gp = new GetPoint();
        gp.AcceptUndo(tvec.Count > 1);
        gp.AcceptNothing(true);
        gp.SetCommandPrompt($"Third point of {(tvec.Count + 1).ToEnglishOrdinal()} triangle");
        gp.MouseMove += OnMouse;
        gp.DynamicDraw += Display;
        // A set removes vertices shared between neighbouring triangles before they become snap
        // points.
        var snaps = new HashSet<Point3d>();
        foreach (var t in tvec)
        {
          snaps.Add(t.A);
          snaps.Add(t.B);
          snaps.Add(t.C);
        }
        gp.AddSnapPoints(snaps.ToArray());

        switch (gp.Get())
        {
          case GetResult.NoResult:
          case GetResult.Nothing:
            triangles = tvec.ToArray();
            return Result.Success;

          case GetResult.Undo:
            // Undo is offered only with more than one triangle, so the first stays; the tracker is
            // rebuilt from the remaining triangles.
            tvec.RemoveAt(tvec.Count - 1);
            tracker.Wipe();
            tracker.Clear();
            TrackAll();
            continue;

          case GetResult.Point:
            tracker.Wipe();
            if (next.IsValid)
            {
              tvec.Add(next);
              Track(next);
            }
            continue;

          default:
            return Result.Cancel;
        }
      }

      void OnMouse(object sender, GetPointMouseEventArgs e)
      {
        tracker.Update(e);

        if (tracker.CrossingValence > 1)
        {
          // A repeatedly crossed edge takes priority; the triangle is built as the apex, the edge
          // start, then the edge end.
          next = new Triangle(e.Point, tracker.CrossingEdge.From, tracker.CrossingEdge.To);
          return;
        }

        var last = tvec.Last();
        var plane = new Plane(last.A, last.B, last.C);
        // A ray from the incentre of the newest triangle toward the cursor, projected onto that
        // triangle's plane; the edge the ray leaves through is the one the new triangle attaches
        // to.
        var ray = new Line(last.InCentre, plane.ClosestPoint(e.Point));
        if (Crosses(last.AB))
        {
          // The shared edge is listed in reverse, B then A, so neighbouring triangles run along it
          // in opposite directions; attaching across AB gives (P, B, A).
          next = new Triangle(e.Point, last.B, last.A);
        }
        else if (Crosses(last.BC))
        {
          next = new Triangle(e.Point, last.C, last.B);
        }
        else if (Crosses(last.CA))
        {
          next = new Triangle(e.Point, last.A, last.C);
        }
        else
        {
          // When no edge is crossed, for example when the cursor projects onto the incentre, AB is
          // used.
          next = new Triangle(e.Point, last.B, last.A);
        }

        // An edge counts when the intersection lies within the edge segment and in front of the
        // incentre along the ray; there is no upper bound on the ray parameter.
        bool Crosses(Line edge)
        {
          if (!Intersection.LineLine(edge, ray, out double edgeT, out double rayT))
            return false;
          if (edgeT < 0.0 || edgeT > 1.0)
            return false;
          if (rayT < 0.0)
            return false;
          return true;
        }
      }
      void Display(object sender, GetPointDrawEventArgs e)
      {
        foreach (var t in tvec)
        {
          e.Display.DrawLine(t.AB, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 1);
          e.Display.DrawLine(t.BC, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 1);
          e.Display.DrawLine(t.CA, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 1);
        }
        if (next.IsValid)
        {
          e.Display.DrawLine(next.AB, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 2);
          e.Display.DrawLine(next.BC, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 2);
          e.Display.DrawLine(next.CA, global::Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, 2);
        }
        tracker.DrawEdge(e.Display);
      }
    }

    /// <summary>
    /// Entry point of the tube chain; each overload below asks one question and passes what it has
    /// to the next.
    /// </summary>
    public static Result GetTube(out Tube tube)
    {
      return GetTubeAxis(out tube);
    }
    /// <summary>
    /// Asks for the start of the axis, or offers the FromCircle option to begin from a drawn circle
    /// instead. Enter gives Result.Nothing; anything else gives Cancel.
    /// </summary>
    private static Result GetTubeAxis(out Tube tube)
    {
      var basePoint = new GetPoint();
      basePoint.SetCommandPrompt("Start of tube axis");
      basePoint.AddOption("FromCircle");
      basePoint.AcceptNothing(true);
      switch (basePoint.Get())
      {
        case GetResult.Option: 
          return GetTubeCircle(out tube);

        case GetResult.Nothing:
          tube = default;
          return Result.Nothing;

        case GetResult.Point:
          return GetTubeAxis(out tube, basePoint.Point());
      }

      tube = default;
      return Result.Cancel;
    }
    /// <summary>
    /// Asks for the axis end point. The ConstrainX, ConstrainY and ConstrainZ options toggle a
    /// constraint to a world-axis line through the start. Turning one on turns the others off, and
    /// each toggle reopens the prompt; anything other than an option or a point cancels.
    /// </summary>
    private static Result GetTubeAxis(out Tube tube, Point3d axisStart)
    {
      bool consX = false;
      bool consY = false;
      bool consZ = false;

      while (true)
      {
        var topPoint = new GetPoint();
        topPoint.SetBasePoint(axisStart, true);
        topPoint.SetCommandPrompt("End of tube axis");
        topPoint.AddOption("ConstrainX", consX ? "Yes" : "No");
        topPoint.AddOption("ConstrainY", consY ? "Yes" : "No");
        topPoint.AddOption("ConstrainZ", consZ ? "Yes" : "No");
        if (consX)
          topPoint.Constrain(new Line(axisStart, Vector3d.XAxis));
        else if (consY)
          topPoint.Constrain(new Line(axisStart, Vector3d.YAxis));
        else if (consZ)
          topPoint.Constrain(new Line(axisStart, Vector3d.ZAxis));
        else
          topPoint.DrawLineFromPoint(axisStart, false);

        switch (topPoint.Get())
        {
          case GetResult.Option:
            // Options are told apart by the axis letter in their English names.
            if (topPoint.Option().EnglishName.Contains("X"))
            {
              consX = !consX;
              if (consX) { consY = false; consZ = false; }
            }
            else if (topPoint.Option().EnglishName.Contains("Y"))
            {
              consY = !consY;
              if (consY) { consX = false; consZ = false; }
            }
            else if (topPoint.Option().EnglishName.Contains("Z"))
            {
              consZ = !consZ;
              if (consZ) { consX = false; consY = false; }
            }
            continue;

          case GetResult.Point:
            return GetTubeAxis(out tube, new Line(axisStart, topPoint.Point()));
        }

        break;
      }

      tube = default;
      return Result.Cancel;
    }
    /// <summary>
    /// Asks for the base radius: a typed value (zero allowed, sign dropped) or the distance from a
    /// clicked point to the infinite axis line. The point is picked on the plane through the axis
    /// start, perpendicular to the axis.
    /// </summary>
    private static Result GetTubeAxis(out Tube tube, Line axis)
    {
      var plane = new Plane(axis.From, axis.Direction);

      var baseRadius = new GetPoint();
      baseRadius.SetCommandPrompt("Tube base radius");
      baseRadius.AcceptNumber(true, true);
      baseRadius.SetBasePoint(axis.From, true);
      baseRadius.Constrain(new Plane(axis.From, axis.Direction), false);
      baseRadius.DynamicDraw += (sender, e) =>
      {
        e.Display.DrawLine(axis, Feedback);
        e.Display.DrawPoint(axis.To, Feedback);
        e.Display.DrawCircle(new Circle(plane, e.CurrentPoint.DistanceTo(plane.Origin)), Feedback);
      };

      switch (baseRadius.Get())
      {
        case GetResult.Number:
          return GetTubeAxis(out tube, axis, Abs(baseRadius.Number()));

        case GetResult.Point:
          return GetTubeAxis(out tube, axis, axis.DistanceTo(baseRadius.Point(), false));
      }

      tube = default;
      return Result.Cancel;
    }
    /// <summary>
    /// Asks for the top radius on the plane through the axis end: a typed value, the clicked
    /// distance to the axis, Conical for zero, or Cylindrical to repeat the base radius.
    /// </summary>
    private static Result GetTubeAxis(out Tube tube, Line axis, double radius1)
    {
      var plane1 = new Plane(axis.From, axis.Direction);
      var plane2 = new Plane(axis.To, axis.Direction);

      var topRadius = new GetPoint();
      topRadius.SetCommandPrompt("Tube top radius");
      topRadius.AddOption("Conical");
      topRadius.AddOption("Cylindrical");
      topRadius.AcceptNumber(true, true);
      topRadius.Constrain(plane2, false);
      topRadius.SetBasePoint(plane2.Origin, true);
      topRadius.DynamicDraw += (sender, e) =>
      {
        e.Display.DrawCircle(new Circle(plane1, radius1), Feedback);
        e.Display.DrawCircle(new Circle(plane2, e.CurrentPoint.DistanceTo(plane2.Origin)), Feedback);
        e.Display.DrawLine(axis, Feedback);
        e.Display.DrawPoint(axis.To, Feedback);
      };
      switch (topRadius.Get())
      {
        case GetResult.Number:
          return GetTubeAxis(out tube, axis, radius1, Abs(topRadius.Number()));

        case GetResult.Option:
          if (topRadius.Option().EnglishName == "Conical")
            return GetTubeAxis(out tube, axis, radius1, 0.0);
          if (topRadius.Option().EnglishName == "Cylindrical")
            return GetTubeAxis(out tube, axis, radius1, radius1);
          tube = default;
          return Result.Cancel;

        case GetResult.Point:
          return GetTubeAxis(out tube, axis, radius1, axis.DistanceTo(topRadius.Point(), false));
      }

      tube = default;
      return Result.Cancel;
    }
    /// <summary>
    /// Asks for the wall thickness, then builds the finished Tube. A typed number is used as given,
    /// Shell gives zero, and Solid gives positive infinity. A clicked point gives the base radius
    /// minus its distance from the axis start: with a base radius of 5, a point 3 units out gives a
    /// wall of 2 and one 7 units out gives -2, a wall toward the outside.
    /// </summary>
    private static Result GetTubeAxis(out Tube tube, Line axis, double radius1, double radius2)
    {
      var plane = new Plane(axis.From, axis.Direction);
      var wallRadius = new GetPoint();
      wallRadius.SetCommandPrompt("Tube wall thickness (negative values indicate walls towards the outside)");
      wallRadius.AddOption("Shell");
      wallRadius.AddOption("Solid");
      wallRadius.Constrain(plane, false);
      wallRadius.AcceptNumber(true, true);
      wallRadius.DynamicDraw += (sender, e) =>
      {
        var dynamicTube = new Tube(plane, axis.Length, radius1, radius2, outsideWallThickness(e.CurrentPoint));
        // Only positive radii are drawn, so the collapsed end of a cone and inner circles with no
        // positive radius are skipped.
        if (dynamicTube.Radius1 > 0.0) e.Display.DrawCircle(dynamicTube.Edge(true, true), Feedback);
        if (dynamicTube.Radius2 > 0.0) e.Display.DrawCircle(dynamicTube.Edge(false, true), Feedback);
        if (dynamicTube.Radius1Inner > 0.0) e.Display.DrawCircle(dynamicTube.Edge(true, false), Feedback);
        if (dynamicTube.Radius2Inner > 0.0) e.Display.DrawCircle(dynamicTube.Edge(false, false), Feedback);
        var profile = dynamicTube.Profile;
        // The profile is closed for display by repeating its first point.
        if (!profile.IsClosed)
          profile.Add(profile[0]);
        e.Display.DrawPolyline(profile, Feedback);
      };

      switch (wallRadius.Get())
      {
        case GetResult.Number:
          tube = new Tube(plane, axis.Length, radius1, radius2, wallRadius.Number());
          return Result.Success;

        case GetResult.Option:
          if (wallRadius.Option().EnglishName == "Shell")
          {
            tube = new Tube(plane, axis.Length, radius1, radius2, 0.0);
            return Result.Success;
          }
          if (wallRadius.Option().EnglishName == "Solid")
          {
            tube = new Tube(plane, axis.Length, radius1, radius2, double.PositiveInfinity);
            return Result.Success;
          }
          tube = default;
          return Result.Cancel;

        case GetResult.Point:
          tube = new Tube(plane, axis.Length, radius1, radius2, outsideWallThickness(wallRadius.Point()));
          return Result.Success;

      }
      tube = default;
      return Result.Cancel;

      // Measured from the axis start rather than from the axis line; the point is held to the base
      // plane, where the two distances agree.
      double outsideWallThickness(Point3d point)
      {
        return radius1 - plane.Origin.DistanceTo(point);
      }
    }
    /// <summary>
    /// Draws a circle with RhinoGet.GetCircle, then asks for the tube height from it.
    /// </summary>
    private static Result GetTubeCircle(out Tube tube)
    {
      Result rc = RhinoGet.GetCircle(out var circle);
      if (rc != Result.Success)
      {
        tube = default;
        return rc;
      }

      return GetTubeCircle(out tube, circle);
    }
    /// <summary>
    /// Height along the circle's normal, either typed (zero refused) or the signed distance of a
    /// point held to the normal line. A point below the circle's plane gives a negative height, and
    /// the tube extends the other way.
    /// </summary>
    private static Result GetTubeCircle(out Tube tube, Circle circle1)
    {
      var height = new GetPoint();
      height.SetCommandPrompt("Height of tube");
      height.AcceptNumber(true, false);
      height.Constrain(new Line(circle1.Center, circle1.Normal));
      height.DynamicDraw += (sender, e) =>
      {
        var circle2 = circle1;
        circle2.Center = e.CurrentPoint;
        e.Display.DrawCircle(circle1, Feedback);
        e.Display.DrawCircle(circle2, Feedback);
        e.Display.DrawLine(circle1.PointAt(0), circle2.PointAt(0), Feedback);
      };

      switch(height.Get())
      {
        case GetResult.Number:
          return GetTubeCircle(out tube, circle1, height.Number());

        case GetResult.Point:
          return GetTubeCircle(out tube, circle1, circle1.Plane.DistanceTo(height.Point()));
      }

      tube = default;
      return Result.Cancel;
    }
    private static Result GetTubeCircle(out Tube tube, Circle circle1, double height)
    {
      // The axis runs from the centre to the point at the given height along the circle plane's
      // normal, then the top-radius step continues with the circle's radius as the base radius.
      var axis = new Line(circle1.Center, circle1.Plane.PointAt(0, 0, height));
      return GetTubeAxis(out tube, axis, circle1.Radius);
    }

    /// <summary>
    /// Records edges and detects when the cursor trail crosses one of them in screen space. Each
    /// mouse move forms a segment from the previous cursor position to the current one. Every
    /// stored edge that this segment crosses either raises CrossingValence, if it equals the
    /// current CrossingEdge within 1e-6, or replaces CrossingEdge with valence 1. Moving into
    /// another viewport restarts the trail.
    /// </summary>
    private class EdgeTracker
    {
      private readonly List<Line> _list;
      private Guid _view;

      public EdgeTracker()
      {
        Cursor0 = Point3d.Unset;
        Cursor1 = Point3d.Unset;
        // Wipe runs before _list is assigned; it only resets crossing state, so it does not touch
        // the list.
        Wipe();
        _list = new List<Line>();
        // Guid.Empty marks that no viewport has been seen yet.
        _view = Guid.Empty;
      }

      public Point3d Cursor0 { get; private set; }
      public Point3d Cursor1 { get; private set; }
      public Line CrossingEdge { get; private set; }
      public int CrossingValence { get; private set; }

      public void Wipe()
      {
        CrossingEdge = Line.Unset;
        CrossingValence = 0;
      }
      public void Clear()
      {
        _list.Clear();
      }
      public void Add(Point3d p0, Point3d p1)
      {
        Add(new Line(p0, p1));
      }
      public void Add(Line line)
      {
        // Invalid lines, for example from an Unset corner, are not stored.
        if (line.IsValid)
          _list.Add(line);
      }
      public void DrawEdge(DisplayPipeline display)
      {
        // Only a repeatedly crossed edge is highlighted, matching the valence test the pickers
        // use.
        if (CrossingValence > 1 && CrossingEdge.IsValid)
          display.DrawLine(CrossingEdge, OpenColor.Teal7.ToGdi(), 3);
      }
      public void Update(GetPointMouseEventArgs e)
      {
        if (_view == Guid.Empty)
          _view = e.Viewport.Id;

        // On a viewport change both cursor samples jump to the new point, so no trail spans two
        // views.
        if (_view != e.Viewport.Id)
        {
          _view = e.Viewport.Id;
          Cursor0 = e.Point;
          Cursor1 = e.Point;
          return;
        }

        Cursor0 = Cursor1;
        Cursor1 = e.Point;

        // Transforms world to screen and then drops the heights, so crossings are judged as they
        // appear on screen.
        var xform = e.Viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
        var trail = new Line(Cursor0, Cursor1);
        trail.Transform(xform);
        trail.ToZ = 0.0;
        trail.FromZ = 0.0;
        if (!trail.IsValid)
          return;

        // The newest edges are tested first; within one move each crossed edge either raises the
        // valence or takes over as CrossingEdge.
        for (int i = _list.Count - 1; i >= 0; i--)
        {
          if (!IntersectsTrail(_list[i]))
            continue;

          if (CrossingEdge.EpsilonEquals(_list[i], 1e-6))
            CrossingValence++;
          else
          {
            CrossingEdge = _list[i];
            CrossingValence = 1;
          }
        }

        bool IntersectsTrail(Line edge)
        {
          edge.Transform(xform);
          edge.ToZ = 0.0;
          edge.FromZ = 0.0;
          // Only the middle 80 percent of an edge counts, for example pixels 10 to 90 of a
          // 100-pixel edge, so passing over a shared corner does not count as crossing either
          // edge.
          edge = new Line(edge.PointAt(0.1), edge.PointAt(0.9));
          if (!edge.IsValid)
            return false;

          if (!Intersection.LineLine(edge, trail, out double edgeT, out double trailT))
            return false;

          // Both parameters must lie strictly inside their segments.
          if (!(edgeT > 1e-12 && edgeT < 0.999999999999 && trailT > 1e-12 && trailT < 0.999999999999))
            return false;

          // LineLine gives the closest points, which must coincide for the crossing to count.
          return edge.PointAt(edgeT).DistanceTo(trail.PointAt(trailT)) < 1e-6;
        }
      }
    }

    /// <summary>
    /// Position in unit-disc coordinates plus the point diameter, precomputed so each preview frame
    /// only evaluates the field.
    /// </summary>
    private readonly struct ScalarSample
    {
      public readonly double U, V;
      public readonly float Radius;
      public ScalarSample(double u, double v, float radius) { U = u; V = v; Radius = radius; }
    }

    /// <summary>
    /// Vector counterpart: a unit-disc position plus a line width.
    /// </summary>
    private readonly struct VectorSample
    {
      public readonly double U, V;
      public readonly float Width;
      public VectorSample(double u, double v, float width) { U = u; V = v; Width = width; }
    }

    /// <summary>
    /// One preview arrow: the shaft line, its colour and its screen-space width.
    /// </summary>
    private readonly struct VectorArrow
    {
      public readonly Line Shaft;
      public readonly Color Colour;
      public readonly float Width;
      public VectorArrow(Line shaft, Color colour, float width) { Shaft = shaft; Colour = colour; Width = width; }
    }

    /// <summary>
    /// Immutable preview: each Add returns a new instance with the item appended, so a preview
    /// already stored in a TransformPreviewList is never changed by later building. Each curve has
    /// an arrow code: 1 draws a head at the end and 2 draws heads at both ends.
    /// </summary>
    private sealed class TransformPreview
    {
      private readonly Point3d[] _points;
      private readonly Text3d[] _labels;

      private readonly Curve[] _curves;
      private readonly int[] _arrows;
      /// <summary>
      /// The constructor replaces null arrays with empty ones.
      /// </summary>
      public static TransformPreview Empty => new TransformPreview(null!, null!, null!, null!);
      private TransformPreview(Point3d[] points, Text3d[] labels, Curve[] curves, int[] arrows)
      {
        _points = points ?? Array.Empty<Point3d>();
        _labels = labels ?? Array.Empty<Text3d>();
        _curves = curves ?? Array.Empty<Curve>();
        _arrows = arrows ?? Array.Empty<int>();
      }
      public TransformPreview Add(Point3d point)
        => new TransformPreview(
          _points.Append(point),
          _labels,
          _curves,
          _arrows);
      public TransformPreview Add(Line line, int arrow = 0)
        => Add(new LineCurve(line), arrow);
      public TransformPreview Add(Circle circle, int arrow = 0)
        => Add(new ArcCurve(circle), arrow);
      public TransformPreview Add(Arc arc, int arrow = 0) 
        => Add(new ArcCurve(arc), arrow);
      public TransformPreview Add(Curve curve, int arrow = 0)
        => new TransformPreview(
          _points,
          _labels,
          _curves.Append(curve),
          _arrows.Append(arrow));
      /// <summary>
      /// Circle centred on origin and passing through the radius point. The construction plane is
      /// moved to origin and rotated so that the in-plane direction toward the point's projection
      /// turns onto the true direction, which tilts the circle to pass through points off the
      /// construction plane. Adds an origin marker, an arrowed radius line and the circle.
      /// </summary>
      public TransformPreview AddViewPortCircle(RhinoViewport view, Point3d origin, Point3d radius)
      {
        var rPlane = view.ConstructionPlane();
        rPlane.Origin = origin;
        Vector3d a = rPlane.ClosestPoint(radius) - rPlane.Origin;
        Vector3d b = radius - rPlane.Origin;
        var xform = Transform.Rotation(a, b, origin);
        rPlane.Transform(xform);
        var circle2 = new Circle(rPlane, rPlane.Origin.DistanceTo(radius));

        return Add(origin)
          .Add(new Line(origin, radius), 1)
          .Add(circle2, 0);
      }
      public void Draw(DisplayPipeline display, Color colour)
      {
        if (!_points.IsNullOrEmpty())
          display.DrawPoints(_points, PointStyle.X, 4, colour);
        if (!_curves.IsNullOrEmpty())
        {
          for (int i = 0; i < _curves.Length; i++)
          {
            var c = _curves[i];
            display.DrawCurve(c, colour, 2);
            // Arrowheads sit at the curve ends and point along the tangents; code 2 adds a second
            // head at the start, pointing backwards.
            if (_arrows[i] >= 1) display.DrawArrowHead(c.PointAtEnd, c.TangentAtEnd, colour, 35, 0);
            if (_arrows[i] >= 2) display.DrawArrowHead(c.PointAtStart, -c.TangentAtStart, colour, 35, 0);
          }
        }
      }
    }

    /// <summary>
    /// Committed previews are drawn grey and the one in progress teal. PromoteIntermediate moves
    /// the current preview into the committed list, and Clear empties both.
    /// </summary>
    private sealed class TransformPreviewList
    {
      private readonly List<TransformPreview> _previews = new List<TransformPreview>();
      private static System.Drawing.Color ActiveColour => OpenColor.Teal7.ToGdi();
      private static System.Drawing.Color InactiveColour => OpenColor.Gray7.ToGdi();
      public void Clear()
      {
        _previews.Clear();
        Intermediate = null;
      }
      public void Add(TransformPreview preview)
      {
        _previews.Add(preview);
      }
      public TransformPreview? Intermediate { get; set; }
      public void PromoteIntermediate()
      {
        if (Intermediate != null)
          _previews.Add(Intermediate);
        Intermediate = null;
      }
      public void Draw(DisplayPipeline display)
      {
        for (int i = 0; i < _previews.Count; i++)
        {
          _previews[i].Draw(display, InactiveColour);
        }
        Intermediate?.Draw(display, ActiveColour);
      }
    }


    /// <summary>
    /// Option names map only to All, Translation, Rotation2D, Dilate3D, Reflect2D and Orient2D; the
    /// dispatcher groups the remaining values with these.
    /// </summary>
    public enum TransformType
    {
      All,
      Translation,
      Rotation2D,
      Rotation3D,
      Reflect2D,
      Reflect3D,
      Dilate1D,
      Dilate2D,
      Dilate3D,
      Orient2D,
      Orient3D
    }
  }
}

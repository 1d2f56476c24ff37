/*
 * Turns one obstacle of many input types into one of four ray-casting forms: an unbounded plane, a
 * curve, a mesh, or a brep that may also carry a mesh approximation. Hit tests a finite ray
 * segment against that form. When it finds a hit strictly nearer than the current
 * nearestParameter, it lowers that value and returns true, so callers can share one
 * nearestParameter across all obstacles to find the closest. Bounds is Unset only for planes, and
 * Store and the reader constructor rely on that to decide which fields to write and read.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Arc = Rhino.Geometry.Arc;
using Circle = Rhino.Geometry.Circle;
using Line = Rhino.Geometry.Line;
using Rectangle = Rhino.Geometry.Rectangle3d;
using Brep = Rhino.Geometry.Brep;
using Triangle = Grasshopper2.Types.Shapes.Triangle;

namespace IntersectComponents.Physical
{
    [IoId("00000000-2c4f-4f3a-b0e2-1a3d8c9b56e7")]
    internal sealed class IsovistObstacle : IStorable
    {
      /// <summary>
      /// Position of the source item in the input twig, so reported hit indices point back into the
      /// original list even when other items were skipped.
      /// </summary>
      public readonly int TwigIndex;
      public readonly BoundingBox Bounds;
      private readonly Rhino.Geometry.Plane _plane;
      private readonly Curve _curve;
      private readonly Brep _brep;
      private readonly Mesh _mesh;

      /// <summary>
      /// Only surfaces and breps can end up with two forms: the brep is kept, and a mesh is added
      /// when fast is true. Null input throws ArgumentNullException. Unsupported types and shapes
      /// with invalid bounds throw ArgumentException, which IsovistObstacles turns into a warning.
      /// </summary>
      public IsovistObstacle(int index, object raw, bool fast)
      {
        TwigIndex = index;

        switch (raw)
        {
          case null:
            {
              throw new ArgumentNullException(nameof(raw));
            }

          // Planes are unbounded; they are handled via HitPlane in the Hit() method below.
          case Rhino.Geometry.Plane t:
            {
              // Returning here skips ComputeBounds, which would yield Unset for a plane and
              // trigger the invalid-shape exception.
              _plane = t;
              Bounds = BoundingBox.Unset;

              return;
            }

          // Line, Polyline, Triangle, Rectangle, Circle and Arc below are each wrapped in a Curve,
          // so HitCurve serves all of them.
          case Curve t:
            {
              _curve = t;

              break;
            }

          case Line t:
            {
              _curve = new LineCurve(t);

              break;
            }

          case Polyline t:
            {
              _curve = new PolylineCurve(t);

              break;
            }

          case Triangle t:
            {
              _curve = new PolylineCurve(t.ToPolyline());

              break;
            }

          case Rectangle t:
            {
              _curve = new PolylineCurve(t.ToPolyline());

              break;
            }

          case Circle t:
            {
              _curve = new ArcCurve(t);

              break;
            }

          case Arc t:
            {
              _curve = new ArcCurve(t);

              break;
            }

          case Mesh t:
            {
              _mesh = t;

              break;
            }

          case Box t:
            {
              // One division per side gives a six-quad mesh that matches the box exactly, so no
              // brep is kept.
              _mesh = Mesh.CreateFromBox(t, 1, 1, 1);

              break;
            }

          case SubD t:
            {
              // A SubD keeps only its mesh, so Meshed stays false for it.
              _mesh = Mesh.CreateFromSubD(t);

              break;
            }

          case Surface t:
            {
              _brep = t.ToBrep();

              if (fast)
              {
                // If meshing fails, BrepToMesh returns null and Hit falls back to HitBrep for this
                // obstacle.
                _mesh = BrepToMesh(_brep);
              }

              break;
            }

          case Brep t:
            {
              _brep = t;

              if (fast)
              {
                _mesh = BrepToMesh(_brep);
              }

              break;
            }

          default:
            {
              // Types not listed above are tried as a curve first and then as a brep; only when
              // both conversions return null is the item rejected.
              Curve brokerCurve = Grasshopper2.Parameters.Standard.CurveBroker.ToRhinoCurve(raw);

              if (brokerCurve != null)
              {
                _curve = brokerCurve;

                break;
              }

              Brep brokerBrep = Grasshopper2.Parameters.Standard.SurfaceBroker.ToBrep(raw);

              if (brokerBrep != null)
              {
                _brep = brokerBrep;

                if (fast)
                {
                  _mesh = BrepToMesh(_brep);
                }

                break;
              }

              throw new ArgumentException("Unsupported geometry type.");
            }
        }

        // Every non-plane path reaches this point, so a non-plane obstacle either has valid Bounds
        // or the constructor throws.
        Bounds = ComputeBounds();

        if (!Bounds.IsValid)
        {
          throw new ArgumentException("Supported but invalid shape.");
        }
      }

      /// <summary>
      /// Mirrors Store: a Plane entry means the obstacle is a plane and nothing else is read.
      /// Otherwise Bounds and whichever of Curve, Mesh and Brep were written are restored.
      /// </summary>
      public IsovistObstacle(IReader reader)
      {
        TwigIndex = reader.Integer32("TwigIndex");

        if (reader.HasItem("Plane"))
        {
          _plane = reader.Plane("Plane");
          Bounds = BoundingBox.Unset;

          return;
        }

        Bounds = reader.BoundingBox("Bounds");

        if (reader.HasItem("Curve"))
        {
          _curve = reader.CommonObject("Curve") as Curve;
        }

        if (reader.HasItem("Mesh"))
        {
          _mesh = reader.CommonObject("Mesh") as Mesh;
        }

        if (reader.HasItem("Brep"))
        {
          _brep = reader.CommonObject("Brep") as Brep;
        }
      }

      void IStorable.Store(IWriter writer)
      {
        writer.Integer32("TwigIndex", TwigIndex);

        // Invalid Bounds identifies a plane, because the constructor throws for any other shape
        // whose bounds are invalid.
        if (!Bounds.IsValid)
        {
          writer.Plane("Plane", _plane);

          return;
        }

        writer.BoundingBox("Bounds", Bounds);

        if (_curve is not null)
        {
          writer.CommonObject("Curve", _curve);
        }

        if (_mesh is not null)
        {
          writer.CommonObject("Mesh", _mesh);
        }

        if (_brep is not null)
        {
          writer.CommonObject("Brep", _brep);
        }
      }

      /// <summary>
      /// Converts a <see cref="Brep"/> to a fast triangle mesh for ray-intersection.
      /// Uses <see cref="MeshingParameters.FastRenderMesh"/> to keep per-call cost low.
      /// Returns <c>null</c> on failure or if the brep produces zero faces.
      /// </summary>
      private static Mesh BrepToMesh(Brep brep)
      {
        Mesh[] meshes = brep.ToMeshSafe(MeshingParameters.FastRenderMesh);

        if (meshes.IsNullOrEmpty())
        {
          return null;
        }

        // The pieces are appended into one mesh so that HitMesh needs a single MeshRay call; a
        // join with no faces counts as a failure.
        Mesh joined = new Mesh();

        foreach (Mesh m in meshes)
        {
          joined.Append(m);
        }

        return joined.Faces.Count > 0 ? joined : null;
      }

      private BoundingBox ComputeBounds()
      {
        if (_curve is not null)
        {
          // The precedence here (curve, then mesh, then brep) matches the order in which Hit
          // dispatches.
          return _curve.GetBoundingBox(true);
        }

        if (_mesh is not null)
        {
          return _mesh.GetBoundingBox(true);
        }

        return _brep is not null ? _brep.GetBoundingBox(true) : BoundingBox.Unset;
      }

      public bool IsBounded => Bounds.IsValid;

      /// <summary>
      /// True only for meshed surfaces and breps, which marks obstacles whose hits come from an
      /// approximation of the exact shape.
      /// </summary>
      public bool Meshed => _mesh is not null && _brep is not null;

      /// <summary>
      /// nearestParameter runs along the segment from 0 at the observer to 1 at its end. It is only
      /// ever lowered, and true means this obstacle set the new value.
      /// </summary>
      public bool Hit(Line ray, double tolerance, ref double nearestParameter)
      {
        if (!IsBounded)
        {
          return HitPlane(ray, tolerance, ref nearestParameter);
        }

        // The box test is padded by ten times the tolerance, so hits grazing the box faces are not
        // rejected early.
        if (!Intersection.LineBox(ray, Bounds, tolerance * 10.0, out Interval ip))
        {
          return false;
        }

        // The whole box lies behind the observer.
        if (ip.Max < 0.0)
        {
          return false;
        }

        // A box entered no nearer than the current hit cannot improve it. For example, with
        // nearestParameter 0.4 from an earlier obstacle, a box entered at 0.5 is skipped.
        if (ip.Min >= nearestParameter)
        {
          return false;
        }

        // When both a mesh and a brep exist, only the mesh is tested.
        if (_curve is not null)
        {
          return HitCurve(ray, tolerance, ref nearestParameter);
        }

        if (_mesh is not null)
        {
          return HitMesh(ray, tolerance, ref nearestParameter);
        }

        return _brep is not null && HitBrep(ray, tolerance, ref nearestParameter);
      }

      private bool HitCurve(Line ray, double tolerance, ref double nearestParameter)
      {
        // ParameterB is the parameter on the line, on the same 0 to 1 scale as nearestParameter.
        CurveIntersections results = Intersection.CurveLine(
          _curve,
          ray,
          tolerance,
          tolerance);

        if (results is null || results.Count == 0)
        {
          return false;
        }

        bool intersected = false;

        foreach (IntersectionEvent result in results)
        {
          // Hits at the observer or behind it are ignored, so a curve passing through the observer
          // does not register at parameter 0.
          if (result.ParameterB <= 0.0)
          {
            continue;
          }

          if (result.ParameterB >= nearestParameter)
          {
            continue;
          }

          nearestParameter = result.ParameterB;
          intersected = true;
        }

        return intersected;
      }

      private bool HitBrep(Line ray, double tolerance, ref double nearestParameter)
      {
        LineCurve rayCurve = new LineCurve(ray);
        // A 0 to 1 domain makes the parameters from CurveBrep match the Line parameter used by the
        // other hit tests.
        rayCurve.Domain = new Interval(0.0, 1.0);

        bool result = Intersection.CurveBrep(
          rayCurve,
          _brep,
          tolerance,
          0.01,
          out double[] rayParameters);

        if (!result)
        {
          return false;
        }

        if (rayParameters is null || rayParameters.Length == 0)
        {
          return false;
        }

        bool intersected = false;

        foreach (double hit in rayParameters)
        {
          if (hit >= nearestParameter)
          {
            continue;
          }

          if (hit <= 0.0)
          {
            continue;
          }

          nearestParameter = hit;
          intersected = true;
        }

        return intersected;
      }

      private bool HitMesh(Line ray, double tolerance, ref double nearestParameter)
      {
        // The Ray3d direction is the full segment vector, not a unit vector, so the MeshRay
        // parameter is on the Line's 0 to 1 scale. Values past 1 fail the comparison with
        // nearestParameter, which starts at 1 in Sample.
        Ray3d r = new Ray3d(ray.From, ray.Direction);
        double hit = Intersection.MeshRay(_mesh, r);

        // The validity and positive checks reject MeshRay's negative no-hit result as well as hits
        // at the observer.
        if (RhinoMath.IsValidDouble(hit) && hit > 0.0 && hit < nearestParameter)
        {
          nearestParameter = hit;

          return true;
        }

        return false;
      }

      /// <summary>
      /// Planes have no bounds, so this test runs for every ray. LinePlane gives a parameter on the
      /// infinite line, and the range check keeps only hits between the observer and the current
      /// nearest.
      /// </summary>
      private bool HitPlane(Line ray, double tolerance, ref double nearestParameter)
      {
        if (!Intersection.LinePlane(
          ray,
          _plane,
          out double parameter))
        {
          return false;
        }

        if (parameter > 0.0 && parameter < nearestParameter)
        {
          nearestParameter = parameter;

          return true;
        }

        return false;
      }
    }
}

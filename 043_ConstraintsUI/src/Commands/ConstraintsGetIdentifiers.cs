/*
 * Custom object getter that lets the user pick curves or curve segments one at a time and turns
 * each accepted pick into a constraint identifier, recording its geometry and particle points.
 * GetIdentifiers runs the pick loop. TypeFilter and AllMustBeTheSameType must be set before
 * calling it, and Identifiers, Lines and Arcs are read afterwards. Each accepted pick is also
 * handed to the owning command for feedback drawing.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace ConstraintsUI.Commands
{
  class ConstraintsGetIdentifiers : GetObject
  {
    ConstraintsCreationCmd commandContext;
    RhinoDoc docContext;

    public IdentifierTypes TypeFilter { get; set; } = IdentifierTypes.All;
    /// <summary>
    /// ids and types grow together, one entry per accepted pick; types is the list the sameness
    /// test checks.
    /// </summary>
    List<ConstraintObjectIdentifier> ids = new List<ConstraintObjectIdentifier>();
    List<Point3d> particlePoints = new List<Point3d>();
    List<Point3d> points = new List<Point3d>();
    List<Line> lines = new List<Line>();
    List<Arc> arcs = new List<Arc>();
    List<IdentifierTypes> types = new List<IdentifierTypes>();

    public ConstraintsGetIdentifiers(RhinoDoc doc, ConstraintsCreationCmd cmd)
    {
      this.GeometryFilter = ObjectType.Curve;
      this.GeometryFilter |= ObjectType.Phantom;
      // Pressing Enter with nothing picked ends the loop instead of raising an error.
      AcceptNothing(true);
      this.docContext = doc;
      this.commandContext = cmd;
    }

    public bool AllMustBeTheSameType { get; set; }

    public Result GetIdentifiers(int min, int max, bool byParticlePoints)
    {

      var count = 0;

      while (Get() == GetResult.Object)
      {
        // The newest pick is the last entry in the getter's object list.
        var objRef = Object(ObjectCount - 1);
        if (objRef == null || objRef.Object() == null)
          continue;

        var curve = objRef.CurveParameter(out var param);
        // FindSubObject may replace both curve and objRef with a sub-segment before the type tests
        // run.
        if (curve != null && GetCurveSegment.FindSubObject(curve, param, docContext, ref curve, ref objRef))
        {
          // The arc test comes before the line test. Rejected picks only print a message and leave
          // count unchanged.
          if (curve.TryGetArc(out Arc arc))
          {
            if (TypeFilter.HasFlag(IdentifierTypes.Arc))
            {
              if (!PassesSamenessTest(IdentifierTypes.Arc))
              {
                RhinoApp.WriteLine("All objects should be of the same type");
              }
              else
              {
                ids.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
                commandContext.AddFeedbackDraw(arc);
                types.Add(IdentifierTypes.Arc);
                particlePoints.Add(arc.StartPoint);
                particlePoints.Add(arc.Center);
                particlePoints.Add(arc.EndPoint);
                arcs.Add(arc);
                if (byParticlePoints)
                {
                  count += 3;
                }
                else
                {
                  count++;
                }
              }
            }
            else
            {
              RhinoApp.WriteLine("Arcs are not acceptable input for this constraint");
            }
          }
          else
          {
            // This is checking to see if it's a line.
            if (Utils.TryGetLine(curve, out Line line))
            {
              if (TypeFilter.HasFlag(IdentifierTypes.Line))
              {
                if (!PassesSamenessTest(IdentifierTypes.Line))
                {
                  RhinoApp.WriteLine("All objects should be of the same type");
                }
                else
                {
                  ids.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
                  commandContext.AddFeedbackDraw(line);
                  types.Add(IdentifierTypes.Line);
                  particlePoints.Add(line.From);
                  particlePoints.Add(line.To);
                  lines.Add(line);
                  if (byParticlePoints)
                  {
                    count += 2;
                  }
                  else
                  {
                    count++;
                  }
                }
              }
              else
              {
                RhinoApp.WriteLine("Lines are not acceptable input for this constraint");
              }
            }
            else
            {
              RhinoApp.WriteLine("Not an acceptable input for this constraint");
            }
          }
        }

        // Clears the selection highlight so the next pick starts fresh.
        docContext.Objects.UnselectAll();
        docContext.Views.Redraw();

        if (count >= max)
          break;
      }

      return count >= min && count <= max ? Rhino.Commands.Result.Success : Rhino.Commands.Result.Cancel;
    }

    public ConstraintObjectIdentifier[] Identifiers => ids.ToArray();
    public Point3d[] Points => points.ToArray();
    public Line[] Lines => lines.ToArray();
    public Arc[] Arcs => arcs.ToArray();

    /// <summary>
    /// With the flag set, t must equal every type accepted so far; the first pick always passes
    /// because the list is empty.
    /// </summary>
    private bool PassesSamenessTest(IdentifierTypes t)
    {
      if (!AllMustBeTheSameType)
        return true;

      foreach (var i in types)
      {
        if (i != t)
          return false;
      }
      return true;
    }

  }
}

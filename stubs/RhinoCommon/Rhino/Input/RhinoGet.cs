// Stand-in for the host SDK: Rhino.Input.RhinoGet, one-line prompts built on the Get* classes, which read
// the answers the host example gives.
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
  public static class RhinoGet
  {
    public static bool InGet(RhinoDoc doc) => HostInput.g_active_gets > 0;
    public static bool InGetPoint(RhinoDoc doc) => HostInput.g_active_kind != null && typeof(GetPoint).IsAssignableFrom(HostInput.g_active_kind);
    public static bool InGetObject(RhinoDoc doc) => HostInput.g_active_kind != null && typeof(GetObject).IsAssignableFrom(HostInput.g_active_kind);

    public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
    {
      point = Point3d.Unset;
      using (var gp = new GetPoint())
      {
        gp.SetCommandPrompt(prompt);
        gp.AcceptNothing(acceptNothing);
        var res = gp.Get();
        if (res == GetResult.Point)
          point = gp.Point();
        return res == GetResult.Nothing ? Result.Nothing : gp.CommandResult();
      }
    }

    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber) =>
      GetNumber(prompt, acceptNothing, ref outputNumber, double.MinValue, double.MaxValue);

    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber, double lowerLimit, double upperLimit)
    {
      using (var gn = new GetNumber())
      {
        gn.SetCommandPrompt(prompt);
        gn.SetDefaultNumber(outputNumber);
        gn.AcceptNothing(acceptNothing);
        gn.SetLowerLimit(lowerLimit, false);
        gn.SetUpperLimit(upperLimit, false);
        var res = gn.Get();
        if (res == GetResult.Number)
          outputNumber = gn.Number();
        return res == GetResult.Nothing ? Result.Success : gn.CommandResult();
      }
    }

    public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber)
    {
      using (var gi = new GetInteger())
      {
        gi.SetCommandPrompt(prompt);
        gi.SetDefaultInteger(outputNumber);
        gi.AcceptNothing(acceptNothing);
        var res = gi.Get();
        if (res == GetResult.Number)
          outputNumber = gi.Number();
        return res == GetResult.Nothing ? Result.Success : gi.CommandResult();
      }
    }

    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
      using (var gs = new GetString())
      {
        gs.SetCommandPrompt(prompt);
        if (!string.IsNullOrEmpty(outputString))
          gs.SetDefaultString(outputString);
        gs.AcceptNothing(acceptNothing);
        var res = gs.Get();
        if (res == GetResult.String)
          outputString = gs.StringResult();
        return res == GetResult.Nothing ? Result.Success : gs.CommandResult();
      }
    }

    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef objref)
    {
      objref = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt(prompt);
        go.AcceptNothing(acceptNothing);
        go.GeometryFilter = filter;
        var res = go.Get();
        if (res == GetResult.Object)
          objref = go.Object(0);
        return res == GetResult.Nothing ? Result.Nothing : go.CommandResult();
      }
    }

    public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      rhObjects = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt(prompt);
        go.AcceptNothing(acceptNothing);
        go.GeometryFilter = filter;
        var res = go.GetMultiple(1, 0);
        if (res == GetResult.Object)
          rhObjects = go.Objects();
        return res == GetResult.Nothing ? Result.Nothing : go.CommandResult();
      }
    }

    public static Result GetLine(out Line line)
    {
      line = Line.Unset;
      var rc = GetPoint("Start of line", false, out var from);
      if (rc != Result.Success)
        return rc;
      rc = GetPoint("End of line", false, out var to);
      if (rc != Result.Success)
        return rc;
      line = new Line(from, to);
      return Result.Success;
    }

    /// <summary>Two opposite corners on the world XY plane at the first corner's height; corners counter-clockwise.</summary>
    public static Result GetRectangle(out Point3d[] corners) => GetRectangle("First corner of rectangle", out corners);

    public static Result GetRectangle(string firstPrompt, out Point3d[] corners)
    {
      corners = null;
      var rc = GetPoint(firstPrompt, false, out var a);
      if (rc != Result.Success)
        return rc;
      rc = GetPoint("Other corner", false, out var c);
      if (rc != Result.Success)
        return rc;
      corners = new[] { a, new Point3d(c.X, a.Y, a.Z), new Point3d(c.X, c.Y, a.Z), new Point3d(a.X, c.Y, a.Z) };
      return Result.Success;
    }

    public static Result GetCircle(out Circle circle)
    {
      circle = Circle.Unset;
      var rc = GetPoint("Center of circle", false, out var center);
      if (rc != Result.Success)
        return rc;
      double radius = 1.0;
      rc = GetNumber("Radius", false, ref radius, 0.0, double.MaxValue);
      if (rc != Result.Success)
        return rc;
      circle = new Circle(center, radius);
      return Result.Success;
    }

    /// <summary>Start, end, then a point on the arc.</summary>
    public static Result GetArc(out Arc arc)
    {
      arc = Arc.Unset;
      var rc = GetPoint("Start of arc", false, out var start);
      if (rc != Result.Success)
        return rc;
      rc = GetPoint("End of arc", false, out var end);
      if (rc != Result.Success)
        return rc;
      rc = GetPoint("Point on arc", false, out var interior);
      if (rc != Result.Success)
        return rc;
      arc = new Arc(start, interior, end);
      return Result.Success;
    }

    /// <summary>Points until Enter; at least two.</summary>
    public static Result GetPolyline(out Polyline polyline)
    {
      polyline = null;
      var points = new List<Point3d>();
      while (true)
      {
        var rc = GetPoint(points.Count == 0 ? "Start of polyline" : "Next point of polyline", points.Count >= 2, out var p);
        if (rc == Result.Nothing)
          break;
        if (rc != Result.Success)
          return rc;
        points.Add(p);
      }
      polyline = new Polyline(points);
      return Result.Success;
    }

    /// <summary>Two opposite base corners, then the height.</summary>
    public static Result GetBox(out Box box)
    {
      box = Box.Unset;
      var rc = GetRectangle("First corner of base", out var corners);
      if (rc != Result.Success)
        return rc;
      double height = 1.0;
      rc = GetNumber("Height", false, ref height);
      if (rc != Result.Success)
        return rc;
      var top = new Point3d(corners[2].X, corners[2].Y, corners[2].Z + height);
      box = new Box(new BoundingBox(new[] { corners[0], top }));
      return Result.Success;
    }

    /// <summary>A view of the active document by name.</summary>
    public static Result GetView(string commandPrompt, out RhinoView view)
    {
      view = null;
      string name = RhinoDoc.ActiveDoc?.Views.ActiveView?.MainViewport.Name ?? string.Empty;
      var rc = GetString(commandPrompt, false, ref name);
      if (rc != Result.Success)
        return rc;
      view = RhinoDoc.ActiveDoc?.Views.Find(name, false);
      return view != null ? Result.Success : Result.Failure;
    }

    /// <summary>The name typed at the prompt, or null when nothing was typed.</summary>
    public static string GetFileName(GetFileNameMode mode, string defaultName, string title, object parent)
    {
      // In this stub, mode and parent are ignored and the name is read as a typed answer to the
      // prompt, whereas Rhino shows a file dialog of the kind that mode names.
      string name = defaultName;
      return GetString(title ?? "File name", false, ref name) == Result.Success ? name : null;
    }
  }
}

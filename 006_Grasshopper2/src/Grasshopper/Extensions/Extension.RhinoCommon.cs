/*
 * Extends RhinoCommon types with small helpers: swapping the faces of a display material, drawing
 * a sphere as three wire circles, and testing an object table for selectable objects. Others focus
 * the Rhino window, redraw document views with filters, collect the segment indices of a boolean
 * curve region, and close an open curve with a straight line. The methods are independent and
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.UI;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
  public static class RhinoCommonExtensionMethods
  {
    public static DisplayMaterial Invert(this DisplayMaterial material)
    {
      // One-sided materials return a new material built from the original; two-sided ones swap
      // every front property with its back counterpart.
      if (!material.IsTwoSided)
        return new DisplayMaterial(material);

      return new DisplayMaterial
      {
        Shine = material.BackShine, Diffuse = material.BackDiffuse, Emission = material.BackEmission, Specular = material.BackSpecular, Transparency = material.BackTransparency,
        BackShine = material.Shine, BackDiffuse = material.Diffuse, BackEmission = material.Emission, BackSpecular = material.Specular, BackTransparency = material.Transparency,
        IsTwoSided = true
      };
    }

    public static void AddSphere(this CustomDisplay display, Sphere sphere)
    {
      foreach (var circle in SphereCircles(sphere))
        display.AddCircle(circle);
    }

    public static void AddSphere(this CustomDisplay display, Sphere sphere, Color colour, int thickness)
    {
      foreach (var circle in SphereCircles(sphere))
        display.AddCircle(circle, colour, thickness);
    }

    /// <summary>
    /// Yields the equator plus two circles through both poles: one passes the equator point at
    /// longitude 0 and one the point at π/2, so the two meridians are a quarter turn apart.
    /// </summary>
    private static IEnumerable<Circle> SphereCircles(Sphere sphere)
    {
      yield return new Circle(sphere.EquatorialPlane, sphere.Radius);
      yield return new Circle(sphere.SouthPole, sphere.NorthPole, sphere.PointAt(0.0, 0.0));
      yield return new Circle(sphere.SouthPole, sphere.NorthPole, sphere.PointAt(Math.PI * 0.5, 0.0));
    }

    /// <summary>
    /// Tests an object table to see if any objects are selected and/or selectable.
    /// </summary>
    public static bool HasSelectableObjects(this ObjectTable objects, Rhino.DocObjects.ObjectType type)
    {
      // IsSelected returns a nonzero state for any kind of selection, so the loop stops at the
      // first object that is either selected or selectable.
      foreach (var obj in objects.FindByObjectType(type))
        if (obj.IsSelected(false) != 0 || obj.IsSelectable())
          return true;
      return false;
    }

    public static void FocusWindowNAH(this RhinoDoc doc)
    {
      // A null document focuses the main window without a document; any exception from either call
      // is ignored.
      try
      {
        if (doc == null)
          RhinoApp.SetFocusToMainWindow();
        else
          RhinoApp.SetFocusToMainWindow(doc);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Redraws all (or up to user-defined limits) the views in a document
    /// </summary>
    /// <param name="includeOccluded">
    /// Set to false to exclude views occluded by the Grasshopper editor window
    /// </param>
    public static void Redraw(this RhinoDoc document,
      bool includeOccluded = true,
      bool includeModelViews = true,
      bool includeDetailViews = true,
      bool includeLayoutViews = false)
    {
      if (document == null)
        return;

      System.Drawing.Rectangle occluded = System.Drawing.Rectangle.Empty;
      // The editor's bounds become the exclusion rectangle only when occluded views are excluded
      // and the editor is visible; otherwise the rectangle stays empty and no view is skipped for
      // occlusion.
      if (!includeOccluded)
      {
        Editor editor = Editor.Instance;
        if (editor != null && editor.Visible)
          occluded = new System.Drawing.Rectangle(editor.Bounds.X, editor.Bounds.Y,
                                                          editor.Bounds.Width, editor.Bounds.Height);
      }

      foreach (RhinoView view in document.Views)
      {
        // A view is skipped only when its whole screen rectangle lies inside the editor bounds;
        // views that are only partly covered are still redrawn.
        if (!occluded.IsEmpty && occluded.Contains(view.ScreenRectangle)) continue;

        ViewportType viewportType = view.MainViewport.ViewportType;
        // The continue statements inside this switch move on to the next view; viewport types not
        // listed here are always redrawn.
        switch (viewportType)
        {
          case Rhino.Display.ViewportType.StandardModelingViewport:
            if (!includeModelViews) continue;
            break;
          case Rhino.Display.ViewportType.PageViewMainViewport:
            if (!includeLayoutViews) continue;
            break;
          case Rhino.Display.ViewportType.DetailViewport:
            if (!includeDetailViews) continue;
            break;
        }

        view.Redraw();
      }
    }

    /// <summary>
    /// Gets region boundary segment indexes of a CurveBooleanRegions result.
    /// </summary>
    /// <param name="indexMap">An optional index map for all the segments</param>
    public static int[] RegionIndices(this CurveBooleanRegions regions, int regionIndex, int[] indexMap = null)
    {
      var list = new List<int>();

      // Every segment of every boundary of the region is visited, and indices are mapped through
      // indexMap when one is given. Each index is kept once and the list is sorted, so segments 4,
      // 2, 4 give [2, 4].
      for (int i = 0; i < regions.BoundaryCount(regionIndex); i++)
      {
        for(int j=0; j < regions.SegmentCount(regionIndex, i); j++)
        {
          Interval uvUserDomain = default; bool reverse = default;
          var index = regions.SegmentDetails(regionIndex, i, j, ref uvUserDomain, ref reverse);
          if (indexMap != null)
            index = indexMap[index];
          if (!list.Contains(index))
            list.Add(index);
        }
      }

      list.Sort();

      return list.ToArray();
    }

    /// <summary>
    /// Curves that are <see cref="Curve.IsClosed"/> are returned as-is.
    /// Curves that aren't closed have a line appended that connects its end to its start.
    /// </summary>
    public static Curve MakeClosedViaLine(this Curve curve)
    {
      // A closed curve is returned as the same instance, not wrapped in a new PolyCurve.
      if(curve.IsClosed)
        return curve;

      var line = new Line(curve.PointAtEnd, curve.PointAtStart);
      var closedCurve = new PolyCurve();
      closedCurve.AppendSegment(curve);
      closedCurve.Append(line);
      return closedCurve;
    }
  }
}

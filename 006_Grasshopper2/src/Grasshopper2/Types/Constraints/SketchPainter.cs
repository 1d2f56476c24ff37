/*
 * Paints a constraint sketch onto an Eto graphics context, back to front: grid, marker ties,
 * curves, bend grips, points, constraint markers, code labels, the in-progress preview and a
 * status line. Draw works out marker and label layout once per paint and hands both arrays back to
 * the caller, while ContentBounds reruns the same layout to size a fit rectangle. A per-paint
 * State object pairs the view with the resolved hover marker and, in output mode, the ids of coded
 * entities, and answers hover, selection and colour questions for every step. Pixel offset mode is
 * forced to Aligned for the paint and restored afterwards, even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.UI.Grid;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
  internal static class SketchPainter
  {
    /// <summary>
    /// Entity colours are picked by State.ColourOf; the Marker colours are picked by DrawMarkers
    /// and DrawLabels.
    /// </summary>
    private static Color FreeColour => OpenColor.Blue8;
    private static Color DeterminedColour => OpenColor.Lime9;
    private static Color SelectedColour => OpenColor.Yellow9;
    private static Color ConflictColour => OpenColor.Red8;
    private static Color OriginColour => OpenColor.Pink8;
    private static Color MarkerColour => OpenColor.Gray9;
    private static Color MarkerHighlightColour => OpenColor.Yellow9;
    private static Color MarkerSelectedColour => OpenColor.Yellow6;
    /// <summary>
    /// The only colour here that is not private.
    /// </summary>
    internal static Color MarkerRedundantColour => OpenColor.Cyan8;

    /// <summary>
    /// Each Draw step paints over the ones before it, so reordering the calls changes what ends up
    /// on top.
    /// </summary>
    public static void Draw(Grasshopper2.Eto.Drawing.Context context, SketchView view, out SketchMarker[] markers, out SketchCodeLabel[] labels)
    {
      var frame = view.Mapping.Frame;
      // The out arrays are set before the empty-frame check, so callers always get arrays, empty
      // when nothing is painted.
      markers = [];
      labels = [];
      if (frame.IsEmpty) return;
      var graphics = context.Graphics;
      var offsetMode = graphics.PixelOffsetMode;
      graphics.PixelOffsetMode = PixelOffsetMode.Aligned;
      try
      {
        var unit = view.Mapping.Unit;
        var grid = OrthoGrid.DefaultTight;
        // The grid gets square cells one mapping unit wide, anchored at the mapping origin.
        grid.Setup(frame, view.Mapping.Origin, new SizeF(unit, unit));
        grid.Draw(context, GridElements.All);
        var ties = Layout(view, out markers, out labels);
        // State needs the laid-out markers to resolve the hovered marker, so it can only be built
        // after Layout.
        var state = new State(view, markers);
        DrawTies(graphics, view, ties);
        DrawCurves(graphics, state);
        DrawMiddles(graphics, state);
        DrawPoints(graphics, state);
        DrawMarkers(graphics, state, markers);
        DrawLabels(graphics, state, labels);
        DrawPreview(graphics, view);
        DrawStatus(graphics, view);
      }
      finally
      {
        // Runs even if a drawing step throws, so the caller's graphics keep their original offset
        // mode.
        graphics.PixelOffsetMode = offsetMode;
      }
    }

    /// <summary>The screen bounds of the drawing itself, markers and annotations included, for Zoom-to-fit.</summary>
    public static RectangleF ContentBounds(SketchView view)
    {
      var sketch = view.Sketch;
      var mapping = view.Mapping;
      var bounds = RectangleF.Empty;
      // The first box replaces the empty start instead of being unioned with it, so an empty
      // rectangle at 0,0 never stretches the result.
      void Include(RectangleF box) => bounds = bounds.IsEmpty ? box : RectangleF.Union(bounds, box);

      foreach (var entity in sketch.Entities)
      {
        //guides are infinite - including them would make every fit meaningless
        if (entity is Guide) continue;
        // A point adds a 14 by 14 pixel box centred on its screen position.
        if (entity is Point point) Include(RectangleF.FromCenter(mapping.Push(sketch, point), new SizeF(14f, 14f)));
        else
        {
          var outline = mapping.Outline(sketch, entity);
          // Curve outlines are padded by 2 pixels on every side; an outline spanning X 10 to 50
          // contributes 8 to 52.
          if (outline.Length > 0)
            Include(RectangleF.FromSides(outline.Min(p => p.X) - 2f, outline.Min(p => p.Y) - 2f, outline.Max(p => p.X) + 2f,
              outline.Max(p => p.Y) + 2f));
        }
      }
      // Runs the same layout as Draw so markers and labels count toward the fit; the ties it
      // returns are ignored.
      Layout(view, out var markers, out var labels);
      foreach (var marker in markers)
        Include(marker.Frame);
      foreach (var label in labels)
        Include(label.Frame);
      // Stays RectangleF.Empty when there are no non-guide entities, markers or labels.
      return bounds;
    }

    private static LineF[] Layout(SketchView view, out SketchMarker[] markers, out SketchCodeLabel[] labels)
    {
      var sketch = view.Sketch;
      var mapping = view.Mapping;
      var font = view.MarkerFont;
      LineF[] ties;
      // Each branch passes a different constraint-type predicate: only Reference constraints in
      // output mode, every other type otherwise. Code labels are laid out only in output mode.
      if (view.OutputMode)
      {
        //in Code mode the references take the attribute labels' place; the rest are left alone
        markers = SketchMarkers.Layout(sketch, mapping.Push, MeasureMarker, out ties,
          constraint => constraint is Consol.Constraints.Reference);
        labels = SketchCodeLabels.Layout(sketch, mapping.Push, MeasureMarker, mapping.Frame);
      }
      else
      {
        labels = [];
        markers = SketchMarkers.Layout(sketch, mapping.Push, MeasureMarker, out ties,
          constraint => constraint is not Consol.Constraints.Reference);
      }
      return ties;

      // Width of the text in the view's marker font, used by both layouts to size their markers
      // and labels.
      float MeasureMarker(string text) => font.MeasureString(text).Width;
    }

    private static void DrawTies(Graphics g, SketchView view, LineF[] ties)
    {
      // Nothing is drawn when there are no ties.
      if (ties.Length == 0) return;
      using var pen = new Pen(view.Ink.WithA(0.3f), 1f);
      pen.SetDash(1f, 2f);
      foreach (var tie in ties)
        g.DrawLine(pen, tie.Start, tie.End);
    }

    private static void DrawCurves(Graphics g, State state)
    {
      var sketch = state.View.Sketch;
      foreach (var entity in sketch.Entities)
      {
        if (entity is Point) continue;
        var outline = state.View.Mapping.Outline(sketch, entity);
        // Outlines with fewer than two points cannot form a line and are skipped.
        if (outline.Length < 2) continue;
        if (entity is Guide guide)
        {
          //a measurement's infinite axis - held measurements are drawn solid, free draft guides shade without clutter
          var pinned = Measure.IsPinned(sketch, guide) || state.IsSelected(guide);
          var colour = state.ColourOf(guide);
          var thickness = state.IsHovered(guide, SketchHitKind.Curve) ? 2f : 1f;
          using var pen = new Pen(pinned ? colour : colour.WithA(0.5f), thickness);
          // An unhovered guide is 1 pixel wide with dashes 8 and 4; a hovered one is 2 pixels wide
          // with dashes 4 and 2.
          pen.SetDash(8f / thickness, 4f / thickness);
          g.DrawLines(pen, outline);
        }
        else
        {
          var thickness = state.IsHovered(entity, SketchHitKind.Curve) ? 3f : 2f;
          using var pen = new Pen(state.ColourOf(entity), thickness);
          //guaranteed construction geometry wears a dash-dot
          if (SketchConventions.IsConstruction(sketch, entity))
          {
            // Construction geometry is one pixel thinner than normal (2 becomes 1, or 3 becomes 2
            // when hovered), and its dash-dot pattern is divided by that new thickness.
            thickness--;
            pen.Thickness = thickness;
            pen.SetDash(2f / thickness, 4f / thickness, 8f / thickness, 4f / thickness);
            pen.LineCap = PenLineCap.Round;
          }
          g.DrawLines(pen, outline);
        }
      }
    }

    /// <summary>Each Bend's grip - a small transverse dash at its middle, so a stray drag angles it.</summary>
    private static void DrawMiddles(Graphics g, State state)
    {
      var sketch = state.View.Sketch;
      var mapping = state.View.Mapping;
      foreach (var bend in sketch.Entities.OfType<Bend>())
      {
        var start = mapping.Push(sketch, bend.Start);
        var end = mapping.Push(sketch, bend.End);
        // Bend ends are mapped to screen space first, so the grip is perpendicular on screen
        // rather than in sketch space.
        var span = new SizeF(end.X - start.X, end.Y - start.Y);
        var length = (float)Math.Sqrt(span.Width * span.Width + span.Height * span.Height);
        // Bends shorter than 0.001 pixels are skipped, which also keeps the division below away
        // from zero.
        if (length < 0.001f) continue;
        var hovered = state.IsHovered(bend, SketchHitKind.Middle);
        var reach = hovered ? 6f : 4.5f;
        //perpendicular on screen, whatever the canvas orientation - screen Y points down, but the normal's sign washes out
        var across = new SizeF(-span.Height / length * reach, span.Width / length * reach);
        // The grip sits at the point mapping.Middle returns for the bend, not at the midpoint of
        // the two mapped ends.
        var centre = mapping.Middle(sketch, bend);
        using var pen = new Pen(state.ColourOf(bend), hovered ? 4f : 3f);
        g.DrawLine(pen, centre - across, centre + across);
      }
    }

    private static void DrawPoints(Graphics g, State state)
    {
      var sketch = state.View.Sketch;
      var mapping = state.View.Mapping;
      var background = state.View.Background;
      // OrderBy sorts ascending, so points with higher Sort scores paint later and end up on top.
      foreach (var point in sketch.Entities.OfType<Point>().OrderBy(Sort))
      {
        var centre = mapping.Push(sketch, point);
        var colour = state.ColourOf(point);
        float radius = state.IsHovered(point, SketchHitKind.Point) ? 5f : 3.5f;
        // The origin is a hollow square; at radius 3.5 the outer side is 10 and the inner 6,
        // leaving a 2-pixel frame. It keeps the selection colour only while selected.
        if (point.Id == sketch.Origin.Id)
        {
          if (!state.IsSelected(point)) colour = OriginColour;
          g.FillRectangle(colour, RectangleF.FromCenter(centre, new SizeF(2f * radius + 3f, 2f * radius + 3f)));
          g.FillRectangle(background, RectangleF.FromCenter(centre, new SizeF(2f * radius - 1f, 2f * radius - 1f)));
        }
        else if (sketch.IsFixed(point.X))
        {
          //a fixed concrete position reads as a diamond
          g.FillDiamond(colour, centre, radius + 2f);
          g.FillDiamond(background, centre, radius - 0.5f);
        }
        else
        {
          // A filled circle of radius r+1 with a background circle of radius r-1 on top leaves a
          // 2-pixel ring.
          g.FillCircle(colour, new CircleF(centre, radius + 1f));
          g.FillCircle(background, new CircleF(centre, radius - 1f));
        }
      }
      //hovered, selected and origin points paint last so they sit on top
      double Sort(Point p) => (state.IsHovered(p, SketchHitKind.Point) ? 2 : 0) + (state.IsSelected(p) ? 1 : 0) +
                              (p.Id == sketch.Origin.Id ? 0.5 : 0);
    }

    private static void DrawMarkers(Graphics g, State state, SketchMarker[] markers)
    {
      var view = state.View;
      // Ids of constraints the analysis marks redundant, used to tint their markers.
      var redundant = view.Analysis.Redundant.Select(c => c.Id).ToHashSet();
      // Groups containing a selected marker, so every marker sharing a group with it gets
      // highlighted.
      var selected = markers.Where(marker => view.SelectedMarkers.Contains(marker.Key)).Select(marker => marker.Group)
        .ToHashSet();
      //a hovered parameter marker highlights its whole spatial markerset, not just its own relation - while the Code
      //mirror is hovered instead, every marker carrying that code rides along
      if (state.HoverMarker != null) selected.Add(state.HoverMarker.Group);
      if (view.HoverCode != null)
        foreach (var marker in markers)
          if (SketchConventions.OutputsOf(view.Sketch, marker.Constraint.Id).Any(code =>
                string.Equals(code, view.HoverCode, StringComparison.OrdinalIgnoreCase)))
            selected.Add(marker.Group);
      foreach (var marker in markers)
      {
        // Priority runs from the marker's own selection, then conflict, then redundancy, then
        // group highlight, down to the default gray; only a selected marker switches to dark text.
        Color colour = MarkerColour, text = Colors.White;
        //selected markers go yellow, dark text
        if (view.SelectedMarkers.Contains(marker.Key))
        {
          colour = MarkerSelectedColour;
          text = OpenColor.Gray9;
        }
        else if (view.Conflicts.Contains(marker.Constraint.Id)) colour = ConflictColour;
        else if (redundant.Contains(marker.Constraint.Id)) colour = MarkerRedundantColour;
        else if (selected.Contains(marker.Group)) colour = MarkerHighlightColour;
        SketchMarkers.Draw(g, marker, view.MarkerFont, colour, text);
      }
    }

    private static void DrawLabels(Graphics g, State state, SketchCodeLabel[] labels)
    {
      var view = state.View;
      // Null when nothing on the canvas is hovered, so no label is highlighted by canvas hover.
      var hovered = view.Hover?.Entity.Id;
      foreach (var label in labels)
      {
        Color colour = MarkerColour, text = Colors.White;
        // A label counts as selected if any one of its items is selected.
        if (label.Items.Any(state.IsSelected))
        {
          colour = MarkerSelectedColour;
          text = OpenColor.Gray9;
        }
        //hovering the canvas highlights its references' labels too - the script mirror
        else if (hovered != null && label.Items.Any(item => item.Id == hovered)) colour = MarkerHighlightColour;
        // The hovered code and highlight colour are passed on so SketchCodeLabels.Draw can use
        // them within the label.
        SketchCodeLabels.Draw(g, label, view.MarkerFont, colour, text, view.HoverCode, MarkerHighlightColour);
      }
    }

    private static void DrawPreview(Graphics g, SketchView view)
    {
      var ink = view.Ink.WithA(0.45f);
      var mapping = view.Mapping;
      // A guide preview takes precedence: it returns early, so the shape and points preview are
      // not drawn in the same paint.
      if (view.PreviewGuide is (var from, var through))
      {
        var outline = mapping.GuideOutline(from, through);
        if (outline.Length < 2) return;
        using var pen = new Pen(ink, 1f);
        pen.SetDash(8f, 4f);
        g.DrawLines(pen, outline);
        return;
      }
      // Preview points are drawn only when a preview shape exists.
      if (view.PreviewShape == null) return;
      using (var pen = new Pen(ink, 1.5f))
      {
        pen.SetDash(2f, 2f);
        g.DrawLines(pen, view.PreviewShape.Select(p => mapping.Push(p.Item1, p.Item2)).ToArray());
      }
      foreach (var p in view.PreviewPoints)
        g.FillCircle(ink, new CircleF(mapping.Push(p.Item1, p.Item2), 3f));
    }

    private static void DrawStatus(Graphics g, SketchView view)
    {
      // Nothing is drawn when there are no status messages; otherwise they are joined with a
      // middle dot and placed 8 pixels right of and 6 pixels above the frame's bottom-left corner.
      if (view.Status.Length == 0) return;
      var frame = view.Mapping.Frame;
      //one line, bottom-left
      g.DrawAnchoredText(OsFonts.Label(), ConflictColour, string.Join(" · ", view.Status),
        TextAnchor.LowerLeft, frame.BottomLeft.Move(8f, -6f));
    }

    /// <summary>Per-paint ephemera - hover/selection colours over the shared sketch data.</summary>
    private sealed class State
    {
      public State(SketchView view, SketchMarker[] markers)
      {
        View = view;
        // Looks up the marker whose key matches the hovered constraint and parameter; HoverMarker
        // stays null when none matches.
        if (view.HoverMarker is (var constraint, var parameter))
          HoverMarker = markers.FirstOrDefault(marker => marker.Key == (constraint, parameter));
        // Outside output mode _codedOnly stays null, which turns off the fading in ColourOf.
        if (view.OutputMode) //only coded entities get a reference marker/label - the rest shade out
          _codedOnly = view.Sketch.Entities.Where(entity => SketchCodes.CodesAt(view.Sketch, entity).Length > 0)
            .Select(entity => entity.Id).ToHashSet();
      }
      private readonly HashSet<ID> _codedOnly;

      public SketchView View { get; }
      public SketchMarker HoverMarker { get; }

      public bool IsSelected(Entity entity) => View.Selection.Contains(entity.Id);

      /// <summary>
      /// Hover is resolved in order: hovered code, then hovered marker (which lights every entity
      /// of its constraint), then a direct hit of the same kind. Middle is excluded from the first
      /// two, so a bend grip only grows when it is hit directly.
      /// </summary>
      public bool IsHovered(Entity entity, SketchHitKind kind)
      {
        //the Code mirror (a chip in the Code column) takes precendence - it's a different vocabulary of hovering
        if (View.HoverCode != null) return kind != SketchHitKind.Middle && SketchCodes.HasCode(View.Sketch, entity, View.HoverCode);
        if (HoverMarker != null && kind != SketchHitKind.Middle) return HoverMarker.Constraint.Entities.Any(e => e.Id == entity.Id);
        return View.Hover is { } hit && hit.Kind == kind && hit.Entity == entity;
      }

      /// <summary>Selection first, then determined or free, conflict and code-view shading.</summary>
      public Color ColourOf(Entity entity)
      {
        // Selection wins outright and skips both the conflict check and the code-view fading.
        if (IsSelected(entity)) return SelectedColour;
        var sketch = View.Sketch;
        var colour = View.Analysis.IsDetermined(entity) ? DeterminedColour : FreeColour;
        //entities whose slots all sit in conflicting roots read red
        var conflicts = View.ConflictRoots;
        // A guide is judged by its Intercept slot alone.
        IEnumerable<int> slots = entity is Guide guide ? new[] { guide.Intercept } : entity.Slots;
        // All is true on an empty sequence, so an entity with no slots reads red whenever any
        // conflict root exists.
        if (conflicts.Count > 0 && slots.All(slot => conflicts.Contains(sketch.Root(slot))))
          colour = ConflictColour;
        //codeless entities shade out in the Code view
        if (_codedOnly != null && !_codedOnly.Contains(entity.Id)) colour = colour.WithA(0.3f);
        return colour;
      }
    }
  }
}

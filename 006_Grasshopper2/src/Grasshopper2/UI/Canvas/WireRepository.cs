/*
 * Collects the wires between parameters, caches them as an array of WireData, draws them, and
 * answers hit tests against the cached set. Each DrawWires call first stores the frames (and, for
 * the skinned overload, the zoom), then rebuilds the array from the given attributes, then paints
 * it. WireAt, both indexers, CanInsertObject and MostRecentlyDrawnWires read the array from the
 * latest draw, so their results and indices only hold until the next one. The rebuild and WireAt
 * take _lock, but the drawing passes and the indexers read _wires without it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Skinning;

#endregion

namespace Grasshopper2.UI.Canvas
{
  internal sealed class WireRepository
  {
    /// <summary>
    /// Guards the rebuild of _wires against a concurrent WireAt scan; the rebuild assigns a new
    /// array instead of editing the old one.
    /// </summary>
    readonly object           _lock = new();
    /// <summary>
    /// Null until the first draw. Wires appear in attribute order, with inputs before outputs for
    /// each parameter.
    /// </summary>
    WireData[]                _wires;

    public WireRepository(Document document)
    {
      Document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public Document Document { get; }
    public RectangleF InnerFrame { get; private set; }
    public RectangleF OuterFrame { get; private set; }


    float _lastZoom = 1.0f; // Used when placing objects so anything within 10 pixels can be considered hot.


    #region Wire Frame Fading

    /// <summary>
    /// Returns 1 inside the inner frame and 0 outside the outer frame. Between them it returns
    /// d2/(d1+d2), where d1 is the distance to the inner frame and d2 the distance to the outer
    /// edge. For example, a point 30 outside the inner frame and 10 inside the outer edge gives
    /// 10/40 = 0.25.
    /// </summary>
    float FrameFade(PointF point)
    {
      if (InnerFrame.Contains(point, 0.0f)) return 1.0f;                                // Everything is visible inside the inner region.
      if (!OuterFrame.Contains(point, 0.0f)) return 0.0f;                               // Nothing is visible outside the outer region.

      float d1 = (float) InnerFrame.DistanceTo(point);
      float d2 = OuterFrame.ClosestPointOn(point).Distance(point);

      return d2 / (d1 + d2);
    }
    /// <summary>
    /// Takes the larger value, so a wire is as visible as its more visible end: a wire from the
    /// inner region to off-screen stays fully opaque.
    /// </summary>
    float FrameFade(PointF a, PointF b)
    {
      float fa = FrameFade(a);
      float fb = FrameFade(b);
      return Math.Max(fa, fb);
    }

    #endregion

    #region Hit Testing

    /// <summary>
    /// Returns the index of the nearest wire within radius, or -1 if there is none. Wires with Fade
    /// at or below 0.1 cannot be hit. Starting closest just above radius lets a wire at exactly
    /// radius pass the &gt;= test. The consider filter only runs on wires that are already closer.
    /// </summary>
    public int WireAt(PointF point, float radius, Func<WireEnds, bool> consider = null)
    {
      if (_wires.IsNullOrEmpty())
        return -1;

      float closest = radius + 0.01f;
      int   index   = -1;

      lock (_lock)
      {
        // A distance of 2 or less stops the search at once, so a later-drawn wire that close wins
        // over an earlier one that is closer still.
        for (int i = _wires.Length - 1; i >= 0; --i) // Run backwards so we pick the most recently drawn wire.
        {
          ref readonly WireData wireData = ref _wires[i];
          if (wireData.Fade <= 0.1f)
            continue;

          float distance = wireData.Shape.DistanceTo(point);
          if (distance >= closest)
            continue;
          if (consider is not null && !consider(wireData.Pair))
            continue;

          closest = distance;
          index   = i;

          if (closest <= 2.0f) // Can't do better than this.
            return index;
        }

        return index;
      }
    }
    /// <summary>
    /// The index must come from WireAt after the same draw, because a rebuild can reorder or drop
    /// wires.
    /// </summary>
    public WireData this[int index] => _wires[index];
    /// <summary>
    /// Linear search; returns default(WireData), whose IsEmpty is true, when no wire matches.
    /// </summary>
    public WireData this[WireEnds ends]
    {
      get
      {
        foreach (var w in _wires)
          if (w.Pair.Equals(ends))
            return w;
        return default;
      }
    }

    #endregion

    #region Object Placement

    /// <summary>
    /// Succeeds only for a parameter that has both an inlet and an outlet and lies near a wire; the
    /// outputs are that wire's ends, or null on failure.
    /// </summary>
    public bool CanInsertObject(IDocumentObject obj, PointF location, out IParameter source, out IParameter target)
    {
      source = target = null;
      if (obj.Attributes is not IParameterAttributes objAttr) // Inserted object must be a parameter.
        return false;
      if (!objAttr.HasInlet) return false;
      if (!objAttr.HasOutlet) return false;

      // Ten pixels are converted to canvas units using the zoom of the last skinned draw; at zoom
      // 2 the radius is 5.
      int w = WireAt(location, 10.0f / _lastZoom); // Anything within 10 pixels is close enough.
      if (w < 0) return false;

      source = _wires[w].Source;
      target = _wires[w].Target;
      return true;
    }

    #endregion

    public IEnumerable<WireData> MostRecentlyDrawnWires => _wires.Duplicate();
    /// <summary>
    /// The order of the passes matters, because each pass paints over the previous one: glow under
    /// everything, then outer strokes, then inner strokes.
    /// </summary>
    public void DrawWires(Context context, Skin skin, RectangleF innerFrame, RectangleF outerFrame, IEnumerable<IAttributes> attributes)
    {
      _lastZoom = context.Zoom;
      InnerFrame = innerFrame;
      OuterFrame = outerFrame;

      CreateWireData(attributes);
      DrawSelectionHinting(context.Graphics, skin.Wires);
      DrawWireBackground(context.Graphics, skin.Wires, skin.Fades.Wire);
      DrawWireForeground(context.Graphics, skin.Wires, skin.Fades.Wire);
    }
    /// <summary>
    /// Leaves _lastZoom unchanged, so CanInsertObject keeps using the zoom of the last skinned
    /// draw.
    /// </summary>
    public void DrawWires(Context context, Pen pen, IEnumerable<IAttributes> attributes)
    {
      InnerFrame = new RectangleF(float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity);
      OuterFrame = InnerFrame;
      CreateWireData(attributes);
      DrawWireSimple(context.Graphics, pen);
    }

    /// <summary>
    /// Visits every parameter in each owner's family and takes wires from both its inputs and its
    /// outputs. A wire between two visited parameters is therefore seen twice; the filter keeps the
    /// first and drops the second.
    /// </summary>
    void CreateWireData(IEnumerable<IAttributes> attributes)
    {
      lock (_lock)
      {
        var connections = new List<WireData>(64);
        var filter      = new HashSet<WireEnds>();
        foreach (var attr in attributes)
        {
          foreach (var obj in attr.Owner.EntireFamily)
          {
            if (obj is not IParameter par) continue;

            foreach (var s in par.Inputs.Forwards)
              if (CreateWireData(s, par, filter, out var wire))
                connections.Add(wire);
            foreach (var t in par.Outputs.Forwards)
              if (CreateWireData(par, t, filter, out var wire))
                connections.Add(wire);
          }
        }

        _wires = connections.ToArray();
      }
    }
    /// <summary>
    /// Output side: the wire is dropped if these ends were already seen, or if the target id does
    /// not resolve to a parameter in the document. Fade is computed from the shape's end points.
    /// </summary>
    bool CreateWireData(IParameter source, Guid target, HashSet<WireEnds> filter, out WireData data)
    {
      var ends = new WireEnds(source.InstanceId, target);
      if (!filter.Add(ends))
      {
        data = default;
        return false;
      }

      if (Document.Objects.FindParameter(target) is not { } targetObject)
      {
        data = default;
        return false;
      }

      var kind = WiresSkin.ResolveKind(source, targetObject);
      data = new WireData(source, targetObject, ends, kind);
      data.Fade = FrameFade(data.Shape.Source, data.Shape.Target);
      return true;
    }
    /// <summary>
    /// Mirrors the output-side overload for an input, resolving the source id instead.
    /// </summary>
    bool CreateWireData(Guid source, IParameter target, HashSet<WireEnds> filter, out WireData data)
    {
      var ends = new WireEnds(source, target.InstanceId);
      if (!filter.Add(ends))
      {
        data = default;
        return false;
      }

      if (Document.Objects.FindParameter(source) is not { } sourceObject)
      {
        data = default;
        return false;
      }

      var kind = WiresSkin.ResolveKind(sourceObject, target);
      data = new WireData(sourceObject, target, ends, kind);
      data.Fade = FrameFade(data.Shape.Source, data.Shape.Target);
      return true;
    }

    /// <summary>
    /// Returns at once when nothing is selected. Otherwise the glow is 4 wider than the outer
    /// stroke, so it shows about 2 units on each side.
    /// </summary>
    void DrawSelectionHinting(Graphics graphics, WiresSkin skin)
    {
      if (Document.Objects.SelectedWireCount == 0) return;

      foreach (var wire in _wires)
      {
        if (!Document.Objects.IsWireSelected(wire.Pair.Source, wire.Pair.Target)) continue;

        var structure = skin[wire.Kind];
        using var pen = new Pen(structure.SelectedGlow, structure.Outer.Width + 4.0f);
        wire.Shape.Draw(graphics, pen);
      }
    }
    /// <summary>
    /// Colours depend on which ends are selected, and their alpha is scaled by Fade; wires at or
    /// below 0.001 are skipped. Equal colours use a solid pen; different colours use a gradient
    /// running from source to target.
    /// </summary>
    void DrawWireBackground(Graphics graphics, WiresSkin skin, float detailing)
    {
      foreach (var wire in _wires)
      {
        {
          var skinning = skin[wire.Kind];
          skinning.ResolveColours(wire.Source.Selected, wire.Target.Selected, out var c1, out var c2);

          if (wire.Fade < 1.0f)
          {
            if (wire.Fade <= 0.001) continue;
            c1 = c1.WithA(c1.A * wire.Fade);
            c2 = c2.WithA(c2.A * wire.Fade);
          }

          Pen pen;
          if (c1.Equals(c2))
            pen = new Pen(c1, 1.0f);
          else
            pen = new Pen(new LinearGradientBrush(c1, c2, wire.Shape.Source, wire.Shape.Target), 1.0f);

          skinning.Outer.AssignToPen(pen);
          // Below full detailing, the thickness blends towards 4: detailing 0.5 with thickness 2
          // gives 0.5*4 + 0.5*2 = 3.
          if (detailing < 1.0f)
            pen.Thickness = (1.0f - detailing) * 4.0f + detailing * pen.Thickness;

          wire.Shape.Draw(graphics, pen);
          pen.Dispose();
        }
      }
    }
    /// <summary>
    /// Only wire kinds that have an Inner stroke get this pass. After contrast, the alpha is scaled
    /// by detailing, so the inner line fades out as the outer stroke thickens.
    /// </summary>
    void DrawWireForeground(Graphics graphics, WiresSkin skin, float detailing)
    {
      if (detailing <= 0.0f) return;

      foreach (var wire in _wires)
      {
        var skinning = skin[wire.Kind];
        if (skinning.Inner is not { } pair) continue;

        skinning.ResolveColours(wire.Source.Selected, wire.Target.Selected, out var c1, out var c2);

        if (wire.Fade < 1.0f)
        {
          if (wire.Fade <= 0.001) continue;
          c1 = c1.WithA(c1.A * wire.Fade);
          c2 = c2.WithA(c2.A * wire.Fade);
        }

        c1 = c1.Contrast(0.8f);
        c2 = c2.Contrast(0.8f);

        if (detailing < 1.0f)
        {
          c1 = c1.WithA(c1.A * detailing);
          c2 = c2.WithA(c2.A * detailing);
        }

        Pen pen;
        if (c1.Equals(c2))
          pen = new Pen(c1, 1.0f);
        else
          pen = new Pen(new LinearGradientBrush(c1, c2, wire.Shape.Source, wire.Shape.Target), 1.0f);

        pair.AssignToPen(pen);
        wire.Shape.Draw(graphics, pen);
        pen.Dispose();
      }
    }
    void DrawWireSimple(Graphics graphics, Pen pen)
    {
      foreach (var wire in _wires)
        wire.Shape.Draw(graphics, pen);
    }

    #region Data Structure

    /// <summary>
    /// A struct, so foreach and the indexers hand out copies. Only Fade is writable; it is set
    /// after construction.
    /// </summary>
    public struct WireData
    {
      public readonly IParameter Source;
      public readonly IParameter Target;
      public readonly WireEnds   Pair;
      public readonly WireKind   Kind;
      public readonly WireShape  Shape;
      public          float      Fade;


      public WireData(IParameter source, IParameter target, WireEnds pair, WireKind kind)
      {
        // Uses reference equality, so two null ends also throw here.
        if (source == target)
          throw new ArgumentException("Source and target may not be identical.");

        Source = source;
        Target = target;
        Pair   = pair;
        Kind   = kind;
        Fade   = 1.0f;

        // When one end is null, a stub is drawn from the other end's grip to a point offset by 50
        // horizontally and 30 vertically.
        if (source is null)
          Shape = WireShape.Create(((IParameterAttributes)target.Attributes).Inlet.Move(-50.0f, -30.0f), ((IParameterAttributes)target.Attributes).Inlet);
        else
          if (target is null)
            Shape = WireShape.Create(((IParameterAttributes)source.Attributes).Outlet, ((IParameterAttributes)source.Attributes).Outlet.Move(50.0f, -30.0f));
          else
            Shape = WireShape.Create((IParameterAttributes)source.Attributes, (IParameterAttributes)target.Attributes);
      }

      /// <summary>
      /// True for default(WireData), as returned by the WireEnds indexer when no wire matches.
      /// </summary>
      public bool IsEmpty
      {
        get
        {
          if (Source is null) return true;
          if (Target is null) return true;
          if (Pair.Source == Guid.Empty) return true;
          if (Pair.Target == Guid.Empty) return true;

          return false;
        }
      }
    }

    #endregion
  }
}

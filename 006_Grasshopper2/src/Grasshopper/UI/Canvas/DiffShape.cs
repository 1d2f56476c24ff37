/*
 * Defines the shapes that mark individual document differences on a diff canvas. Each shape can
 * draw itself, report a pick distance and show a tooltip. The generic base holds the typed
 * difference, exposes it untyped through `IDiffShape`, and supplies a rectangle distance test plus
 * pen sequences. Callers draw with every shadow pen first and then the coloured pen. Three
 * concrete shapes exist: one outlines a parameter whose modifiers differ, one outlines an object
 * present in one document only, and one draws a wire present in one document only. Each concrete
 * shape looks up its objects in `DocumentA` or `DocumentB` at the time of the call and maps their
 * bounds from content to control coordinates. A failed lookup makes drawing a no-op and the
 * distance infinite.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Canvas
{
  interface IDiffShape
  {
    float DistanceTo(DiffCanvas canvas, PointF locus);
    void ShowTooltip(DiffCanvas canvas);

    void Draw(DiffCanvas canvas, Context context);
    Difference Difference { get; }
  }

  abstract class DiffShape<T> : IDiffShape where T : Difference
  {
    protected DiffShape(T diff)
    {
      Difference = diff ?? throw new System.ArgumentNullException(nameof(diff));
    }

    public T Difference { get; }
    Difference IDiffShape.Difference => Difference;

    public abstract float DistanceTo(DiffCanvas canvas, PointF locus);
    public virtual void  ShowTooltip(DiffCanvas canvas) { }

    public abstract void Draw(DiffCanvas canvas, Context context);

    /// <summary>
    /// An infinite result means "not hit", so callers can take the minimum over shapes. Inside the
    /// rectangle, the distance to `ClosestPointOn` is clipped to 0..100.
    /// </summary>
    protected static float DistanceToRectangle(RectangleF rectangleF, PointF point)
    {
      // Gate.
      if (!rectangleF.Contains(point))
        return float.PositiveInfinity;

      var q = rectangleF.ClosestPointOn(point);
      return point.Distance(q).Clip(0, 100);
    }

    /// <summary>
    /// Example: width 2 yields pens of width 20, 17, 14, 11, 8 and 5. Each pen is almost
    /// transparent, so the stacked strokes darken toward the centre like a soft shadow. Each pen is
    /// disposed when the caller advances the iteration, so the caller must finish using it inside
    /// the loop body.
    /// </summary>
    public IEnumerable<Pen> ShadowPens(int width = 2)
    {
      var w = width + 18;

      while (w > width)
      {
        var sPen = new Pen(new Color(0, 0, 0, 0.02f), w)
        {
          LineCap  = PenLineCap.Round,
          LineJoin = PenLineJoin.Round
        };

        yield return sPen;
        sPen.Dispose();
        w -= 3;
      }
    }

    /// <summary>
    /// Yields a single pen in the darkened document colour, disposed once the caller's loop moves
    /// on.
    /// </summary>
    public IEnumerable<Pen> ShapePens(WhichDoc doc, int width = 2)
    {
      var cPen = new Pen(DiffImage.ColourAB(doc), width)
                 {
                   LineCap  = PenLineCap.Round,
                   LineJoin = PenLineJoin.Round
                 };

      yield return cPen;
      cPen.Dispose();
    }
  }

  sealed class DiffShapeModifiers : DiffShape<ModifierDifference>
  {
    private static string N(DiffCanvas canvas, ModifierDifference diff)
    {
      return "Parameter Modifier Difference";
    }

    private static string I(DiffCanvas canvas, ModifierDifference diff)
    {
      return "This parameter has different modifiers.";
    }

    /// <summary>
    /// Emits one line per flag that is set on exactly one side. Example: Flatten true in A only
    /// gives "A is flattened."
    /// </summary>
    private static string D(DiffCanvas canvas, ModifierDifference diff)
    {
      var a = diff.ModifiersA;
      var b = diff.ModifiersB;

      var lines = new List<string>();

      void Line(bool inA, bool inB, string word)
      {
        if (inA != inB)
          lines.Add((inA ? @"A " : @"B ") + word + ".");
      }

      Line(a.Flatten, b.Flatten, @"is flattened");
      Line(a.Graft, b.Graft, @"is grafted");
      Line(a.Reverse, b.Reverse, @"is reversed");
      Line(a.Sort, b.Sort, @"is sorted");
      Line(a.Randomise, b.Randomise, @"is randomised");
      Line(a.Renumber, b.Renumber, @"is renumbered");
      Line(a.Increment, b.Increment, @"is incremented");
      Line(a.Simplify, b.Simplify, @"is simplified");

      // Trim is an int compared against `DataTrimming.None`, so a non-None value on one side only
      // names that side as trimmed.
      if (a.Trim != b.Trim)
      {
        if (a.Trim == (int) DataTrimming.None)
          lines.Add("B is trimmed.");

        else if (b.Trim == (int) DataTrimming.None)
          lines.Add("A is trimmed.");

        else
          lines.Add("A and B are trimmed differently.");
      }

      Line(a.RemoveEmptyTwigs, b.RemoveEmptyTwigs, @" removes empty twigs");
      Line(a.RemoveInvalidItems, b.RemoveInvalidItems, @" removes invalid items");
      Line(a.RemoveMetaData, b.RemoveMetaData, @" removes metadata");

      return string.Join(System.Environment.NewLine, lines);
    }

    public DiffShapeModifiers(DiffCanvas canvas, ModifierDifference diff)
            : base(diff)
    { }

    /// <summary>
    /// The modifier difference concerns one parameter id present in both documents. If either
    /// lookup fails, both results are null so callers test just one.
    /// </summary>
    private (Parameters.IParameter A, Parameters.IParameter B) GetObjects(DiffCanvas canvas)
    {
      var A = canvas.DocumentA.Objects.FindParameter(Difference.ParameterId);
      var B = canvas.DocumentB.Objects.FindParameter(Difference.ParameterId);

      if (A is null || B is null)
        return (null, null);

      return (A, B);
    }

    private (RectangleF A, RectangleF B) GetBounds(DiffCanvas canvas)
    {
      var (objectA, objectB) = GetObjects(canvas);

      if (objectA is null || objectB is null)
        return (RectangleF.Empty, RectangleF.Empty);

      var bA = objectA.Attributes.Bounds;
      var bB = objectB.Attributes.Bounds;

      bA = canvas.Map(bA, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);
      bB = canvas.Map(bB, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);

      return (bA, bB);
    }

    /// <summary>
    /// Two empty rectangles contain no point, so a failed lookup gives infinity here.
    /// </summary>
    public override float DistanceTo(DiffCanvas canvas, PointF locus)
    {
      var (bA, bB) = GetBounds(canvas);

      var dA = DiffShape<ModifierDifference>.DistanceToRectangle(bA, locus);
      var dB = DiffShape<ModifierDifference>.DistanceToRectangle(bB, locus);

      return System.Math.Min(dA, dB);
    }

    public override void Draw(DiffCanvas canvas, Context context)
    {
      var (bA, bB) = GetBounds(canvas);

      // `GetBounds` returns both rectangles empty together, so checking A alone covers both.
      if (bA.IsEmpty)
        return;

      // When one outline encloses the other, A is grown and B shrunk, or the reverse. Example:
      // identical bounds satisfy the first test and end 2 px apart, so both outlines stay visible.
      if (bA.Contains(bB))
      {
        bA = bA.AdjustSides(+1.0f);
        bB = bB.AdjustSides(-1.0f);
      }
      else if (bB.Contains(bA))
      {
        bA = bA.AdjustSides(-1.0f);
        bB = bB.AdjustSides(+1.0f);
      }

      // All shadows go down before any coloured outline, so no shadow covers an outline.
      foreach (var sPen in ShadowPens(2))
      {
        context.Graphics.DrawRectangle(sPen, bA);
        context.Graphics.DrawRectangle(sPen, bB);
      }

      foreach (var cPen in ShapePens(WhichDoc.A, 2))
        context.Graphics.DrawRectangle(cPen, bA);

      foreach (var cPen in ShapePens(WhichDoc.B, 2))
        context.Graphics.DrawRectangle(cPen, bB);
    }

    public override void ShowTooltip(DiffCanvas canvas)
    {
      var modA = Difference.ModifiersA;
      var modB = Difference.ModifiersB;

      // Builds the same per-flag lines as `D`, but as tooltip rows with no value column.
      var args = new List<LazyStrings>();

      void Line(bool inA, bool inB, string word)
      {
        if (inA != inB)
          args.Add(new LazyStrings((inA ? @"A " : @"B ") + word + ".", null));
      }

      Line(modA.Flatten, modB.Flatten, "is flattened");
      Line(modA.Graft, modB.Graft, "is grafted");
      Line(modA.Reverse, modB.Reverse, "is reversed");
      Line(modA.Sort, modB.Sort, "is sorted");
      Line(modA.Randomise, modB.Randomise, "is randomised");
      Line(modA.Renumber, modB.Renumber, "is renumbered");
      Line(modA.Increment, modB.Increment, "is incremented");
      Line(modA.Simplify, modB.Simplify, "is simplified");

      if (modA.Trim != modB.Trim)
      {
        if (modA.Trim == (int) DataTrimming.None) args.Add(new LazyStrings("B is trimmed.", null));
        else if (modB.Trim == (int) DataTrimming.None) args.Add(new LazyStrings("A is trimmed.", null));
        else args.Add(new LazyStrings("A and B are trimmed differently.", null));
      }

      Line(modA.RemoveEmptyTwigs, modB.RemoveEmptyTwigs, " removes empty twigs");
      Line(modA.RemoveInvalidItems, modB.RemoveInvalidItems, " removes invalid items");
      Line(modA.RemoveMetaData, modB.RemoveMetaData, " removes metadata");

      // The icon comes from A's parameter. The null-conditional covers a failed lookup, where
      // `GetObjects` returns nulls.
      UI.Tooltip.Frame.Show(GetObjects(canvas).A?.Icon, "Modifier Difference",
        "This parameter has different modifiers in the A and B documents.", args.ToArray());
    }
  }

  sealed class DiffShapeObject : DiffShape<ObjectDifference>
  {
    public DiffShapeObject(DiffCanvas canvas, ObjectDifference diff)
            : base(diff)
    { }

    /// <summary>
    /// The object only exists in the document named by `Difference.Doc`, so only that one is
    /// searched.
    /// </summary>
    private IDocumentObject GetObject(DiffCanvas canvas)
    {
      if (Difference.Doc == WhichDoc.A)
        return canvas.DocumentA.Objects.Find(Difference.Object);

      return canvas.DocumentB.Objects.Find(Difference.Object);
    }

    private RectangleF GetBounds(DiffCanvas canvas)
    {
      var obj = GetObject(canvas);

      if (obj is null)
        return RectangleF.Empty;

      var box = obj.Attributes.Bounds;
      box = canvas.Map(box, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);
      return box;
    }

    public override float DistanceTo(DiffCanvas canvas, PointF locus)
    {
      var b = GetBounds(canvas);

      // Ignore if we couldn't look up the object.
      if (b.IsEmpty)
        return float.PositiveInfinity;

      // The 2 px pad lets the pick area reach slightly past the drawn object.
      b = b.AdjustSides(2.0f);
      return DiffShape<ObjectDifference>.DistanceToRectangle(b, locus);
    }

    public override void Draw(DiffCanvas canvas, Context context)
    {
      var b = GetBounds(canvas);

      // Ignore if we couldn't look up the object.
      if (b.IsEmpty)
        return;

      // The 4 px pad puts the rounded outline just outside the object's own bounds.
      b = b.AdjustSides(4.0f);

      using (var path = b.ToRoundedRectangle(4.0f))
      {
        foreach (var sPen in ShadowPens(3))
          context.Graphics.DrawPath(sPen, path);

        foreach (var cPen in ShapePens(Difference.Doc, 3))
          context.Graphics.DrawPath(cPen, path);
      }
    }

    public override void ShowTooltip(DiffCanvas canvas)
    {
      var obj = GetObject(canvas);

      // Ignore if we couldn't look up the object.
      if (obj is null)
        return;

      var hasCreationInfo = obj.GetCreationInfo(out var createBy, out var createOn);
      var hasModifiedInfo = obj.GetModificationInfo(out var changeBy, out var changeOn);

      var args = new List<LazyStrings>();

      // The escaped quote prints a literal apostrophe before the two-digit year.
      const string format = @"\'yy-MMM-dd HH:mm";

      if (hasCreationInfo)
      {
        args.Add(new LazyStrings(@"Created By:", createBy));
        args.Add(new LazyStrings(@"Created At:", createOn.ToString(format)));
      }
      else
      {
        args.Add(new LazyStrings(@"Created By:", @"unknown"));
        args.Add(new LazyStrings(@"Created At:", @"unknown"));
      }

      if (hasModifiedInfo)
      {
        // The changer is only listed when creation info exists and names a different user.
        if (hasCreationInfo && !string.Equals(changeBy, createBy))
          args.Add(new LazyStrings(@"Changed By:", changeBy));

        if (hasCreationInfo)
        {
          // `Duration` makes the gap absolute, so ordering of the two times does not matter.
          var dt = (changeOn - createOn).Duration();

          // Change time is only shown when it lies more than a minute after creation.
          if (dt.TotalMinutes > 1.0)
            args.Add(new LazyStrings(@"Changed At:", changeOn.ToString(format)));
        }
      }

      // Deletion history is looked up in the opposite document's undo record. For an object found
      // only in B, A's undo record is searched for the deletion of that instance id.
      var doa = Difference.Doc == WhichDoc.B ? canvas.DocumentA : canvas.DocumentB;
      var der = doa?.Undo.FindDeletionAction(obj.InstanceId);

      if (der != null)
      {
        if (string.IsNullOrWhiteSpace(der.User))
          args.Add(new LazyStrings(@"Deleted By:", @"unknown"));
        else
          args.Add(new LazyStrings(@"Deleted By:", der.User));

        // `DateTime.MinValue` serves as the "no time recorded" marker and prints as unknown.
        if (der.Time == System.DateTime.MinValue)
          args.Add(new LazyStrings(@"Deleted At:", @"unknown"));
        else
          args.Add(new LazyStrings(@"Deleted At:", der.Time.ToString(format)));
      }

      UI.Tooltip.Frame.Show(obj.Icon, "Unmatched Object", $"This object only exists in the '{Difference.Doc}' document.", args.ToArray());
    }
  }

  sealed class DiffShapeWire : DiffShape<WireDifference>
  {
    private static string N(DiffCanvas canvas, WireDifference diff)
    {
      return diff.Doc == WhichDoc.A ? "Missing in B" : "Missing in A";
    }

    private static string I(DiffCanvas canvas, WireDifference diff)
    {
      return $"This wire only exists in the '{diff.Doc}' document.";
    }

    public DiffShapeWire(DiffCanvas canvas, WireDifference diff)
            : base(diff)
    { }

    private (Parameters.IParameter Source, Parameters.IParameter Target) GetObjects(DiffCanvas canvas)
    {
      Parameters.IParameter src;
      Parameters.IParameter tgt;

      if (Difference.Doc == WhichDoc.A)
      {
        src = canvas.DocumentA.Objects.FindParameter(Difference.Wire.Source);
        tgt = canvas.DocumentA.Objects.FindParameter(Difference.Wire.Target);
      }
      else
      {
        src = canvas.DocumentB.Objects.FindParameter(Difference.Wire.Source);
        tgt = canvas.DocumentB.Objects.FindParameter(Difference.Wire.Target);
      }

      if (src is null || tgt is null)
        return (null, null);

      return (src, tgt);
    }

    private WireShape GetCurve(DiffCanvas canvas)
    {
      var (src, tgt) = GetObjects(canvas);

      // Source and target are nulled together, so testing the source is enough.
      if (src is null)
        return null;

      // The wire runs from the source parameter's outlet to the target parameter's inlet, both
      // mapped into control coordinates.
      var src_p = ((IParameterAttributes)src.Attributes).Outlet;
      var tgt_p = ((IParameterAttributes)tgt.Attributes).Inlet;

      src_p = canvas.Map(src_p, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);
      tgt_p = canvas.Map(tgt_p, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);

      return WireShape.Create(src_p, tgt_p);
    }

    public override float DistanceTo(DiffCanvas canvas, PointF locus)
    {
      var w = GetCurve(canvas);

      // Ignore if we couldn't look up the wires.
      if (w is null)
        return float.PositiveInfinity;

      float d = w.DistanceTo(locus);

      // Picks only within 10 px of the curve. Farther points count as a miss, like a failed
      // lookup.
      if (d > 10f)
        return float.PositiveInfinity;

      return d;
    }

    public override void Draw(DiffCanvas canvas, Context context)
    {
      var w = GetCurve(canvas);

      // Ignore if we couldn't look up the wires.
      if (w is null)
        return;

      // Width 4 gives shadow pens of 22, 19, 16, 13, 10, 7 and the coloured pen at 4.
      foreach (var sPen in ShadowPens(4))
        w.Draw(context.Graphics, sPen);

      foreach (var cPen in ShapePens(Difference.Doc, 4))
        w.Draw(context.Graphics, cPen);
    }

    public override void ShowTooltip(DiffCanvas canvas)
    {
      UI.Tooltip.Frame.Show(UI.Icon.StandardIcons.Parameters.Connection(),
        "Unmatched Connection", $"This wire only exists in the '{Difference.Doc}' document.");
    }
  }
}

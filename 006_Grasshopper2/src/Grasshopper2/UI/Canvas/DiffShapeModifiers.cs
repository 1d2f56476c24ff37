/*
 * Draws, hit-tests and describes a parameter whose modifier settings differ between documents A
 * and B on the diff canvas. The parameter with the difference's id is looked up in both documents,
 * and its bounds are mapped from content to control coordinates. Each document's rectangle is
 * outlined in that document's pens over a shared shadow. Text comparing every modifier flag and
 * the trim value is built twice in parallel: once as a newline-joined string and once as tooltip
 * rows.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using Context = Grasshopper2.Eto.Drawing.Context;

namespace Grasshopper2.UI.Canvas;

internal sealed class DiffShapeModifiers : DiffShape<ModifierDifference> {
  public DiffShapeModifiers(DiffCanvas canvas, ModifierDifference diff) : base(diff) { }

  static string N(DiffCanvas canvas, ModifierDifference diff) {
    return "Parameter Modifier Difference";
  }
  static string I(DiffCanvas canvas, ModifierDifference diff) {
    return "This parameter has different modifiers.";
  }
  /// <summary>
  /// Adds one sentence for each modifier that differs, naming the document where it is switched on;
  /// for example, Flatten true in A and false in B gives "A is flattened.". When nothing differs
  /// the result is an empty string.
  /// </summary>
  static string D(DiffCanvas canvas, ModifierDifference diff) {
    var a = diff.ModifiersA;
    var b = diff.ModifiersB;
    var items = new List<string>();

    void Line(bool inA, bool inB, string word) {
      if (inA != inB) {
        items.Add((inA ? "A " : "B ") + word + ".");
      }
    }

    Line(a.Flatten, b.Flatten, "is flattened");
    Line(a.Graft, b.Graft, "is grafted");
    Line(a.Reverse, b.Reverse, "is reversed");
    Line(a.Sort, b.Sort, "is sorted");
    Line(a.Randomise, b.Randomise, "is randomised");
    Line(a.Renumber, b.Renumber, "is renumbered");
    Line(a.Increment, b.Increment, "is incremented");
    Line(a.Simplify, b.Simplify, "is simplified");
    // Trim is compared as a value: a zero on one side reports only the other side as trimmed, so A
    // 0 and B 3 gives "B is trimmed.", while two different non-zero values give the combined
    // sentence.
    if (a.Trim != b.Trim) {
      if (a.Trim == 0) {
        items.Add("B is trimmed.");
      } else if (b.Trim == 0) {
        items.Add("A is trimmed.");
      } else {
        items.Add("A and B are trimmed differently.");
      }
    }
    Line(a.RemoveEmptyTwigs, b.RemoveEmptyTwigs, " removes empty twigs");
    Line(a.RemoveInvalidItems, b.RemoveInvalidItems, " removes invalid items");
    Line(a.RemoveMetaData, b.RemoveMetaData, " removes metadata");

    return String.Join(Environment.NewLine, items);
  }

  (IParameter?, IParameter?) GetObjects(DiffCanvas canvas) {
    var a = canvas.DocumentA.Objects.FindParameter(Difference.ParameterId);
    var b = canvas.DocumentB.Objects.FindParameter(Difference.ParameterId);
    if (a == null || b == null) {
      return (null, null);
    }
    return (a, b);
  }
  (RectangleF, RectangleF) GetBounds(DiffCanvas canvas) {
    var (a, b) = GetObjects(canvas);
    if (a == null || b == null) {
      return (RectangleF.Empty, RectangleF.Empty);
    }
    var bounds1 = a.Attributes.Bounds;
    var bounds2 = b.Attributes.Bounds;
    bounds1 = canvas.Map(bounds1, CoordinateSystem.Content, CoordinateSystem.Control);
    bounds2 = canvas.Map(bounds2, CoordinateSystem.Content, CoordinateSystem.Control);
    return (bounds1, bounds2);
  }

  /// <summary>
  /// The shape is as close as the nearer of the two outlines.
  /// </summary>
  public override float DistanceTo(DiffCanvas canvas, PointF locus) {
    var (bounds1, bounds2) = GetBounds(canvas);
    var d1 = DistanceToRectangle(bounds1, locus);
    var d2 = DistanceToRectangle(bounds2, locus);
    return Math.Min(d1, d2);
  }
  public override void Draw(DiffCanvas canvas, Context context) {
    var (bounds1, bounds2) = GetBounds(canvas);
    if (bounds1.IsEmpty) {
      return;
    }
    // When one rectangle encloses the other, the two are offset one unit in opposite directions so
    // that both coloured outlines stay visible instead of overdrawing.
    if (bounds1.Contains(bounds2)) {
      bounds1 = bounds1.AdjustSides(1);
      bounds2 = bounds2.AdjustSides(-1);
    } else if (bounds2.Contains(bounds1)) {
      bounds1 = bounds1.AdjustSides(-1);
      bounds2 = bounds2.AdjustSides(1);
    }
    // Shadows for both rectangles go first so neither shadow covers the other document's coloured
    // outline.
    foreach (var shadow in ShadowPens(2)) {
      context.Graphics.DrawRectangle(shadow, bounds1);
      context.Graphics.DrawRectangle(shadow, bounds2);
    }
    foreach (var shapePen in ShapePens(WhichDoc.A, 2)) {
      context.Graphics.DrawRectangle(shapePen, bounds1);
    }
    foreach (var shapePen in ShapePens(WhichDoc.B, 2)) {
      context.Graphics.DrawRectangle(shapePen, bounds2);
    }
  }

  public override void ShowTooltip(DiffCanvas canvas) {
    var a = Difference.ModifiersA;
    var b = Difference.ModifiersB;
    var items = new List<LazyStrings>();
    Line(a.Flatten, b.Flatten, "is flattened");
    Line(a.Graft, b.Graft, "is grafted");
    Line(a.Reverse, b.Reverse, "is reversed");
    Line(a.Sort, b.Sort, "is sorted");
    Line(a.Randomise, b.Randomise, "is randomised");
    Line(a.Renumber, b.Renumber, "is renumbered");
    Line(a.Increment, b.Increment, "is incremented");
    Line(a.Simplify, b.Simplify, "is simplified");
    if (a.Trim != b.Trim) {
      if (a.Trim == 0) {
        items.Add(new LazyStrings("B is trimmed.", null));
      } else if (b.Trim == 0) {
        items.Add(new LazyStrings("A is trimmed.", null));
      } else {
        items.Add(new LazyStrings("A and B are trimmed differently.", null));
      }
    }
    Line(a.RemoveEmptyTwigs, b.RemoveEmptyTwigs, " removes empty twigs");
    Line(a.RemoveInvalidItems, b.RemoveInvalidItems, " removes invalid items");
    Line(a.RemoveMetaData, b.RemoveMetaData, " removes metadata");

    // Declared after its calls, which C# allows for local functions; it adds a row, with a null
    // second string, only for flags that differ.
    void Line(bool inA, bool inB, string word) {
      if (inA != inB) {
        items.Add(new LazyStrings((inA ? "A " : "B ") + word + ".", null));
      }
    }

    // The icon comes from document A's parameter and is null when either document lacks the
    // parameter.
    var icon = GetObjects(canvas).Item1?.Icon;
    Frame.Show(icon, "Modifier Difference", "This parameter has different modifiers in the A and B documents.", items.ToArray(), false, false);
  }
}

/*
 * Marks an object that exists in only one of the two compared documents. The object is found in
 * the document named by the difference, and its bounds are mapped to control coordinates. The
 * adjusted bounds are drawn as a rounded rectangle in that document's pens. Hovering shows
 * creation and modification details taken from the object itself, plus deletion details from the
 * other document's undo history.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using Context = Grasshopper2.Eto.Drawing.Context;

namespace Grasshopper2.UI.Canvas;

internal sealed class DiffShapeObject : DiffShape<ObjectDifference> {
  public DiffShapeObject(DiffCanvas canvas, ObjectDifference diff) : base(diff) { }

  /// <summary>
  /// Looks only in the document recorded on the difference and returns null when the object is not
  /// found there.
  /// </summary>
  IDocumentObject? GetObject(DiffCanvas canvas) {
    return Difference.Doc == WhichDoc.A
      ? canvas.DocumentA.Objects.Find(Difference.Object)
      : canvas.DocumentB.Objects.Find(Difference.Object);
  }
  RectangleF GetBounds(DiffCanvas canvas) {
    var obj = GetObject(canvas);
    if (obj == null) {
      return RectangleF.Empty;
    }

    var bounds = obj.Attributes.Bounds;
    return canvas.Map(bounds, CoordinateSystem.Content, CoordinateSystem.Control);
  }

  /// <summary>
  /// A missing object reports infinite distance, so every finite distance is smaller; otherwise the
  /// rectangle is adjusted by two before measuring.
  /// </summary>
  public override float DistanceTo(DiffCanvas canvas, PointF locus) {
    var bounds = GetBounds(canvas);
    if (bounds.IsEmpty) {
      return float.PositiveInfinity;
    }
    bounds = bounds.AdjustSides(2);
    return DistanceToRectangle(bounds, locus);
  }
  public override void Draw(DiffCanvas canvas, Context context) {
    var bounds = GetBounds(canvas);
    if (bounds.IsEmpty) {
      return;
    }
    bounds = bounds.AdjustSides(4);
    // The rounded path is disposed after drawing, and the document's coloured pens are drawn on
    // top of the shadows.
    using (var rect = bounds.ToRoundedRectangle(4)) {
      foreach (var shadow in ShadowPens(3)) {
        context.Graphics.DrawPath(shadow, rect);
      }
      foreach (var shapePen in ShapePens(Difference.Doc, 3)) {
        context.Graphics.DrawPath(shapePen, rect);
      }
    }
  }

  public override void ShowTooltip(DiffCanvas canvas) {
    var obj = GetObject(canvas);
    if (obj == null) {
      return;
    }

    // Get info for the object we're hovering over.
    var hasCreation = obj.GetCreationInfo(out var creationUser, out var creationTime);
    var hasModification = obj.GetModificationInfo(out var modifyingUser, out var modificationTime);

    // Get deletion info from the *other* document.
    // We hover over this object in one document, to see when and by whom the object was deleted in the other.
    var items = new List<LazyStrings>();
    const string format = @"\'yy-MMM-dd HH:mm";

    // Creation info.
    if (hasCreation) {
      items.Add(new LazyStrings("Created By:", creationUser));
      items.Add(new LazyStrings("Created At:", creationTime.ToString(format)));
    } else {
      items.Add(new LazyStrings("Created By:", "unknown"));
      items.Add(new LazyStrings("Created At:", "unknown"));
    }

    // Modification info.
    if (hasModification) {
      // The changer is listed only when they differ from the creator.
      if (hasCreation && !string.Equals(modifyingUser, creationUser)) {
        items.Add(new LazyStrings("Changed By:", modifyingUser));
      }
      if (hasCreation) {
        var delta = modificationTime - creationTime;
        // Duration makes the gap positive, so the order of the two times does not matter; for
        // example, 40 seconds apart gives about 0.67 minutes and no row.
        delta = delta.Duration();
        // Change time is shown only when it is more than one minute after creation.
        if (delta.TotalMinutes > 1) {
          items.Add(new LazyStrings("Changed At:", modificationTime.ToString(format)));
        }
      }
    }

    // Deletion info.
    var other = Difference.Doc == WhichDoc.B ? canvas.DocumentA : canvas.DocumentB;
    var delete = other?.Undo.FindDeletionRecord(obj.InstanceId);
    if (delete != null) {
      if (string.IsNullOrWhiteSpace(delete.UserName)) {
        items.Add(new LazyStrings("Deleted By:", "unknown"));
      } else {
        items.Add(new LazyStrings("Deleted By:", delete.UserName));
      }
      // A minimum date is treated as having no recorded time.
      if (delete.Created == DateTime.MinValue) {
        items.Add(new LazyStrings("Deleted At:", "unknown"));
      } else {
        items.Add(new LazyStrings("Deleted At:", delete.Created.ToString(format)));
      }
    }

    Frame.Show(obj.Icon, "Unmatched Object", $"This object only exists in the '{Difference.Doc}' document.", items.ToArray(), false, false);
  }
}

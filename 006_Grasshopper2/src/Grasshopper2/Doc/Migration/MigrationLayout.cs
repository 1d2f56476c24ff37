using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Moves apart the objects which the migration left overlapping one another.
  /// </summary>
  static class MigrationLayout
  {
    /// <summary>
    /// The clearance kept between any two units, horizontally and vertically,
    /// so connections have room to route between neighbouring objects.
    /// </summary>
    public const int ClearanceX = 20;
    /// <summary>
    /// Resolve pads each side with half of these values, so 20 horizontally leaves 10 on the left
    /// and 10 on the right of every unit.
    /// </summary>
    public const int ClearanceY = 5;

    /// <summary>
    /// The relative penalty on vertical movement when choosing between sliding a unit down or to the right.
    /// </summary>
    const float DownwardBias = 2f;

    /// <summary>
    /// The largest total distance a unit may be moved down; beyond it the unit is moved to the right instead.
    /// </summary>
    const float MaximumDescent = 40f;

    /// <summary>
    /// Moves the top level units which the migration placed on top of — or close on top of — one
    /// another. Returns the number of objects moved.
    /// </summary>
    public static int Run(Document document, IDocumentObject[][] clusters)
    {
      if (document is null) return 0;
      try
      {
        // Null clusters count as none, so every object then moves on its own.
        return Separate(document, clusters ?? Array.Empty<IDocumentObject[]>());
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, "MigrationLayout.Run()");
        return 0;
      }
    }

    static int Separate(Document document, IDocumentObject[][] clusters)
    {
      IDocumentObject[][] members = Units(document, clusters, out RectangleF[] bounds);
      // Fewer than two units cannot overlap.
      if (members.Length < 2) return 0;
      // The deltas share their indexing with members and bounds.
      PointF[] deltas = Resolve(bounds, ClearanceX, ClearanceY);
      int count = 0;
      for (int i = 0; i < members.Length; i++)
      {
        PointF move = deltas[i];
        if (move.X == 0f && move.Y == 0f) continue;
        foreach (IDocumentObject member in members[i])
        {
          // Every member of a unit moves by the same amount, so positions within a cluster are
          // kept.
          member.Attributes.Move(move.X, move.Y);
          count++;
        }
      }
      if (count > 0)
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Migration layout moved {count} object(s) to clear overlaps.");
      }
      return count;
    }

    /// <summary>
    /// The units of a document — each cluster as one unit and every other object on its own —
    /// together with the bounds of each unit.
    /// </summary>
    static IDocumentObject[][] Units(Document document, IDocumentObject[][] clusters, out RectangleF[] bounds)
    {
      ObjectList objects = document.Objects;

      // Objects inside a migration group need room for the group's frame.
      HashSet<Guid> framed = new HashSet<Guid>();
      foreach (GroupObject group in objects.Groups)
      {
        if (!group.CustomValues.Get("MigrationGroup", false)) continue;
        foreach (Guid id in group.ContentIds ?? Array.Empty<Guid>()) framed.Add(id);
      }

      List<IDocumentObject[]> units = new List<IDocumentObject[]>();
      List<RectangleF> overlaps = new List<RectangleF>();

      // Each cluster travels as one unit, and every object is counted only once.
      HashSet<Guid> placed = new HashSet<Guid>();
      foreach (IDocumentObject[] cluster in clusters)
      {
        if (cluster is null) continue;
        List<IDocumentObject> unit = new List<IDocumentObject>(cluster.Length);
        foreach (IDocumentObject found in cluster)
        {
          // Groups are never units themselves; only their contents move.
          if (found is null || found is GroupObject) continue;
          // Cluster members no longer in the document are dropped.
          if (objects.Find(found.InstanceId) is null) continue;
          // An object listed in several clusters belongs only to the first.
          if (!placed.Add(found.InstanceId)) continue;
          unit.Add(found);
        }
        Add(unit, framed, units, overlaps);
      }

      // Anything not part of a cluster travels alone.
      foreach (IDocumentObject found in objects.Forwards)
      {
        if (found is GroupObject) continue;
        if (placed.Contains(found.InstanceId)) continue;
        Add(new List<IDocumentObject> { found }, framed, units, overlaps);
      }
      bounds = overlaps.ToArray();
      return units.ToArray();
    }

    static void Add(
      List<IDocumentObject> unit,
      HashSet<Guid> framed,
      List<IDocumentObject[]> members,
      List<RectangleF> boxes)
    {
      RectangleF box = RectangleF.Empty;
      bool any = false;
      bool includesFrame = false;
      foreach (IDocumentObject found in unit)
      {
        IAttributes attributes = found.Attributes;
        // Layout runs first so the bounds are current. A failing layout is ignored, and whatever
        // bounds it leaves are used.
        try { attributes.Layout(Shape.Default); } catch { }
        RectangleF b = attributes.AggregateBounds;
        // Objects with empty bounds add nothing. A unit with no sized member is dropped and never
        // moves.
        if (b.Width <= 0 || b.Height <= 0) continue;
        box = any ? RectangleF.Union(box, b) : b;
        any = true;
        includesFrame |= framed.Contains(found.InstanceId);
      }
      if (!any) return;
      // For example, a block at (0, 0) of size 100 × 50 becomes (-14, -32) of size 128 × 96.
      if (includesFrame)
      {
        // The frame is drawn around the block, its caption above it.
        box = new RectangleF(
          box.X - 14f, box.Y - 14f - 18f,
          box.Width + 28f, box.Height + 28f + 18f);
      }
      members.Add(unit.ToArray());
      boxes.Add(box);
    }

    /// <summary>
    /// Resolves overlaps between boxes, each padded by a clearance so that links have somewhere
    /// to route between neighbours. Boxes are placed from left to right, and each is moved down
    /// or to the right until it clears the boxes already placed.
    /// Returns, for each box, the movement.
    /// </summary>
    /// <param name="bounds">The boxes of a document.</param>
    /// <param name="clearanceX">The clearance, in drawing units, left between left and right neighbours.</param>
    /// <param name="clearanceY">The clearance, in drawing units, left between neighbours above and below one another.</param>
    internal static PointF[] Resolve(RectangleF[] bounds, float clearanceX, float clearanceY)
    {
      int n = bounds?.Length ?? 0;
      PointF[] deltas = new PointF[n];
      if (n < 2) return deltas;

      // Half the clearance on each side, so two padded boxes keep the whole clearance between them.
      float halfX = 0.5f * clearanceX;
      float halfY = 0.5f * clearanceY;

      RectangleF[] boxes = new RectangleF[n];
      int[] order = new int[n];
      for (int i = 0; i < n; i++)
      {
        boxes[i] = new RectangleF(
          bounds[i].X - halfX, bounds[i].Y - halfY,
          bounds[i].Width + clearanceX, bounds[i].Height + clearanceY);
        order[i] = i;
      }

      // Left to right, a box is only tested against the placed boxes which reach past its left edge.
      RectangleF[] sorted = boxes;
      // Ties on X fall back to Y and then to the index, so the placement order is the same every
      // run.
      Array.Sort(order, (a, b) =>
      {
        int dx = sorted[a].X.CompareTo(sorted[b].X);
        if (dx != 0) return dx;
        int dy = sorted[a].Y.CompareTo(sorted[b].Y);
        if (dy != 0) return dy;
        return a.CompareTo(b);
      });

      List<int> active = new List<int>(n);
      foreach (int i in order)
      {
        RectangleF box = boxes[i];
        float insert = box.Left;
        // Later boxes start at or right of this left edge and only ever move right or down, so a
        // box ending at or before it can never overlap them.
        active.RemoveAll(other => boxes[other].Right <= insert);

        float descended = 0f;
        for (;;)
        {
          // Measure all overlaps first, so that a movement which would move a box off to the
          // side of one but keep it on top of another is never made in the first place.
          float maximum = float.MinValue;
          float bottom = float.MinValue;
          foreach (int j in active)
          {
            RectangleF other = boxes[j];
            if (!Overlaps(box, other)) continue;
            if (other.Right > maximum) maximum = other.Right;
            if (other.Bottom > bottom) bottom = other.Bottom;
          }
          // Nothing overlaps any more, so the box stays where it is.
          if (maximum == float.MinValue) break;

          // Move down rather than to the right while that is the shorter move, counting down
          // double, and the allowed descent is not used up.
          float sideways = maximum - box.Left;
          float drop = bottom - box.Top;
          // For example, with sideways 30 and drop 10, 20 < 30 so the box moves down. With drop
          // 20, 40 ≥ 30 so it moves right. Total descent is capped at MaximumDescent (40).
          if (2f * drop < sideways && descended + drop <= MaximumDescent)
          {
            box = new RectangleF(box.X, box.Y + drop, box.Width, box.Height);
            descended += drop;
          }
          else
          {
            // Moving to the rightmost overlapping edge leaves the boxes touching, which Overlaps
            // does not count.
            box = new RectangleF(box.X + sideways, box.Y, box.Width, box.Height);
          }
        }

        // The padding is a fixed offset, so the padded box's movement equals the real bounds'
        // movement.
        deltas[i] = new PointF(box.X - boxes[i].X, box.Y - boxes[i].Y);
        // The moved box is stored so later boxes are tested against its new position.
        boxes[i] = box;
        active.Add(i);
      }
      return deltas;
    }

    /// <summary>
    /// Whether two boxes overlap at all. Boxes touching along an edge do not count.
    /// </summary>
    static bool Overlaps(RectangleF a, RectangleF b) =>
      a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;
  }
}

/*
 * Builds and draws a radial picture of a tree of paths carrying coloured items. Append inserts
 * each item below a root node, creating any missing ancestors and marking them implied. Layout,
 * called on the root, numbers leaves and depths, places every node on concentric arcs and returns
 * the bounds. Draw paints arcs, curves, nodes and labels in that order. DrawCurves stores each
 * node's incoming curve, which label placement and Find read, so Layout must precede Draw and Draw
 * must precede Find.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Drawing;

namespace Grasshopper2.Data
{
  public sealed class VisualTreeNode
  {
    /// <summary>
    /// Each access makes a new empty root with a null path; only a node with a null path lays
    /// itself out.
    /// </summary>
    public static VisualTreeNode Root => new VisualTreeNode(null, true);

    readonly List<Color> _items = new List<Color>();
    readonly List<VisualTreeNode> _children = new List<VisualTreeNode>();

    public VisualTreeNode(Path path, bool implied)
    {
      Path = path;
      Implied = implied;
    }

    public Path Path { get; }
    public bool Implied { get; private set; }

    public int ChildCount => _children.Count;
    public VisualTreeNode ChildAt(int index) => _children[index];

    public int ItemCount => _items.Count;
    public Color ItemAt(int index) => _items[index];

    /// <summary>
    /// The leaf's zero-based order, set by ResolvePathIndex; any node with children gets -1.
    /// </summary>
    public int PathIndex { get; private set; }
    /// <summary>
    /// Depth below the root (root 0, its children 1); it selects the arc the node sits on.
    /// </summary>
    public int LayerIndex { get; private set; }

    public PointF Location { get; private set; }
    public CircleF Disc { get; private set; }

    public int TotalItemCount
    {
      get
      {
        int total = 0;
        CountItems(ref total);
        return total;
      }
    }

    void CountItems(ref int total)
    {
      total += _items.Count;

      foreach (VisualTreeNode child in _children) child.CountItems(ref total);
    }

    /// <summary>
    /// Items are stored at the node whose path equals the given one, so a deep path builds its
    /// chain of ancestors on first use.
    /// </summary>
    public void Append(Path path, Color item)
    {

      if (path is null) throw new System.ArgumentNullException(nameof(path));

      // An exact match stores the item here and clears Implied, so a node first made as an
      // ancestor becomes real once it gets an item.
      if (path.Equals(Path))
      {
        Implied = false;
        _items.Add(item);
        return;
      }

      // At most one child can match, because siblings are distinct paths of equal length.
      foreach (VisualTreeNode child in _children)
      {
        if (path.StartsWith((int[])child.Path))
        {
          child.Append(path, item);
          return;
        }
      }

      // Otherwise the tree grows one level: the new child takes the target's prefix one index
      // longer than this node's path (length 1 under the root) and stays implied while shorter
      // than the target. Appending {0;1;2} to an empty root creates {0} and {0;1} as implied, then
      // {0;1;2} as real.
      Path subpath = path.SubPath(0, Path is null ? 1 : Path.Length + 1);
      var node = new VisualTreeNode(subpath, subpath.Length < path.Length);

      node.Append(path, item);
      _children.Add(node);

      // Sorting keeps siblings in path order, which fixes the left-to-right numbering of the
      // leaves.
      _children.Sort((a, b) => a.Path.CompareTo(b.Path));
    }

    /// <summary>
    /// Numbers only the leaves, depth-first in child order. The index starts at -1, so the first
    /// leaf gets 0 and the final value is the leaf count minus 1; a childless root is itself the
    /// single leaf.
    /// </summary>
    void ResolvePathIndex(ref int index)
    {
      if (ChildCount == 0)
      {
        index += 1;
        PathIndex = index;

        return;
      }

      PathIndex = -1;

      foreach (VisualTreeNode child in _children) child.ResolvePathIndex(ref index);
    }

    void ResolveLayerIndex(int parentIndex, ref int maximum)
    {
      LayerIndex = parentIndex + 1;
      maximum = System.Math.Max(maximum, LayerIndex);

      if (ChildCount > 0)
      {
        foreach (VisualTreeNode child in _children) child.ResolveLayerIndex(LayerIndex, ref maximum);
      }
    }

    /// <summary>
    /// Both index passes must run first, because their results size the arc array and the angular
    /// span.
    /// </summary>
    public RectangleF Layout(PointF root, PointF centre, float innerRadius, float outerRadius)
    {
      _centre = centre;

      if (Path is null)
      {
        int maximumPathIndex = -1;
        int maximumLayerIndex = -1;
        ResolvePathIndex(ref maximumPathIndex);
        ResolveLayerIndex(-1, ref maximumLayerIndex);

        Location = root;

        // There is one arc per non-root depth, so a node on layer 1 uses arc 0; a childless root
        // gets no arcs.
        _arcs = new ArcF[maximumLayerIndex];
        // The span grows by 20 per leaf up to 200, centred on 270: three leaves give maximum index
        // 2, span 60 and start 240.
        float span = System.Math.Min(200f, (maximumPathIndex + 1) * 20);
        float start = 270f - span / 2f;

        // A single layer sits on the outer radius; otherwise the radii step evenly from inner to
        // outer, so three layers with radii 10 and 30 get 10, 20 and 30.
        if (_arcs.Length == 1)
        {
          _arcs[0] = new ArcF(centre, outerRadius, start, span);
        }
        else
        {
          for (int i = 0; i < _arcs.Length; i++)
          {
            float lerp = (float)i / (_arcs.Length - 1);
            float radius = (1 - lerp) * innerRadius + lerp * outerRadius;
            _arcs[i] = new ArcF(centre, radius, start, span);
          }
        }

        var bounds = new RectangleF(root, root);

        foreach (VisualTreeNode child in _children) child.Layout(centre, _arcs, maximumPathIndex, ref bounds);

        return bounds;
      }

      return RectangleF.Empty;
    }

    /// <summary>
    /// A leaf sits along its arc at the fraction PathIndex / maximumPathIndex, so with maximum 4
    /// the leaf numbered 1 sits a quarter of the way along; a lone leaf goes to the middle. A
    /// parent is placed after its children, at the point on its own arc nearest their average
    /// location.
    /// </summary>
    void Layout(PointF centre, ArcF[] canopy, int maximumPathIndex, ref RectangleF bounds)
    {
      _centre = centre;

      ArcF canopyLayer = canopy[LayerIndex - 1];
      float fraction = 0.5f;
      if (maximumPathIndex > 0) fraction = (float)PathIndex / maximumPathIndex;

      if (ChildCount == 0)
      {
        Location = canopyLayer.PointAt(canopyLayer.Start + canopyLayer.Sweep * fraction);
      }
      else
      {
        float x = 0f;
        float y = 0f;

        foreach (VisualTreeNode child in _children)
        {
          child.Layout(centre, canopy, maximumPathIndex, ref bounds);

          x += child.Location.X;
          y += child.Location.Y;
        }

        x /= ChildCount;
        y /= ChildCount;

        Location = canopyLayer.ClosestPoint(new PointF(x, y));
      }

      bounds = bounds.Grow(Location);
    }

    /// <summary>
    /// Returns the path of the node whose incoming curve lies nearest to point within radius, or
    /// null if none does.
    /// </summary>
    public Path Find(PointF point, float radius)
    {
      Path path = null;
      float distance = float.PositiveInfinity;

      Find(point, radius, ref path, ref distance);

      return path;
    }

    void Find(PointF point, float radius, ref Path path, ref float distance)
    {
      float current = _bezier.Distance(point);

      if (current <= radius && current < distance)
      {
        distance = current;
        path = Path;
      }

      foreach (VisualTreeNode child in _children) child.Find(point, radius, ref path, ref distance);
    }

    PointF _centre;
    /// <summary>
    /// The curve from the parent to this node, assigned in the parent's DrawCurves.
    /// </summary>
    BezierF _bezier;

    /// <summary>
    /// Collects the rectangles already used in one Draw call; node footprints are added
    /// unconditionally, while a label is placed only where TryAdd finds no overlap.
    /// </summary>
    class Labels
    {
      readonly List<RectangleF> _boxes;
      public Labels() => _boxes = new List<RectangleF>();
      public void Add(RectangleF label) => _boxes.Add(label);

      public bool TryAdd(RectangleF label)
      {
        foreach (RectangleF box in _boxes) if (box.Intersects(label)) return false;

        _boxes.Add(label);
        return true;
      }
    }

    ArcF[] _arcs;

    /// <summary>
    /// Curves must be built before labels, and node footprints must be reserved before labels so
    /// that labels avoid them.
    /// </summary>
    public void Draw(Graphics graphics, VisualTreeStyling styling)
    {
      var labels = new Labels();

      DrawLayers(graphics, styling);
      DrawCurves(graphics, styling);
      DrawNodes(graphics, styling, labels);
      DrawLabels(graphics, styling, labels);
    }

    public void Draw(Graphics graphics, VisualTreeStyling styling, Action betweenLayersAndBranches, Action betweenBranchesAndFruit, Action betweenFruitAndLabels)
    {
      var labels = new Labels();

      DrawLayers(graphics, styling);
      betweenLayersAndBranches?.Invoke();

      DrawCurves(graphics, styling);
      betweenBranchesAndFruit?.Invoke();

      DrawNodes(graphics, styling, labels);
      betweenFruitAndLabels?.Invoke();

      DrawLabels(graphics, styling, labels);
    }

    /// <summary>
    /// Each arc is drawn 5 longer at each end than the span the nodes use.
    /// </summary>
    void DrawLayers(Graphics graphics, VisualTreeStyling styling)
    {
      if (styling.DrawLayers is false) return;
      if (_arcs.IsNullOrEmpty()) return;

      using (var pen = new Pen(styling.LayerColour, styling.LayerWidth))
      {
        foreach (var arc in _arcs)
        {
          var temp = arc;
          temp.Start -= 5;
          temp.Sweep += 10;
          graphics.DrawArc(pen, temp);
        }
      }
    }

    /// <summary>
    /// Implied children are drawn with a dashed pen.
    /// </summary>
    void DrawCurves(Graphics graphics, VisualTreeStyling styling)
    {
      foreach (VisualTreeNode node in _children)
      {
        BezierF curve = CurveToNode(node);
        node._bezier = CurveToNode(node);

        using (var pen = new Pen(styling.BranchColour, styling.PathWidth(node.Path)))
        {
          if (node.Implied)
          {
            pen.SetDash(styling.ImpliedDashes.ToDashPattern(0.25f));
          }

          graphics.DrawBezier(pen, curve);
        }

        node.DrawCurves(graphics, styling);
      }
    }

    void DrawNodes(Graphics graphics, VisualTreeStyling styling, Labels labels)
    {
      if (ItemCount == 0)
      {
        // A named root draws its name in a rounded box; other empty nodes get a disc 1.5 times the
        // path width, tinted with the label colour's alpha.
        if (Path is null && string.IsNullOrWhiteSpace(styling.RootName) is false)
        {
          var text = VisualTreeText.Create(styling.RootName, 1.25f * styling.TextSize);
          text.Centre(Location);

          float strokeWidth = 1.5f * styling.TextSize / 6f;
          var box = text.Bounds.AdjustSides(strokeWidth * 2);

          using (var path = box.ToRoundedRectangle(2 * strokeWidth))
          {
            graphics.FillPath(styling.BranchColour.WithA(1f), path);
          }

          using (var pen = new Pen(styling.TextColour, strokeWidth))
          {
            pen.LineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Round;

            text.Draw(graphics, pen);
          }

          labels.Add(box);
        }
        else
        {
          var disc = new CircleF(Location, 1.5f * styling.PathWidth(Path));
          graphics.FillCircle(styling.BranchColour.WithA(styling.LabelColour.A), disc);

          labels.Add((RectangleF)disc);
        }
      }
      else if (styling.DrawFruits)
      {
        // Fruit yields the outermost disc first and the centre disc last, so counting i down gives
        // the centre disc item 0. Taking the path hash modulo 30 keeps each path's rotation
        // stable.
        int i = ItemCount;

        float width = 2f * styling.TwigWidth;
        float limit = 3.0f * width;

        foreach (var disc in Fruit(Location, System.Math.Abs(Path.GetHashCode()) % 30, ItemCount, width, limit))
        {
          i--;
          graphics.DrawCircle(_items[i].Darken(0.7f), width * 0.8f, disc);
          graphics.FillCircle(_items[i], disc);
        }

        labels.Add((RectangleF)new CircleF(Location, limit));
      }
      else
      {
        // Without fruits, the node is drawn as a ring: a branch-coloured disc whose inner half is
        // painted in the background colour.
        var disc = new CircleF(Location, styling.PathWidth(Path));
        labels.Add((RectangleF)disc);
        graphics.FillCircle(styling.BranchColour, disc);
        disc.Radius /= 2f;
        graphics.FillCircle(styling.Background, disc);
      }

      foreach (VisualTreeNode child in _children) child.DrawNodes(graphics, styling, labels);
    }

    /// <summary>
    /// Labels every non-root node, or only the paths in styling.Labels when that set is non-empty.
    /// It tries points along the incoming curve from 0.8 down to 0.2 and uses the first spot that
    /// overlaps nothing already reserved; if all seven collide, no label is drawn.
    /// </summary>
    void DrawLabels(Graphics graphics, VisualTreeStyling styling, Labels labels)
    {
      if (styling.DrawLabels is false) return;

      if (Path is object)
      {
        if (styling.Labels.Count == 0 || styling.Labels.Contains(Path))
        {
          float stroke = styling.TextSize / 6f;

          var text = VisualTreeText.Create(Path.ToString(string.Empty, string.Empty, ";"), styling.TextSize);

          foreach (float position in new float[] { 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f })
          {
            text.Centre(_bezier.PointAt(position));

            if (labels.TryAdd(text.Bounds.AdjustSides(2f * stroke)))
            {
              using (var pen = new Pen(styling.LabelColour, 1.5f * text.Bounds.Height))
              {
                pen.LineCap = PenLineCap.Round;
                graphics.DrawLine(pen, text.Bounds.MiddleLeft, text.Bounds.MiddleRight);
              }

              using (var pen = new Pen(styling.TextColour, stroke))
              {
                pen.LineCap = PenLineCap.Round;
                pen.LineJoin = PenLineJoin.Round;

                text.Draw(graphics, pen);
              }

              break;
            }
          }
        }
      }

      foreach (VisualTreeNode child in _children) child.DrawLabels(graphics, styling, labels);
    }

    /// <summary>
    /// From the root, the curve bends through the centre. Otherwise both tangents point away from
    /// the centre and are scaled by half the radial gap l, so the curve leaves the parent and
    /// enters the child radially.
    /// </summary>
    BezierF CurveToNode(VisualTreeNode node)
    {
      if (Path is null) return new BezierF(Location, _centre, _centre, node.Location);

      var u0 = _centre.SizeTo(Location).Unitize();
      var u1 = _centre.SizeTo(node.Location).Unitize();
      float l = node.Location.Distance(_centre) - Location.Distance(_centre);
      u0 *= l / 2;
      u1 *= l / 2;

      return new BezierF(Location, Location + u0, node.Location - u1, node.Location);
    }

    /// <summary>
    /// Disc i sits at angle rotation + 2.4i radians and at distance radius + (limit - radius) *
    /// sqrt(0.05i), capped at limit from i = 20 on. With radius 8 and limit 24, disc 1 lies about
    /// 11.6 from the centre and disc 2 about 13.1. A count of zero or less yields nothing.
    /// </summary>
    public static IEnumerable<CircleF> Fruit(PointF centre, int rotation, int count, float radius, float limit)
    {
      if (count <= 0) yield break;

      for (int i = count - 1; i > 0; i--)
      {
        double distance = radius + (limit - radius) * System.Math.Sqrt(0.05 * i).Clip(0, 1);
        double angle = rotation + i * 2.4;

        double x = centre.X + distance * System.Math.Cos(angle);
        double y = centre.Y + distance * System.Math.Sin(angle);

        yield return new CircleF(new PointF((float)x, (float)y), radius);
      }

      yield return new CircleF(centre, radius);
    }
  }
}

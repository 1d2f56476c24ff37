using System;
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Grid
{
  /// <summary>
  /// This class describes how Labels can interact with their environment
  /// and how they're covered.
  /// </summary>
  public class LabelCoverage
  {
    /// <summary>
    /// Labels and fades are parallel lists: index i in one matches index i in the other.
    /// </summary>
    readonly List<Label> _labels = new List<Label>(100);
    readonly List<float> _fade = new List<float>(100);

    public LabelCoverage()
    {
      // FadeStart is greater than FadeEnd; spacing above 30 shows a label fully and 10 or less
      // rejects it.
      this.FadeStart = 30;
      this.FadeEnd = 10;
    }

    /// <summary>
    /// Gets the number of labels in this coverage tracker.
    /// </summary>
    public int Count => _labels.Count;

    /// <summary>
    /// Gets or sets the low value of the label fading.
    /// Whenever there is local clutter beyond this value, labels are fully faded.
    /// </summary>
    public float FadeStart { get; set; }

    /// <summary>
    /// Gets or sets the high value of the label fading.
    /// Whenever there is local clutter beyond this value labels are fully visible.
    /// </summary>
    public float FadeEnd { get; set; }

    /// <summary>
    /// Gets a sequence of all label boxes.
    /// </summary>
    public IEnumerable<RectangleF> Boxes
    {
      get
      {
        foreach (var label in _labels)
        { yield return label.Box; }
      }
    }

    public RectangleF[] ToBoxArray()
    {
      var rc = new RectangleF[_labels.Count];
      for (int i = 0; i < _labels.Count; ++i)
      {
        rc[i] = _labels[i].Box;
      }
      return rc;
    }

    /// <summary>
    /// Attempts to find a box in this coverage that is co-incident with a specified point.
    /// </summary>
    /// <param name="point">Point to evaluate</param>
    /// <returns>
    /// Index of box that is co-incident with point.
    /// If no labels are co-incident, -1 is returned.
    /// </returns>
    public int CoincidentLabel(PointF point)
    {
      for (int i = 0; i < _labels.Count; ++i)
      {
        // Returns the first match in insertion order, not the nearest.
        if (_labels[i].Box.Contains(point, 0)) { return i; }
      }
      return -1;
    }

    /// <summary>
    /// Attempts to find the nearest box to a point. 
    /// <para>If there is
    /// already an intersecting label then its index is returned and its distance is 0.0.</para>
    /// </summary>
    /// <param name="point">Point to evaluate</param>
    /// <param name="distance">Distance to nearest rectangle.</param>
    /// <returns>Index of nearest label.</returns>
    public int NearestLabel(PointF point, out float distance)
    {
      distance = float.MaxValue;
      int index = -1;

      for (int i = 0; i < _labels.Count; ++i)
      {
        var d = _labels[i].Box.DistanceTo(point);
        if (d < distance)
        {
          distance = (float)d;
          index = i;
          // Stops at the first box the point touches, since nothing can be closer.
          if (distance <= 0.0) { return index; }
        }
      }

      return index;
    }

    /// <summary>
    /// Returns the distance from the closest label's box to a point.
    /// This can be referred to as the <i>local spacing</i>.
    /// <para>If there is already an interesecting label, then 0.0 is returned.</para>
    /// </summary>
    /// <param name="point">Point to evaluate</param>
    /// <returns>Distance to nearest label. If <paramref name="point"/> lies inside any label, zero is returned.</returns>
    public float LocalSpacing(PointF point)
    {
      var distance = float.MaxValue;

      for (int i = 0; i < _labels.Count; ++i)
      {
        distance = Math.Min(distance, (float)_labels[i].Box.DistanceTo(point));
        // Within 0.1 counts as touching and returns 0 early.
        if (distance <= 0.1) { return 0f; }
      }

      return distance;
    }

    /// <summary>
    /// Returns the distance from the closest label's box to a point.
    /// This can be referred to as the <i>local spacing</i>.
    /// <para>If there is already an interesecting label, then 0.0 is returned.</para>
    /// </summary>
    /// <param name="box">Box to evaluate</param>
    /// <returns>Distance to nearest label. If <paramref name="box"/> intersects any label, zero is returned.</returns>
    public float LocalSpacing(RectangleF box)
    {
      var distance = float.MaxValue;

      for (int i = 0; i < _labels.Count; ++i)
      {
        distance = Math.Min(distance, (float)_labels[i].Box.DistanceTo(box));
        if (distance <= 0.1) { return 0f; }
      }

      return distance;
    }

    /// <summary>
    /// Attempt to inject a new label into this coverage tracker.
    /// </summary>
    /// <param name="label">Label to add.</param>
    /// <returns>True if the label could be added; false if the label won't fit or is too faint.</returns>
    public bool Inject(Label label)
    {
      var spacing = LocalSpacing(label.Box);
      // Labels within FadeEnd of an existing label are never added.
      if (spacing <= FadeEnd) { return false; }
      float fade = 1f;
      if (spacing < FadeStart)
      {
        // Fades linearly between the thresholds, e.g. spacing 20 gives (20-10)/(30-10) = 0.5.
        fade = (spacing - FadeEnd) / (FadeStart - FadeEnd);
        fade = fade.Clip(0f, 1f);
        // A nearly invisible label is rejected so it does not block later labels.
        if (fade < 0.01f) { return false; }
      }

      _labels.Add(label);
      _fade.Add(fade);
      return true;
    }

    public void Draw(Context context, RectangleF frame)
    {
      // The frame shrinks 2 units per side so clamped labels keep a small margin.
      frame = frame.AdjustSides(-2f);

      for (int i = 0; i < _labels.Count; i++)
      {
        var label = _labels[i];

        var c = label.Colour.WithA(label.Colour.A * _fade[i]);
        // Very faint labels are skipped entirely.
        if (c.A < 0.1f) { continue; }

        // translation vector (pan label back into bounds according to freedom)

        var dx = 0f;
        // Only axes flagged in Freedom are pulled back inside the frame; others may stick out.
        if (label.Freedom.HasFlag(LabelFreedom.X))
        {
          if (label.Box.Left < frame.Left) { dx = frame.Left - label.Box.Left; }
          else if (label.Box.Right > frame.Right) { dx = frame.Right - label.Box.Right; }
        }

        var dy = 0f;
        if (label.Freedom.HasFlag(LabelFreedom.Y))
        {
          if (label.Box.Top < frame.Top) { dy = frame.Top - label.Box.Top; }
          else if (label.Box.Bottom > frame.Bottom) { dy = frame.Bottom - label.Box.Bottom; }
        }

        var p = label.Point.Move(dx, dy);
        context.Graphics.DrawText(label.Font, c, p, label.Text);
      }
    }
  }
}

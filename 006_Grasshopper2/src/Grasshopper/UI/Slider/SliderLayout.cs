/*
 * Holds the computed geometry of a slider: bounds, border, rail end points, zoom, grip layouts and
 * preset points. GripAt hit-tests the grips and can update their states to mark the targeted one,
 * and RevertToDefaultAmbiguity restores the default states. Clone copies the geometry and both
 * lists, but the copied grip list holds the same GripLayout objects.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Slider
{
  internal sealed class SliderLayout
  {
    public const int Padding = 1;
    public const int LabelRadius = 2;
    public const int KnobRadius = 6;
    public const int SnapRadius = 4;
    public const int LabelThickness = 2;
    public const int GripThickness = 1;
    public const int TextPadding = 8;
    public static readonly Size MinimumSize = new Size(12, 12);
    public static Font DefaultFont => StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);

    public SliderLayout()
    {
      Presets = new List<PointF>();
      Grips = new List<GripLayout>();
    }

    /// <summary>
    /// Clearing empties Bounds, which is what IsEmpty checks.
    /// </summary>
    public void Clear()
    {
      Bounds = RectangleF.Empty;
      BorderSlab = RectangleF.Empty;
      Rail0 = PointF.Empty;
      Rail1 = PointF.Empty;
      Zoom = 1.0f;
      Grips.Clear();
      Presets.Clear();
    }

    public SliderLayout Clone()
    {
      // The copy shares its GripLayout objects with the source, so a state change on a grip shows
      // in both layouts.
      var result = new SliderLayout {Bounds = Bounds, BorderSlab = BorderSlab, Zoom = Zoom, Rail0 = Rail0, Rail1 = Rail1};
      result.Presets.AddRange(Presets);
      result.Grips.AddRange(Grips);
      return result;
    }

    public bool IsEmpty => Bounds.IsEmpty;
    public RectangleF Bounds { get; internal set; }
    public RectangleF BorderSlab { get; internal set; }
    public PointF Rail0 { get; internal set; }
    public PointF Rail1 { get; internal set; }
    public float Zoom { get; internal set; }
    public List<GripLayout> Grips { get; }
    public List<PointF> Presets { get; }

    /// <summary>
    /// Among grips whose bounds contain the point, the one with the nearest locus wins, and the
    /// first found wins a tie. With activate set and more than one grip, a miss makes every grip
    /// Ambiguous and a hit makes the winner Active and the rest Inactive; a single grip never
    /// changes state here.
    /// </summary>
    public GripLayout GripAt(PointF location, bool activate)
    {
      GripLayout found = null;
      var range = float.MaxValue;
      foreach (var grip in Grips)
      {
        if (grip.Bounds.Contains(location, 0f))
        {
          var distance = grip.Locus.Distance(location);
          if (distance < range)
          {
            range = distance;
            found = grip;
          }
        }
      }
      if (activate && Grips.Count > 1)
      {
        if (found == null)
        {
          foreach (var grip in Grips)
            grip.State = GripState.Ambiguous;
        }
        else
        {
          foreach (var grip in Grips)
          {
            if (grip == found)
              grip.State = GripState.Active;
            else
              grip.State = GripState.Inactive;
          }
        }
      }

      return found;
    }

    /// <summary>
    /// Ambiguity, in this case when unique grips become active, reverts to defaults.
    /// When there are multiple grips - the ambiguous state is the default,
    /// but in a singleton scenario this results in an inactive grip
    /// which is confusing. So we revert to the Active state in singleton scenarios.
    /// </summary>
    /// <returns>True if state changed, False otherwise.</returns>
    public bool RevertToDefaultAmbiguity()
    {
      if (Grips.Count == 0)
      {
        return false;
      }
      var state = GripState.Active;
      if (Grips.Count > 1)
      {
        state = GripState.Ambiguous;
      }
      // Only grips whose state differs are set, so the result is false when every grip already has
      // the default state.
      bool changed = false;
      foreach (var grip in Grips)
      {
        if (grip.State != state)
        {
          changed = true;
          grip.State = state;
        }
      }
      return changed;
    }
  }
}

/*
 * Holds the computed geometry of a slider, meaning its bounds, rail ends, zoom, grip layouts and
 * preset points, along with each grip's display state. A GripLayout stores one grip's position,
 * hit area, text area and value, plus an opacity animation whose target follows its state: 1 when
 * active, 0 when inactive and 0.3 when ambiguous. GripAt hit-tests the grips and can set their
 * states so that, when there are several grips, the one under the pointer stands out.
 * RevertToDefaultAmbiguity restores the resting states.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Slider
{
  internal sealed class GripLayout
  {
    internal const float AmbiguousAlpha = 0.3f;

    private GripState _state;
    private Animation.Animated<float> _opacity;

    public GripLayout(PointF locus, RectangleF bounds, RectangleF text, decimal value, GripState state)
    {
      Value = value;
      Text = text;
      Locus = locus;
      Bounds = bounds;
      _state = state;
      // The opacity starts out from Animators.Finished at the target value for the initial state;
      // an unknown state throws.
      switch (state)
      {
        case GripState.Active:
          _opacity = Animation.Animators.Finished(1f, Animation.Duration.Normal, Animation.Motion.Linear);
          break;
        case GripState.Inactive:
          _opacity = Animation.Animators.Finished(0f, Animation.Duration.Normal, Animation.Motion.Linear);
          break;
        case GripState.Ambiguous:
          _opacity = Animation.Animators.Finished(AmbiguousAlpha, Animation.Duration.Normal, Animation.Motion.Linear);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }
    }

    public decimal Value { get; }
    public PointF Locus { get; }
    public RectangleF Bounds { get; }
    public RectangleF Text { get; }

    public GripState State
    {
      get => _state;
      set
      {
        // Setting the same state again returns early, so repeated calls from GripAt leave the
        // animation alone.
        if (value == _state)
          return;
        _state = value;
        // Each change passes its target opacity into the existing animation through +=, rather
        // than creating a new one; ResolveOpacity reads the current value from the context.
        switch (value)
        {
          case GripState.Active:
            _opacity += 1;
            break;
          case GripState.Inactive:
            _opacity += 0;
            break;
          case GripState.Ambiguous:
            _opacity += AmbiguousAlpha;
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(value), value, null);
        }
      }
    }

    public float ResolveOpacity(Context context)
    {
      return context.Animate(_opacity);
    }
  }

  internal sealed class SliderLayout
  {
    public static readonly Size MinimumSize = new Size(12, 12);

    public const int Padding = 1;
    public const int LabelRadius = 2;
    public const int KnobRadius = 6;
    /// <summary>
    /// SnapRadius works out to 6 - 2 = 4.
    /// </summary>
    public const int SnapRadius = KnobRadius - LabelRadius;
    public const int LabelThickness = 2;
    public const int GripThickness = 1;
    public const int TextPadding = 8;

    public static Font DefaultFont => StandardFonts.Mono(style: FontStyle.Bold);

    public SliderLayout()
    {
      Presets = new List<PointF>();
      Grips = new List<GripLayout>();
    }

    public void Clear()
    {
      Bounds = RectangleF.Empty;
      BorderSlab = RectangleF.Empty;
      Rail0 = PointF.Empty;
      Rail1 = PointF.Empty;
      Zoom = 1;
      Grips.Clear();
      Presets.Clear();
    }

    /// <summary>
    /// The clone gets its own lists, but they hold the same GripLayout instances, so a state change
    /// on a grip shows up in both layouts.
    /// </summary>
    public SliderLayout Clone()
    {
      var clone = new SliderLayout
      {
        Bounds = Bounds,
        BorderSlab = BorderSlab,
        Zoom = Zoom,
        Rail0 = Rail0,
        Rail1 = Rail1,
      };
      clone.Presets.AddRange(Presets);
      clone.Grips.AddRange(Grips);

      return clone;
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
    /// Among the grips whose bounds contain the point, the one with the nearest locus wins. Ties
    /// keep the earlier grip because the test is strictly less-than. Returns null when no grip
    /// contains the point.
    /// </summary>
    public GripLayout GripAt(PointF location, bool activate)
    {
      GripLayout grip = null;
      var nearestDistance = float.MaxValue;
      foreach (var g in Grips)
      {
        if (g.Bounds.Contains(location, 0))
        {
          var distance = g.Locus.Distance(location);
          if (distance < nearestDistance)
          {
            nearestDistance = distance;
            grip = g;
          }
        }
      }

      // States change only when activate is true and there are at least two grips; a lone grip
      // keeps its state. A miss makes every grip ambiguous, and a hit makes the chosen grip active
      // and all the others inactive.
      if (activate && Grips.Count > 1)
      {
        if (grip is null)
        {
          // When there is nothing near us, drawing should be ambiguous.
          foreach (var g in Grips)
            g.State = GripState.Ambiguous;
        }
        else
        {
          foreach (var g in Grips)
          {
            if (ReferenceEquals(g, grip))
            {
              g.State = GripState.Active;
              continue;
            }

            g.State = GripState.Inactive;
          }
        }
      }

      return grip;
    }

    /// <summary>
    /// The resting state is Active for one grip and Ambiguous for more than one. Returns whether
    /// any grip changed, and false when there are no grips.
    /// </summary>
    public bool RevertToDefaultAmbiguity()
    {
      if (Grips.Count is 0)
        return false;

      var state = GripState.Active;
      if (Grips.Count > 1)
        state = GripState.Ambiguous;

      var changed = false;
      foreach (var grip in Grips)
      {
        if (grip.State == state)
          continue;
        changed = true;
        grip.State = state;
      }

      return changed;
    }
  }
}

/*
 * Records where one slider grip sits and what it shows: its value, anchor point, hit bounds and
 * text rectangle. It also animates the grip's opacity by state: 1 when Active, 0 when Inactive and
 * 0.3 when Ambiguous. The constructor sets the opacity for the starting state, the State setter
 * hands the new target to the animation, and ResolveOpacity reads the current value through a
 * Context.
 */
using System;
using Eto.Drawing;
using Grasshopper.UI.Animation;

namespace Grasshopper.UI.Slider
{
  internal sealed class GripLayout
  {
    private GripState _state;
    internal const float AmbiguousAlpha = 0.3f;
    private Animated<float> _opacity;

    public GripLayout(PointF locus, RectangleF bounds, RectangleF text, decimal value, GripState state)
    {
      Value = value;
      Text = text;
      Locus = locus;
      Bounds = bounds;
      _state = state;
      switch (state)
      {
        case GripState.Active:
          _opacity = Animators.Finished(1.0f, Duration.Normal, Motion.Linear);
          break;

        case GripState.Inactive:
          _opacity = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
          break;

        case GripState.Ambiguous:
          _opacity = Animators.Finished(AmbiguousAlpha, Duration.Normal, Motion.Linear);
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
      get { return _state; }
      set
      {
        // Setting the current state again returns early, leaving any running opacity animation
        // untouched.
        if (value == _state)
          return;
        _state = value;
        switch (value)
        {
          case GripState.Active:
            // The += operator on Animated<float> receives the new target opacity.
            _opacity += 1.0f;
            break;

          case GripState.Inactive:
            _opacity += 0.0f;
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
}

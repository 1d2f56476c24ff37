/*
 * Holds one decimal value on a number line with its triangle shape, selection state and animated
 * opacity. Changing State hands the matching opacity to _opacity, and ResolveOpacity reads the
 * current value through the drawing context.
 */
using Eto.Drawing;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Slider;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Numberline;

internal sealed class NumberGrip
{
  private Animated<float> _opacity;
  private GripState _state;

  public NumberGrip(TriangleF shape, decimal value, GripState state)
  {
    Value = value;
    Shape = shape;
    _state = state;

    // Each state has an opacity level: Active 1, Inactive 0 and Ambiguous 0.3. The constructor
    // starts at that level, already finished.
    switch (state)
    {
      case GripState.Active:
        _opacity = Animators.Finished(1f, Duration.Normal, Motion.Linear);
        break;

      case GripState.Inactive:
        _opacity = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
        break;

      case GripState.Ambiguous:
        _opacity = Animators.Finished(0.3f, Duration.Normal, Motion.Linear);
        break;

      default:
        throw new ArgumentOutOfRangeException(nameof(state), state, null);
    }
  }

  public decimal Value { get; }

  public TriangleF Shape { get; set; }

  public GripState State
  {
    get => _state;
    set
    {
      // Setting the current state again leaves _opacity untouched.
      if (value == _state) { return; }
      _state = value;

      switch (value)
      {
        case GripState.Active:
          _opacity += 1f;
          break;

        case GripState.Inactive:
          _opacity += 0f;
          break;

        case GripState.Ambiguous:
          _opacity += 0.3f;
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

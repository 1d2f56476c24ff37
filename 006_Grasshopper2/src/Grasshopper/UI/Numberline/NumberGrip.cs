/*
 * Holds one triangular grip on the number line: a fixed value, a movable shape and a selection
 * state that drives an animated opacity. The constructor sets the opacity directly from the
 * initial state. Later State changes hand the new target opacity to the animated value with +=,
 * and drawing code reads the current opacity through ResolveOpacity with a context.
 */
using Eto.Drawing;
using Grasshopper.UI.Animation;

namespace Grasshopper.UI.Numberline
{
    internal sealed class NumberGrip
    {
        private Animated<float> _opacity;
        private Slider.GripState _state;
        public NumberGrip(TriangleF shape, decimal value, Slider.GripState state)
        {
            Value = value;
            Shape = shape;
            _state = state;
            // Each state has a fixed opacity: Active 1, Inactive 0, Ambiguous 0.3. Any other enum
            // value throws.
            switch (state)
            {
                case Slider.GripState.Active:
                    _opacity = Animators.Finished(1f, Duration.Normal, Motion.Linear);
                    break;
                case Slider.GripState.Inactive:
                    _opacity = Animators.Finished(0f, Duration.Normal, Motion.Linear);
                    break;
                case Slider.GripState.Ambiguous:
                    _opacity = Animators.Finished(0.3f, Duration.Normal, Motion.Linear);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
        public decimal Value { get; }
        public TriangleF Shape { get; set; }
        public Slider.GripState State
        {
            get => _state;
            set
            {
                // Assigning the current state again returns early, so repeated hover hit-tests
                // don't feed the animation a new target.
                if (value == _state) return;
                _state = value;
                switch (value)
                {
                    case Slider.GripState.Active:
                        _opacity += 1f;
                        break;
                    case Slider.GripState.Inactive:
                        _opacity += 0f;
                        break;
                    case Slider.GripState.Ambiguous:
                        _opacity += 0.3f;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }
        public float ResolveOpacity(Context context)
        {
            return context.Animate(_opacity);
        }
    }
}

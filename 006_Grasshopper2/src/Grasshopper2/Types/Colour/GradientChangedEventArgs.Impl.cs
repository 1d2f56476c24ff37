namespace Grasshopper2.Types.Colour
{
    partial class GradientChangedEventArgs
    {
        public Gradient OldGradient { get; }
        public Gradient NewGradient { get; }

        /// <summary>
        /// Suppresses a gradient change from being processed.
        /// </summary>
        public void SuppressChange()
        {
            // Suppression only sets a flag. Acting on it is left to whoever raised the event.
            _suppress = true;
        }

        public bool IsSuppressed => _suppress;

        /// <summary>
        /// True if this event belongs to a series of events that take place while e.g. dragging
        /// a grip on the gradient ramp. In this situation, integration of the gradient change should
        /// be temporary and not recorded in the command history of the document.
        /// </summary>
        public bool Intermediate { get; }
    }
}

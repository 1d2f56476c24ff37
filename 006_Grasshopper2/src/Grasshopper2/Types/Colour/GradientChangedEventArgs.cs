/*
 * Carries the old and new gradient of a change plus an intermediate flag. Both gradients must be
 * non-null, and the suppress flag starts false.
 */
using System;

namespace Grasshopper2.Types.Colour
{
    public partial class GradientChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by SuppressChange, and once set it stays set.
        /// </summary>
        private bool _suppress;

        public GradientChangedEventArgs(Gradient oldGradient, Gradient newGradient, bool intermediate)
        {
            if (oldGradient == null)
            {
                throw new ArgumentNullException(nameof(oldGradient));
            }

            if (newGradient == null)
            {
                throw new ArgumentNullException(nameof(newGradient));
            }

            OldGradient = oldGradient;
            NewGradient = newGradient;
            Intermediate = intermediate;
            _suppress = false;
        }
    }
}

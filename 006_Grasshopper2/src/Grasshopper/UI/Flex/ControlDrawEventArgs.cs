/*
 * Carries the control being drawn, along with a ControlGraphics that wraps the given Graphics for
 * that control; both arguments must be non-null, and the wrapper is created once and returned on
 * every access.
 */
using Eto.Drawing;
using System;
#nullable enable

namespace Grasshopper.UI.Flex
{
    public class ControlDrawEventArgs : EventArgs
    {
        private readonly ControlGraphics _graphics;
        public ControlDrawEventArgs(IFlexControl control, Graphics graphics)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (graphics == null) throw new ArgumentNullException(nameof(graphics));
            Control = control;
            _graphics = new ControlGraphics(control, graphics);
        }
        public IFlexControl Control { get; }
        public ControlGraphics Graphics => _graphics;
    }
}

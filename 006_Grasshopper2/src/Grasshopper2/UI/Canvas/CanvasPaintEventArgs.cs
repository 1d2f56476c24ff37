/*
 * Carries the canvas, its graphics target and the active skin to paint handlers, and the
 * constructor throws ArgumentNullException if any of the three is null. The background variant
 * adds a flag that starts false and that a handler can only set, never clear, to report it has
 * replaced default background painting.
 */
using System;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Eto.Drawing;

namespace Grasshopper2.UI.Canvas
{
    public class CanvasPaintEventArgs : EventArgs
    {

        public CanvasPaintEventArgs(Canvas canvas, ControlGraphics graphics, Skin skin)
        {
            this.Skin = skin ?? throw new ArgumentNullException(nameof(skin));
            this.Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            this.Graphics = graphics ?? throw new ArgumentNullException(nameof(graphics));
        }

        public Skin Skin { get; }

        public Canvas Canvas { get; }
        public ControlGraphics Graphics { get; }

    }

    public sealed class CanvasBackgroundPaintEventArgs : CanvasPaintEventArgs
    {
        public CanvasBackgroundPaintEventArgs(Canvas canvas, ControlGraphics graphics, Skin skin)
            : base(canvas, graphics, skin)
        {
            this.DefaultOverridden = false;
        }

        public bool DefaultOverridden { get; private set; }

        /// <summary>
        /// One-way switch: once any handler calls this, DefaultOverridden stays true for the rest
        /// of this event instance.
        /// </summary>
        public void OverrideDefaultPainting() => this.DefaultOverridden = true;
    }
}

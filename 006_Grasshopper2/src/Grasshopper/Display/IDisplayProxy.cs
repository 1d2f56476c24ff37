using Eto.Drawing;

namespace Grasshopper.Display
{
    /// <summary>
    /// Height is reported separately so a caller can size the frame before calling Draw.
    /// </summary>
    public interface IDisplayProxy
    {
        /// <summary>
        /// Gets the height of the proxy content.
        /// </summary>
        Height Height { get; }

        /// <summary>
        /// Draws the proxy using the caller-supplied graphics context, typography, and frame.
        /// </summary>
        void Draw(Context context, Font font, Color background, DisplayFrame frame);
    }
}

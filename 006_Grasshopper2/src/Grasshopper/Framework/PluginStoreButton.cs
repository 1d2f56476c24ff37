/*
 * Holds the label, kind, colour and payload of a button drawn on a store item; only the bounds can
 * change afterwards, and only from within this assembly.
 */
using Eto.Drawing;

namespace Grasshopper.Framework
{
    /// <summary>
    /// This object represents a button shown on a <see cref="PluginStoreAbstractItem"/>.
    /// </summary>
    public sealed class PluginStoreButton
    {
        public PluginStoreButton(string kind, string text, Color colour, object data, int width)
        {
            // Only the width is known up front; position and height start at zero.
            Bounds = new RectangleF(0, 0, width, 0);
            Colour = colour;
            Kind = kind ?? string.Empty;
            Text = text ?? string.Empty;
            Data = data;
        }

        public RectangleF Bounds { get; internal set; }
        public string Text { get; }
        public string Kind { get; }
        public object Data { get; }
        public Color Colour { get; }
    }
}

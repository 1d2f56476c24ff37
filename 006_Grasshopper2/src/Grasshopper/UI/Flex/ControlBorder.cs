/*
 * Describes a border by its width and colour, and rejects a negative width when it is built.
 */
using Eto.Drawing;
using System;
#nullable enable

namespace Grasshopper.UI.Flex
{
    public class ControlBorder
    {
        public ControlBorder(int size, Color colour)
        {
            if (size < 0) throw new ArgumentException("Size may not be negative.");
            Size = size;
            Colour = colour;
        }
        public int Size { get; }
        public Color Colour { get; }
    }
}

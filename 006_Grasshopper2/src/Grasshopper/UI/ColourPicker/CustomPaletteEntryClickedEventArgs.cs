/*
 * Carries the palette control and the entry for a click on a custom palette cell; the constructor
 * throws ArgumentNullException if either is null.
 */
using System;

namespace Grasshopper.UI.ColourPicker
{
    public sealed class CustomPaletteEntryClickedEventArgs : EventArgs
    {
        public CustomPaletteEntryClickedEventArgs(CustomPaletteControl control, CustomPaletteEntry entry)
        {
            Control = control ?? throw new ArgumentNullException("control");
            Entry = entry ?? throw new ArgumentNullException("entry");
        }

        public CustomPaletteControl Control { get; }
        public CustomPaletteEntry Entry { get; }
    }
}

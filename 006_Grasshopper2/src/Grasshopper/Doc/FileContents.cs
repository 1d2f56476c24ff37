/*
 * Flags selecting file parts, one bit each. Minimal, Small and All are preset combinations, and
 * All covers every part except SelectedObjects.
 */
using System;

namespace Grasshopper.Doc
{
    [Flags]
    public enum FileContents
    {
        None = 0,
        Objects = 1 << 0,
        SelectedObjects = 1 << 1,
        Undo = 1 << 2,
        Plugins = 1 << 3,
        Canvas = 1 << 4,
        Viewport = 1 << 5,
        CustomValues = 1 << 6,
        NamedViews = 1 << 7,
        Minimal = Objects | Plugins,
        Small = Objects | Plugins | CustomValues | NamedViews,
        All = Objects | Undo | Plugins | Canvas | Viewport | CustomValues | NamedViews,
    }
}

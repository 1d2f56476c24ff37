/*
 * Extends a toolbar node with a way to produce its image as an Eto Bitmap.
 */
using Eto.Drawing;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.IO
{
    internal interface IMacroIcon : IToolbarNode
    {
        Bitmap GetImage();
    }
}

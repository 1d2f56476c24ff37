/*
 * Adds a bitmap reference to a legacy toolbar element.
 */
using Eto.Drawing;

namespace Rhino.Toolbars.IO.Legacy
{
    internal interface ILegacyVisible:ILegacyToolbarElement
    {
        LegacyRefResource<Bitmap> Bitmap { get; set; }
    }
}

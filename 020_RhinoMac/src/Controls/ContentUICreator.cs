/*
 * Declares an empty class with no members, fields or behavior.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.Input;

using AppKit;
using Eto.Mac.Forms;
using Eto.Drawing;
using Eto;

namespace RhinoMac.Controls
{
    class ContentUICreator
    {
    }
}

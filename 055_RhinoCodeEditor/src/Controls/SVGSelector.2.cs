using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls;

using static UIAdapter;

/// <summary>
/// Raised with the selector and the appearance that was picked.
/// </summary>
public delegate void SVGSelectorEventHandler(SVGSelector selector, Appearance appearance);

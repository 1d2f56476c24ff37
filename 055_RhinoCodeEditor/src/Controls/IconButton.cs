/*
 * Icon view that raises Click, passing the mouse event args, when released while enabled.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Controls;

internal class IconButton : BaseIconView
{
    public event EventHandler? Click;

    public IconButton(string iconId, bool compact) : base(iconId, compact)
    {
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (Enabled)
        {
            Click?.Invoke(this, e);
        }
        base.OnMouseUp(e);
    }
}

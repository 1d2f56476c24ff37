/*
 * Defines a sealed caret whose only code passes fixed CL arguments to its base constructor.
 */
#region Usings


using Eto.Drawing;

using RhinoCodeEditor.Controls;

#endregion

namespace RhinoCodeEditor.Editor.Panels
{
    internal sealed class Caret : Tween1F_Loop<float, CL>
    {
        public Caret() : base(new CL(10000ul, 1))
        {
        }
    }
}

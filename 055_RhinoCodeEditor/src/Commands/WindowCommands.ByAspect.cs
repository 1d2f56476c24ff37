/*
 * Declares an abstract base for commands bound to an aspect type whose default argument is an Eto
 * window, joining AspectCommand with IWindowCommand.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;

using RCEA = Rhino.Runtime.Code.Editor.Aspects;
using RCEC = Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    public abstract class WindowCommand<TAspect> : RCEC.AspectCommand<TAspect, Window>, IWindowCommand
        where TAspect : RCEA.IAspect
    {
        #region Constructors
        /// <summary>
        /// Hands the window to the base as the default arguments.
        /// </summary>
        protected WindowCommand(Window defaultArgs) : base(defaultArgs)
        {
        }
        #endregion
    }
}

/*
 * Adds a hidden command, GH2ScreenDiagnostics, that only opens the screen DPI test form and
 * reports success without looking at what the form does.
 */
using Grasshopper2.Testing;
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("A4634AF7-FE9C-4B5C-B510-0CE7A25492C4")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2ScreenTestCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2ScreenDiagnostics";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            ScreenDpiTestForm.ShowForm();

            return Result.Success;
        }

        #endregion
    }
}

/*
 * Hidden Rhino command that flips the Grasshopper 2 editor between collapsed and expanded.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.UI;

namespace GrasshopperPlugin
{
    [System.Runtime.InteropServices.Guid("050fa806-636f-4853-a943-9308208d20ea")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2CollapseCommand : Grasshopper2AbstractCommand
    {
        public override string EnglishName
        {
            get { return "G2Collapse"; }
        }

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            var ed = Editor.Instance;
            // With no editor, or a disposed one, the command reports Nothing and changes no state.
            if (ed is null || ed.IsDisposed)
                return Result.Nothing;
            // Running the command twice restores the original state.
            ed.Collapsed = !ed.Collapsed;
            return Result.Success;
        }
    }
}

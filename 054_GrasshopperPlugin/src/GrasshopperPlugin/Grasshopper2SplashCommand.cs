/*
 * Adds GH2Banner, which builds a Banner tied to the current editor instance, passing false as its
 * first argument, shows it and reports success.
 */
using Grasshopper2.UI;
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("75C32B25-6BFA-49D1-9D26-2062E6DB7BAE")]
    public class Grasshopper2SplashCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2Banner";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            new Banner(false, Editor.Instance).Show();

            return Result.Success;
        }

        #endregion
    }
}

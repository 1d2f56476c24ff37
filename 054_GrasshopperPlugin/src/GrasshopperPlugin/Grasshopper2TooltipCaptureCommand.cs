/*
 * The hidden command GH2TooltipCapture toggles automatic tooltip screen capture by switching
 * Frame.ScreencapFolder between a Desktop subfolder and null.
 */
using Grasshopper2.UI.Tooltip;
using Rhino;
using Rhino.Commands;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("1EE43F81-4AAA-44D6-A1C4-71DD29D30A3B")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2TooltipCaptureCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2TooltipCapture";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            // A null, empty or whitespace folder counts as disabled. The new path ends with a
            // directory separator and is created if missing. It is assigned only afterwards, so an
            // exception from CreateDirectory leaves capture off.
            if (string.IsNullOrWhiteSpace(Frame.ScreencapFolder))
            {
                string outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                    + Path.DirectorySeparatorChar
                    + "G2 Tooltip Capture"
                    + Path.DirectorySeparatorChar;

                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }

                Frame.ScreencapFolder = outputFolder;
                RhinoApp.WriteLine("Grasshopper2 automatic tooltip capture has been enabled.");
            }
            else
            {
                // Setting the folder back to null is what turns capture off again.
                Frame.ScreencapFolder = null;
                RhinoApp.WriteLine("Grasshopper2 automatic tooltip capture has been disabled.");
            }

            return Result.Success;
        }

        #endregion
    }
}

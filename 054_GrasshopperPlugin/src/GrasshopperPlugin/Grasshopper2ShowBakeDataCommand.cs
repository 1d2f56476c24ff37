/*
 * Adds GH2ShowBakeData, which asks for a single object, harvests its Grasshopper 2 bake key and
 * prints a command-line report for the resulting state. It lists the bake name and indices only
 * when the data is valid.
 */
using Grasshopper2.Bake;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("a276f65e-bcc8-4f6b-b7ef-c2ae07118b46")]
    public class Grasshopper2ShowBakeDataCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2ShowBakeData";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            GetObject ideal = new GetObject();
            ideal.SetCommandPrompt("Pick an object to display its Grasshopper 2 bake data.");

            // Cancelling, or any result other than a picked object, ends the command with Nothing.
            if (ideal.Get() != GetResult.Object)
            {
                return Result.Nothing;
            }

            // Both local helpers print "unassigned" for missing values: a null, empty or
            // whitespace name, or a negative index. So a twig index of -1 prints "unassigned",
            // while 3 prints "3".
            string Name(string name)
            {
                return string.IsNullOrWhiteSpace(name) ? "unassigned" : name;
            }

            string Index(int index)
            {
                return index < 0 ? "unassigned" : index.ToString();
            }

            // The harvested key is only read in the Valid branch; Divorced marks a copy of a baked
            // object and Expired an object changed after baking.
            switch (BakeKey.HarvestFromObject(ideal.Object(0).Object(), out BakeKey bakeKey))
            {
                case BakeDataState.None:
                    RhinoApp.WriteLine("This object does not contain any Grasshopper bake data.");
                    break;
                case BakeDataState.Invalid:
                    RhinoApp.WriteLine("Invalid Grasshopper bake data.");
                    RhinoApp.WriteLine("Data is not in a compliant format.");
                    break;
                case BakeDataState.Divorced:
                    RhinoApp.WriteLine("Expired Grasshopper bake data.");
                    RhinoApp.WriteLine("This object is a copy of a baked object.");
                    break;
                case BakeDataState.Expired:
                    RhinoApp.WriteLine("Expired Grasshopper bake data.");
                    RhinoApp.WriteLine("This object was modified some time after baking.");
                    break;
                case BakeDataState.Valid:
                    RhinoApp.WriteLine("This object contains valid Grasshopper bake data.");
                    RhinoApp.WriteLine("• Bake Name: " + Name(bakeKey.ProcessName));
                    RhinoApp.WriteLine("• Twig Index: " + Index(bakeKey.TwigIndex));
                    RhinoApp.WriteLine("• Item Index: " + Index(bakeKey.ItemIndex));
                    break;
            }

            // Success is returned for every reported state, including objects with no bake data.
            return Result.Success;
        }

        #endregion
    }
}

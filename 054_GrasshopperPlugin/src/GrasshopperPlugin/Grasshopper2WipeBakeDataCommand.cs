/*
 * Adds GH2WipeBakeData, which lets the user pick one or more objects. It strips the Grasshopper 2
 * bake keys from every picked object that has any bake data. It then prints separate counts for
 * removed valid data and for removed expired or invalid data.
 */
using Grasshopper2.Bake;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("1558f1ee-1502-49b1-b1fc-af0793d0a3ff")]
    public class Grasshopper2WipeBakeDataCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2WipeBakeData";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            // Removes the seven bake-related keys from the object's attribute user dictionary,
            // whatever state the harvest reported.
            void Wipe(RhinoObject obj)
            {
                var dictionary = obj.Attributes.UserDictionary;
                dictionary.Remove("G2ObjGuid");
                dictionary.Remove("G2ObjHash");
                dictionary.Remove("G2ProcName");
                dictionary.Remove("G2ProcGuid");
                dictionary.Remove("G2Twig");
                dictionary.Remove("G2Item");
                dictionary.Remove("G2Part");
            }

            GetObject ideal = new GetObject();
            ideal.SetCommandPrompt("Pick an object to display its Grasshopper 2 bake data.");

            // At least one object is required, and 0 as the maximum sets no upper limit; anything
            // but picked objects ends the command with Nothing.
            if (ideal.GetMultiple(1, 0) != GetResult.Object)
            {
                return Result.Nothing;
            }

            int none = 0;
            int fine = 0;
            int rest = 0;

            // Objects without bake data are only counted. Divorced, Expired and Invalid data are
            // wiped and counted in rest, and Valid data is wiped and counted in fine.
            for (int i = 0; i < ideal.ObjectCount; i++)
            {
                ObjRef no = ideal.Object(i);

                switch (BakeKey.HarvestFromObject(no.Object(), out _))
                {
                    case BakeDataState.None:
                        none++;
                        break;
                    case BakeDataState.Divorced:
                    case BakeDataState.Expired:
                    case BakeDataState.Invalid:
                        Wipe(no.Object());
                        rest++;
                        break;
                    case BakeDataState.Valid:
                        Wipe(no.Object());
                        fine++;
                        break;
                }
            }

            if (none + fine + rest == 0)
            {
                RhinoApp.WriteLine("No bake data was found or removed.");
                return Result.Nothing;
            }

            // A count of one gets its own singular wording; counts above one are formatted with
            // ToEnglishNumeral and use the plural wording.
            if (rest == 1)
            {
                RhinoApp.WriteLine("One expired or invalid bake datum was removed.");
            }
            else if (rest > 1)
            {
                RhinoApp.WriteLine(rest.ToEnglishNumeral() + " expired or invalid bake data were removed.");
            }

            if (fine == 1)
            {
                RhinoApp.WriteLine("One valid bake datum was removed.");
            }
            else if (fine > 1)
            {
                RhinoApp.WriteLine(fine.ToEnglishNumeral() + " valid bake data were removed.");
            }

            return Result.Success;
        }

        #endregion
    }
}

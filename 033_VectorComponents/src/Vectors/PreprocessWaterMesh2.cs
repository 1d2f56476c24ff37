/*
 * Checks a mesh and passes it through Flow.Validate with disjoint set to false. Invalid meshes and
 * exceptions thrown by Validate both become warnings and leave the output unset.
 */
using System;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

using static Grasshopper2.Maths;

namespace VectorComponents.Vectors
{
    [IoId("00000000-d6a1-442f-89bb-29a2da2dcae0")]
    [Author("ZalriTix")]
    public sealed class PreprocessWaterMesh2 : Component
    {

        public PreprocessWaterMesh2() : base(new Nomen("Preprocess Water Mesh",
                                           "Preprocess a mesh to make it suitable for surface water shedding analysis",
                                           "Vector", "Vector", 0, Rank.Normal))
        {
        }
        public PreprocessWaterMesh2(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "M", "Mesh to preprocess.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Result", "M", "Preprocess mesh");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh M);
            // The validity log is attached to the warning as its detail text.
            if (!M.IsValidWithLog(out var log)) { access.AddWarning("Mesh is invalid.", log); return; }
            #region Ensure mesh is connected and has consistent orientation
            Mesh V;
            try
            {
                V = Flow.Validate(M, disjoint: false);
            }
            catch (Exception x) 
            { 
                // The exception text becomes the warning, and the component returns without
                // setting the output.
                access.AddWarning(x.Message, "");
                return;
            }
            #endregion

            access.SetItem(0, V);
        }
    }
}

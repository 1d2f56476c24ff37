/*
 * Breaks one input mesh apart along its unwelded edges and reports how many parts result. Process
 * hands the mesh to ExplodeAtUnweldedEdges, then writes the parts as one twig on the first output
 * and their number on the second. A null or empty result falls back to the original mesh as the
 * only part.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-728a-452c-a0a5-b88938305bcb")]
    [Author("ObleDor")]
    public sealed class SplitUnweldedMeshes : Component
    {
        public SplitUnweldedMeshes() : base(new Nomen("Split Unwelded Meshes", "Split a single mesh into its unwelded component parts.", "Mesh", "Modifiers", rank: Rank.Normal, slot: 1)) 
        {
        }
        public SplitUnweldedMeshes(IReader reader) : base(reader) 
        {

        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to split.");
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Unwelded meshes.", Access.Twig);
            outputs.AddInteger("Count", "Dc", "Number of unwelded pieces.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Mesh>(0, out var mesh);

            var array = mesh.ExplodeAtUnweldedEdges();
            // The count always matches the twig length: the fallback writes one mesh with the
            // value 1, otherwise the array goes out with its Length.
            if(array.IsNullOrEmpty())
            {
                access.SetTwig(0, new Mesh[] { mesh });
                access.SetItem(1, 1);
            }
            else
            {
                access.SetTwig(0, array);
                access.SetItem(1, array.Length);
            }
        }
    }
}

/*
 * Splits one input mesh into its separate pieces and reports how many there are. Process reads the
 * mesh, asks it for its disjoint pieces, and writes them as one twig on the first output with the
 * piece count on the second. When no pieces come back, the input mesh itself is passed through as
 * the single piece.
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
using Grasshopper2.Types.Fields;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-832b-4b67-af63-55117d9fff67")]
    [Author("ObleDor")]
    public sealed class SplitDisjointMeshes : Component
    {
        public SplitDisjointMeshes() : base(new Nomen("Split Disjoint Meshes", "Split a single mesh into its disjoint component parts.", "Mesh", "Modifiers", rank: Rank.Normal, slot: 1)) 
        {
        }
        public SplitDisjointMeshes(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to split.");
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Disjoint meshes.", Access.Twig);
            outputs.AddInteger("Count", "Dc", "Number of disjoint pieces.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Mesh>(0, out var mesh);

            var array = mesh.SplitDisjointPieces();
            // Both branches keep the count equal to the number of meshes in the twig, so a null or
            // empty result still gives one mesh and a count of 1.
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

/*
 * Snaps together mesh vertices that lie within a given distance, either within one mesh or across
 * a list of meshes. The mesh input may be an item or a twig, and BeforeProcess makes the mesh
 * output follow that access. Operand gathers the non-null meshes together with their metadata.
 * Process aligns duplicates, leaving the inputs unchanged, and outputs the aligned meshes with
 * their original metadata plus the count of moved vertices.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry.Collections;
using Rhino.Geometry;
using Pt = Grasshopper2.Data.Meta.StandardNames;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-79A3-4599-814C-C365DF1700EC")]
    [Author("MarkoT")]
    public sealed class AlignVertices : Component
    {
        public AlignVertices()
        : base(new Nomen("Align Vertices", "Snap together mesh vertices which are closer than a specified distance.", "Mesh", "Modifiers", 20))
        {
        }

        public AlignVertices(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh or meshes whose vertices to align.").AccessVariability = AccessVariability.ItemsAndTwigs;
            inputs.AddNumber("Distance", "Ds", "Distance within which to align vertices.",
                new UiNumber(3, 0.01M, 0.0M, 1.0M));
            inputs.AddBoolean("Naked Only", "Nk", "If true, only naked vertices will be aligned.")
                .Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh or meshes with vertices aligned.");
            outputs.AddInteger("Count", "Vn", "Number of vertices moved.");
        }

        /// <summary>
        /// Returns the mesh pears for the input at index as an array: zero or one for item access,
        /// and all non-null pears for twig access. This lets callers handle both accesses the same
        /// way.
        /// </summary>
        private static Pear<Mesh>[] Operand(IDataAccess access, int index)
        {
            if (access.AccessIn(index) == Access.Item)
            {
                access.GetPear(index, out Pear<Mesh> item);
                return item == null || item.Item == null
                    ? Array.Empty<Pear<Mesh>>()
                    : new Pear<Mesh>[] { item };
            }
            else
            {
                access.GetTwig(index, out Twig<Mesh> list);
                return list.NonNullPears.ToArray();
            }
        }

        /// <summary>
        /// Runs ahead of Process, so AccessOut(0) already reflects the mesh input's access by the
        /// time outputs are written.
        /// </summary>
        protected override void BeforeProcess(Grasshopper2.Doc.Solution solution)
        {
            // Override the output access according to the input access.
            // An access of Item should result in outputs with an access of Item.
            ((AbstractParameter)Parameters.Output(0)).OverrideAccess(Parameters.Input(0).Access);
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            var operand = Operand(access, 0);
            // With no meshes, the mesh output gets an empty twig and the Count output is left
            // unset.
            if (operand.IsNullOrEmpty())
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            access.GetItem(1, out double distance);
            access.GetItem(2, out bool nakedOnly);

            // Duplicate.
            var modifiedMeshes = operand
                .Convert(p => p.Item.DuplicateMesh());

            int count = 0;

            if (modifiedMeshes.Length == 1)
            {
                // With Naked Only set, each mesh supplies one flag per vertex marking its
                // naked-edge points. A null array lets every vertex take part.
                bool[] naked = nakedOnly
                    ? modifiedMeshes[0].GetNakedEdgePointStatus()
                    : null;

                count = modifiedMeshes[0].Vertices.Align(distance, naked);
            }
            else
            {
                var nakedList = nakedOnly
                    ? modifiedMeshes.Select(x => x.GetNakedEdgePointStatus())
                    : null;

                // The static overload aligns all meshes together, so a vertex can snap to one in
                // another mesh. It returns the total number of vertices moved.
                count = MeshVertexList.Align(modifiedMeshes, distance, nakedList);
            }

            // Output.
            if (access.AccessOut(0) == Access.Item)
            {
                access.SetPear(0, Garden.Pear(modifiedMeshes[0], operand[0].Meta));
            }
            else
            {
                // Each aligned mesh is paired with the metadata of the input pear at the same
                // index, which keeps the list order.
                access.SetTwig(0, Garden.TwigFromPears(operand.Select((p, i) => Garden.Pear(modifiedMeshes[i], p.Meta))));
            }

            access.SetItem(1, count);
        }
    }
}

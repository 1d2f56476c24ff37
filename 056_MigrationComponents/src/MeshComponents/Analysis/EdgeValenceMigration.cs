/*
 * Component that sorts mesh edge lines into naked, interior and non-manifold groups, using a
 * parallel list of facet valences. Process reads both twigs and requires equal item counts. It
 * then walks them index by index and adds each line to one of three lists, which become the three
 * output twigs.
 */
using Grasshopper2;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Components;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace MeshComponents.Analysis {
    [IoId("00000000-df10-4fc4-8888-4773e4d16990")]
    [Author("ObleDor")]
    public sealed class EdgeValenceMigration : MigrationAideComponent {
        public EdgeValenceMigration() : base(
          "Edge Valence",
          "Sort mesh edge lines into naked, interior and non-manifold edges by their facet valence.",
          "Mesh",
          "Analysis") { }

        public EdgeValenceMigration(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) {
            inputs.AddLine("Edge Lines", "El", "Mesh edge lines.", Grasshopper2.Parameters.Access.Twig);
            inputs.AddInteger("Facet Valence", "Fv", "Number of facets adjacent to each edge.", Grasshopper2.Parameters.Access.Twig);
        }

        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddLine("Naked Edges", "E1", "Edges with a single adjacent face.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddLine("Interior Edges", "E2", "Edges with two adjacent faces.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddLine("Non-Manifold Edges", "E3", "Edges with three or more adjacent faces.", Grasshopper2.Parameters.Access.Twig);
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access) {
            Grasshopper2.Data.Twig<Line> edges;
            access.GetTwig(0, out edges);

            Grasshopper2.Data.Twig<int> valences;
            access.GetTwig(1, out valences);

            // On a count mismatch an error is raised and the method returns before any output is
            // set.
            if (edges.ItemCount != valences.ItemCount) {
                access.AddError(
                  "Mismatched Lists",
                  "There must be exactly one valence for every edge line.");
                return;
            }

            List<Line> naked = new List<Line>();
            List<Line> interior = new List<Line>();
            List<Line> nonManifold = new List<Line>();

            for (int i = 0; i < edges.ItemCount; i++) {
                Grasshopper2.Data.Pear<Line> edge = edges[i];
                Grasshopper2.Data.Pear<int> valence = valences[i];
                // A null in either twig skips that index, so the edge appears in no output.
                if (edge == null || valence == null)
                    continue;

                // For example, valences [1, 2, 3, 0] send edge 0 to Naked, edge 1 to Interior and
                // edge 2 to Non-Manifold, and drop edge 3. The default branch also catches
                // negative values.
                switch (valence.Item) {
                    case 0:
                        break;

                    case 1:
                        naked.Add(edge.Item);
                        break;

                    case 2:
                        interior.Add(edge.Item);
                        break;

                    default:
                        nonManifold.Add(edge.Item);
                        break;
                }
            }

            // Each output keeps the input order of its edges.
            access.SetTwig(0, naked.ToArray());
            access.SetTwig(1, interior.ToArray());
            access.SetTwig(2, nonManifold.ToArray());
        }
    }
}

/*
 * Takes a terrain mesh, stops when it is empty or invalid, and passes it to Flow.DeSinkQueue with
 * a dry colour, a water colour and the solution's cancellation token. The results come back
 * through out parameters: dry terrain, terrain with lakes, per-vertex water levels, depth lines,
 * lake surface and bottom meshes, and warning text. Each result is published only when it is
 * present. Arrays are filtered down to their valid items, and lake meshes are given a single
 * colour before output.
 */
using System.Drawing;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    [IoId("00000000-d6a1-442f-89bb-29a2da2dcae1")]
    public sealed class WaterLevel : Component
    {
        /// <summary>
        /// Initializes a new instance of the WaterLevel class.
        /// </summary>
        public WaterLevel()
          : base(new Nomen("Water level mesh",
            "Preprocess a mesh to detect water surfaces", "Vector", "Vector", 0, Rank.Normal))
        {
            // Lets the solution run Process for several data items in parallel; the class has no
            // fields, so these calls share no state here.
            Threading = ThreadingState.MultiThreaded;
        }

        public WaterLevel(IReader reader)
      : base(reader)
        {
        }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "M", "Mesh.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Dry Topography", "T", "The dry part of the terrain");
            outputs.AddMesh("Topography with lakes", "T", "The terrain including the dry part and the lakes");
            outputs.AddPoint("Water levels", "P", "Water levels per topological vertex", Access.Twig);
            outputs.AddLine("Water depth lines", "D", "Depth lines", Access.Twig);
            outputs.AddMesh("Lake surfaces", "Ls", "The surface meshes of all water basins", Access.Twig);
            outputs.AddMesh("Lake bottoms", "Lb", "The bottom meshes of all water basins", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh? mesh);
            if (mesh is null)
            {
                // An empty input leaves every output unset.
                return;
            }
            if (!mesh.IsValidWithLog(out var valid))
            {
                // The validity log text becomes the warning detail, and no flow analysis is
                // attempted on an invalid mesh.
                access.AddWarning("Invalid mesh:", valid);
                return;
            }
            // Passing the solution token lets the analysis be cancelled together with the
            // solution.
            Flow.DeSinkQueue(mesh, Grasshopper2.Eto.Drawing.OpenColor.Yellow7, Grasshopper2.Eto.Drawing.OpenColor.Cyan5, out Mesh? terrain, out Mesh? terrainWithLakes, out Point3d[]? waterLevels, out Line[]? depthLines, out Mesh[]? lakeBottoms, out Mesh[]? lakeSurfaces, out var warning, out var error, access.Solution.Token);
            if (depthLines != null && depthLines.Any())
            {
                access.SetTwig(3, depthLines.Where(mm => mm.IsValid).ToArray());
            }
            if (warning != "")
            {
                access.AddWarning(warning, "");
            }
            if (terrain != null)
            {
                access.SetItem(0, terrain);
            }
            if (terrainWithLakes != null)
            {
                access.SetItem(1, terrainWithLakes);
            }
            if (waterLevels != null && waterLevels.Any())
            {
                // Invalid points, such as ones with unset coordinates, are dropped so that only
                // valid water levels reach the twig.
                access.SetTwig(2, waterLevels.Where(mm => mm.IsValid).ToArray());
            }
            if (depthLines != null && depthLines.Any())
            {
                access.SetTwig(3, depthLines.Where(mm => mm.IsValid).ToArray());
            }
            if (lakeSurfaces != null && lakeSurfaces.Any())
            {
                // Null entries are removed before the validity test, so IsValid and the colouring
                // below are never called on a missing mesh.
                var ls = lakeSurfaces.Where(mm => mm!=null && mm.IsValid).ToArray();
                foreach (var ss in ls)
                {
                    // Colours are applied in place to the meshes returned by the analysis, giving
                    // every vertex the same colour.
                    ss.VertexColors.CreateMonotoneMesh(Color.Aquamarine);
                }
                access.SetTwig(4, ls);
            }
            if (lakeBottoms != null && lakeBottoms.Any())
            {
                var lb = lakeBottoms.Where(mm => mm != null && mm.IsValid).ToArray();
                foreach (var ss in lb)
                {
                    ss.VertexColors.CreateMonotoneMesh(Color.Aqua);
                }
                access.SetTwig(5, lb);
            }
        }
    }
}

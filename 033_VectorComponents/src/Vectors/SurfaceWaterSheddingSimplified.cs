using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

using Grasshopper2;
using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;

using GrasshopperIO;
using Grasshopper2.Data.Meta;
using Rhino.Collections;
using Grasshopper2.Data;

namespace VectorComponents.Vectors
{
    /// <summary>
    /// A water flow simulation component that calculates how water runs off a mesh,
    /// colours the mesh by the normalised flow and builds drainage points, flow lines and river meshes.
    /// </summary>
    [IoId("00000000-7360-4219-b264-143a802459aa")]
    [Author("OwenP")]
    public sealed class SurfaceWaterSheddingSimplified : Component
    {
        /// <summary>
        /// Create a quad mesh strip along a polyline, offset sideways at each node by a width proportional to the fourth root of the flow value.
        /// </summary>
        /// <param name="polyline">The polyline representing the river centerline.</param>
        /// <param name="flowValues">The flow values at each polyline node, used for river width.</param>
        /// <param name="factor">Factor to amplify the cross-section</param>
        /// <returns>A mesh representing the river, or null.</returns>
        private static Mesh Rivers(Polyline polyline, List<double> flowValues, double factor)
        {
            Mesh riverMesh = new Mesh();

            // These guards return null, not the empty mesh allocated above, so callers may add
            // null entries to their output lists.
            if (polyline == null || polyline.Count < 2)
            {
                return null;
            }
            // One flow value is needed per polyline node, because each quad reads the values at
            // both ends of its segment.
            if (flowValues == null || flowValues.Count != polyline.Count)
            {
                return null;
            }

            // --- Generate River Surface Mesh ---
            for (int i = 0; i < polyline.SegmentCount; i++)
            {
                Point3d p0 = polyline[i];
                Point3d p1 = polyline[i + 1];
                Vector3d direction = (p1 - p0); // Raw direction vector between points

                // Handle zero-length segments
                if (direction.IsZero) continue;
                direction.Unitize();

                // Find a stable perpendicular vector for the cross-section plane
                Vector3d crossVec = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
                // Handle vertical segments (degenerate perpendicular)
                if (crossVec.IsZero) crossVec = Vector3d.CrossProduct(direction, Vector3d.XAxis);
                crossVec.Unitize(); // Ensure it's a unit vector


                    // The width grows with the fourth root of the flow. For example, a flow of 16
                    // with factor 1 gives width 2 and a half-offset of 1. A negative flow gives
                    // NaN.
                    double width0 = factor*Math.Pow(flowValues[i], 0.25);
                    double width1 = factor*Math.Pow(flowValues[i + 1], 0.25);

                // Calculate the half-width offset vectors using the stable CrossVec and calculated widths
                Vector3d offset0 = crossVec * (width0 * 0.5);
                Vector3d offset1 = crossVec * (width1 * 0.5);

                        // Calculate the four corner points for the quad
                Point3d pLeft0 = p0 - offset0; 
                Point3d pRight0 = p0 + offset0; 
                Point3d pRight1 = p1 + offset1; 
                Point3d pLeft1 = p1 - offset1;

                        // Add vertices and create the quad face
                int v0 = riverMesh.Vertices.Add(pLeft0);
                int v1 = riverMesh.Vertices.Add(pRight0);
                int v2 = riverMesh.Vertices.Add(pRight1);
                int v3 = riverMesh.Vertices.Add(pLeft1);
                riverMesh.Faces.AddFace(v0, v1, v2, v3); // Quad face

            } // End river segment loop

            // --- Finalize Mesh ---
            riverMesh.Normals.ComputeNormals();
            // Compact removes unused elements after the quads have been built.
            riverMesh.Compact();
            return riverMesh;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SurfaceWaterSheddingSimplified"/> class.
        /// </summary>
        public SurfaceWaterSheddingSimplified()
            : base(new Nomen("Water Flow", "Simulate the flow of water on an inclined mesh", "Vector", "Vector",
                   0, Rank.Normal))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SurfaceWaterSheddingSimplified"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public SurfaceWaterSheddingSimplified(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to evaluate.", Access.Item);
            Parameter<Gradient> gradient = inputs.AddGradient("Gradient", "Gr", "A color gradient to colour the result with.",
                                                              Access.Item);
            gradient.Set(Gradient.FromColour(System.Drawing.Color.Red));

            Parameter<double> scaleParam =
                inputs.AddNumber("Scale", "Sc", "A convenience scale parameter for visualisation", Access.Item);
            scaleParam.Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh with colours", "Ms",
                            "A mesh with vertices coloured according to the normalised flow and the supplied colour gradient.",
                            Access.Item);
            outputs.AddPoint("Drainage points", "Dr",
                             "The points at which the water accumulates or drains off the mesh", Access.Twig);
            outputs.AddCurve("Flow lines", "Fl", "Water flow lines", Access.Twig);
            outputs.AddMesh("Rivers", "R", "River meshes", Access.Twig);
            outputs.AddNumber("Vertex results", "Vr", "Results accumulated on the vertices", Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Gradient gradient);
            // The "Scale" input is read into width and used as the river width factor.
            access.GetItem(2, out double width);
            

            if (!mesh.IsValidWithLog(out string info))
            {
                access.AddWarning("Invalid mesh", info);
                return;
            }
            Mesh meshCopy=null;
            (double[], double[], double[] normalisedFlow, Line[], Line[], List<int> drainageLocs,
                List<(Polyline river, List<double> flow)> rivers) result;
            
            try
            {
                // Validate may throw, so failure is reported as an error, not left to surface from
                // the framework.
                meshCopy =Flow.Validate(mesh, false);
            }
            catch (Exception ex)
            {
                access.AddError("This mesh could not be transformed to a water-shedding mesh.", ex.Message);
                return;
            }
            
            if (meshCopy is null || !meshCopy.IsValid)
            {
                access.AddError("This mesh could not be transformed to a water-shedding mesh.", "Internal error.");
                return;
            }
            
            // The solution token lets a long flow computation be cancelled when the solution is
            // restarted.
            result = Flow.MeshPerFaceFlow(meshCopy, null, true, false, access.Solution.Token);
            
            if (result.normalisedFlow is not null && result.normalisedFlow.Any())
            {
                MeshTopologyVertexList tvert = meshCopy.TopologyVertices;
                for (int i = 0; i < meshCopy.Vertices.Count; i++)
                {
                    // Flow values are indexed per topology vertex, so each mesh vertex is mapped
                    // to its topology index. Coincident vertices then share one colour.
                    Eto.Drawing.Color srgb = gradient.ColourAt(result.normalisedFlow[tvert.TopologyVertexIndex(i)]);
                    // Eto colour channels run from 0 to 1 and are scaled to 0–255 bytes. The cast
                    // truncates, so 0.999 becomes 254.
                    System.Drawing.Color col = System.Drawing.Color.FromArgb((int)(srgb.A * 255), (int)(srgb.R * 255), (int)(srgb.G * 255),
                                               (int)(srgb.B * 255));
                    meshCopy.VertexColors.SetColor(i, col);
                    // This is set on every iteration, but it is the same mesh each time, so the
                    // final output is the fully coloured mesh.
                    access.SetItem(0, meshCopy);
                }

                access.SetTwig(4, result.normalisedFlow);
            }

            if (result.drainageLocs is not null && result.drainageLocs.Any())
            {
                // Drainage locations are topology-vertex indices, not mesh-vertex indices.
                access.SetTwig(1, result.drainageLocs.Select(i => (Point3d) meshCopy.TopologyVertices[i]).ToArray());
            }

            if (result.rivers is not null && result.rivers.Any())
            {
                access.SetTwig(2, result.rivers.Select(l => new PolylineCurve(l.river)).ToArray());

                var riverMeshes = new List<Mesh>();

                foreach ((Polyline river, List<double> flow) in result.rivers)
                {
                    // Rivers can return null for short or mismatched input, and that null is still
                    // added to the list.
                    Mesh riversurface = Rivers(river, flow, width);
                    riverMeshes.Add(riversurface);
                }

                access.SetTwig(3, riverMeshes.ToArray());
            }
        }
    }
}

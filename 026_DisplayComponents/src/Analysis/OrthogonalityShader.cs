/*
 * Colours a mesh by how far a surface's U and V directions deviate from a right angle at each
 * vertex. ShapeToMesh turns the input shape into a mesh plus a parallel array of signed deviations
 * in degrees, one per vertex, calling HarvestOrtho for surface-backed shapes and filling zeros for
 * plane surfaces, boxes, spheres and tubes. Process maps each value through the gradient, centred
 * on zero when its bounds are automatic, and writes the results as vertex colours. A mesh input
 * yields no array, and Process rejects it with an error.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-8047-40ee-bea2-0c651a339a06")]
  [Author("ObleDor")]
  public sealed class OrthogonalityShader : Component
  {
    public OrthogonalityShader() : base(new Nomen
    (
      "Orthogonality Display",
      "Visualise the orthogonalities of the U and V directions across a surface.",
      "Display",
      "Analysis",
      3,
      Rank.Normal
    )) { }

    /// <summary>
    /// When a stored instance has three inputs, the third is removed so the deserialized parameters
    /// match the two inputs AddInputs declares.
    /// </summary>
    public OrthogonalityShader(IReader reader) : base(reader)
    {
      if (Parameters.InputCount is 3)
        Parameters.RemoveInput(2);
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface
      (
        "Shape",
        "Sh",
        "Surface to analyse."
      );

      var gradient = inputs.AddGradient
      (
        "Gradient",
        "Gr",
        "Visualisation gradient parameterised at angular degrees."
      );
      // The gradient is sampled with degrees of deviation from a right angle, so zero stands for
      // perpendicular directions.
      gradient.Set(StandardGradients.Delta);

      ((IDocumentObject)inputs[0]).Display = ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.");
    }

    public Mesh ShapeToMesh(object shape, out double[] os)
    {
      os = null;

      // A mesh input returns null with os still null, which Process turns into the "Mesh shapes
      // cannot be analysed" error.
      Mesh mesh = shape as Mesh;
      if (mesh is not null)
        return null;

      // The loop exits only through a break or an exception: SubD shapes and shapes with a surface
      // assistant are converted to a Brep and tested again on the next pass, where the Brep branch
      // handles them.
      while (true)
      {
        if (shape is Brep brep)
        {
          var settings = MeshingParameters.DefaultAnalysisMesh;
          settings.SimplePlanes = true;

          var meshes = brep.ToMeshSafe(settings);
          // Each Brep face must yield its own mesh, because the meshes are paired with brep.Faces
          // by index when harvesting values.
          if (meshes.Length != brep.Faces.Count)
            throw new MessageException("Mesh Failure", "Surface could not be meshed.");

          mesh = new Mesh();
          os = Array.Empty<double>();

          // Values and face meshes are appended in the same order, so the concatenated array lines
          // up with the combined mesh's vertex list.
          for (int i = 0; i < meshes.Length; i++)
          {
            HarvestOrtho(brep.Faces[i], meshes[i], out var values);
            os = os.Append(values);
            mesh.Append(meshes[i]);
          }

          break;
        }

        if (shape is Surface surface)
        {
          var settings = MeshingParameters.DefaultAnalysisMesh;
          settings.SimplePlanes = true;

          mesh = surface.ToMeshSafe(settings);
          // A plane surface's directions are fixed and perpendicular, so every vertex gets 0
          // without evaluating the surface.
          if (surface is PlaneSurface)
          {
            os = ArrayEx.Create(0.0, mesh.Vertices.Count);
            break;
          }

          HarvestOrtho(surface, mesh, out os);
          break;
        }

        if (shape is SubD subd)
        {
          shape = subd.ToBrep(SubDToBrepOptions.DefaultPacked);
          continue;
        }

        // Boxes, spheres and tubes are meshed directly and get zero deviation at every vertex.
        if (shape is Box box)
        {
          mesh = Mesh.CreateFromBox(box, 1, 1, 1);
          os = ArrayEx.Create(0.0, mesh.Vertices.Count);
          break;
        }

        if (shape is Sphere sphere)
        {
          mesh = Mesh.CreateIcoSphere(sphere, 3);
          os = ArrayEx.Create(0.0, mesh.Vertices.Count);
          break;
        }

        if (shape is Tube tube)
        {
          mesh = tube.ToMesh(60, 1, 1);
          os = ArrayEx.Create(0.0, mesh.Vertices.Count);
          break;
        }

        var assistant = TypeAssistantServer.FindSurfaceAssistant(shape);
        if (assistant is null)
          throw new MessageException("Invalid Shape", "Input shape must be either a mesh or a surface.");

        shape = assistant.ConvertToBrep(shape);
      }

      if (mesh is null)
        throw new MessageException("Invalid Shape", "Shape could not be converted into a mesh.");

      // Normals are rebuilt whenever their count does not match the vertex count.
      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.RebuildNormals();

      return mesh;
    }

    /// <summary>
    /// Evaluates the surface at each mesh vertex's texture coordinate, which ParameterAt treats as
    /// a normalised value and maps into the surface domain: X = 0.25 on a U domain of 2 to 6
    /// evaluates at u = 3. Throws when the mesh lacks exactly one texture coordinate per vertex.
    /// </summary>
    private static void HarvestOrtho(Surface surface, Mesh mesh, out double[] os)
    {
      if (mesh.TextureCoordinates.Count != mesh.Vertices.Count)
        throw new MessageException("Invalid Mesh", "The surface mesh did not contain valid (u,v) coordinates.");

      os = new double[mesh.Vertices.Count];
      var dom_0 = surface.Domain(0);
      var dom_1 = surface.Domain(1);

      for (int i = 0; i < os.Length; i++)
      {
        var mpt = mesh.TextureCoordinates[i];
        var uv = new Point2d(dom_0.ParameterAt(mpt.X), dom_1.ParameterAt(mpt.Y));
        surface.EvaluateUvDirections(uv, out var du, out var dv);
        var angle = Vector3d.VectorAngle(du, dv);
        // Signed deviation from a right angle in degrees: perpendicular directions give 0, a 60
        // degree angle gives +30, and 120 degrees -30.
        os[i] = ((Math.PI / 2) - angle) * (180.0 / Math.PI);
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(1, out Gradient gradient);

      var mesh = ShapeToMesh(shape, out var os);
      if (mesh is null || os is null)
        throw new MessageException("Invalid Shape", "Mesh shapes cannot be analysed for orthogonality.");

      // With automatic bounds the gradient is remapped symmetrically about zero using the largest
      // finite magnitude: values from -10 to 25 give a range of -25 to 25, so a right angle sits
      // at the gradient's middle. NaN and infinite values are left out of the bounds but are still
      // passed to ColourAt below.
      if (gradient.Mapping.HasAutomaticBounds)
      {
        var analysis = os.Where(x => !double.IsNaN(x) && !double.IsInfinity(x)).ToArray();

        if (analysis.Length > 0)
        {
          var min = Math.Abs(analysis.Min());
          var max = Math.Abs(analysis.Max());
          var absmax = Math.Max(min, max);
          gradient = gradient.RemapAutomatic(-absmax, absmax);
        }
      }

      // One colour per vertex, indexed the same way as os.
      Color[] colours = new Color[mesh.Vertices.Count];
      for (int i = 0; i < colours.Length; i++)
      {
        var col = gradient.ColourAt(os[i]);
        colours[i] = col.ToGdi();
      }

      mesh.VertexColors.SetColors(colours);
      access.SetItem(0, mesh);
    }
  }
}

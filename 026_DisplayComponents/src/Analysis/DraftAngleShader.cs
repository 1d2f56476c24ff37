/*
 * Colours a mesh by draft angle, the signed angle between each vertex normal and the plane
 * perpendicular to an up direction. It also hosts ShapeToMesh, the conversion the other analysis
 * components call. Process meshes the input and measures one angle in degrees per vertex. It then
 * stretches the gradient over the smallest and largest angle and writes one colour per vertex.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Documentation;
using Rhino.Geometry;
using Grasshopper2.Types.Colour;
using GdiColour = System.Drawing.Color;
using ColourExtensionMethods = Grasshopper2.Extensions.ColourExtensionMethods;
using Grasshopper2.Parameters;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-60aa-4714-8919-2c7fec7a7e1d")]
  [Author("ObleDor")]
  public sealed class DraftAngleShader : Component
  {
    #region constructors
    public DraftAngleShader()
      : base(new Nomen(name: "Draft Angle Display",
                       info: "Display the draft angle analysis of a surface.",
                       chapter: "Display", section: "Analysis", slot: 3, Rank.Normal)) { }

    public DraftAngleShader(IReader reader) : base(reader)
    {
      // A stored component that comes back with four inputs loses the one at index 2, leaving the
      // three that AddInputs declares.
      if (Parameters.InputCount == 4)
        Parameters.RemoveInput(2);
    }
    #endregion

    #region methods
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Surface or mesh to analyse.", Access.Item);
      inputs.AddVector("Direction", "Up", "Up direction.", Access.Item).Set(Rhino.Geometry.Vector3d.ZAxis);
      inputs.AddGradient("Gradient", "Gr", "Visualisation gradient, parameterised to degrees.", Access.Item).Set(StandardGradients.Curl.Remap(-10.0, 10.0));
      inputs[0].Display = ObjectDisplay.Visible;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.", Access.Item);
    }

    /// <summary>
    /// Turns a mesh, brep, surface, SubD, box, sphere or tube into a new mesh with one normal per
    /// vertex. Anything else that no surface assistant can turn into a brep throws a
    /// MessageException. An accuracy above zero bounds edge length for breps and surfaces and sets
    /// box divisions; 0 keeps the default analysis mesh and two divisions per box side.
    /// </summary>
    public static Mesh ShapeToMesh(object shape, double accuracy)
    {
      int Divisions(double length)
      {
        // E.g. with accuracy 1, a box side 5 long gets 5 divisions, one 0.5 long is raised to 3,
        // and one 20000 long is capped at 10000.
        if (accuracy > RhinoMath.ZeroTolerance)
          return (int)(Math.Abs(length) / accuracy).Clip(3, 10_000);

        return 2;
      }

      Mesh mesh;
      // Only the default case loops, after converting the shape, so the converted value is matched
      // against the cases on a second pass.
      while (true)
      {
        switch (shape)
        {
          case Mesh m:
            // The mesh is duplicated so that the normals and vertex colours set later leave the
            // caller's mesh unchanged.
            mesh = m.DuplicateMesh();
            break;
          case Brep b:
          {
            var mp = MeshingParameters.DefaultAnalysisMesh;
            if (accuracy > 0)
              mp.MaximumEdgeLength = accuracy;
            var pieces = b.ToMeshSafe(mp);
            // Brep pieces are joined into one mesh; when none came back the mesh stays null.
            mesh = pieces.Length > 0 ? pieces[0] : null;
            for (var i = 1; i < pieces.Length; i++)
              mesh.Append(pieces[i]);
          }
            break;
          case Surface s:
          {
            var mp = MeshingParameters.DefaultAnalysisMesh;
            if (accuracy > 0)
              mp.MaximumEdgeLength = accuracy;
            mesh = s.ToMeshSafe(mp);
          }
            break;
          case SubD subD:
            mesh = Mesh.CreateFromSubD(subD);
            break;
          case Box box:
            mesh = Rhino.Geometry.Mesh.CreateFromBox(box, Divisions(box.X.Length), Divisions(box.Y.Length), Divisions(box.Z.Length));
            break;
          case Sphere sphere:
            mesh = Rhino.Geometry.Mesh.CreateIcoSphere(sphere, 3);
            break;
          case Grasshopper2.Types.Shapes.Tube tube:
            mesh = tube.ToMesh(60, 1, 1);
            break;
          default:
            shape = (Grasshopper2.Types.Assistant.TypeAssistantServer.FindSurfaceAssistant(shape)
                     ?? throw new MessageException("Invalid Shape", "Input shape must be either a mesh or a surface.")).ConvertToBrep(shape);
            continue;
        }
        break;
      }
      if (mesh is null)
        throw new MessageException("Invalid Shape", "Shape could not be converted into a mesh.");

      // Process reads Normals[i] for every vertex index, so the normal list must match the vertex
      // list in length.
      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.RebuildNormals();

      return mesh;
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(1, out Vector3d direction);
      access.GetItem(2, out Gradient gradient);

      var mesh = ShapeToMesh(shape, 0);

      var maximumAngle = 90.0;
      var minimumAngle = -90.0;

      // Collect angles and determine minimum and maximum
      var analysis = new double[mesh.Vertices.Count];
      for (var i = 0; i < analysis.Length; i++)
      {
        var normal = mesh.Normals[i];

        const double toDegrees = 360 / (2 * Math.PI);
        // The draft angle is 90 degrees minus the angle to the up direction. A normal along it
        // gives 90, a perpendicular one gives 0 and an opposite one gives -90; a normal 60 degrees
        // off up gives 30.
        var angle = toDegrees * -(Vector3d.VectorAngle(normal, direction) - Math.PI / 2);
        // maximumAngle starts at 90 and keeps the smallest angle seen, while minimumAngle starts
        // at -90 and keeps the largest. The remap passes them as lower bound, then upper bound.
        maximumAngle = Math.Min(maximumAngle, angle);
        minimumAngle = Math.Max(minimumAngle, angle);

        analysis[i] = angle;
      }

      // Remap gradient
      gradient = gradient.RemapAutomatic(maximumAngle, minimumAngle);
      // Set vertex colours
      var colours = new GdiColour[mesh.Vertices.Count];
      for (var i = 0; i < analysis.Length; i++)
      {
        var colourEto = gradient.ColourAt(analysis[i]);
        colours[i] = colourEto.ToGdi();
      }
      mesh.VertexColors.SetColors(colours);

      access.SetItem(0, mesh);
    }
    #endregion
  }
}

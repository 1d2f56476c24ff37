/*
 * Reverses the U or V parameterisation of a surface, swaps its directions, or flips its normal,
 * and outputs arrows showing the resulting U, V and normal directions. Plain surfaces are reversed
 * or transposed directly, but a flip turns them into a Brep. Flip-only requests can go to a
 * surface assistant, SubDs support only flipping, and other inputs are converted to a Brep whose
 * faces are changed on a copy. Every result goes through the CreateVectors overloads, which pick
 * sample points per shape type and build coloured, scaled display vectors.
 */
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace SurfaceComponents.Freeform
{
  [Author("KimL")]
  [IoId("00000000-471a-4e1b-8f99-0f97b461e4bb")]
  public sealed class ReverseSurface
    : Component
  {
    public ReverseSurface()
      : base(new Nomen(
        "Reverse Surface",
        "Reverse or swap the $(u,v)$ parameterisation of a surface, or flip the normal.",
        "Surface", "Modifier",
        2, (Rank)10))
    {
    }

    public ReverseSurface(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is an order-4 surface with 5 × 5 control points on a 2-unit grid.
      // Heights come from a fixed seed, so the default shape is the same every time.
      var tempSurface = Rhino.Geometry.NurbsSurface.Create(3, false, 4, 4, 5, 5);
      var rnd = new Random(3);
      for (int i = 0; i < tempSurface.Points.CountU; i++)
        for (int j = 0; j < tempSurface.Points.CountV; j++)
          tempSurface.Points.SetPoint(i, j, new Point3d(i * 2, j * 2, rnd.NextDouble(-3, 3)));
      // The knot vectors are filled uniformly with spacing 1 after the points are placed.
      tempSurface.KnotsU.CreateUniformKnots(1);
      tempSurface.KnotsV.CreateUniformKnots(1);

      inputs.AddSurface("Surface", "Sf",
        "Surface to reverse.",
        Access.Item)
        .Set(tempSurface);

      inputs.AddBoolean("Reverse U", "Uu",
        "If true, the U parameterisation is reversed.",
        Access.Item)
        .Set(false);

      inputs.AddBoolean("Reverse V", "Vv",
        "If true, the V paramwterisation is reversed.",
        Access.Item)
        .Set(false);

      inputs.AddBoolean("Flip Normal", "Nr",
        "If true, the normal direction is flipped.",
        Access.Item)
        .Set(false);

      inputs.AddBoolean("Transpose", "Tr",
        "If true, the U and V directions are swapped.",
        Access.Item)
        .Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Surface", "Sf",
        "Surface with reversed parameterisation.",
        Access.Item);
      outputs.AddVector("Directions", "Dr",
        "New U (red), V (green) and normal (blue) directions of surface faces.",
        Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // The pear is read whole, so its metadata travels with the data when it is passed through.
      access.GetIPear(0, out var pear);
      access.GetItem(1, out bool reverseU);
      access.GetItem(2, out bool reverseV);
      access.GetItem(3, out bool flip);
      access.GetItem(4, out bool transpose);


      // With no option set, the input is passed through unchanged, still with its direction
      // arrows.
      if (!(reverseU || reverseV || flip || transpose))
      {
        access.SetPear(0, pear);
        access.SetTwig(1, CreateVectors(pear.Item));
        return;
      }

      if (pear.Item is Surface surface)
      {
        // A surface to be flipped becomes a Brep inside the same pear. It then falls through to
        // the branches below, where the flip and any reversal are applied.
        if (flip)
          pear = pear.WithItem(surface.ToBrep());
        else
        {
          // Each step returns a new surface rather than changing the input, in the order reverse
          // U, reverse V, then transpose.
          if (reverseU)
            surface = surface.Reverse(0, false);
          if (reverseV)
            surface = surface.Reverse(1, false);
          if (transpose)
            surface = surface.Transpose(false);
          access.SetItem(0, surface);
          access.SetTwig(1, CreateVectors(surface));
          return;
        }
      }

      // A flip with no other option is handed to a surface assistant found for the item. If the
      // assistant's flip returns null, the item is output as it was.
      if (flip && !reverseU && !reverseV && !transpose &&
        TypeAssistantServer.FindSurfaceAssistant(pear.Item) is ISurfaceAssistant assistant)
      {
        object flipped = assistant.FlipDirection(pear.Item) ?? pear.Item;
        access.SetItem(0, flipped);
        access.SetTwig(1, CreateVectors(flipped));
        return;
      }

      // SubDs get a warning for each U, V or transpose request, and those requests are ignored.
      // Only the flip is applied, through the assistant when one is found.
      if (pear.Item is SubD subd)
      {
        if (reverseU || reverseV)
          access.AddWarning("SubD Limitations",
            "SubDs have no U and V directions and thus cannot be flipped.");
        if (transpose)
          access.AddWarning("SubD Limitations",
            "SubDs have no U and V directions and thus cannot be transposed.");
        if (flip)
          subd = (TypeAssistantServer.FindSurfaceAssistant(subd)?.FlipDirection(subd) as SubD) ?? subd;
        access.SetItem(0, subd);
        access.SetTwig(1, CreateVectors(subd));
        return;
      }

      // Any other input must convert to a Brep; otherwise an error is raised and nothing is
      // output.
      var brep = SurfaceBroker.ToBrep(pear.Item);
      if (brep is null)
      {
        access.AddError("Invalid Surface", "Input could not be converted to a surface representation.");
        return;
      }
      // Faces are reversed and transposed in place, so working on a duplicate keeps the input Brep
      // unmodified.
      brep = brep.DuplicateBrep();
      if (reverseU || reverseV || transpose)
      {
        for (int i = 0; i < brep.Faces.Count; i++)
        {
          var face = brep.Faces[i];
          if (reverseU)
            face.Reverse(0, true);
          if (reverseV)
            face.Reverse(1, true);
          if (transpose)
            face.Transpose(true);
        }
      }
      // The Brep flip comes after all face parameter changes.
      if (flip)
        brep.Flip();

      access.SetItem(0, brep);
      access.SetTwig(1, CreateVectors(brep));
    }

    /// <summary>
    /// Dispatches on the runtime type; Tube and any unlisted type give an empty twig.
    /// </summary>
    private static Twig<Vector3d> CreateVectors(object shape)
    {
      if (shape is Surface surface)
        return CreateVectors(surface);

      if (shape is Brep brep)
        return CreateVectors(brep);

      if (shape is SubD subd)
        return CreateVectors(subd);

      if (shape is Box box)
        return CreateVectors(box);

      if (shape is Sphere sphere)
        return CreateVectors(sphere);

      if (shape is Tube tube)
        return CreateVectors(tube);

      return Garden.TwigEmpty<Vector3d>();
    }

    private static Twig<Vector3d> CreateVectors(Surface surface)
    {
      // Samples at the middle of both domains: for example, U domain [0, 4] and V domain [0, 2]
      // give (2, 1). This yields three vectors: U, V and normal.
      var evalPoint = new Point2d(surface.Domain(0).Mid, surface.Domain(1).Mid);
      var point = surface.PointAt(evalPoint.X, evalPoint.Y);
      Vector3d u = default, v = default;
      surface.EvaluateUvDirections(evalPoint, out u, out v);
      var n = surface.NormalAt(evalPoint.X, evalPoint.Y);

      return Garden.TwigFromPears(new[]
      {
        CreateVector(point, u, U),
        CreateVector(point, v, V),
        CreateVector(point, n, W)
      });
    }

    private static Twig<Vector3d> CreateVectors(Brep brep)
    {
      var vectors = new List<Pear<Vector3d>>(brep.Faces.Count);
      var evalPoint = new Point2d();
      Point3d point;
      Vector3d n, u = default, v = default;
      foreach (var face in brep.Faces)
      {
        // Each face is sampled at a point from PointOnIsoInterior and gives three vectors, so a
        // six-face Brep yields 18.
        face.PointOnIsoInterior(out evalPoint);
        point = face.PointAt(evalPoint.X, evalPoint.Y);
        n = face.NormalAt(evalPoint.X, evalPoint.Y);
        face.EvaluateUvDirections(evalPoint, out u, out v);

        vectors.Add(CreateVector(point, u, U));
        vectors.Add(CreateVector(point, v, V));
        vectors.Add(CreateVector(point, n, W));
      }

      return Garden.TwigFromPears(vectors);
    }

    private static Twig<Vector3d> CreateVectors(SubD subd)
    {
      // The surface mesh cache is updated before each face's limit-surface centre point and normal
      // are read. SubD faces produce only a normal, one per face.
      subd.UpdateSurfaceMeshCache(false);
      var vectors = new List<Pear<Vector3d>>(subd.Faces.Count);
      foreach (var face in subd.Faces)
      {
        var point = face.LimitSurfaceCenterPoint;
        var n = face.SurfaceCenterNormal;
        vectors.Add(CreateVector(point, n, W));
      }

      return Garden.TwigFromPears(vectors);
    }

    /// <summary>
    /// Fourteen vectors: normals at both poles and at four equator points a quarter turn apart,
    /// then at those same four points tangents along the equator (U) and along the plane's Z axis
    /// (V).
    /// </summary>
    private static Twig<Vector3d> CreateVectors(Sphere sphere) => Garden.TwigFromPears(new List<Pear<Vector3d>>(14)
    {
      CreateVector(sphere.NorthPole, sphere.EquatorialPlane.ZAxis, W),
      CreateVector(sphere.SouthPole, -sphere.EquatorialPlane.ZAxis, W),

      CreateVector(sphere.PointAt(0, 0), sphere.EquatorialPlane.XAxis, W),
      CreateVector(sphere.PointAt(Math.PI / 2, 0), sphere.EquatorialPlane.YAxis, W),
      CreateVector(sphere.PointAt(Math.PI, 0), -sphere.EquatorialPlane.XAxis, W),
      CreateVector(sphere.PointAt(3 * Math.PI / 2, 0), -sphere.EquatorialPlane.YAxis, W),

      CreateVector(sphere.PointAt(0, 0), (sphere.EquatorialPlane.YAxis), U),
      CreateVector(sphere.PointAt(Math.PI / 2, 0), (-sphere.EquatorialPlane.XAxis), U),
      CreateVector(sphere.PointAt(Math.PI, 0), (-sphere.EquatorialPlane.YAxis), U),
      CreateVector(sphere.PointAt(3 * Math.PI / 2, 0), (sphere.EquatorialPlane.XAxis), U),

      CreateVector(sphere.PointAt(0, 0), (sphere.EquatorialPlane.ZAxis), V),
      CreateVector(sphere.PointAt(Math.PI / 2, 0), (sphere.EquatorialPlane.ZAxis), V),
      CreateVector(sphere.PointAt(Math.PI, 0), (sphere.EquatorialPlane.ZAxis), V),
      CreateVector(sphere.PointAt(3 * Math.PI / 2, 0), (sphere.EquatorialPlane.ZAxis), V)
    });

    /// <summary>
    /// One outward normal at the centre of each of the six faces, using normalised box parameters
    /// from 0 to 1.
    /// </summary>
    private static Twig<Vector3d> CreateVectors(Box box) => Garden.TwigFromPears(new List<Pear<Vector3d>>(6)
    {
      CreateVector(box.PointAt(0.5, 0.5, 0), -box.Plane.ZAxis, W),
      CreateVector(box.PointAt(0, 0.5, 0.5), -box.Plane.XAxis, W),
      CreateVector(box.PointAt(0.5, 0, 0.5), -box.Plane.YAxis, W),
      CreateVector(box.PointAt(1, 0.5, 0.5), box.Plane.XAxis, W),
      CreateVector(box.PointAt(0.5, 1, 0.5), box.Plane.YAxis, W),
      CreateVector(box.PointAt(0.5, 0.5, 1), box.Plane.ZAxis, W),
    });

    private static Twig<Vector3d> CreateVectors(Tube tube) => Garden.TwigEmpty<Vector3d>();

    /// <summary>
    /// Arrow colours are red for U, green for V and blue for the normal, as stated in the output
    /// description.
    /// </summary>
    private static readonly Color U = OpenColor.Red7;
    private static readonly Color V = OpenColor.Green7;
    private static readonly Color W = OpenColor.Blue7;

    /// <summary>
    /// Every vector is scaled by 20, so a unit normal becomes length 20. Display metadata is
    /// attached only when the vector is valid, so an invalid vector is still output but without
    /// anchor, colour or arrow.
    /// </summary>
    private static Pear<Vector3d> CreateVector(Point3d anchor, Vector3d vector, Color colour)
    {
      var md = MetaData.Empty;
      if (vector.IsValid)
      {
        md = md.Add(StandardNames.Display.Anchor, anchor);
        md = md.Add(StandardNames.Display.Colour, Colour.FromEto(colour));
        md = md.Add(StandardNames.Display.Arrow, 1);
      }
      return Garden.Pear(20 * vector, md);
    }
  }
}

/*
 * Checks that the transform plug-in loads and registers its components, then solves one component
 * from each group with mostly default inputs. Each test sets some inputs by index, solves the
 * component in its own document through `Solve.Run`, and compares the flattened outputs with
 * values worked out by hand. Geometric results are compared within a fixed number of decimal
 * places, because trigonometry leaves rounding noise.
 */
using System;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;
using TransformComponents;
using TransformComponents.Affine;
using TransformComponents.Analysis;
using TransformComponents.Exotic;
using TransformComponents.Linear;
using TransformComponents.Quaternions;
using TransformComponents.Rigid;
using TransformComponents.Utility;

namespace TransformComponentsTests
{
  /// <summary>One test per component group of part 032, solved through part 006's document.</summary>
  public class TransformComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      // The core has to be running before a plug-in can be scoped and loaded, so `Start` comes
      // first.
      Solve.Start();
      var assembly = typeof(TransformComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      // Scoping precedes loading; if loading fails, the failure's reason becomes the assertion
      // message.
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Every concrete exported type that can sit in a document counts as a component here.
      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 80);
      // Each component's IO id must be known to the object proxies, so a document holding that
      // component can be read back; the type name identifies any failure.
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void MoveShiftsTheShapeAlongTheMotion()
    {
      var c = new Move();
      // Only the shape is given: a point at (1,1,1) that comes out at (1,1,2) means the default
      // motion is one unit along Z, which output 1 confirms as a transform.
      c.InAny(0, new Point3d(1, 1, 1));
      Solve.Run(c);
      Assert.Equal(new Point3d(1, 1, 2), Assert.Single(c.Out<Point3d>(0)));
      Assert.Equal(Transform.Translation(0, 0, 1), Assert.Single(c.Out<Transform>(1)));
    }

    [Fact]
    public void MirrorReflectsInTheYzPlane()
    {
      var c = new Mirror();
      c.InAny(0, new Point3d(2, 3, 4));
      // Only the X sign flips, so the default mirror plane is YZ.
      Assert.Equal(new Point3d(-2, 3, 4), Assert.Single(Solve.Run(c).Out<Point3d>(0)));
    }

    [Fact]
    public void ExtractTranslationReadsTheLastColumn()
    {
      var c = new ExtractTranslation();
      // A translation by (1,2,3) stores that vector in the matrix's last column, and the component
      // returns it as a vector.
      c.In(0, Transform.Translation(1, 2, 3));
      Assert.Equal(new Vector3d(1, 2, 3), Assert.Single(Solve.Run(c).Out<Vector3d>(0)));
    }

    [Fact]
    public void ShearFromAnglesMaintainsHeight()
    {
      var c = new ShearFromAngles();
      c.InAny(0, new Point3d(0, 0, 1));
      // With input 4 switched on, a point at height 1 is expected to slide by tan 30°, about
      // 0.577, along X while Y stays 0 and Z stays 1.
      c.In(4, true);
      var p = Assert.Single(Solve.Run(c).Out<Point3d>(0));
      Assert.Equal(Math.Tan(Math.PI / 6), p.X, 9);
      Assert.Equal(0.0, p.Y, 9);
      Assert.Equal(1.0, p.Z, 9);
    }

    [Fact]
    public void QuaternionFromRotationRotatesAboutTheAxis()
    {
      var c = new QuaternionFromRotation();
      c.In(1, Angle.FromDegrees(90));
      // The quaternion travels as a transform in disguise; as a rotation it turns X onto Y.
      var q = Assert.Single(Solve.Run(c).Out<Transform>(0));
      // Before it is treated as a rotation, the output must pass as a quaternion.
      Assert.True(q.IsQuaternion());
      var p = new Point3d(1, 0, 0);
      p.Transform(q.ToTransform());
      // A 90° turn carries (1,0,0) onto (0,1,0) within 1e-9.
      Assert.Equal(0.0, p.DistanceTo(new Point3d(0, 1, 0)), 9);
    }

    [Fact]
    public void TwistDeformTurnsTheEndOfTheAxis()
    {
      var c = new TwistDeform();
      c.InAny(0, new Point3d(1, 0, 10));
      var p = Assert.Single(Solve.Run(c).Out<Point3d>(0));
      // At height 10 the point (1,0,0) ends up at (0,1,0), which is a quarter turn with the
      // defaults.
      Assert.Equal(0.0, p.DistanceTo(new Point3d(0, 1, 10)), 6);
    }

    [Fact]
    public void InvertTransformUndoesAScale()
    {
      var c = new InvertTransform();
      c.In(0, Transform.Scale(Point3d.Origin, 4.0));
      var p = new Point3d(2, 2, 2);
      p.Transform(Assert.Single(Solve.Run(c).Out<Transform>(0)));
      // Inverting a uniform scale by 4 about the origin gives a scale by 0.25, so (2,2,2) goes to
      // (0.5,0.5,0.5).
      Assert.Equal(new Point3d(0.5, 0.5, 0.5), p);
    }
  }
}

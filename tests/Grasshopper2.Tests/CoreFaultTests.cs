/*
 * Checks cube roots, metadata transforms, metadata name ordering, case-insensitive valence sets
 * and isolating an object in a sample document. Each expected value is traced from the few inputs
 * the test builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Collections;
using Grasshopper2.Data.Meta;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Arithmetic, metadata, collections and document edits of the core.</summary>
  public class CoreFaultTests
  {
    public CoreFaultTests() => Core.Start();

    [Fact]
    public void CubeRootOfANegativeNumberIsNegative()
    {
      // Both the double -8 and the integer -27 must keep their sign: the cube roots are -2 and -3.
      Assert.Equal(-2.0, (double)Arithmetic.Apply(Arithmetic.Unary.Cbrt, -8.0), 12);
      Assert.Equal(-3.0, (double)Arithmetic.Apply(Arithmetic.Unary.Cbrt, -27), 12);
    }

    [Fact]
    public void TransformingMetaDataAppliesTheNewTransformAfterTheStoredOne()
    {
      var name = MetaName.Create(true, "Placement");
      var meta = MetaData.Empty.Add(name, Transform.Translation(1, 0, 0));
      // If the stored translation applies first, the origin goes to (1,0,0) and the 90° turn
      // carries it to (0,1,0). In the other order the result would be (1,0,0).
      var rotated = meta.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));

      Assert.True(rotated[name].Get(out Transform placement));
      var p = Point3d.Origin;
      p.Transform(placement);
      Assert.Equal(0.0, p.X, 9);
      Assert.Equal(1.0, p.Y, 9);
    }

    [Fact]
    public void NamesWithTheSameElementsInAnotherOrderDoNotCompareEqual()
    {
      var ab = MetaName.Create("Alpha", "Beta");
      var ba = MetaName.Create("Beta", "Alpha");

      // The same two elements in another order must not be equal, and ab must sort before ba.
      Assert.False(ab.Equals(ba));
      Assert.True(ab.CompareTo(ba) < 0);
      Assert.True(ba.CompareTo(ab) > 0);
    }

    [Fact]
    public void AddingValenceSetsKeepsTheLeftComparer()
    {
      var a = new ValenceSet<string>(StringComparer.OrdinalIgnoreCase);
      a.Add("wall", 2);
      var b = new ValenceSet<string>(StringComparer.OrdinalIgnoreCase);
      b.Add("WALL", 3);

      // Both sets ignore case, so "wall" with valence 2 and "WALL" with valence 3 add up to one
      // entry with valence 5, found as "Wall".
      var sum = a + b;
      Assert.Equal(1, sum.DistinctCount);
      Assert.Equal(5, sum.Valence("Wall"));
    }

    [Fact]
    public void IsolatingAComponentKeepsWiresToOmittedObjects()
    {
      // JobTests.SampleDocument builds the document and hands out the objects a, b and mapper.
      var doc = JobTests.SampleDocument(out var a, out var b, out var mapper);

      // b's id is in the set passed last, and the test expects mapper's wire to b to survive.
      doc.Methods.IsolateObject(mapper, true, true, true, new HashSet<Guid> { b.InstanceId });

      Assert.Contains(b.InstanceId, mapper.Parameters.Input(0).Inputs.ToArray());
    }
  }
}

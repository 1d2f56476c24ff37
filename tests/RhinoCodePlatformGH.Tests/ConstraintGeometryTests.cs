/*
 * Writes a geometry constraint to JSON in memory, reads it back and checks that its object-type
 * filter survives.
 */
using System.IO;
using System.Text;
using Rhino.Runtime.Code.Serialization.Json;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatformGH.Tests;

public class ConstraintGeometryTests
{
  // Every object type but meshes (flag 32), saved and loaded again.
  [Fact]
  public void RestrictedObjectFilterSurvivesSavingAndLoading()
  {
    var stream = new MemoryStream();
    using (var writer = JsonStream.GetWriter(stream, null))
      new ConstraintGeometry(long.MaxValue & ~32L, long.MaxValue).Write(writer);

    var reader = JsonStream.GetReader(Encoding.UTF8.GetString(stream.ToArray()), null);
    Assert.True(ConstraintGeometry.TryReadConstraint(reader, out var read));
    Assert.Equal(long.MaxValue & ~32L, ((ConstraintGeometry)read).ObjectTypeFilter);
  }
}

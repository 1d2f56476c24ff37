using System.Linq;
using AnnotationComponents.Analysis;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace TextComponentsTests
{
  public class VolumeCentroidTests
  {
    // A cube of 10 cm in a document in metres: one litre, one kilogram at the default density.
    [Fact]
    public void MassAtTheDefaultDensityIsTheVolumeInLitres()
    {
      var centroid = new VolumeCentroid();
      var box = new Box(Plane.WorldXY, new Interval(0, 0.1), new Interval(0, 0.1), new Interval(0, 0.1));
      ((Parameter)centroid.Parameters.Input(0)).Set(Mesh.CreateFromBox(box, 1, 1, 1));
      Solve.Run(centroid);
      Assert.Equal(1.0, centroid.Out<double>(2).Single(), 6);
    }
  }
}

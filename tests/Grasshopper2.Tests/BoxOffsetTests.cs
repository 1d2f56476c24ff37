/*
 * Runs a BoxOffset component inside an inactive document and reads its boxes from the first output
 * tree. The Face input is given Z1 twice. The expected intervals show that each offset starts from
 * the box the previous one produced.
 */
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  public class BoxOffsetTests
  {
    public BoxOffsetTests() => Core.Start();

    [Fact]
    public void BoxOffsetChainsItsFacesFromTheIntegerInput()
    {
      var doc = Document.NewInactiveDocument();
      var offset = new BoxOffset();
      doc.Objects.Add(offset);
      // The Face input is an integer parameter with the enum's presets; two top faces offset twice.
      ((IntegerParameter)offset.Parameters.Input(1)).Set((int)BoxOffsetFace.Z1, (int)BoxOffsetFace.Z1);

      // Outputs are read only after the solution has reported Completed.
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      var boxes = ((Tree<Box>)offset.Parameters.Output(0).State.Data.Tree()).AllItems.ToArray();
      Assert.Equal(2, boxes.Length);
      // Each offset box is one unit tall and starts where the last one ended: 1..2, then 2..3. X
      // stays at -1..1.
      Assert.Equal(new Interval(1, 2), boxes[0].Z);
      Assert.Equal(new Interval(2, 3), boxes[1].Z);
      Assert.Equal(new Interval(-1, 1), boxes[1].X);
    }
  }
}

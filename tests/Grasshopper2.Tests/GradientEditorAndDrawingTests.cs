using Grasshopper2.Parameters.Special;
using Grasshopper2.Types.Colour;
using GrasshopperIO.DataBase;

namespace Grasshopper2Tests
{
  /// <summary>A gradient editor read from a file.</summary>
  public class GradientEditorAndDrawingTests
  {
    public GradientEditorAndDrawingTests() => Core.Start();

    [Fact]
    public void EditorReadWithAPlainGradientFallsBackToTheStandardOne()
    {
      var node = Node.Create();
      new GradientEditorObject().Store(node);
      node.RemoveNode("Gradient");
      node.Storable("Gradient", -StandardGradients.Matter);

      Assert.NotNull(new GradientEditorObject(node).Gradient);
    }
  }
}

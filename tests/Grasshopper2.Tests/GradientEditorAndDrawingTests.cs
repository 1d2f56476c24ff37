using System.Collections.Generic;
using System.Reflection;
using Eto.Drawing;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Types.Colour;
using GrasshopperIO.DataBase;

namespace Grasshopper2Tests
{
  /// <summary>A gradient editor read from a file, and a gradient drawn over reversed limits.</summary>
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

    /// <summary>A headless graphics that keeps where, on the device, each image starts.</summary>
    public class ImageRecorder : Eto.Headless.GraphicsHandler
    {
      public static readonly List<float> Starts = new List<float>();

      protected override object Call(string name, MethodInfo method, object[] args)
      {
        if (name == "DrawImage")
          Starts.Add(((IMatrix)Call("get_CurrentTransform", null, null)).TransformPoint(new PointF((float)args[1], 0)).X);
        return base.Call(name, method, args);
      }
    }

    [Fact]
    public void GradientWithReversedLimitsDrawsItsImageMirrored()
    {
      ImageRecorder.Starts.Clear();
      var graphics = new Graphics(DispatchProxy.Create<Graphics.IHandler, ImageRecorder>());
      StandardGradients.Heat.Remap(10, 0).Draw(graphics, new RectangleF(0, 0, 100, 10));

      // The image runs from the low world end, which lies at the right.
      Assert.Equal(100, Assert.Single(ImageRecorder.Starts), 3);
    }
  }
}

/*
 * Switching Text Split's separator input to twig access on its input panel's Iteration bar makes
 * it split on both separators at once, giving three parts.
 */
using System.Reflection;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using TextComponents.Create;

namespace TextComponentsTests
{
  public class TextSplitSeparatorTests
  {
    [Fact]
    public void SeparatorSwitchedToTwigSplitsOnEachOne()
    {
      var split = new TextSplit();
      split.In(0, "a.b,c");
      split.In(1, ".", ",");
      // The user switches the separator to twig access on its input panel's Iteration bar.
      Eto.Headless.Platform.Start();
      var panel = new InputPanel();
      split.Parameters.Input(1).AppendToInputPanel(panel);
      // FindBar is not public, so it is reached by reflection.
      var bar = (Bar)typeof(InputPanel).GetMethod("FindBar", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(panel, new object[] { "Iteration" })!;
      ((RadioToggle)bar["Twig"]).Toggle();
      Assert.Equal(new[] { "a", "b", "c" }, Solve.Run(split).Out<string>(0));
    }
  }
}

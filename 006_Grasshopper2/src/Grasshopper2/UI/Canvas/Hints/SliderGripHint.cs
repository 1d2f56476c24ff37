/*
 * Floating hint for number sliders pointing to the grip display options in the menu. It adds no
 * logic.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SliderGripHint : Hint<NumberSliderObject> {

  public SliderGripHint()
   : base("Display options for the¶slider grip are available¶in the menu.",
          Kind.Floating) { }
}

/*
 * Floating hint for text input objects, steering single values toward the Value Object. It adds no
 * logic.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class TextInputHint : Hint<TextInputObject> {

  public TextInputHint()
   : base("This object is for entering¶multiple texts or multi-line¶text. Use the 'Value Object'¶for entering individual values.",
          Kind.Floating) { }
}

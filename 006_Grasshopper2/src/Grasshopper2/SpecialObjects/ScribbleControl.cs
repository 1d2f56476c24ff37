/*
 * Font family and text alignment choices for a scribble. Sans and Left are zero, so they are the
 * defaults.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Data;


namespace Grasshopper2.SpecialObjects
{
  public enum ScribbleFont
  {
    Sans,
    Mono,
    Script,
  }

  public enum ScribbleAlignment
  {
    Left,
    Centre,
    Right,
    Justify,
  }
}

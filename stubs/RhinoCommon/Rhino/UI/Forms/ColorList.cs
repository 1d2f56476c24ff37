// Stand-in for the host SDK: Rhino.UI.Forms.ColorList, a named list of named colours.
using System.Collections.Generic;
using Eto.Drawing;

namespace Rhino.UI.Forms
{
  public class ColorList : List<(Color Color, string Name)>
  {
    public string Name { get; set; }
  }
}

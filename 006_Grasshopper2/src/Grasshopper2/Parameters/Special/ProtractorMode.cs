/*
 * Three protractor modes. FullTurn has the value zero and so is the value of any unset field.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{
  public enum ProtractorMode
  {
    FullTurn,
    HalfTurn,
    Infinite,
  }
}

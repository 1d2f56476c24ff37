/*
 * Three value list modes; ShowOne is zero and so the default.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Data;

namespace Grasshopper2.Parameters.Special
{
  public enum ValueListMode
  {
    ShowOne,
    ShowAll,
    PickAll,
  }
}

/*
 * Three enums set up a stash. They give its direction, how existing data is handled when
 * overwriting, and which items are retrieved. Store, Overwrite and All are the zero defaults.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Drawing;
using Eto.Forms;
using static GrasshopperIO.IO;
using GrasshopperIO;
using Rhino.FileIO;
using GrasshopperIO.DataBase;
using NHyphenator;

namespace Grasshopper2.Parameters.Special
{
  public enum StashDirection
  {
    Store,
    Retrieve,
  }

  public enum StashOverwriteMode
  {
    Overwrite,
    Sever,
    Skip,
  }

  public enum StashRetrieveFilter
  {
    All,
    Pristine,
    Modified,
  }
}

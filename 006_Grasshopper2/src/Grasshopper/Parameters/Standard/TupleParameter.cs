/*
 * Parameter carrying NTuple values, each a group of named values treated as one item. It adds no
 * picking, stored settings or preview geometry, so beyond its name and icon it relies on the base
 * parameter.
 */
using System;
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

using Types = Grasshopper.Types;
using Pickers = Grasshopper.Parameters.Pickers;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-a176-409d-8973-b36870385f3c")]
  public class TupleParameter : Parameter<Types.NTuple>
  {
    public TupleParameter()
     : base(
      new Nomen("Tuple", "Value Tuple. A group of named values acting as a single value.",
        "Params",
        "Data",
        5,
        Rank.Obscure))
    { }

    public TupleParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TupleParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    public TupleParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Tuple();
    #endregion

    #region Compute
    /// <summary>
    /// Adds nothing to the bag, so tuple values draw no preview. PreviewCapable is not overridden
    /// here.
    /// </summary>
    protected override void CreatePreviewFromTree(Tree<Types.NTuple> tree, PreviewBag bag, CancellationToken token)
    {
    }
    #endregion
  }
}

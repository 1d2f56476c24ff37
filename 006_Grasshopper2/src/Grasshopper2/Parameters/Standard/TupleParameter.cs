/*
 * Declares a tree-access parameter for NTuple values, which group named values into one, with its
 * own name, description, toolbar placement and icon. Storage and reading come from
 * Parameter<NTuple>. The display override has an empty body, so tuples add nothing to the display
 * bag.
 */
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System.Threading;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-a176-409d-8973-b36870385f3c"), Author("JaneRoe")]
public class TupleParameter : Parameter<NTuple>
{
    public TupleParameter() : base(new("Tuple", "Value Tuple. A group of named values acting as a single value.", "Params", "Data", 5, Rank.Obscure, null), Access.Tree) { }

    public TupleParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

    /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
    public TupleParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

    #region Serialisation

    public TupleParameter(IReader reader) : base(reader) { }

    #endregion

    protected override IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Tuple;

    protected override void CreateDisplayFromTree(Tree<NTuple> tree, DisplayBag bag, CancellationToken token = default)
    {
    }
  }

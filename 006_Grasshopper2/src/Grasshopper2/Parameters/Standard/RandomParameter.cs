/*
 * Defines the parameter that holds random-number engines, filed under Params/Numeric. It derives
 * from plain Parameter, and this class adds only its identity, constructors and icon, with no
 * picking, display or drag behaviour.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-991f-4a91-a118-76cdea405929")]
  [Author("ObleDor")]
  public class RandomParameter : Parameter<RandomEngine>
  {
    /// <summary>
    /// Default identity: tree access, obscure rank, under the Numeric group.
    /// </summary>
    public RandomParameter()
      : base(new Nomen("Random", "Random engine. A pseudo-random number generator tied to an integral seed value.", "Params", "Numeric", 3, Rank.Obscure), Access.Tree) { }

    public RandomParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public RandomParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    /// <summary>
    /// Builds the parameter from an IReader; all reading is done by the base constructor.
    /// </summary>
    public RandomParameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Random;
  }
}

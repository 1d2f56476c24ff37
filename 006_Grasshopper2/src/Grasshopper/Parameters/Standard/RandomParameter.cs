/*
 * Parameter for RandomEngine values, described as pseudo-random generators tied to an integral
 * seed, listed under Params > Numeric at Obscure rank. It adds only naming and an icon to the
 * plain Parameter base, with no preview, baking or picking.
 */
using Grasshopper.Types.Random;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-991F-4A91-A118-76CDEA405929")]
  public class RandomParameter : Parameter<RandomEngine>
  {
    public RandomParameter()
      : base(new Nomen("Random", "Random engine. A pseudo-random number generator tied to an integral seed value.", "Params", "Numeric", 3, Rank.Obscure))
    {
    }

    public RandomParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public RandomParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public RandomParameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Random();
  }
}

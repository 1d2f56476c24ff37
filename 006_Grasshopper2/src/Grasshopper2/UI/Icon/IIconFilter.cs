/*
 * Contract for storable, named filters that map one icon colour to another.
 */
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon
{
  public interface IIconFilter : IStorable
  {
    Nomen Nomen { get; }

    Color Process(Color colour);
  }
}

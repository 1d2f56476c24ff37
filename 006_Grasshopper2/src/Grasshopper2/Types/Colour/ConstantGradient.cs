/*
 * A gradient that gives the same colour at every parameter; it keeps that colour when remapped and
 * stores it next to the base gradient data.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types;
using GrasshopperIO;

#nullable enable
namespace Grasshopper2.Types.Colour;

[IoId("00000000-4645-4fdd-bb1e-7e202b237779")]
sealed class ConstantGradient : Gradient
{
  public ConstantGradient(Colour colour)
    : base(new GradientMapping(0, 1))
  {
    // A null colour falls back to OpenColor.Pink8, so Colour is not null after construction.
    Colour = colour ?? OpenColor.Pink8;
  }

  ConstantGradient(Colour colour, GradientMapping mapping)
    : base(mapping)
  {
    Colour = colour ?? OpenColor.Pink8;
  }

  public ConstantGradient(IReader reader)
    : base(reader)
  {
    // Reads the key that Store writes, after the base constructor has read its own data.
    Colour = reader.Storable<Colour>("Colour");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("Colour", Colour);
  }

  public Colour Colour { get; }
  public override (double lower, double upper) IntrinsicDomain => (0, 1);

  public override string ToString()
  {
    return Colour.ToNamedString();
  }

  protected override Colour ColourAtInternal(double gradientParameter)
  {
    return Colour;
  }

  public override Gradient Remap(GradientMapping newMapping)
  {
    // Returns a new instance with the same colour and the new mapping, and leaves this one
    // unchanged.
    return new ConstantGradient(Colour, newMapping);
  }
}

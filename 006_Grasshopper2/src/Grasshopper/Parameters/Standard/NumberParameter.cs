using System;
using Grasshopper.UI;
using GrasshopperIO;
using Grasshopper.UI.Icon;
using Grasshopper.Extensions;
using Grasshopper.Extensions.IO;
using System.Numerics;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="double"/> parameter.
  /// </summary>
  [IoId("00000000-46CC-48D0-8F88-B9B346DC3F5D")]
  public class NumberParameter : Parameter<double>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberParameter"/> class.
    /// </summary>
    public NumberParameter()
      : base(new UI.Nomen("Number", "Decimal number. A signed number with a fractional part. Numbers can represent both very small and very large values, but are limited to about 16 significant digits regardless of their magnitude.", "Params", "Numeric", 0, UI.Rank.Vital),
             Grasshopper.Parameters.Access.Tree)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NumberParameter"/> class.
    /// </summary>
    public NumberParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NumberParameter"/> class.
    /// </summary>
    public NumberParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public NumberParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
      // Restores a stored hint; if it is null, the getter supplies a default.
      Hint = reader.Storable<UiNumber>("Hint");
    }

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      // The hint is written before the base data.
      writer.Storable("Hint", Hint);
      base.Store(writer);
    }

    /// <inheritdoc />
    protected override UI.Icon.IIcon IconInternal
    {
      get { return UI.Icon.StandardIcons.Parameters.Number(); }
    }

    private UiNumber _hint;

    /// <summary>
    /// Gets or sets the power and bounds of this <see cref="UI.NumericUpDown"/>.
    /// </summary>
    public UiNumber Hint
    {
      get
      {
        // A missing hint gives a fresh default with 2 decimals, value 0 and range -100 to 100; it
        // is not stored in _hint.
        return _hint ?? new UiNumber(2, (decimal)0, (-100).ToDecimal(), 100.ToDecimal());
      }
      set { _hint = value; }
    }

    /// <inheritdoc />
    protected override bool TryParseTypedValue(string text, out double value)
    {
      // Text from the user is parsed with Maths.Parse, not the culture-dependent double parsing.
      return Maths.Parse(text, out value);
    }
  }
}

/*
 * Pin carrying a UnitSystem value, named "units" by default and preloaded with presets for a
 * unitless identity and common metric and imperial units. Typed text goes through
 * UnitSystem.TryParse, so input such as "2 mm" or "0.5" is accepted and unparseable text is
 * rejected.
 */
using System;
using GrasshopperIO;
using Grasshopper.UI;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-a521-40a1-83fb-ecfa2539dbbe")]
  public sealed class UnitSystemPin : Pin<UnitSystem>
  {
    #region Constants
    /// <summary>
    /// Computed once from this type and returned by PinTypeId.
    /// </summary>
    public static readonly Guid Id = IO.GetIdentifier(typeof(UnitSystemPin));
    #endregion

    #region Constructors
    public UnitSystemPin()
    : base(new Nomen("Unit System", "A unit system override for compatible components.",
        "Params",
        "Util",
        100,
        Rank.Obscure))
    {
      UserName = "units";

      // Pre-populate presets
      Presets.Add("Identity", "A unitless system.", new UnitSystem(Rhino.UnitSystem.None));
      Presets.Add("Millimetres", "One thousandths of a metre.", new UnitSystem(Rhino.UnitSystem.Millimeters));
      Presets.Add("Centimetres", "One hundreths of a metre.", new UnitSystem(Rhino.UnitSystem.Centimeters));
      Presets.Add("Metres", "One ten-millionth of the distance from the poles to the equator.", new UnitSystem(Rhino.UnitSystem.Meters));
      Presets.Add("Kilometres", "One thousand metres.", new UnitSystem(Rhino.UnitSystem.Kilometers));
      Presets.Add("Inches", "One twelfth of a foot.", new UnitSystem(Rhino.UnitSystem.Inches));
      Presets.Add("Feet", "One third of a yard.", new UnitSystem(Rhino.UnitSystem.Feet));
      Presets.Add("Yards", "Almost a metre.", new UnitSystem(Rhino.UnitSystem.Yards));
      Presets.Add("Miles", "1,760 yards.", new UnitSystem(Rhino.UnitSystem.Miles));
    }
    #endregion

    #region Storage
    public UnitSystemPin(IReader reader)
    : base(reader)
    { }
    #endregion

    #region Overrides
    public override Guid PinTypeId => Id;

    protected override bool TryParseTypedValue(string text, out UnitSystem? value)
    {
      value = UnitSystem.TryParse(text);
      // A null result from TryParse marks rejected text and becomes a false return.
      return value is not null;
    }
    #endregion
  }
}

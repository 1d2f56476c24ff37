/*
 * Declares the pin type that carries UnitSystem values, giving it the user name "units" and a set
 * of named presets. The IReader constructor leaves restoring to the base class, and PinTypeId
 * reports the identifier taken from the class's IoId attribute.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-A521-40A1-83FB-ECFA2539DBBE"), Author("ObleDor")]
  public sealed class UnitSystemPin : Pin<UnitSystem>
  {
    /// <summary>
    /// Resolved once from the IoId attribute and returned by PinTypeId.
    /// </summary>
    public static readonly Guid Id = IO.GetIoId(typeof(UnitSystemPin));

    public UnitSystemPin() : base(new Nomen("Unit System", "A unit system override for calculations involving real world sizes.", "Params", "Util", 100, Rank.Obscure, null))
    {
      UserName = "units";
      // Every preset uses factor 1; Identity is the unitless None system.
      Presets.Add("Identity", "A unitless system.", new UnitSystem(Rhino.UnitSystem.None));
      Presets.Add("Millimetres", "One thousandth of a metre.", new UnitSystem(Rhino.UnitSystem.Millimeters));
      Presets.Add("Centimetres", "One hundreth of a metre.", new UnitSystem(Rhino.UnitSystem.Centimeters));
      Presets.Add("Metres", "One ten-millionth of the distance from the poles to the equator.", new UnitSystem(Rhino.UnitSystem.Meters));
      Presets.Add("Kilometres", "One thousand metres.", new UnitSystem(Rhino.UnitSystem.Kilometers));
      Presets.Add("Inches", "One twelfth of a foot.", new UnitSystem(Rhino.UnitSystem.Inches));
      Presets.Add("Feet", "One third of a yard.", new UnitSystem(Rhino.UnitSystem.Feet));
      Presets.Add("Yards", "A little short of a metre.", new UnitSystem(Rhino.UnitSystem.Yards));
      Presets.Add("Miles", "1,760 yards.", new UnitSystem(Rhino.UnitSystem.Miles));
    }

    public UnitSystemPin(IReader reader) : base(reader)
    {
    }

    public override Guid PinTypeId => Id;
  }
}

/*
 * Defines a double-valued pin that overrides absolute tolerance. A value of -1 stands for the
 * current Rhino document's tolerance, and the pin starts at that value, which is also its only
 * preset.
 */
using System;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard {

  [IoId ("00000000-0f7d-494e-a35f-84f8485680df")]
  public sealed class AbsoluteTolerancePin : Pin<double> {
    public static readonly Guid Id = GrasshopperIO.IO.GetIdentifier (typeof (AbsoluteTolerancePin));

    /// <summary>
    /// Lies below the clip range applied to parsed numbers, so it cannot collide with a typed
    /// tolerance.
    /// </summary>
    private const int RhinoTolerance = -1;

    public AbsoluteTolerancePin () : base (
      new UI.Nomen ("Absolute Tolerance", "An absolute tolerance override for compatible components.",
        "Params", "Util", 100, UI.Rank.Obscure)) {

      UserName = "abs";
      Presets.Add ("Rhino", "Revert to current Rhino document absolute unit tolerance.", RhinoTolerance);
      Set (RhinoTolerance);
    }

    public AbsoluteTolerancePin (IReader reader) : base (reader) {

    }

    public override Guid PinTypeId => Id;

    protected override bool TryParseTypedValue (string text, out double value) {
      // Keywords are matched without regard to case or surrounding spaces; for example, " Tight "
      // gives 1e-06.
      switch (text.Trim ().ToLowerInvariant ()) {
        case "rhino":
        case "3dm":
        case "file":
        case "default":
        case "rhinodoc":
        case "rhinodocument":
          value = RhinoTolerance;
          return true;
        case "tight":
          value = 1e-06;
          return true;
        case "medium":
          value = 0.0001;
          return true;
        case "loose":
          value = 0.01;
          return true;
      }

      // Numbers are clipped to 1e-12..1e6: "0" gives 1e-12 and "5e6" gives 1e6. Typing "-1" also
      // gives 1e-12, so the Rhino value is reached only by keyword or preset.
      if (Maths.Parse (text, out value)) {
        value = Maths.Clip (value, 1e-12, 1000000.0);
        return true;
      }
      return false;
    }

  }
}

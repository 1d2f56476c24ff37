/*
 * Defines the angular tolerance override pin. Its default value and its single "Rhino" preset are
 * both an angle of minus one degree, standing for the current Rhino document's angular tolerance.
 * It adds no text parsing of its own.
 */
using System;
using Grasshopper.Types.Numeric;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard {

  [IoId ("00000000-661d-4cbd-bda6-d342e94e3240")]
  public sealed class AngularTolerancePin : Pin<Angle> {
    public static readonly Guid Id = GrasshopperIO.IO.GetIdentifier (typeof (AngularTolerancePin));


    public AngularTolerancePin () : base (
      new UI.Nomen ("Angular Tolerance", "An angular tolerance override for compatible components.",
        "Params", "Util", 100, UI.Rank.Obscure)) {

      UserName = "ang";
      Presets.Add ("Rhino", "Revert to current Rhino document absolute anglular tolerance.",
        Angle.FromDegrees (-1));
      Set (Angle.FromDegrees (-1));
    }

    public AngularTolerancePin (IReader reader) : base (reader) {

    }

    public override Guid PinTypeId => Id;
  }
}

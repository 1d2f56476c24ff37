/*
 * Pin for an angular tolerance override, whose only preset, named Rhino, stores -1 degrees and is
 * also its default value. Unlike positive angles, this negative value serves as the code for the
 * document tolerance.
 */
using Grasshopper2.Doc;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace Grasshopper2.Parameters.Standard {
  [IoId("00000000-661d-4cbd-bda6-d342e94e3240")]
  [Author("ObleDor")]
  public sealed class AngularTolerancePin : Pin<Angle> {
    public static readonly Guid Id = GrasshopperIO.IO.GetIoId(typeof(AngularTolerancePin));

    public AngularTolerancePin()
    : base(new Nomen("Angular Tolerance", "An angular tolerance override for approximate or fuzzy calculations.", "Params", "Util", 100, Rank.Obscure)) {
      UserName = "ang";

      this.Presets.Add("Rhino", "Revert to current Rhino document absolute anglular tolerance.", Angle.FromDegrees(-1d));

      Set(Angle.FromDegrees(-1d));
    }

    public AngularTolerancePin(IReader reader)
      : base(reader) { }

    public override Guid PinTypeId => Id;
  }
}

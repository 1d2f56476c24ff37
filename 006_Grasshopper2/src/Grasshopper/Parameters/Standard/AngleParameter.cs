/*
 * Defines the standard Angle parameter, filed under Params/Numeric. It shows the angle icon and
 * turns typed text into Angle values by handing the text straight to Angle.TryParse.
 */
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard {
  [IoId ("00000000-07D2-4C6E-8614-6F6AAB46ACA9")]
  public class AngleParameter : Parameter<Angle> {
    public AngleParameter () : base (
      new Nomen ("Angle", "Angle value. Angles may be expressed in various units, including, but not limited to, degrees, radians, turns and grades.",
        "Params", "Numeric", 0, Rank.Normal)) { }

    public AngleParameter (Nomen nomen, Access access = Access.Tree) : base (nomen, access) { }

    public AngleParameter (string name, string userName, string info, Access access = Access.Tree)
      : base (name, userName, info, access) { }

    public AngleParameter (IReader reader) : base (reader) { }
   

    protected override IIcon IconInternal => StandardIcons.Parameters.Angle ();

    /// <summary>
    /// On failure, value is left as Angle.TryParse set it, and false is returned.
    /// </summary>
    protected override bool TryParseTypedValue (string text, out Angle value) {
      if (Angle.TryParse (text, out value))
        return true;
      return false;
    }
    
  }

}

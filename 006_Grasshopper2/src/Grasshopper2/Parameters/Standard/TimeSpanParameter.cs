/*
 * Declares a tree-access parameter for TimeSpan values with its own name, description, toolbar
 * placement and icon. Storage, reading and all other behaviour come from Parameter<TimeSpan>, and
 * each constructor passes its arguments straight through.
 */
using System;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-85b6-4c6a-8ca1-060bb541f99d"), Author("JaneRoe")]
public class TimeSpanParameter : Parameter<TimeSpan>
{
  public TimeSpanParameter() : base(new("Time", "Time. A span of time expressed in days, hours, minutes and seconds.", "Params", "Numeric", 4, Rank.Obscure, null), Access.Tree) { }

  public TimeSpanParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
  public TimeSpanParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

  #region Serialisation

  public TimeSpanParameter(IReader reader) : base(reader) { }

  #endregion

  #region Members

  protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Time;

  #endregion
}

/*
 * Parameter holding TimeSpan values. It adds no picking, preview or stored settings of its own, so
 * its name and icon are its only additions to the base parameter.
 */
using System;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-85b6-4c6a-8ca1-060bb541f99d")]
  public class TimeSpanParameter : Parameter<TimeSpan>
  {
    public TimeSpanParameter()
     : base(
      new Nomen("Time", "Time. A span of time expressed in days, hours, minutes and seconds.",
        "Params",
        "Numeric",
        4,
        Rank.Obscure)
    )
    { }

    public TimeSpanParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TimeSpanParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    /// <summary>
    /// Reads nothing beyond the base data, since this type stores no fields of its own.
    /// </summary>
    public TimeSpanParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Time();
    #endregion

  }
}

/*
 * Declares a calendar-date parameter backed by DateTime and a companion upgrader for legacy
 * documents. The parameter only forwards its constructors to the generic base and supplies an
 * icon. The upgrader matches a fixed Grasshopper 1 identifier and swaps the old parameter for a
 * new default date parameter.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.UI.Icon;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type DateTime.
    /// </summary>
    [IoId("00000000-DC38-437F-B0BE-05B2D1E12592")]
    public class DateTimeParameter : Parameter<DateTime>
    {
        /// <summary>
        /// Default constructor; its description states the valid range of 1 CE through 9999 CE,
        /// which matches DateTime's own limits.
        /// </summary>
        public DateTimeParameter()
            : base(new Nomen("Date", "Calendar Date. A day in the Gregorian calendar, with an optional time-of-day component. Valid dates are defined between the beginning of 1 CE and the end of 9999 CE.", "Params", "Numeric", 4, Rank.Obscure))
        { }

        /// <summary>
        /// Omitting access gives tree access.
        /// </summary>
        public DateTimeParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public DateTimeParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; the base reads all persisted data.
        /// </summary>
        public DateTimeParameter(IReader reader)
            : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            // The icon comes from the standard icon set each time it is read.
            get { return StandardIcons.Parameters.Date(); }
        }
    }

  /// <summary>
  /// Maps a legacy parameter onto this one while a document is being upgraded.
  /// </summary>
  public sealed class DateTimeParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("81dfff08-0c83-4f1b-a358-14791d642d9e");
    /// <summary>
    /// Builds a default parameter without reading the wrapper, so no settings carry over from the
    /// legacy parameter.
    /// </summary>
    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper) => new DateTimeParameter();
  }
}

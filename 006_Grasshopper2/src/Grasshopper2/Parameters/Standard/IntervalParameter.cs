/*
 * Defines a parameter holding numeric intervals, ranked obscure in the Numeric group, with
 * constructors from a Nomen, from name strings or from an IReader. Beyond those it adds only its
 * icon. A migrator maps the listed Grasshopper1Id to a new interval parameter.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Parameters.Standard {

  [IoId("00000000-BC10-4CA1-B0CF-077D2E0E33D5")]
  [Author("JohnS")]
  public class IntervalParameter : Parameter<Interval> {
    public IntervalParameter()
    : base(
        new Nomen(
          "Interval",
          "Numeric interval. A consecutive stretch of numbers extending from a lower to an upper limit.",
          "Params",
          "Numeric",
          2,
          Rank.Obscure))
    {
    }

    public IntervalParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public IntervalParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    public IntervalParameter(IReader reader) : base(reader) {
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Interval;
  }

  public sealed class IntervalParameterMigrator : IMigrateParameter {
    Guid IMigrateBase.Grasshopper1Id
      => new("15b7afe5-d0d0-43e1-b894-34fcfe3be384");

    /// <summary>
    /// The wrapper is ignored; the result is always a default interval parameter, so nothing from
    /// the old object carries over.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new IntervalParameter();
  }
}

using Eto.Drawing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>One constraint's sign over an entity, and where the controls carrying it sit.</summary>
  internal sealed class SketchMarker
  {
    public SketchMarker(Constraint constraint, ID host, MarkerShape shape, string text = null)
    {
      Constraint = constraint;
      Host = host;
      Shape = shape;
      Text = text;
    }

    /// <summary>
    /// True unless set otherwise, so a marker on its own starts and ends its row.
    /// </summary>
    public bool StartsRow { get; set; } = true;

    public bool EndsRow { get; set; } = true;

    public Constraint Constraint { get; }
    public ID Host { get; }
    public MarkerShape Shape { get; }
    public string Text { get; }

    /// <summary>Where the sign's control sits on the sketch.</summary>
    public RectangleF Frame { get; set; }

    public bool Divided { get; set; }

    public int Group { get; set; }

    /// <summary>One sign per constraint on each entity asked about, so two entities sharing a corner must not lose theirs to each other.</summary>
    public (ID, ID) Key => (Constraint.Id, Host);
  }
}

using System.Collections.Immutable;
using System.Linq;

namespace Grasshopper2.Types.Constraints.Consol;

internal sealed partial class Sketch
{
    /// <summary>Adds a loose point at the given place, with two new slots.</summary>
    public Sketch AddPoint(double x, double y, out Point point)
    {
        point = new(ID.New(), _values.Length, _values.Length + 1);
        return new(_values.AddRange(x, y), Entities.Add(point), Constraints, _properties, _settings);
    }

    /// <summary>Adds a circle about a centre, with a new slot for its radius.</summary>
    public Sketch AddCircle(Point centre, double radius, out Circle circle)
    {
        circle = new(ID.New(), centre, _values.Length);
        return new(_values.Add(radius), Entities.Add(circle), Constraints, _properties, _settings);
    }

    /// <summary>Adds a bend between two points, with a new slot for its bulge.</summary>
    public Sketch AddBend(Point start, Point end, double bulge, out Bend bend)
    {
        bend = new(ID.New(), start, end, _values.Length);
        return new(_values.Add(bulge), Entities.Add(bend), Constraints, _properties, _settings);
    }

    /// <summary>Adds a guide along an axis, with new slots for its intercept and its angle in degrees.</summary>
    public Sketch AddGuide(GuideAxis axis, double intercept, double angle, out Guide guide)
    {
        guide = new(ID.New(), axis, _values.Length, _values.Length + 1);
        return new(_values.AddRange(intercept, angle), Entities.Add(guide), Constraints, _properties, _settings);
    }

    /// <summary>The values with each slot holding its root's value.</summary>
    ImmutableArray<double> Flattened() => [.. Enumerable.Range(0, _values.Length).Select(slot => _values[Roots[slot]])];
}

using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>A 2D point.</summary>
  public abstract class Dot : IStateDependent {
    /// <summary>API conversion method of <see cref="Dot"/> to PointF.</summary>
    /// <param name="value">Dot.</param>
    /// <returns>PointF.</returns>
    public static implicit operator PointF(Dot value) => value.Value;

    /// <summary>API conversion method of PointF to <see cref="Dot"/>.</summary>
    /// <param name="value">PointF.</param>
    /// <returns>Dot.</returns>
    public static implicit operator Dot(PointF value) => Make(value);

    /// <inheritdoc cref="Dot(IReader)"/>
    protected Dot(PointF point) { Value = point; }

    /// <inheritdoc cref="Lin(IReader)"/>
    protected Dot(IReader reader) { Value = reader.EtoPointF(nameof(Value)); }

    /// <inheritdoc/>
    public virtual void Store(IWriter writer) { writer.EtoPointF(nameof(Value), Value); }

    /// <inheritdoc/>
    public abstract void Update(string name, double value);

    /// <inheritdoc cref="DotConstant(PointF)"/>
    public static Dot Make(PointF point) => new DotConstant(point);

    /// <inheritdoc cref="DotXy(Nem, Nem)"/>
    public static Dot Make(Nem x, Nem y) => new DotXy(x, y);

    /// <inheritdoc cref="DotDual"/>
    public static Dot Make(string stateName, PointF a, PointF b)
      => new DotDual(stateName, a, b);

    /// <summary>Current location of the point.</summary>
    public PointF Value { get; internal set; }
  }

  /// <summary>Constant point.</summary>
  [IoId("00000000-0aaf-4286-831c-af0e0c9b84f0")]
  internal class DotConstant : Dot {
    /// <inheritdoc/>
    public DotConstant(PointF point) : base(point) { }
    /// <inheritdoc/>
    public DotConstant(IReader reader) : base(reader) { }
    /// <inheritdoc/>
    public override void Update(string name, double value) { }
  }
}

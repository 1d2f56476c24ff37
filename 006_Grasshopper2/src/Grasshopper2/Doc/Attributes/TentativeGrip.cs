using System;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Undo;

namespace Grasshopper2.Doc.Attributes;

/// <summary>
/// Describes an interactive target for dragging new <see cref="IParameter"/>s out 
/// of an existing <see cref="Component"/>.
/// </summary>
public sealed class TentativeGrip : IEquatable<TentativeGrip>
{
  /// <summary>
  /// Construct a new tentative grip.
  /// </summary>
  /// <param name="owner">The component whose parameters are being grabbed.</param>
  /// <param name="side">The side of the component being affected.</param>
  /// <param name="index">The insertion index at the moment the drag started.</param>
  /// <param name="point">The point in canvas coordinates where the drag can see the grip.</param>
  public TentativeGrip(Component owner, Side side, int index, PointF point)
  {
    // A null owner is rejected immediately, because equality and hashing both depend on the
    // component.
    this.Component = owner ?? throw new ArgumentNullException(nameof(owner));
    this.Side = side;
    this.Index = index;
    this.Point = point;
  }

  /// <summary>
  /// The insertion index of this grip
  /// </summary>
  public int Index { get; }

  /// <summary>
  /// The side of this grip
  /// </summary>
  public Side Side { get; }

  /// <summary>
  /// The point of this grip in canvas coordinates
  /// </summary>
  public PointF Point { get; }

  /// <summary>
  /// The owner of this grip
  /// </summary>
  public Component Component { get; }

  /// <summary>
  /// Realize this tentative grip.
  /// </summary>
  public IParameter? CreateReal(ActionList undo)
  {
    // The parameter count is compared before and after the call, to detect whether creation
    // actually added a parameter.
    int before = Component.Parameters.Count;

    Component.DoCreateParameter(Side, Index, undo);
    // Maintenance and layout invalidation run even when no parameter was added.
    Component.VariableParameterMaintenance();
    Component.Attributes?.InvalidateLayout();

    int after = Component.Parameters.Count;
    // Returns null when the component declined to create a parameter.
    if (before == after)
      return null;

    // The new parameter is expected at the grip's insertion index on the grip's side.
    if (Side is Side.Input)
    {
      return Component.Parameters.Input(Index);
    }

    return Component.Parameters.Output(Index);
  }

  /// <inheritdoc/>
  public override int GetHashCode()
  {
    // The hash uses the component's instance id, while equality uses reference identity. Equal
    // grips therefore share the same instance id and hash alike.
    return $"{Index},{Side},{Component.InstanceId}".GetHashCode();
  }

  /// <inheritdoc/>
  public override bool Equals(object? obj)
  {
    return obj is TentativeGrip grip && this.Equals(grip);
  }

  /// <inheritdoc/>
  public bool Equals(TentativeGrip? other)
  {
    if (other is null)
      return false;

    // Grips on different component instances are never equal, even when their side and index
    // match.
    if (!ReferenceEquals(this.Component, other.Component))
      return false;

    if (this.Side != other.Side)
      return false;

    if (this.Index != other.Index)
      return false;

    return true;
  }

}

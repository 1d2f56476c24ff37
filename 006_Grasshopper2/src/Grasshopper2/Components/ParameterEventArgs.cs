using System;
using Grasshopper2.Parameters;

namespace Grasshopper2.Components
{
  /// <summary>
  /// Provides data for parameter events that occur within a component.
  /// <param name="component">The component where the event occurred.</param>
  /// <param name="parameter">The parameter that raised the event.</param>
  /// <param name="side">Which side of the parameter manager did the event occur in.</param>
  /// <param name="index">The index of the parameter in the indicated side.</param>
  /// </summary>
  public class ParameterEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of a parameter-event argument collection.
    /// <param name="component">The component where the event occurred.</param>
    /// <param name="parameter">The parameter that raised the event.</param>
    /// <param name="side">Which side of the parameter manager did the event occur in.</param>
    /// <param name="index">The index of the parameter in the indicated side.</param>
    /// </summary>
    public ParameterEventArgs(Component component, IParameter parameter, Side side, int index)
    {
      // Component and Parameter are checked for null here, so handlers can read both without their
      // own checks.
      Component = component ?? throw new ArgumentNullException(nameof(component));
      Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
      // Side and Index are stored as given and not checked, so Index is only meaningful together
      // with Side.
      Side = side;
      Index = index;
    }

    /// <summary>Gets the component to which this event and the sender belong.</summary>
    public Component Component { get; }

    /// <summary>Gets the parameter that raised the event.</summary>
    public IParameter Parameter { get; }

    /// <summary>Gets which parameter side did this event occur in.</summary>
    public Side Side { get; }

    /// <summary>Gets the index of the parameter in the specified side.</summary>
    public int Index { get; }
  }
}

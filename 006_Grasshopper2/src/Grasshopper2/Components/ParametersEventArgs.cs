using System;

namespace Grasshopper2.Components
{
  /// <summary>
  /// Provides information about component changes.
  /// </summary>
  public class ParametersEventArgs : EventArgs
  {
    /// <summary>
    /// Component that triggered the event.
    /// </summary>
    /// <param name="component">Component involved in the event.</param>
    public ParametersEventArgs(Component component)
    {
      // Handlers can rely on Component never being null, because construction fails otherwise.
      Component = component ?? throw new ArgumentNullException(nameof(component));
    }

    /// <summary>
    /// Gets the component to which this event and the sender belong.
    /// </summary>
    public Component Component { get; }
  }
}

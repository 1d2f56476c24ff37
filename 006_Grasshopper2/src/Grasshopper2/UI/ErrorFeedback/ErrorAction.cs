using System;

namespace Grasshopper2.UI.ErrorFeedback;

/// <summary>
/// Represents an action that may be triggered from an error bubble.
/// </summary>
public sealed class ErrorAction
{
  /// <summary>
  /// Constructs a new error action.
  /// </summary>
  /// <param name="name">Name of the action.</param>
  /// <param name="info">Information on what the action will do.</param>
  /// <param name="terminal">True if the action triggered will close the error bubble window.</param>
  /// <param name="action">Single trigger handler that will fire once when the action is invoked.</param>
  public ErrorAction(string name, string info, bool terminal, Action action)
  {
    // Name and info must both contain visible text, and the action must not be null.
    if (string.IsNullOrWhiteSpace(name))
      throw new ArgumentException("Name must be specified.");
    if (string.IsNullOrWhiteSpace(info))
      throw new ArgumentException("Info must be specified.");
    Name = name;
    Info = info;
    Terminal = terminal;
    Action = action ?? throw new ArgumentNullException(nameof(action));
  }

  /// <summary>
  /// Gets the name of the action.
  /// </summary>
  public string Name { get; }

  /// <summary>
  /// Gets the information related to the action.
  /// </summary>
  public string Info { get; }

  /// <summary>
  /// Gets whether the action is terminal. See constructor for a description of terminality.
  /// </summary>
  public bool Terminal { get; }

  /// <summary>
  /// Gets the action called when this object is clicked.
  /// </summary>
  public Action Action { get; }
}

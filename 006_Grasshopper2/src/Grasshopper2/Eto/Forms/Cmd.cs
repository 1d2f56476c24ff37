using Eto.Forms;

namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Provides helper methods for dealing with Eto.Forms.Command instances.
/// </summary>
public static class Cmd
{
  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="handler">Event handler.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler)
  {
    // Every shorter overload ends in the five-argument Create, so the shared setup lives in one
    // place.
    return Create(text, tooltip, handler, Keys.None);
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="handler">Event handler.</param>
  /// <param name="argument">Command argument.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, object argument)
  {
    // No shortcut is set when only an argument is given.
    return Create(text, tooltip, handler, argument, Keys.None);
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="handler">Event handler.</param>
  /// <param name="shortcut">Keyboard shortcut.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, Keys shortcut)
  {
    // A null argument leaves CommandParameter unset for handlers.
    return Create(text, tooltip, handler, null, shortcut);
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="handler">Event handler.</param>
  /// <param name="argument">Command argument.</param>
  /// <param name="shortcut">Keyboard shortcut.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, object argument, Keys shortcut)
  {
    // Menu and toolbar use the same text; only the tooltip differs.
    return new Command(handler)
    {
      MenuText = text,
      ToolBarText = text,
      ToolTip = tooltip,
      Shortcut = shortcut,
      CommandParameter = argument
    };
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="state">Boolean state.</param>
  /// <param name="handler">Event handler.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static CheckCommand CreateCheck(string text, string tooltip, bool state, EventHandler<EventArgs> handler)
  {
    // A check command never gets a keyboard shortcut from these helpers.
    return CreateCheck(text, tooltip, state, handler, null);
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="state">Boolean state.</param>
  /// <param name="handler">Event handler.</param>
  /// <param name="argument">Command argument.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static CheckCommand CreateCheck(string text, string tooltip, bool state, EventHandler<EventArgs> handler, object argument)
  {
    // Checked is given as the initial state; later toggling is handled by the command.
    return new CheckCommand(handler)
    {
      MenuText = text,
      ToolBarText = text,
      ToolTip = tooltip,
      CommandParameter = argument,
      Checked = state
    };
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="state">Boolean state.</param>
  /// <param name="handler">Event handler.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static RadioCommand CreateRadio(string text, string tooltip, bool state, EventHandler<EventArgs> handler)
  {
    // Radio commands have no shortcut either and default to a null parameter.
    return CreateRadio(text, tooltip, state, handler, null);
  }

  /// <summary>
  /// Constructs a command.
  /// </summary>
  /// <param name="text">Menu and toolbar text.</param>
  /// <param name="tooltip">Tooltip.</param>
  /// <param name="state">Boolean state.</param>
  /// <param name="handler">Event handler.</param>
  /// <param name="argument">Command argument.</param>
  /// <returns>An Eto.Forms.Command.</returns>
  public static RadioCommand CreateRadio(string text, string tooltip, bool state, EventHandler<EventArgs> handler, object argument)
  {
    // Grouping of radio commands is not set here, and is left to the container the command is
    // placed in.
    return new RadioCommand(handler)
    {
      MenuText = text,
      ToolBarText = text,
      ToolTip = tooltip,
      CommandParameter = argument,
      Checked = state
    };
  }
}

/*
 * A card view model that shows a header, a message, a set of commands and an optional learn-more
 * link at a screen location. Show fills all four values and then makes the card visible through
 * the delay-aware logic inherited from CardVM. Hide cancels any pending timed job and hides the
 * card. Each property raises a change notification so a bound view can redraw.
 */
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Provides BaseVM for any Card.
/// </summary>
public class AspectCardVM : CardVM, IEditorAspectCard
{
  /// <summary>
  /// Default learn more message.
  /// </summary>
  public string LearnMoreMessage { get; protected set; } = Localization.LocalizeString("Click to learn more", 172);

  protected string m_header = string.Empty;
  protected string m_message = string.Empty;
  protected ICommand[] m_commands = [];
  protected bool m_showLearnMore;

  public string Header
  {
    get => m_header;
    protected set
    {
      // Null becomes an empty string, so the view never reads null and setting null twice raises
      // only one notification.
      var header = value ?? string.Empty;

      if (m_header != header)
      {
        m_header = header;
        OnPropertyChanged();
      }
    }
  }
  public string Message
  {
    get => m_message;
    protected set
    {
      string message = value ?? string.Empty;

      if (m_message != message)
      {
        m_message = message;
        OnPropertyChanged();
      }
    }
  }

  /// <summary>
  /// Get/set message commands.
  /// </summary>
  /// <remarks>
  /// If set value is null, commands set to empty.
  /// Post :
  ///  - Commands is never null.
  /// </remarks>
  public IEnumerable<ICommand> Commands
  {
    get => m_commands;
    // Unlike the other setters, this one raises a notification on every set, even when the new
    // commands equal the old ones.
    protected set
    {
      if (value is not null)
      {
        // The sequence is copied into a new array, so later changes to the caller's collection do
        // not reach the card.
        m_commands = [.. value];
      }
      else
      {
        m_commands = [];
      }

      OnPropertyChanged();
    }
  }

  public bool ShowLearnMore
  {
    get => m_showLearnMore;
    protected set
    {
      if (m_showLearnMore != value)
      {
        m_showLearnMore = value;
        OnPropertyChanged();
      }
    }
  }

  /// <summary>
  /// Shows
  /// </summary>
  public void Show(Point location, string header, string message, IEnumerable<ICommand> commands, bool showLearnMore)
  {
    // A card with no header or no message is not shown, and its previous content and visibility
    // stay as they were.
    if (string.IsNullOrEmpty(header) || string.IsNullOrEmpty(message))
    {
      return;
    }

    Header = header;
    Message = message;

    Commands = [.. commands];
    ShowLearnMore = showLearnMore;

    // The content is set before the card becomes visible, so the view already has the new text
    // when it appears.
    ShowCard(location);
  }

  /// <summary>
  /// Hides
  /// </summary>
  public void Hide()
  {
    HideCard();
  }
}

using System;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor;

/// <summary>
/// Represents a base-class to display <see cref="Logger"/> output.
/// </summary>
public abstract class Console
  : AspectWithPrefs, IConsole
{
  #region Fields

  /// <summary>
  /// Marks the first line of any log entry; lines not matching are treated as continuation lines of
  /// the previous entry.
  /// </summary>
  protected static readonly Regex s_logLine = new Regex(@"^(Critical|Error|Warn|Info|Debug|Trace)\s");

  protected bool m_listening;
  protected LogLevel? m_filter;
  protected IToggleCommand m_toggleErrorsCmd;
  protected ICommand m_saveCmd;
  protected ICommand m_copyCmd;
  protected ICommand m_clrsCmd;

  #endregion

  #region Properties

  /// <summary>
  /// The title-string of the console, typically the file-name or version number.
  /// </summary>
  public string Title
  {
    get => m_title;
    protected set
    {
      string title = value ?? string.Empty;
      if (m_title != title)
      {
        m_title = title;
        OnPropertyChanged();
      }
    }
  }

  /// <summary>
  /// gets a value indicating if the console is able to listen to the <see cref="RhinoCode"/> logger.
  /// </summary>
  public bool CanListen
  {
    get => m_canListen;
    protected set
    {
      if (value != m_canListen)
      {
        m_canListen = value;
        OnPropertyChanged();
        // Losing the ability to listen also stops listening, so the logger subscription is
        // dropped.
        if (!m_canListen && m_listening)
        {
          IsListening = false;
        }
      }
    }
  }

  /// <summary>
  /// Gets a value indicating if the consle is listening to the <see cref="RhinoCode"/> logger.
  /// </summary>
  public bool IsListening
  {
    get => m_listening;
    set
    {
      if (value != m_listening)
      {
        m_listening = value;
        // Guard against trying to listen when the logger is not available.
        m_listening &= m_canListen;
        if (m_listening)
        {
          RhinoCode.Logger.MessageLogged += LogWritten;
        }
        else
        {
          RhinoCode.Logger.MessageLogged -= LogWritten;
        }
        OnPropertyChanged();
      }
    }
  }

  /// <summary>
  /// Gets or sets the <see cref="LogLevel"/> used as a filter for console output.
  /// </summary>
  public LogLevel? LevelFilter
  {
    get => m_filter;
    set
    {
      if (m_filter != value)
      {
        m_filter = value;
        OnPropertyChanged();
        RefreshFilter();
      }
    }
  }

  /// <summary>
  /// Gets a value indicating whether or not the console has any contents.
  /// </summary>
  public bool HasText => !string.IsNullOrEmpty(Text);

  /// <summary>
  /// Gets a value indicating whether or not the console has any selected text.
  /// </summary>
  public bool HasSelectedText => !string.IsNullOrEmpty(m_selected);

  /// <summary>
  /// Gets the entire console text.
  /// </summary>
  public string Text
  {
    get => m_text;
    protected set
    {
      string text = value ?? string.Empty;
      if (m_text != text)
      {
        m_text = text;
        OnPropertyChanged();
        OnPropertyChanged(nameof(HasText));
        // Replacing the text clears the selection, since the old selection may no longer be in the
        // new text.
        SelectedText = string.Empty;
      }
    }
  }

  /// <summary>
  /// Gets the console text that is selected, typically through the copy command.
  /// </summary>
  public string SelectedText
  {
    get => m_selected;
    set
    {
      string text = value ?? string.Empty;
      // A selection not contained in the current text is ignored; the empty string is always
      // accepted.
      if (m_selected != text && m_text.Contains(text))
      {
        m_selected = text;
        OnPropertyChanged();
        OnPropertyChanged(nameof(HasSelectedText));
      }
    }
  }

  /// <summary>
  /// Gets the zoom factor of the console output.
  /// </summary>
  public float Zoom
  {
    get => m_zoom;
    set
    {
      if (m_zoom != value)
      {
        m_zoom = value;
        OnPropertyChanged();
        OnZoomChanged();
      }
    }
  }

  /// <summary>
  /// The command that toggles the profile listen state.
  /// </summary>
  public IToggleCommand ToggleErrorsCommand
  {
    get => m_toggleErrorsCmd;
    protected set
    {
      if (m_toggleErrorsCmd == value)
        return;
      m_toggleErrorsCmd = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// The command that saves the console contents to a file.
  /// </summary>
  public ICommand SaveContentsCommand
  {
    get => m_saveCmd;
    protected set
    {
      if (m_saveCmd == value)
        return;
      m_saveCmd = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// The command that copies the console text to the clipboard.
  /// </summary>
  public ICommand CopyContentsCommand
  {
    get => m_copyCmd;
    protected set
    {
      if (m_copyCmd == value)
        return;
      m_copyCmd = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// The command that clears the console output.
  /// </summary>
  public ICommand ClearCommand
  {
    get => m_clrsCmd;
    protected set
    {
      if (m_clrsCmd == value)
        return;
      m_clrsCmd = value;
      OnPropertyChanged();
    }
  }

  public MessageStack Messages
  {
    get => m_messages;
    set
    {
      if (m_messages == value)
        return;
      // Null is replaced with an empty stack, so Messages is never null after a set.
      m_messages = value ?? new MessageStack();
      OnPropertyChanged();
    }
  }

  #endregion

  #region Fields

  protected bool m_canListen = true;
  protected string m_title = string.Empty;
  protected string m_allText = string.Empty;
  protected string m_text = string.Empty;
  protected string m_selected = string.Empty;
  protected float m_zoom = 1f;
  protected MessageStack m_messages = new MessageStack();

  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="Console"/> class.
  /// </summary>
  public Console() { }

  /// <summary>
  /// Initializes a new instance of the <see cref="Console"/> class.
  /// </summary>
  public Console(string contents) { SetText(contents); }

  #endregion

  #region Methods

  /// <summary>
  /// Clears the text box contents.
  /// </summary>
  public void Clear()
  {
    // The field is reset directly so RefreshFilter is not run on the old text before clearing it.
    m_filter = null;
    SetText(string.Empty);
    OnPropertyChanged(nameof(LevelFilter));
  }

  /// <summary>
  /// Rebuilds the visible text from the full log, keeping only entries of the selected level with
  /// their continuation lines.
  /// </summary>
  protected virtual void RefreshFilter()
  {
    string text = m_allText;
    if (m_filter is not null)
    {
      // Error or higher shows both Error and Critical entries; any other level matches only its
      // own name, so Warn does not include errors.
      Regex regex = m_filter >= LogLevel.Error ? new Regex(@"^(Error|Critical)\s")
                  : new Regex($@"^{m_filter}\s");

      bool write = false;
      StringBuilder builder = new StringBuilder();
      // The write flag carries an entry's continuation lines until the next line that starts a log
      // entry.
      foreach (var line in m_allText.ToLinesLazy(preserveNewlines: true))
      {
        if (write)
        {
          if (s_logLine.IsMatch(line))
          {
            write = false;
          }
          else
          {
            builder.Append(line);
            continue;
          }
        }
        if (regex.IsMatch(line))
        {
          write = true;
          builder.Append(line);
        }
      }
      text = builder.ToString();
    }
    Text = text;
  }

  protected virtual void OnZoomChanged() { }

  protected void SetText(string text)
  {
    m_allText = text ?? string.Empty;
    Text = m_allText;
  }

  protected void LogWritten(object sender, LoggerWriteEventArgs args)
  {
    // The update is dispatched through InvokeEvent because the logger may raise its event on
    // another thread.
    InvokeEvent(() =>
    {
      // The full log grows with every message and the filter is reapplied, so filtered lines
      // appear as they arrive.
      SetText(m_allText + args.FormattedMessage + Environment.NewLine);
      RefreshFilter();
    });
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The field is set directly rather than through IsListening to avoid raising change
      // notifications during disposal.
      m_listening = false;
      RhinoCode.Logger.MessageLogged -= LogWritten;
    }
    base.Dispose(disposing);
  }

  #endregion

  #region Abstract Methods

  protected abstract void InvokeEvent(Action action);

  #endregion
}

/*
 * View model for the Markdown preview of a script. It takes a snapshot of the code's text when
 * constructed and subscribes to the code's text changes. Text is refreshed from the code only
 * while FollowChanges is on, and turning it on pulls the current text at once. Dispose removes the
 * subscription, which otherwise keeps this object reachable from the code.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;


namespace RhinoCodeEditor.Aspects
{
  public class ScriptRender : Aspect, IEditorScriptRender
  {
    protected readonly Rhino.Runtime.Code.Code m_code;

    protected string m_title = string.Empty;
    public string Title
    {
      get => m_title;
      protected set
      {
        // Null becomes an empty string, and the event fires only when the title changes.
        var title = value ?? string.Empty; if (m_title != title)
        {
          m_title = title;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    protected string m_scriptTitle = string.Empty;
    public string ScriptTitle
    {
      get => m_scriptTitle;
      protected set
      {
        var scriptTitle = value ?? string.Empty; if (m_scriptTitle != scriptTitle)
        {
          m_scriptTitle = scriptTitle;
          OnPropertyChanged(nameof(ScriptTitle));
        }
      }
    }

    public string LanguageName { get; protected set; } = string.Empty;

    /// <summary>
    /// A new, empty message stack for each preview.
    /// </summary>
    public MessageStack Messages { get; protected set; } = new MessageStack();

    protected string m_text = string.Empty;
    public string Text
    {
      get => m_text;
      protected set
      {
        // Unchanged text raises no event, so repeated refreshes with the same content do not
        // redraw the view.
        var text = value ?? string.Empty; if (m_text != text)
        {
          m_text = text;
          OnPropertyChanged(nameof(Text));
        }
      }
    }

    /// <summary>
    /// Defaults to false, so edits are not followed until the view turns this on.
    /// </summary>
    protected bool m_follow;
    public bool FollowChanges
    {
      get => m_follow;
      set
      {
        if (m_follow != value)
        {
          m_follow = value;
          OnPropertyChanged(nameof(FollowChanges));
          // Turning following on copies the current code text straight away. Turning it off does
          // nothing here, so Text keeps its last snapshot.
          OnTextChanged();
        }
      }
    }

    public string FollowChangesTip { get; protected set; } = Localization.LocalizeString("Follow script changes", 1429);

    public ScriptRender(IEditorLanguages languages, Rhino.Runtime.Code.Code code)
    {
      // The initial text is read through the TextContainer conversion and stored directly in the
      // field, so no change event fires during construction.
      m_text = (string)(TextContainer)code.Text;

      m_code = code;
      // The handler keeps this object reachable from the code until Dispose unsubscribes it.
      m_code.Text.Changed += OnCodeTextChanged;

      Title = Localization.LocalizeString("Markdown Preview", 634);
      ScriptTitle = code.Title;

      LanguageName = languages.GetLanguageIdentifier(code.Language.Id);
    }

    protected void OnTextChanged()
    {
      // While not following, code edits are ignored and the preview keeps its last text.
      if (m_follow)
      {
        Text = (string)(TextContainer)m_code.Text;
      }
    }

    protected void OnCodeTextChanged(Rhino.Runtime.Code.Code code, Rhino.Runtime.Code.Code.TextChangedArgs args) => OnTextChanged();

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        var code = m_code;
        // Unsubscribes the same handler that the constructor attached.
        if (code != null)
        {
          code.Text.Changed -= OnCodeTextChanged;
        }
      }
      base.Dispose(disposing);
    }

  }
}

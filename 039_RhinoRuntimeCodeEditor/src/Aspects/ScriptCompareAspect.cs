/*
 * Holds the data for a side-by-side comparison of two code documents: titles, texts, language and
 * navigation commands. The constructor snapshots both texts and titles. When the modified side is
 * a Code, the aspect subscribes to its text changes; with FollowChanges on, each change re-reads
 * the modified text into ModifiedText. Turning FollowChanges on also refreshes the text at once,
 * and disposing removes the subscription. Property setters map null to empty and raise
 * notifications only on real changes.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class ScriptCompareAspect : AspectWithPrefs, IScriptCompareAspect
{
    protected readonly ICode m_original;
    /// <summary>
    /// Re-read by OnModifiedTextChanged whenever follow mode refreshes the modified text.
    /// </summary>
    protected readonly ICode m_modified;
    /// <summary>
    /// Non-null only when built with a Code, which is the case that subscribes to text changes and
    /// must unsubscribe on dispose.
    /// </summary>
    protected readonly Code? m_code;

    protected string m_title = string.Empty;
    protected string m_origTitle = string.Empty;
    protected string m_modfTitle = string.Empty;
    protected string m_origText = string.Empty;
    protected string m_modfText = string.Empty;
    protected LanguageSpec m_spec;
    /// <summary>
    /// Off by default, so ModifiedText stays the construction snapshot until following is turned
    /// on.
    /// </summary>
    protected bool m_follow;

    protected IToggleCommand? m_toggleFollowChangedCmd;
    protected ICommand? m_prevChangeCmd;
    protected ICommand? m_nextChangeCmd;

    public MessageStack Messages { get; protected set; } = new();

    #region IScriptCompareAspect

    public string Title
    {
        get => m_title;
        protected set
        {
            var title = value ?? string.Empty;
            if (m_title != title)
            {
                m_title = title;
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    public LanguageSpec LanguageSpec => m_spec;

    public string OriginalTitle
    {
        get => m_origTitle;
        protected set
        {
            var title = value ?? string.Empty;
            if (m_origTitle != title)
            {
                m_origTitle = title;
                OnPropertyChanged(nameof(OriginalTitle));
            }
        }
    }

    public string OriginalText
    {
        get => m_origText;
        protected set
        {
            var text = value ?? string.Empty;
            if (m_origText != text)
            {
                m_origText = text;
                OnPropertyChanged(nameof(OriginalText));
            }
        }
    }

    public string ModifiedTitle
    {
        get => m_modfTitle;
        protected set
        {
            var title = value ?? string.Empty;
            if (m_modfTitle != title)
            {
                m_modfTitle = title;
                OnPropertyChanged(nameof(ModifiedTitle));
            }
        }
    }

    public string ModifiedText
    {
        get => m_modfText;
        protected set
        {
            var text = value ?? string.Empty;
            if (m_modfText != text)
            {
                m_modfText = text;
                OnPropertyChanged(nameof(ModifiedText));
            }
        }
    }

    public bool FollowChanges
    {
        get => m_follow;
        set
        {
            if (m_follow != value)
            {
                m_follow = value;
                OnPropertyChanged(nameof(FollowChanges));
                // Refreshes right away when following is switched on; when it is switched off,
                // this call does nothing.
                OnModifiedTextChanged();
            }
        }
    }

    public IToggleCommand? ToggleFollowChangesCommand
    {
        get => m_toggleFollowChangedCmd;
        set
        {
            if (m_toggleFollowChangedCmd == value)
                return;

            m_toggleFollowChangedCmd = value;
            OnPropertyChanged(nameof(ToggleFollowChangesCommand));
        }
    }

    public ICommand? PrevChangeCommand
    {
        get => m_prevChangeCmd;
        set
        {
            if (m_prevChangeCmd == value)
                return;

            m_prevChangeCmd = value;
            OnPropertyChanged(nameof(PrevChangeCommand));
        }
    }

    public ICommand? NextChangeCommand
    {
        get => m_nextChangeCmd;
        set
        {
            if (m_nextChangeCmd == value)
                return;

            m_nextChangeCmd = value;
            OnPropertyChanged(nameof(NextChangeCommand));
        }
    }

    #endregion // IScriptCompareAspect

    public ScriptCompareAspect(ICode original, ICode modified)
    {
        m_original = original;
        m_spec = original.LanguageSpec; //LanguageSpec doesn't support language changes, thankfully.
        // Texts go straight into fields, so no notifications fire during construction. Titles go
        // through setters, which notify only if the title differs from empty.
        m_origText = original.Text;

        m_modified = modified;
        m_modfText = modified.Text;

        OriginalTitle = original.Title;
        ModifiedTitle = modified.Title;
    }

    /// <summary>
    /// Chains to the ICode constructor first, then subscribes, so m_modified and m_code refer to
    /// the same object.
    /// </summary>
    public ScriptCompareAspect(ICode original, Code modified)
        : this(original, (ICode)modified)
    {
        m_code = modified;
        m_code.Text.Changed += OnCodeTextChanged;
    }

    protected void OnModifiedTextChanged()
    {
        // Does nothing unless following. The ModifiedText setter then skips notification if the
        // text is unchanged.
        if (m_follow)
            ModifiedText = m_modified.Text;
    }

    protected void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
    {
        OnModifiedTextChanged();
    }

    /// <summary>
    /// Unsubscribes before base disposal so the Code no longer calls back into this aspect.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (m_code != null)
                m_code.Text.Changed -= OnCodeTextChanged;
        }
        base.Dispose(disposing);
    }
}

/*
 * Supports naming a new script. It holds the title, the name and a choice list of file extensions
 * for the language, and it works out whether an extension should be appended. Setting Name checks
 * whether the name already ends with one of the listed extensions, selects that extension if so,
 * then refreshes the dependent flags. GetNameWithExtension appends the selected extension only
 * when the name lacks one and AutoExtend is on. Messages is bound to the tip aspect, so replacing
 * the stack updates the tip.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class ScriptEditAspect : AspectWithPrefs, IScriptEditAspect
{
    /// <summary>
    /// The base is given -1. The language constructor fills the list with lowercased, dot-prefixed,
    /// deduplicated extensions, and it selects the first item only when at least one filter exists.
    /// </summary>
    public class ExtensionChoices : ChoiceListAspect<string>
    {
        protected ExtensionChoices() : base(-1)
        { }

        public ExtensionChoices(LanguageIdentity identity)
            : base(-1)
        {
            var filters = StorageExtensionFilter.OfLanguage(
                RhinoCode.Languages.QueryRegistered()
                    .OfIdentity(identity))
                .ToArray();

             if (filters.Length > 0)
             {
                 var extensions = new HashSet<string>();
                 foreach (var filter in filters)
                 {
                     // For example, a filter extension "PY" becomes ".py"; the set keeps one copy
                     // when several filters list it.
                     foreach (var ext in filter.Extensions)
                         extensions.Add($".{ext.ToLower()}");
                 }

                 m_items.AddMany(extensions);
                 m_selected = 0;
             }
        }

        /// <summary>
        /// Shared instance with no items, used by the constructor that takes no language.
        /// </summary>
        public static ExtensionChoices Empty { get; } = new();
    }

    protected readonly Guid m_msgId = Guid.NewGuid();

    protected string m_title = string.Empty;
    protected string m_defaultName = Code.DefaultTitle;
    protected string m_name = string.Empty;
    protected string m_fullname = string.Empty;
    protected bool m_autoExt = true; //Automatically end title with language specific extension.
    protected readonly ExtensionChoices m_extensions;

    protected ScriptEditAspect(IMessageTipAspect tip)
    {
        m_extensions = ExtensionChoices.Empty;
        LanguageSpec = LanguageSpec.Any;

        Tip = tip;

        // Whenever this aspect's Messages property changes, the new stack is pushed to the tip.
        this.Bind<MessageStack>(
            ms => Tip.Messages = ms,
            this,
            nameof(Messages));
    }

    protected ScriptEditAspect(
        IMessageTipAspect tip,
        LanguageIdentity identity)
    {
        m_extensions = new ExtensionChoices(identity);

        // True when the registered language reports dot titles; an unregistered identity gives
        // false.
        IsExtensionOnly = RhinoCode.Languages
           .QueryRegistered()
           .OfIdentity(identity)?
           .Capabilities.HasDotTitles ?? false;
        LanguageSpec = identity;
        Tip = tip;
        // When the extension list's HasItems changes, both extension flags are re-raised because
        // they depend on the item count.
        Bind(
            () =>
            {
                OnPropertyChanged(nameof(CanChooseExtension));
                OnPropertyChanged(nameof(CanAutoExtend));
            },
            m_extensions,
            nameof(m_extensions.HasItems));

        this.Bind<MessageStack>(
            ms => Tip.Messages = ms,
            this,
            nameof(Messages));
    }

    #region IScriptEditAspect

    public IMessageTipAspect Tip { get; protected set; }
    public MessageStack Messages { get; protected set; } = new();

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

    public LanguageSpec LanguageSpec { get; }

    public bool HasName => !string.IsNullOrEmpty(m_name);

    public bool HasNameWithExtension { get; protected set; }

    public string Name
    {
        get => m_name;
        set
        {
            // Null becomes the default title, so a set never leaves Name null.
            var name = value ?? m_defaultName;

            if (m_name != name)
            {
                m_name = name;
                OnPropertyChanged(nameof(Name));

                OnNameChanged();
            }
        }
    }

    public bool IsExtensionOnly { get; }

    public bool CanChooseExtension => m_autoExt && CanAutoExtend;

    public bool CanAutoExtend
    {
        // For example, with name "tool.py" and ".py" listed, HasNameWithExtension is true, so
        // auto-extend is offered only if the language is extension-only.
        get =>
            (IsExtensionOnly || !HasNameWithExtension)
            && m_extensions.Count > 0;
    }

    public bool AutoExtend
    {
        get => m_autoExt;
        set
        {
            if (m_autoExt != value)
            {
                m_autoExt = value;
                OnPropertyChanged(nameof(AutoExtend));
                OnPropertyChanged(nameof(CanChooseExtension));
            }
        }
    }

    public IChoiceListAspect<string> Extensions => m_extensions;

    #endregion // IScriptEditAspect

    protected virtual void OnNameChanged()
    {
        // The lowercased name is matched against the stored extensions, and a match also changes
        // the current choice as a side effect.
        HasNameWithExtension = TryGetExtensionFromName(
            m_name.ToLower(),
            out var _);

        OnPropertyChanged(nameof(HasName));
        OnPropertyChanged(nameof(HasNameWithExtension));
        OnPropertyChanged(nameof(CanChooseExtension));
        OnPropertyChanged(nameof(CanAutoExtend));
    }

    protected bool TryGetExtensionFromName(string name, out string? extension)
    {
        foreach (var ext in m_extensions)
        {
            if (name.EndsWith(ext))
            {
                m_extensions.Current = ext;
                extension = ext;
                return true;
            }
        }
        extension = null;
        return false;
    }

    protected string GetNameWithExtension()
    {
        var name = Name;

        // For example, Name "tool" with no extension, AutoExtend on and current ".py" returns
        // "tool.py"; with no current choice it returns "tool".
        var ext = !HasNameWithExtension && AutoExtend
            ? m_extensions.Current ?? string.Empty
            : string.Empty;

        return name + ext;
    }
}

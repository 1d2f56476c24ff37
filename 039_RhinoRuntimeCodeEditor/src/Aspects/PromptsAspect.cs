using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Base for prompt aspects tied to a view type; the overloads without choices or prompt fill in the
/// registered choices and the default prompt, then funnel into the abstract overloads.
/// </summary>
public abstract class PromptsAspect<TView> : AspectWithPrefs, IPromptsAspect
{

    protected readonly LaunchConfigs m_configs;
    protected ICommandsAspect? m_commands;

    /// <summary>
    /// Initializes a new <see cref="PromptsAspect{Gui}"/> instance.
    /// </summary>
    /// <param name="configs">The related configurations.</param>
    public PromptsAspect(LaunchConfigs configs)
    {
        // Stored for derived classes; this base never reads it.
        m_configs = configs;
    }

    /// <inheritdoc />
    public ICommandsAspect? Commands
    {
        get => m_commands;
        set
        {
            // Assigning the same aspect again raises no property change.
            if (m_commands == value)
                return;
            m_commands = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public MessageStack Messages
    {
        get => m_messages;
        set
        {
            if (m_messages == value)
                return;
            // Null is replaced by a fresh empty stack so the property never returns null.
            m_messages = value ?? new();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as an empty stack so Messages is never null, even before any assignment.
    /// </summary>
    protected MessageStack m_messages = new();

    /// <inheritdoc />
    public abstract Task<QuestionResponse> PromptQuestionAsync(string message, string caption, bool defaultYes = false, bool showCancel = false);

    /// <inheritdoc />
    public abstract Task<ICommand?> SelectCommandAsync();

    /// <inheritdoc />
    public abstract Task<ICommand?> SelectCommandAsync(ICommandsPromptAspect cmdsAspect);

    /// <inheritdoc />
    public abstract Task<TextPosition> GetTextPosition();

    /// <inheritdoc />
    public abstract Task<V?> Get<V>(IGetterAspect<V> getter);

    /// <summary>
    /// Provides a prompts aspect bound to the given view.
    /// </summary>
    /// <param name="view">The view.</param>
    public abstract IPromptsAspect WithView(TView view);

    /// <inheritdoc />
    public Task<IEnviron?> SelectEnviron(ILanguage language) => SelectEnviron(language.Environs.QueryEnvirons());

    /// <inheritdoc />
    public Task<IEnviron?> SelectEnviron(ILanguage language, string prompt) => SelectEnviron(language.Environs.QueryEnvirons(), prompt);

    /// <inheritdoc />
    public Task<IEnviron?> SelectEnviron(IEnumerable<IEnviron> environs) => SelectEnviron(environs, GetDefaultSelectEnvironPrompt());

    /// <inheritdoc />
    public abstract Task<IEnviron?> SelectEnviron(IEnumerable<IEnviron> environs, string prompt);

    /// <inheritdoc />
    public Task<IStorageSite?> SelectStorageSite() => SelectStorageSite(GetStorageSiteChoices());

    /// <inheritdoc />
    public Task<IStorageSite?> SelectStorageSite(string prompt) => SelectStorageSite(GetStorageSiteChoices(), prompt);

    /// <inheritdoc />
    public Task<IStorageSite?> SelectStorageSite(IEnumerable<IStorageSite> sites) => SelectStorageSite(sites, GetDefaultSelectStorageSitePrompt());

    /// <inheritdoc />
    public Task<IStorageSite?> SelectStorageSiteOfUri(Uri uri) => SelectStorageSite(GetStorageSiteChoices(uri));

    /// <inheritdoc />
    public Task<IStorageSite?> SelectStorageSiteOfUri(Uri uri, string prompt) => SelectStorageSite(GetStorageSiteChoices(uri), prompt);

    /// <inheritdoc />
    public abstract Task<IStorageSite?> SelectStorageSite(IEnumerable<IStorageSite> sites, string prompt);

    /// <inheritdoc />
    public Task<IPlatform?> SelectPlatform() => SelectPlatform(GetPlatformChoices());

    /// <inheritdoc />
    public Task<IPlatform?> SelectPlatform(string prompt) => SelectPlatform(GetPlatformChoices(), prompt);

    /// <inheritdoc />
    public Task<IPlatform?> SelectPlatform(IEnumerable<IPlatform> platforms) => SelectPlatform(platforms, GetDefaultSelectPlatformPrompt());

    /// <inheritdoc />
    public abstract Task<IPlatform?> SelectPlatform(IEnumerable<IPlatform> platforms, string prompt);

    /// <inheritdoc />
    public Task<IProjectServer?> SelectProjectServer() => SelectProjectServer(GetServerChoices());

    /// <inheritdoc />
    public Task<IProjectServer?> SelectProjectServer(string prompt) => SelectProjectServer(GetServerChoices(), prompt);

    /// <inheritdoc />
    public Task<IProjectServer?> SelectProjectServer(IEnumerable<IProjectServer> servers) => SelectProjectServer(servers, GetDefaultSelectProjectServerPrompt());

    /// <inheritdoc />
    public abstract Task<IProjectServer?> SelectProjectServer(IEnumerable<IProjectServer> servers, string prompt);

    /// <inheritdoc />
    public Task<ICode?> SelectCode(IEnumerable<ICode> codes) => SelectCode(codes, GetDefaultSelectCodePrompt());

    /// <inheritdoc />
    public abstract Task<ICode?> SelectCode(IEnumerable<ICode> codes, string prompt);

    /// <inheritdoc />
    public abstract Task<V?> Select<V>(ISelectorAspect<V> selector);

    /// <inheritdoc />
    IPromptsAspect IPromptsAspect.WithView(dynamic view)
    {
        // The view arrives as dynamic through the interface; only an instance of TView is
        // forwarded, anything else throws an argument type error naming the expected type.
        if (view is TView gv)
            return WithView(gv);
        throw new ArgumentTypeException(nameof(view), typeof(TView));
    }

    /// <summary>
    /// Provides the types available for selection.
    /// </summary>
    protected virtual IEnumerable<IStorageSite> GetStorageSiteChoices()
    {
        // Overridable so a derived prompt can narrow the storage sites offered; the default is
        // every registered site.
        return RhinoCode.StorageSites;
    }

    /// <summary>
    /// Provides the types available for selection.
    /// </summary>
    protected virtual IEnumerable<IStorageSite> GetStorageSiteChoices(Uri uri)
    {
        // Used by the Uri overloads to offer only the sites that the registered storage sites
        // match for that Uri.
        return RhinoCode.StorageSites.OfUri(uri);
    }

    /// <summary>
    /// Provides the types available for selection.
    /// </summary>
    protected virtual IEnumerable<IPlatform> GetPlatformChoices()
    {
        // Default choices are all registered platforms.
        return RhinoCode.Platforms;
    }

    /// <summary>
    /// Provides the types available for selection.
    /// </summary>
    protected virtual IEnumerable<IProjectServer> GetServerChoices()
    {
        // Default choices are all registered project servers.
        return RhinoCode.ProjectServers;
    }

    /// <summary>
    /// The default prompt for querying an environment.
    /// </summary>
    protected abstract string GetDefaultSelectEnvironPrompt();

    /// <summary>
    /// The default prompt for querying a storage site.
    /// </summary>
    protected abstract string GetDefaultSelectStorageSitePrompt();

    /// <summary>
    /// The default prompt for querying a platform.
    /// </summary>
    protected abstract string GetDefaultSelectPlatformPrompt();

    /// <summary>
    /// The default prompt for querying a project server.
    /// </summary>
    protected abstract string GetDefaultSelectProjectServerPrompt();

    /// <summary>
    /// The default prompt for querying a code source.
    /// </summary>
    protected abstract string GetDefaultSelectCodePrompt();
}

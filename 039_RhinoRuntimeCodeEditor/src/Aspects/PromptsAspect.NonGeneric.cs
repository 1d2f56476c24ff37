/*
 * Presents choices to the user through abstract prompts and leaves the actual dialogs to
 * subclasses. For environments, storage sites, platforms and project servers, the public overloads
 * fill in whatever the caller omits. The candidate list comes from the language or the global
 * RhinoCode registries, and the prompt text comes from a protected default getter. Every such
 * overload ends in the one abstract method of its kind that takes both a list and a prompt.
 * Waiting for language readiness and picking a command are left wholly to subclasses, and a
 * message stack is kept alongside.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class PromptsAspect : Aspect, IPromptsAspect
  {
    public abstract Task<bool> WaitLanguageReadyAsync(LanguageSpec spec);
    public abstract Task<bool> WaitLanguageReadyAsync(LanguageSpec spec, LanguageQueryResponder responder);
    public abstract Task<bool> WaitLanguageReadyAsync(ICode icode);
    public abstract Task<bool> WaitLanguageReadyAsync(ICode icode, LanguageQueryResponder responder);
    /// <summary>
    /// An async method cannot have out parameters, so an implementation of this overload is not
    /// declared async and must assign project before it returns the task; the project is therefore
    /// available even before the task completes.
    /// </summary>
    public abstract Task<bool> WaitLanguageReadyAsync(ICode icode, out IProject project);
    public abstract Task<bool> WaitLanguageReadyAsync(ICode icode, LanguageQueryResponder responder, out IProject project);
    public abstract Task<bool> WaitLanguageReadyAsync(IProject project);
    public abstract Task<bool> WaitLanguageReadyAsync(IProject project, LanguageQueryResponder responder);

    public abstract Task PromptPickCommandAsync(IEnumerable<ICommand> commands);

    public Task<IEnviron> SelectEnviron(ILanguage language)
    {
      // Candidates come from the language's own environments, and the call then passes through the
      // list-only overload, which adds the default prompt.
      return SelectEnviron(language.Environs.QueryEnvirons());
    }

    public Task<IEnviron> SelectEnviron(ILanguage language, string prompt)
    {
      return SelectEnviron(language.Environs.QueryEnvirons(), prompt);
    }

    public Task<IEnviron> SelectEnviron(IEnumerable<IEnviron> environs)
    {
      return SelectEnviron(environs, GetDefaultSelectEnvironPrompt());
    }

    /// <summary>
    /// Every other SelectEnviron overload ends here, so a subclass only has to implement this one
    /// to support all of them.
    /// </summary>
    public abstract Task<IEnviron> SelectEnviron(IEnumerable<IEnviron> environs, string prompt);

    public Task<IStorageSite> SelectStorageSite()
    {
      return SelectStorageSite(RhinoCode.StorageSites);
    }

    public Task<IStorageSite> SelectStorageSite(string prompt)
    {
      return SelectStorageSite(RhinoCode.StorageSites, prompt);
    }

    public Task<IStorageSite> SelectStorageSiteOfUri(Uri uri)
    {
      // Only the sites that OfUri returns for the given uri are offered, and the list-only
      // overload then adds the default prompt.
      return SelectStorageSite(RhinoCode.StorageSites.OfUri(uri));
    }

    public Task<IStorageSite> SelectStorageSiteOfUri(Uri uri, string prompt)
    {
      return SelectStorageSite(RhinoCode.StorageSites.OfUri(uri), prompt);
    }

    public Task<IStorageSite> SelectStorageSiteWhereCanOpen<TParent>()
    {
      // TParent only narrows the candidate sites through WhereCanOpen and plays no other part in
      // the selection.
      return SelectStorageSite(RhinoCode.StorageSites.WhereCanOpen<TParent>());
    }

    public Task<IStorageSite> SelectStorageSiteWhereCanOpen<TParent>(string prompt)
    {
      return SelectStorageSite(RhinoCode.StorageSites.WhereCanOpen<TParent>(), prompt);
    }

    public Task<IStorageSite> SelectStorageSite(IEnumerable<IStorageSite> sites)
    {
      return SelectStorageSite(sites, GetDefaultSelectStorageSitePrompt());
    }

    public abstract Task<IStorageSite> SelectStorageSite(IEnumerable<IStorageSite> sites, string prompt);

    public Task<IPlatform> SelectPlatform()
    {
      return SelectPlatform(RhinoCode.Platforms);
    }

    public Task<IPlatform> SelectPlatform(string prompt)
    {
      return SelectPlatform(RhinoCode.Platforms, prompt);
    }

    public Task<IPlatform> SelectPlatform(IEnumerable<IPlatform> platforms)
    {
      return SelectPlatform(platforms, GetDefaultSelectPlatformPrompt());
    }

    public abstract Task<IPlatform> SelectPlatform(IEnumerable<IPlatform> platforms, string prompt);

    public Task<IProjectServer> SelectProjectServer()
    {
      return SelectProjectServer(RhinoCode.ProjectServers);
    }

    public Task<IProjectServer> SelectProjectServer(string prompt)
    {
      return SelectProjectServer(RhinoCode.ProjectServers, prompt);
    }

    public Task<IProjectServer> SelectProjectServer(IEnumerable<IProjectServer> servers)
    {
      return SelectProjectServer(servers, GetDefaultSelectProjectServerPrompt());
    }

    public abstract Task<IProjectServer> SelectProjectServer(IEnumerable<IProjectServer> servers, string prompt);

    /// <summary>
    /// These supply the prompt text only when a caller passes a candidate list, or nothing at all,
    /// without a prompt of its own.
    /// </summary>
    protected abstract string GetDefaultSelectEnvironPrompt();
    protected abstract string GetDefaultSelectStorageSitePrompt();
    protected abstract string GetDefaultSelectPlatformPrompt();
    protected abstract string GetDefaultSelectProjectServerPrompt();

    /// <summary>
    /// The running log of messages.
    /// </summary>
    public MessageStack Messages { get; } = new MessageStack();
  }
}

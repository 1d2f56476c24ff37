/*
 * Edits a build folder path as validated text tied to a project. Text entered by the user goes
 * through TryCheck, which turns it into a normalized path and stores it relative to the project's
 * parent folder when it lies under that folder. Reads go through GetUriValue, which falls back to
 * the path saved in the project when the text is invalid, and TryGetAbsoluteUri resolves relative
 * values against the project's parent folder. The constructor binds changes of Value and Status so
 * the HasPath and HasReachablePath notifications are raised again.
 */
using System.IO;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a base build path aspect.
/// </summary>
public abstract class BuildPathSelectAspect : SafeInput<string>, IBuildPathSelectAspect
{

    protected IProject? m_project;
    protected readonly bool m_allowEmptyPath;
    protected readonly string m_errMsg = string.Empty;

    /// <summary>
    /// Initializes a new <see cref="BuildPathSelectAspect"/> instance.
    /// </summary>
    /// <param name="allowEmptyPath">The flag indicating to allow empty path.</param>
    /// <param name="tip">The tip aspect.</param>
    protected BuildPathSelectAspect(bool allowEmptyPath, IMessageTipAspect tip) : base(tip)
    {
        m_allowEmptyPath = allowEmptyPath;
        Bind(OnValueOrStatusChanged, this, nameof(Value));
        Bind(OnValueOrStatusChanged, this, nameof(Status));
    }

    /// <inheritdoc />
    public bool HasPath => Status.Success && GetUriValue() != StorageExtensions.EmptyUri;

    /// <inheritdoc />
    public bool HasReachablePath => Status.Success && TryGetAbsoluteUri(out var uri) && Directory.Exists(uri.ToNormPath());

    /// <inheritdoc />
    public void SelectPath<TParent>(TParent parent)
    {
        // No local storage site for this parent type means the method does nothing.
        var ss = RhinoCode.StorageSites.LocalSite<TParent>();
        if (ss is not null)
        {
            using var ctx = ss.Open<TParent>(parent, GetStorageSiteTheme());
            var sp = ctx.GetPath(GetSelectPathPrompt());
            // A null result leaves Value unchanged. Setting Value runs it through the normal input
            // checks.
            if (sp is not null)
                Value = sp.ToNormPath();
        }
    }

    /// <inheritdoc />
    public bool TryGetAbsoluteUri(out Uri absUri)
    {
        var uri = GetUriValue();
        if (uri.IsAbsoluteUri)
        {
            absUri = uri;
            return true;
        }
        else if (m_project?.Storage?.Uri?.GetParentUri() is Uri baseUri &&
            baseUri.IsAbsoluteUri)
        {
            try
            {
                absUri = new Uri(baseUri, uri);
                return true;
            }
            catch { }
        }
        // The null output only satisfies the out parameter, so callers must check the return value
        // first.
        absUri = null!;
        return false;
    }

    public void EnsurePath()
    {
        // Creating the folder changes HasReachablePath without any property change, so the
        // notifications are raised by hand afterwards.
        if (Status.Success && TryGetAbsoluteUri(out var uri))
        {
            uri.ToNormPath().EnsureDirectory();
            OnValueOrStatusChanged();
        }
    }

    /// <inheritdoc />
    protected override string GetDefault() => string.Empty;

    /// <inheritdoc />
    protected override bool TryCheck(string path, out string corrected)
    {
        try
        {
            // An empty value is accepted only when the subclass allows it. It clears the shown
            // error and stores an empty string.
            if (m_allowEmptyPath && string.IsNullOrWhiteSpace(path))
            {
                Messages.PopAny();
                corrected = string.Empty;
                return true;
            }
            if (path.ToUri() is Uri uri)
            {
                Messages.PopAny();
                // The parsed URI is made project-relative by GetCorrected where possible. Any
                // exception here is swallowed and ends in the error branch below.
                corrected = GetCorrected(uri).ToNormPath();
                return true;
            }
        }
        catch { }
        corrected = string.Empty;
        // A failed check stores an empty string and pushes the subclass error message under
        // m_msgId.
        Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        return false;
    }

    /// <inheritdoc />
    public abstract bool IsModified { get; }

    /// <summary>
    /// The source project.
    /// </summary>
    public IProject? Project
    {
        get => m_project;
        set
        {
            if (m_project == value)
                return;
            m_project = value;
            OnPropertyChanged();
            OnProjectChanged();
        }
    }

    /// <inheritdoc />
    public abstract void Apply();

    /// <inheritdoc />
    public abstract void Reset();

    /// <summary>
    /// Called after the <see cref="Project"/> property changed.
    /// </summary>
    protected abstract void OnProjectChanged();

    /// <inheritdoc />
    protected bool TryGetUriValue(out Uri uri)
    {
        // Reads the raw text value. An allowed empty value maps to the empty URI marker rather
        // than failing.
        if (m_allowEmptyPath && string.IsNullOrWhiteSpace(m_value))
        {
            uri = StorageExtensions.EmptyUri;
            return true;
        }
        uri = m_value.ToUri();
        return uri is not null;
    }

    /// <summary>
    /// Provides the base path to use.
    /// </summary>
    protected Uri GetUriValue()
    {
        // A failed status or unparsable text falls back to the project's saved path, or to the
        // empty URI marker when there is no project.
        if (Status.Success && TryGetUriValue(out var uri))
            return uri;
        if (m_project is not null)
            return GetPath(m_project);
        else return StorageExtensions.EmptyUri;
    }

    /// <summary>
    /// Gets the corrected path.
    /// </summary>
    protected Uri GetCorrected(Uri path)
    {
        if (m_project is null)
            return path;
        // The path is made relative only when it is absolute and lies under an absolute parent
        // folder of the project storage. Otherwise it is returned unchanged.
        if (path.IsAbsoluteUri &&
            m_project.Storage?.Uri?.GetParentUri() is Uri baseUri &&
            baseUri.IsAbsoluteUri && baseUri.IsBaseOf(path))
        {
            return baseUri.GetRelativeUri(path);
        }
        return path;
    }

    /// <summary>
    /// Gets the path from the given project.
    /// </summary>
    protected abstract Uri GetPath(IProject project);

    /// <inheritdoc />
    protected override void OnValueChanged()
    {
        base.OnValueChanged();
        // IsModified compares the value with the project settings, so it is raised on every value
        // change.
        OnPropertyChanged(nameof(IsModified));
    }

    /// <inheritdoc />
    protected void OnValueOrStatusChanged()
    {
        OnPropertyChanged(nameof(HasPath));
        OnPropertyChanged(nameof(HasReachablePath));
    }

    /// <summary>
    /// Provides the storage site use.
    /// </summary>
    protected abstract StorageSiteTheme GetStorageSiteTheme();

    /// <summary>
    /// Provides the select prompt.
    /// </summary>
    protected abstract string GetSelectPathPrompt();

    /// <summary>
    /// Provides the error message prompted to user.
    /// </summary>
    protected abstract string GetErrorMessage();
}

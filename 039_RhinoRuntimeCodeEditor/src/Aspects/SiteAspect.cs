/*
 * Browses a library built from a directory on a storage site and persists which directory was
 * open. A directory is opened by Uri, resolved to the first site that claims it, or by site and
 * Uri, which checks the directory exists, builds the library through CreateLibraryAsync and hands
 * it to the base's AdoptLibrary; Close drops it. Read only keeps a deferred reader when a uri was
 * saved, and the parameterless Open consumes it once; GetBaseShelf, GetPaths, GetCodes and Visit
 * call that Open first, so the directory loads on first access. The second class narrows item
 * creation and lookup to concrete path and code types.
 */
using System.ComponentModel;
using System.IO;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class SiteAspect<
    TLibrary,
    TFilters,
    TItem,
    TItemOut
> : LibraryAspect<TLibrary, TFilters, TItem, TItemOut>, ISiteAspect
    where TLibrary : IStorageSiteLibrary
    where TFilters : ISiteFiltersAspect
    where TItem : SiteAspect<TLibrary, TFilters, TItem, TItemOut>.SiteItem, TItemOut
    where TItemOut : ISiteItem
{
    protected abstract Task<TLibrary> CreateLibraryAsync(
        IStorageSite site, Uri directory);

    /// <summary>
    /// Pending saved state from Read; cleared by the parameterless Open or by Open(library).
    /// </summary>
    protected DeferredReaderAsync? m_deferred;

    protected IStorageSite? m_site;

    public bool CanOrHasLibrary
        => m_deferred is not null || HasLibrary;

    /// <summary>
    /// Equals !HasLibrary || !IsLibraryChanging: true with no library, otherwise only while no
    /// library change is in progress.
    /// </summary>
    public bool CanChangeDirectory
        => !HasLibrary || (HasLibrary && !IsLibraryChanging);

    public bool IsMutable
        => Library is IStorageSiteLibraryMutable;

    public IStorageSite? Site
    {
        get => m_site;
        protected set
        {
            if (m_site == value) return;
            m_site = value;
            OnPropertyChanged();
        }
    }

    public TLibrary? Library => m_library;

    public TFilters FiltersAspect => m_filters;

    /// <summary>
    /// Command slots are assigned from outside through the properties below; each setter raises a
    /// change notice only when the reference differs.
    /// </summary>
    protected ICommand? m_changeDirCmd;
    protected ICommand? m_openErrorsCmd;
    protected ICommand? m_clearCmd;
    protected ICommand? m_openSelectedCmd;
    protected ICommand? m_addOneCmd;
    protected IToggleCommand? m_filterItemsCmd;
    protected ICommand? m_clearFilterCmd;
    protected ICommand? m_clearSearchCmd;

    public ICommand? ChangeDirectoryCommand
    {
        get => m_changeDirCmd;
        set
        {
            if (m_changeDirCmd == value) return;
            m_changeDirCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ClearDirectoryCommand
    {
        get => m_clearCmd;
        set
        {
            if (m_clearCmd == value) return;
            m_clearCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? OpenErrorsCommand
    {
        get => m_openErrorsCmd;
        set
        {
            if (m_openErrorsCmd == value) return;
            m_openErrorsCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? OpenSelectedCommand
    {
        get => m_openSelectedCmd;
        set
        {
            if (m_openSelectedCmd == value) return;
            m_openSelectedCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? AddCodeCommand
    {
        get => m_addOneCmd;
        set
        {
            if (m_addOneCmd == value) return;
            m_addOneCmd = value;
            OnPropertyChanged();
        }
    }

    public IToggleCommand? FilterCommand
    {
        get => m_filterItemsCmd;
        set
        {
            if (m_filterItemsCmd == value) return;
            m_filterItemsCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ClearFilterCommand
    {
        get => m_clearFilterCmd;
        set
        {
            if (m_clearFilterCmd == value) return;
            m_clearFilterCmd = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ClearSearchCommand
    {
        get => m_clearSearchCmd;
        set
        {
            if (m_clearSearchCmd == value) return;
            m_clearSearchCmd = value;
            OnPropertyChanged();
        }
    }

    protected SiteAspect()
    {
        m_libChangedDelay = 250;

        // The derived properties have no storage of their own, so their change notices are
        // re-raised whenever HasLibrary or IsLibraryChanging changes.
        Bind(() => OnPropertyChanged(nameof(IsMutable)), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged(nameof(CanOrHasLibrary)), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged(nameof(CanChangeDirectory)), this, nameof(HasLibrary));
        Bind(() => OnPropertyChanged(nameof(CanChangeDirectory)), this, nameof(IsLibraryChanging));
        // A change of the filters' project enumeration kind reloads the library without awaiting
        // it.
        Bind(() => _ = RefreshLibrary(), m_filters, nameof(FiltersAspect.EnumerateProjectsKind));
    }

    IStorageSiteLibrary? ISiteAspect.Library => m_library;
    ISiteFiltersAspect ISiteAspect.FiltersAspect => m_filters;

    public virtual async Task<bool> Open()
    {
        if (m_deferred is { } deferred)
        {
            // Cleared before awaiting, so a second caller, such as a concurrent GetPaths, gets
            // false instead of reading the same state again.
            m_deferred = null;
            // The continuation runs on the caller's synchronization context, so a UI thread sees
            // the property change there. Without a current context the current scheduler is used.
            return await deferred.ReadNowAsync().ContinueWith(t =>
            {
                // m_deferred is now null, so CanOrHasLibrary may have changed; t.Result returns
                // the read's outcome or rethrows its failure wrapped in an AggregateException.
                OnPropertyChanged(nameof(CanOrHasLibrary));
                return t.Result;
            }, SynchronizationContext.Current is null
                ? TaskScheduler.Current
                : TaskScheduler.FromCurrentSynchronizationContext());
        }
        // Nothing deferred: callers such as GetPaths go on with whatever library is already
        // present.
        return false;
    }

    public virtual Task<bool> Open(Uri directory)
    {
        // Only the first site that claims the Uri is tried; with none the result is false.
        var site = RhinoCode.StorageSites.OfUri(directory).FirstOrDefault();
        if (site is not null)
            return Open(site, directory);
        return Task.FromResult(false);
    }

    public virtual async Task<bool> Open(IStorageSite site, Uri directory)
    {
        if (site.Exists(directory))
        {
            try
            {
                var lib = await CreateLibraryAsync(site, directory);
                var res = await Open(lib);
                if (res)
                {
                    // Site is set only after the library was adopted; a failed open keeps the
                    // previous Site.
                    Site = site;
                }
                return res;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error exploring site directory | {ex}");
                HasErrors = true;
            }
        }
        return false;
    }

    public virtual async Task<bool> Open(TLibrary library)
    {
        try
        {
            // Set before adoption, so the setting is in place when the base first reads the
            // library.
            library.EnumerateHidden = true;
            // Dropping pending state means a later parameterless Open returns false rather than
            // replacing this library with the saved directory.
            m_deferred = null;
            var success = await AdoptLibrary(library);
            HasErrors = !success;
            return success;
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error opening site library | {ex}");
            HasErrors = true;
        }
        return false;
    }

    public virtual async Task<bool> Close()
    {
        if (HasLibrary)
        {
            try
            {
                // Site is cleared before the drop, so it stays null even if the drop fails or
                // throws.
                Site = null;
                // HasErrors becomes the negation of the drop result, which is returned: a
                // successful drop gives HasErrors false and true.
                return !(HasErrors = !(await DropLibrary()));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error dropping site directory | {ex}");
                HasErrors = true;
            }
        }
        return false;
    }

    public bool TryGetLibrary<T>(out T? siteLib)
        where T : IStorageSiteLibrary
    {
        // A type test, so a null library or one of another type gives false and default.
        if (m_library is T library)
        {
            siteLib = library;
            return true;
        }
        siteLib = default;
        return false;
    }

    public bool TryGetMutable<T>(out T? mutable)
        where T : IStorageSiteLibraryMutable
        => TryGetLibrary(out mutable);

    /// <summary>
    /// Loads any deferred directory first; the result is ignored, so the base runs on the current
    /// library either way.
    /// </summary>
    public override async Task<ILibraryShelf> GetBaseShelf()
    {
        await Open();
        return await base.GetBaseShelf();
    }

    public override async Task<ILibraryPath[]> GetPaths()
    {
        await Open();
        return await base.GetPaths();
    }

    public override async Task<ICode[]> GetCodes()
    {
        await Open();
        return await base.GetCodes();
    }

    public override async Task Visit(ILibraryVisitor visitor, CancellationToken token)
    {
        await Open();
        await base.Visit(visitor, token);
    }

    public virtual IEnumerable<Languages.LanguageRegistryEntry> GetFilterLanguages()
        => GetAddLanguages();

    public virtual IEnumerable<Languages.LanguageRegistryEntry> GetAddLanguages()
    {
        // Adding code is offered only for mutable libraries; read-only ones get an empty list,
        // which GetFilterLanguages also returns by default.
        return IsMutable
            ? RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor()
            : [];
    }

    protected async Task<bool> OpenAndExpand(
        Uri directory,
        IExpandStates<TItem> expandStates)
    {
        // Expand states are applied only when the open succeeded and the base produced a root
        // item; otherwise the result is false.
        if (await Open(directory) && m_root is { } item)
        {
            // The result is ignored: when no filter is set, ft is passed as its default.
            m_filters.TryGetFilter(out var ft);
            await SetExpandStatesAsync(expandStates, item, CancellationToken.None, ft);
            return true;
        }
        return false;
    }

    protected bool TryCheckGit(ILibraryPath path, out bool isGit)
    {
        isGit = false;
        if (HasLibrary && path.Uri is { } li)
        {
            // Only an absolute file Uri base can be checked on disk; other bases return false with
            // isGit false.
            if (m_library.Base.IsAbsoluteUri && m_library.Base.IsFile)
            {
                var ba = m_library.Base.ToNormPath();
                var ri = li.ToNormPath();
                // If base and item path normalize to /scripts and tools, this checks
                // /scripts/tools/.git; Path.Combine drops the base when the item path is rooted.
                var gi = Path.Combine(ba, ri, ".git");
                isGit = Directory.Exists(gi);
                return true;
            }
        }
        return false;
    }

    protected virtual bool NeedsDeferredReader(IReader reader)
    {
        return reader.TryReadUri("uri", out _);
    }

    public override void Read(IReader reader)
    {
        base.Read(reader);
        if (NeedsDeferredReader(reader))
        {
            // The directory is not opened during Read; the reader is kept until the parameterless
            // Open consumes it.
            m_deferred = new DeferredReaderAsync(this, reader);
        }
    }

    public virtual async Task<bool> ReadNow(IReader reader)
    {
        if (reader.TryReadUri("uri", out var uri))
        {
            // Filters are read before Open so they already apply when the library loads.
            if (reader.TryGetReader("filter", out var ft))
            {
                var filter = FiltersAspect;
                filter.Read(ft);
            }

            return await Open(uri);
        }

        return false;
    }

    public override void Write(IWriter writer)
    {
        if (m_deferred is { } deferred)
        {
            // State not yet opened is written back as it was read, so saving before first access
            // keeps the saved directory.
            deferred.Write(writer);
        }
        else
        {
            base.Write(writer);
            if (HasLibrary)
            {
                // Same keys ReadNow expects: the library's base Uri and the filter section.
                writer.WriteUri("uri", m_library.Base);
                writer.Write("filter", FiltersAspect);
            }
        }
    }

    public abstract class SiteItem : LibraryItem, ISiteItem
    {
        /// <summary>
        /// Computed once when an item is built from a path; items built from code or a bare Uri
        /// keep false, and it is not updated later.
        /// </summary>
        public bool IsGitRepository { get; }

        protected SiteItem(
            SiteAspect<TLibrary, TFilters, TItem, TItemOut> model,
            ILibraryPath path) : base(model, path)
        {
            if (model.TryCheckGit(path, out var isGit))
            {
                IsGitRepository = isGit;
            }
        }

        protected SiteItem(
            SiteAspect<TLibrary, TFilters, TItem, TItemOut> model,
            ICode code) : base(model, code)
        {
        }

        protected SiteItem(Uri uri) : base(uri)
        {
        }
    }
}

/// <summary>
/// Adds typed shelf, path and code parameters: the untyped CreateItem overrides are sealed to
/// dispatch to typed factories, and items gain typed TryGet lookups.
/// </summary>
public abstract class SiteAspect<
    TLibrary,
    TFilters,
    TItem,
    TItemOut,
    TShelf,
    TPath,
    TCode
> : SiteAspect<TLibrary, TFilters, TItem, TItemOut>
    where TLibrary : IStorageSiteLibrary<TShelf, TPath, TCode>
    where TFilters : ISiteFiltersAspect
    where TItem : SiteAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode>.SiteItem, TItemOut
    where TItemOut : ISiteItem
    where TShelf : class, ILibraryShelf<TPath, TCode>
    where TPath : class, ILibraryPath
    where TCode : class, ICode
{
    protected abstract TItem CreateItem(TPath path);

    protected abstract TItem CreateItem(TCode code);

    protected sealed override TItem CreateItem(ILibraryPath path)
    {
        // A path of another type throws ArgumentTypeException instead of creating an item.
        return path is TPath p ?
            CreateItem(p) :
            throw new ArgumentTypeException(nameof(path), typeof(TPath));
    }

    protected sealed override TItem CreateItem(ICode code)
    {
        return code is TCode c ?
            CreateItem(c) :
            throw new ArgumentTypeException(nameof(code), typeof(TCode));
    }

    protected SiteAspect()
    {
    }

    /// <summary>
    /// new hides the inherited nested SiteItem, so TItem's constraint refers to this typed version.
    /// </summary>
    public new abstract class SiteItem : SiteAspect<TLibrary, TFilters, TItem, TItemOut>.SiteItem
    {
        protected SiteItem(
            SiteAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode> model,
            TPath path) : base(model, path)
        {
        }

        protected SiteItem(
            SiteAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode> model,
            TCode code) : base(model, code)
        {
        }

        protected SiteItem(Uri uri) : base(uri)
        {
        }

        public bool TryGet(out TPath? path)
        {
            // as yields null for a missing path or one of another type, so the result is false.
            path = m_path as TPath;
            return path is not null;
        }

        public bool TryGet(out TCode? code)
        {
            code = m_code as TCode;
            return code is not null;
        }
    }
}

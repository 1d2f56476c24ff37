/*
 * Drives adding a package or a reference to a Code document. A spec aspect supplies the search
 * term, candidate packages and target environments. From these, this class decides which action is
 * offered, runs installs on background tasks and inserts the resulting directives into the code
 * text. Constructor bindings re-raise AddActionKind whenever the term, candidate or environment
 * selection changes, and hand this aspect's message stack to the spec. Web access is checked when
 * the environment changes, and on network availability changes only after
 * BeginWatchingWebConnection.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class PackageAddAspect<TSpecAspect> :
    AspectWithPrefs,
    IPackageAddAspect
    where TSpecAspect : PackageSpecAspect
  {
    public string Title
    {
      get => m_title;
      protected set
      {
        var normTitle = value ?? String.Empty;
        if (m_title != normTitle)
        {
          m_title = normTitle;
          OnPropertyChanged(nameof(Title));
        }
      }
    }
    public ITipAspect Tip
    {
      get => m_tip;
      protected set
      {
        if (m_tip == value) { return; }

        m_tip = value;
        OnPropertyChanged(nameof(Tip));
      }
    }
    public ILanguage Language
    {
      get => m_code.Language;
    }
    IPackageSpecAspect IPackageAddAspect.PackageSpecAspect
    {
      get => PackageSpecAspect;
    }
    public TSpecAspect PackageSpecAspect
    {
      get => m_spec;
    }
    public bool IsValid
    {
      get => m_spec.IsValid;
    }
    public bool IsBusy
    {
      get => m_busyAdding;
      protected set
      {
        if (m_busyAdding != value)
        {
          m_busyAdding = value;
          OnPropertyChanged(nameof(IsBusy));
          // Busy also changes AddActionKind, which reports None while busy.
          OnActionKindChanged();
        }
      }
    }
    public bool IsInsertingReferences
    {
      get => m_insertRefs;
      set
      {
        if (m_insertRefs != value)
        {
          m_insertRefs = value;
          OnPropertyChanged(nameof(IsInsertingReferences));
          OnActionKindChanged();
        }
      }
    }
    public bool IsInsertingReferencesOptional
    {
      get => m_insertRefsOptional;
      protected set
      {
        if (m_insertRefsOptional != value)
        {
          m_insertRefsOptional = value;
          OnPropertyChanged(nameof(IsInsertingReferencesOptional));
        }
      }
    }
    public WebConnectionStatus WebConnectionStatus
    {
      get => m_hasWWW;
      protected set
      {
        if (m_hasWWW != value)
        {
          m_hasWWW = value;
          OnPropertyChanged(nameof(WebConnectionStatus));
        }
      }
    }
    /// <summary>
    /// For example, a selected candidate that is NotInstalled gives AddPackage and one with
    /// HasUpdates gives UpgradePackage. Any other availability gives AddReference only when
    /// references are being inserted. With no candidate selected, a non-empty search term alone
    /// offers AddReference if inserting.
    /// </summary>
    public AddActionKind AddActionKind
    {
      get
      {
        if (m_busyAdding) { return AddActionKind.None; }

        if (m_spec.TryGetCurrentCandidate(out var selected))
        {
          switch (selected.Availability)
          {
            case PackageAvailability.NotInstalled:
              return AddActionKind.AddPackage;
            case PackageAvailability.HasUpdates:
              return AddActionKind.UpgradePackage;
            default:
              return IsInsertingReferences ?
                AddActionKind.AddReference :
                AddActionKind.None;
          }
        }
        if (m_spec.HasSearchTerm && IsInsertingReferences)
        {
          return AddActionKind.AddReference;
        }
        return AddActionKind.None;
      }
    }
    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (m_messages == value) { return; }
        // Null is replaced by a new stack, and the Messages binding in the constructor then passes
        // that stack on to the spec aspect.
        m_messages = value ?? new MessageStack();
        OnPropertyChanged(nameof(Messages));
      }
    }

    /// <summary>
    /// Web warnings use their own id, so popping them never removes an install or open error pushed
    /// under m_msgId.
    /// </summary>
    protected readonly Guid m_webMsgId = Guid.NewGuid();
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected string m_title = String.Empty;
    protected MessageStack m_messages = new MessageStack();
    protected ITipAspect m_tip;
    protected Code m_code;
    protected TSpecAspect m_spec;
    protected bool m_busyAdding;
    protected bool m_insertRefs = true;
    protected bool m_insertRefsOptional = true;
    protected WebConnectionStatus m_hasWWW;
    /// <summary>
    /// Holds the user's insert-references choice while the user library environment forces it on.
    /// It is null when insertion is not forced.
    /// </summary>
    protected bool? m_insertRefsPrev;

    public PackageAddAspect(Code code, TSpecAspect specAspect, ITipAspect tip)
    {
      if (code is null) { throw new ArgumentNullException(nameof(code)); }
      m_code = code;
      m_spec = specAspect;
      m_tip = tip;

      Bind<MessageStack>(
        m => m_spec.Messages = m,
        this, nameof(Messages)
      );
      Bind(
        () => OnPropertyChanged(nameof(IsValid)),
        m_spec,
        nameof(m_spec.IsValid)
      );
      Bind(
        () => OnActionKindChanged(),
        m_spec,
        nameof(m_spec.HasSearchTerm)
      );
      Bind(
        () => OnActionKindChanged(),
        m_spec.Candidates,
        nameof(m_spec.Candidates.CurrentIndex)
      );
      Bind(
        () => OnActionKindChanged(),
        m_spec.Environs, nameof(m_spec.Environs.CurrentIndex)
      );
      Bind<EnvironsChoice>(
        c => OnCurrentEnvironsChanged(c),
        m_spec.Environs,
        nameof(m_spec.Environs.Current)
      );
    }

    public void BeginWatchingWebConnection()
    {
      // Each call creates a new delegate, but delegates for the same method and instance compare
      // equal, so EndWatchingWebConnection removes it. The static event keeps this instance
      // reachable until then.
      NetworkChange.NetworkAvailabilityChanged +=
        new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);
    }

    public void EndWatchingWebConnection()
    {
      NetworkChange.NetworkAvailabilityChanged -=
        new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);
    }

    public Task AddPackages() => AddPackages(CreateProgressReporter());
    public async Task AddPackages(IProgress<ProgressReport> progress)
    {
      // While busy AddActionKind is None, so a call made during an install returns at once.
      if (AddActionKind is AddActionKind.None) { return; }

      // With no current environment or no directives nothing runs, and no Complete progress is
      // reported.
      if (
        m_spec.TryGetCurrentEnvirons(out var choice, out var directives) &&
        directives.Length > 0
      )
      {
        try
        {
          // AddPackage and UpgradePackage install; reference-only actions skip to inserting
          // directives.
          if (AddActionKind is AddActionKind.AddPackage or AddActionKind.UpgradePackage)
          {
            IsBusy = true;
            foreach (var directive in directives)
            {
              // Directives install one after another on the thread pool. A failure stops the
              // remaining installs and skips inserting.
              await Task.Run(
                () => choice.Environ.AddPackages(directive.Specs, progress)
              );
            }
          }

          // The user library environment forces insertion even when the option is off.
          var shouldInsert = m_insertRefs || MustInsertReferences(choice);
          if (shouldInsert) { m_code.Text.Set(directives); }
        }
        catch (Exception exc)
        {
          RhinoCode.Logger.Error($"Error installing package | {exc}");
          m_messages.Push(new Message(
            m_msgId, GetPackageInstallErrorMessage(), MessageKind.Error
          ));
        }
        finally
        {
          // Complete is reported and busy cleared on success and on failure alike.
          progress.Report(ProgressReport.Complete);
          IsBusy = false;
        }
      }
    }

    public void OpenLibraryFile<TParent>(TParent parent)
    {
      var site = RhinoCode.StorageSites.LocalSite<TParent>();
      if (site is not null)
      {
        try
        {
          var filters = LibraryFile.LibraryFileStorageFilters
            .Concat(RhinoCode.Platforms.StorageFilters)
            .Append(StorageExtensionFilter.AnyFile(GetAnyFileFilterDescription()));
          using (var context = site.Open(parent, StorageSiteTheme.Empty))
          {
            var library = context.Load(
              filters, GetOpenLibraryFilePrompt()
            );
            if (library is not null)
            {
              // The chosen file's normalised path becomes the search term, which through the
              // bindings updates AddActionKind.
              m_spec.SearchTerm = library.Uri.ToNormPath();
            }
          }
        }
        catch (Exception exc)
        {
          RhinoCode.Logger.Error($"Error opening assembly file | {exc}");
          m_messages.Push(new Message(
            m_msgId, GetOpenLibraryFileErrorMessage(), MessageKind.Error
          ));
        }
      }
    }

    protected virtual void OnCurrentEnvironsChanged(EnvironsChoice choice)
    {
      if (choice is null) { return; }

      // Not awaited: the check runs on its own and publishes its status through InvokeEvent.
      EnsureInternetAccess(choice);

      // For example, choosing the user library while insertion is off stores false and forces
      // true. Choosing another environment then restores false, or true if nothing was stored.
      if (MustInsertReferences(choice))
      {
        m_insertRefsPrev = IsInsertingReferences;
        IsInsertingReferences = true;
        IsInsertingReferencesOptional = false;
      }
      else
      {
        IsInsertingReferences = m_insertRefsPrev ?? true;
        IsInsertingReferencesOptional = true;
        m_insertRefsPrev = null;
      }
    }

    protected virtual void OnActionKindChanged()
    {
      OnPropertyChanged(nameof(AddActionKind));
    }

    protected async Task EnsureInternetAccess(EnvironsChoice choice)
    {
      WebConnectionStatus status;

      if (
        m_spec.TryGetConnection(choice, out var connection) &&
        connection.RequiresWeb
      )
      {
        try
        {
          // ConfigureAwait(false) can resume off the calling thread, which is why the status
          // property is set through InvokeEvent.
          var hasConnection = await RhinoCode.IsWebAccessibleAsync()
            .ConfigureAwait(false);
          status = hasConnection ?
            WebConnectionStatus.NeedsAndHasConnection :
            WebConnectionStatus.NeedsAndNoConnection;
        }
        catch (Exception exc)
        {
          RhinoCode.Logger.Error($"Error checking connection | {exc}");
          status = WebConnectionStatus.NeedsAndNoConnection;
        }
      }
      else
      {
        status = WebConnectionStatus.NeedsNoConnection;
      }

      // A warning is pushed only when web access is needed and missing. In every other case any
      // earlier web warning is removed.
      switch (status)
      {
        case WebConnectionStatus.NeedsAndNoConnection:
          m_messages.Push(new Message(
            m_webMsgId, GetWebRequiredMessage(), MessageKind.Warning
          ));
          break;
        case WebConnectionStatus.NeedsAndHasConnection:
        case WebConnectionStatus.NeedsNoConnection:
        default:
          m_messages.Pop(m_webMsgId);
          break;
      }

      this.InvokeEvent(() => this.WebConnectionStatus = status);
    }

    protected bool MustInsertReferences(EnvironsChoice choice)
    {
      return choice.Environs.Id.Equals(LibraryFileEnvirons.User.Id);
    }

    protected void OnNetworkAvailabilityChanged(object _1, NetworkAvailabilityEventArgs _2)
    {
      if (m_spec.TryGetCurrentEnvirons(out var choice))
      {
        EnsureInternetAccess(choice);
      }
    }

    protected abstract IProgress<ProgressReport> CreateProgressReporter();
    protected abstract string GetPackageInstallErrorMessage();
    protected abstract string GetOpenLibraryFilePrompt();
    protected abstract string GetAnyFileFilterDescription();
    protected abstract string GetOpenLibraryFileErrorMessage();
    protected abstract string GetWebRequiredMessage();
    protected abstract void InvokeEvent(Action action);

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The spec aspect passed to the constructor is disposed here along with this aspect.
        m_spec.Dispose();
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Pairs an environs with one of its environments. The single-argument constructor picks the
  /// environs' Shared one. Key joins the environs' taxon id and the environment id with a dot.
  /// </summary>
  public class EnvironsChoice
  {
    public string Key { get; }
    public IEnvirons Environs { get; }
    public IEnviron Environ { get; }

    public EnvironsChoice(IEnvirons environs)
    {
      Environs = environs;
      Environ = environs.Shared;
      Key = CreateKey(Environs, Environ);
    }
    public EnvironsChoice(IEnvirons environs, IEnviron environ)
    {
      Environs = environs;
      Environ = environ;
      Key = CreateKey(Environs, Environ);
    }

    protected static string CreateKey(IEnvirons environs, IEnviron environ) =>
      $"{environs.Id.Taxon.Id}.{environ.Id}";
  }
}

/*
 * Serves as the view model of the greet window shown at startup and on demand. It follows startup
 * through skin notifications and Rhino events and keeps two GreetFiles lists, one for templates
 * and one for recent files. Opens, imports and scripts are posted to a CommandScheduler instead of
 * run in place. Property changes are raised on the Eto application through GetApp. Product and
 * license values are cached in nullable fields, and the Refresh methods clear them when the
 * license state changes. The startup document opens only after Rhino reports it is initialized and
 * template content has settled, whichever comes last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.ApplicationSettings;
using Rhino.ContentManager;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;

using RhinoGreet.Layers;
using RhinoGreet.Models;

using Mods = Eto.Forms.Keys;

using static RhinoGreet.Models.Grasshoppers;

namespace RhinoGreet
{
  internal partial class RhinoGreetModel : RhinoGreetState.IModel, INotifyPropertyChanged
  {
    /// <summary>
    /// The two lists use their own comparers. GetTemplates and GetRecents reuse GreetFile objects
    /// that a list already holds, found with TryGetGreetFile, so state kept on those objects
    /// survives a refresh.
    /// </summary>
    protected readonly GreetFiles m_templates = new GreetFiles(new TemplateComparer());
    protected readonly GreetFiles m_recents = new GreetFiles(new RecentComparer());

    protected readonly TemplateFormatter m_formatter = new TemplateFormatter();

    /// <summary>
    /// Limited to template content. Its TargetContentPath serves as the standard template folder
    /// whenever the configured folder equals the language default.
    /// </summary>
    protected readonly ContentManager m_cmgr = new ContentManager { Type = ContentManagerType.Templates };

    /// <summary>
    /// Rhino commands are posted here instead of run directly. SetReady is called from
    /// MarkRhinoReady and OnRhinoInitialized.
    /// </summary>
    protected readonly CommandScheduler m_scheduler = new CommandScheduler();

    /// <summary>
    /// One source per list. NextToken cancels the running refresh of the same list, so an older
    /// refresh quits before writing its results.
    /// </summary>
    protected CancellationTokenSource m_tokensT = new CancellationTokenSource();
    protected CancellationTokenSource m_tokensR = new CancellationTokenSource();

    protected bool m_isStartupGreet = true;

    /// <summary>
    /// Volatile because the whole list is replaced from Rhino startup events while PromptOpenFile
    /// reads it on the event loop.
    /// </summary>
    protected volatile List<FileFilter> m_openFilters;

    protected string m_artCredits = string.Empty;
    protected string m_message = string.Empty;
    /// <summary>
    /// Starting progress shown before any plug-in counts arrive.
    /// </summary>
    protected int m_loadProg = 25;

    protected bool m_fullHeight = true;
    /// <summary>
    /// Both masks start on, and OnPageChanged turns them back on at every page change.
    /// </summary>
    protected bool m_maskLicense = true;
    protected bool m_maskProduct = true;

    public string NavBarNewText { get; protected set; } = Localization.LocalizeString("Create", 65);
    public string NavBarOpenText { get; protected set; } = Localization.LocalizeString("Continue", 66);
    public string NavBarLearnText { get; protected set; } = Localization.LocalizeString("Learn", 67);
    public string NavBarExploreText { get; protected set; } = Localization.LocalizeString("Explore", 68);
    public string NavBarForumText { get; protected set; } = Localization.LocalizeString("Connect", 69);
    public string NavBarHelpText { get; protected set; } = Localization.LocalizeString("Help", 70);
    public string NavBarLegalEULAText { get; protected set; } = Localization.LocalizeString("EULA", 71);
    public string NavBarLegalPrivacyPolicyText { get; protected set; } = Localization.LocalizeString("Privacy Policy", 72);
    public string NavBarLegalCitationsText { get; protected set; } = Localization.LocalizeString("Acknowledgments", 73);

    public string CopyToClipboardTipText { get; protected set; } = Localization.LocalizeString("Copy", 74);
    public string CopiedTipText { get; protected set; } = Localization.LocalizeString("Copied", 75);

    public string ButtonNewText { get; protected set; } = Localization.LocalizeString("New", 76);
    public string ButtonOpenText { get; protected set; } = Localization.LocalizeString("Open", 77);
    public string ButtonImportText { get; protected set; } = Localization.LocalizeString("Import", 78);

    /// <summary>
    /// Legacy is created first because its constructor subscribes to this model's PropertyChanged
    /// and to Recents. The filters are built now and rebuilt later, once plug-ins have loaded and
    /// Rhino is initialized.
    /// </summary>
    public RhinoGreetModel()
    {
      Legacy = new LegacyModel(this);
      m_openFilters = BuildOpenFileFilters();
      RhinoApp.Initialized += OnRhinoInitialized;
      RhinoApp.LicenseStateChanged += OnLicenseStateChanged;
      EnsureIOResolver();
    }

    public GreetPage Page
    {
      get => m_page;
      // Raises the change on the loop, then calls OnPageChanged, which masks license and product
      // info again. The task it returns is not awaited.
      set
      {
        if ( m_page != value )
        {
          m_page = value;
          GetApp().Invoke(() => OnPropertyChanged());
          OnPageChanged();
        }
      }
    }
    protected GreetPage m_page;

    public UtilityMode Mode
    {
      get => m_mode;
      // The change is raised synchronously. OnModeChanged is queued with InvokeAsync, and it
      // refreshes the list for the new mode before updating the search properties.
      set
      {
        if ( m_mode != value )
        {
          m_mode = value;
          GetApp().Invoke(() => OnPropertyChanged());
          GetApp().InvokeAsync(() => OnModeChanged());
        }
      }
    }
    protected UtilityMode m_mode;

    public bool IsStartupGreet
    {
      get => m_isStartupGreet;
      set
      {
        if ( m_isStartupGreet != value )
        {
          m_isStartupGreet = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }

    public bool IsAboutGreet
    {
      get => m_isAboutGreet;
      set
      {
        if ( m_isAboutGreet != value )
        {
          m_isAboutGreet = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected bool m_isAboutGreet;

    /// <summary>
    /// A second call returns at once. The window is checked immediately, and the Idle handler is
    /// added only when the main window is not showing yet.
    /// </summary>
    public void MarkRhinoReady()
    {
      if ( IsRhinoReady )
      {
        return;
      }

      m_scheduler.SetReady();
      IsRhinoReady = true;

      OnRhinoIdleWaitForWindow(null, EventArgs.Empty);
      if ( !IsShowingRhino )
      {
        RhinoApp.Idle += OnRhinoIdleWaitForWindow;
      }
    }
    public bool IsRhinoReady
    {
      get => m_isRhinoReady;
      // IsWorking depends on this flag, so both names are raised together.
      protected set
      {
        if ( m_isRhinoReady != value )
        {
          m_isRhinoReady = value;
          GetApp().Invoke(() =>
          {
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsWorking));
          });
        }
      }
    }
    protected bool m_isRhinoReady;

    public bool IsShowingRhino
    {
      get => m_hasMainWindow;
      // CanCloseGreet and CanEndGreet depend on the main window, so they are raised along with it.
      protected set
      {
        if ( m_hasMainWindow != value )
        {
          m_hasMainWindow = value;
          GetApp().Invoke(() => OnPropertyChanged());
          GetApp().Invoke(() => OnPropertyChanged(nameof(CanCloseGreet)));
          GetApp().Invoke(() => OnPropertyChanged(nameof(CanEndGreet)));
        }
      }
    }
    protected volatile bool m_hasMainWindow;

    protected bool Prompting
    {
      get => m_prompting;
      // The dependent names are queued with AsyncInvoke rather than run synchronously.
      set
      {
        if ( m_prompting != value )
        {
          m_prompting = value;
          GetApp().AsyncInvoke(() =>
          {
            OnPropertyChanged(nameof(CanCloseGreet));
            OnPropertyChanged(nameof(CanEndGreet));
          });
        }
      }
    }
    protected bool TryBeginPrompt()
    {
      // Cross-thread test-and-set, not a plain set: only one prompt may run at a time,
      // and the first prompt to end must not drop Prompting while another is still open.
      if ( Interlocked.CompareExchange(ref m_promptClaim, 1, 0) != 0 )
      {
        return false;
      }

      // Prompting is set only after the claim is won, so a losing caller never changes it.
      Prompting = true;
      return true;
    }
    /// <summary>
    /// Prompting is cleared before the claim is released. Otherwise a new prompt could claim and
    /// set Prompting, and this call would then clear it.
    /// </summary>
    protected void EndPrompt()
    {
      Prompting = false;
      Interlocked.Exchange(ref m_promptClaim, 0);
    }
    protected volatile bool m_prompting;
    protected int m_promptClaim;   // interlocked exclusive-prompt claim, guards TryBeginPrompt

    public bool IsGreeting
    {
      get => m_greeting;
      // When greeting starts, the document events are subscribed and the recent files are
      // refreshed. Templates refresh now only if they have settled; before that, the
      // content-restore handler refreshes them. When greeting stops, the document events are
      // removed and IsAboutGreet is reset. The change is raised last, so Legacy's
      // MaybeChooseRecents sees the new state.
      protected set
      {
        if ( m_greeting != value )
        {
          m_greeting = value;

          if ( m_greeting )   // listen for doc changes while the greet is open, so “Recents” stays current
          {
            RhinoDoc.BeginOpenDocument += OnBeginOpenDocument;
            RhinoDoc.NewDocument += OnDocumentOpenedOrCreated;
            GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseRecents));
            if ( m_templatesSettled )
            {
              GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseTemplate));
            }
          }
          else
          {
            RhinoDoc.NewDocument -= OnDocumentOpenedOrCreated;
            RhinoDoc.BeginOpenDocument -= OnBeginOpenDocument;
            IsAboutGreet = false;  // let the next open land on its home page
          }

          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected volatile bool m_greeting;

    public bool IsOpening
    {
      get => m_opening;
      // IsWorking and CanCloseGreet depend on this flag, so they are raised together with it.
      protected set
      {
        if ( m_opening != value )
        {
          m_opening = value;
          GetApp().Invoke(() =>
          {
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsWorking));
            OnPropertyChanged(nameof(CanCloseGreet));
          });
        }
      }
    }

    public GreetFile OpeningFile
    {
      get => m_openingFile;
      protected set
      {
        // The comparison is by reference, so a new GreetFile for the same path still counts as a
        // change.
        if ( !ReferenceEquals(m_openingFile, value) )
        {
          m_openingFile = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected volatile bool m_opening;
    protected volatile GreetFile m_openingFile;

    /// <summary>
    /// True until Rhino is ready, and again while a file is opening.
    /// </summary>
    public bool IsWorking => !IsRhinoReady || IsOpening;

    public bool IsFullHeight
    {
      get => m_fullHeight;
      set
      {
        if ( m_fullHeight != value )
        {
          m_fullHeight = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }

    public bool IsMaskingLicenseInfo
    {
      get => m_maskLicense;
      set
      {
        if ( m_maskLicense != value )
        {
          m_maskLicense = value;
          GetApp().Invoke(() => OnPropertyChanged());
          RefreshLicenseInfo();
        }
      }
    }

    public bool IsMaskingProductInfo
    {
      get => m_maskProduct;
      set
      {
        if ( m_maskProduct != value )
        {
          m_maskProduct = value;
          GetApp().Invoke(() => OnPropertyChanged());
          RefreshProductInfo();
        }
      }
    }

    public bool OpenEmptyDocument
    {
      get => m_openEmptyDoc;
      set
      {
        if ( m_openEmptyDoc != value )
        {
          m_openEmptyDoc = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected bool m_openEmptyDoc;

    public GreetFiles Templates => m_templates;
    public GreetFiles Recents => m_recents;

    public GreetFile SelectedTemplate
    {
      get => m_selectedTemplate;
      set
      {
        if ( !Equals(m_selectedTemplate, value) )
        {
          m_selectedTemplate = value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected GreetFile m_selectedTemplate;

    public int ExpectedPlugins
    {
      get => m_expectedPlugs;
      protected set
      {
        if ( m_expectedPlugs != value )
        {
          // A negative count is stored as 0.
          m_expectedPlugs = value < 0 ? 0 : value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }
    protected int m_expectedPlugs;
    protected int m_loadedPlugs;

    public string StatusMessage
    {
      get => m_message;
      protected set
      {
        // Null is stored as empty, so StatusMessage never returns null.
        string t = value ?? string.Empty;
        if ( m_message != t )
        {
          m_message = t;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }

    public int LoadProgress
    {
      get => m_loadProg;
      protected set
      {
        if ( m_loadProg != value )
        {
          // A negative value is stored as 0.
          m_loadProg = value < 0 ? 0 : value;
          GetApp().Invoke(() => OnPropertyChanged());
        }
      }
    }

    public Image Avatar
    {
      get => m_avatar;
      protected set
      {
        // Raised on every set, even when the same image is assigned again.
        m_avatar = value;
        GetApp().Invoke(() => OnPropertyChanged());
      }
    }
    protected Image m_avatar;

    public bool IsUpdateAvailable
    {
      get
      {
        // The first read calls the native check and keeps the answer in m_hasUpdate, so later
        // reads make no native call.
        if ( !m_hasUpdate.HasValue )
        {
          bool available = false;
          RHC_CRhCheckForUpdatesInfo(ref available, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
          m_hasUpdate = available;
        }
        return m_hasUpdate.Value;
      }
    }
    /// <summary>
    /// Each of these caches its query in a nullable field. RefreshLicenseInfo sets those fields
    /// back to null, so the next read asks RhinoApp again.
    /// </summary>
    public bool IsLoggedIntoRhinoAccounts => (m_isLoggedIntoAccount ?? (m_isLoggedIntoAccount = RhinoApp.UserIsLoggedIn)).Value;
    public bool IsLicensedByCloudZoo => (m_isLicensedByCloudZ ?? (m_isLicensedByCloudZ = RhinoApp.IsCloudZooNode)).Value;
    public bool IsLicensedByLanZoo => (m_isLicensedByLanZ ?? (m_isLicensedByLanZ = CheckLanZooLicense())).Value;
    /// <summary>
    /// Local means neither Cloud Zoo nor LAN Zoo.
    /// </summary>
    public bool IsLicensedLocally => !IsLicensedByCloudZoo && !IsLicensedByLanZoo;
    /// <summary>
    /// A Cloud Zoo license counts as personal when the organization name is empty and as a team
    /// license otherwise.
    /// </summary>
    public bool IsCloudZooPersonal => IsLicensedByCloudZoo && string.IsNullOrEmpty(CloudZooTeamName);
    public bool IsCloudZooTeam => IsLicensedByCloudZoo && !string.IsNullOrEmpty(CloudZooTeamName);
    public string CloudZooTeamName => m_cloudZooTeam ?? (m_cloudZooTeam = RhinoApp.LicenseUserOrganization);
    public string LanZooServer => m_lanZooServer ?? (m_lanZooServer = GetLanZooServerName());
    public string AccountText => m_accountText ?? GetAccountText();
    public ProductLicense ProductLicense => (m_lic ?? (m_lic = GetProductLicense())).Value;
    public string ProductLicenseText => m_licText ?? (m_licText = GetProductLicenseText());
    /// <summary>
    /// Takes the year from the local clock on each read.
    /// </summary>
    public string ProductCopyrightText => string.Format(Localization.LocalizeString("Copyright 1993-{0} Example Software Group", 64), DateTime.Now.Year);
    public string ProductBuildText => m_prodBuildText ?? (m_prodBuildText = GetProductBuildText());
    public string ProductVersionText => m_prodVersionText ?? (m_prodVersionText = GetProductVersionText());
    public string ProductKindText => m_prodKindText ?? (m_prodKindText = GetProductKindText());
    /// <summary>
    /// Masking is fixed when the text is built. Toggling IsMaskingProductInfo calls
    /// RefreshProductInfo, which clears this cache.
    /// </summary>
    public string ProductSerialText => m_prodSerialText ?? (m_prodSerialText = GetSerialNumberText(m_maskProduct));
    /// <summary>
    /// GetExpireProgress returns -1 for licenses that do not expire, so any value of 0 or more
    /// means the license expires.
    /// </summary>
    public bool LicenseExpires => ExpireProgress >= 0f;
    public ExpireWarning ExpireWarning => (m_licExpireWarn ?? (m_licExpireWarn = GetExpireWarning())).Value;
    public float ExpireProgress => (m_licExpireProg ?? (m_licExpireProg = GetExpireProgress())).Value;
    public string ExpireProgressText => m_licExpireText ?? (m_licExpireText = GetExpireProgressText());

    public bool ListsGrasshopperRecents
    {
      get => m_ghRecents;
      set
      {
        if ( m_ghRecents != value )
        {
          m_ghRecents = value;
          // The recent-file list is refreshed at once, so Grasshopper files appear or disappear;
          // the task is not awaited.
          TryRefreshModeAsync(UtilityMode.ChooseRecents);
        }
      }
    }
    protected bool m_ghRecents;

    /// <summary>
    /// Goes through TryGetPreferredTemplate, so a pending choice counts and a missing file does
    /// not.
    /// </summary>
    public bool HasPreferredTemplate => TryGetPreferredTemplate(out _);

    /// <summary>
    /// No closing while a prompt is open. Otherwise closing is allowed on Windows and macOS, and
    /// elsewhere only once the main window shows or a file is opening.
    /// </summary>
    public bool CanCloseGreet
      => !Prompting && (HostUtils.RunningOnWindows || HostUtils.RunningOnOSX || IsShowingRhino || IsOpening);
    /// <summary>
    /// Ending additionally needs the main window to be showing.
    /// </summary>
    public bool CanEndGreet => IsShowingRhino && CanCloseGreet;

    /// <summary>
    /// Search is offered only on the Utility page. The term goes to the templates in ChooseTemplate
    /// mode and to the recent files in any other mode.
    /// </summary>
    public bool CanSearch => Page == GreetPage.Utility;
    public bool HasSearchTerm => Mode == UtilityMode.ChooseTemplate ? Templates.HasSearchTerm : Recents.HasSearchTerm;
    public string SearchPlaceholderText => Mode == UtilityMode.ChooseTemplate ?
      Localization.LocalizeString("Search Templates", 79) :
      Localization.LocalizeString("Search Recent Files", 80);
    public string SearchTerm
    {
      get => Mode == UtilityMode.ChooseTemplate ? Templates.SearchTerm : Recents.SearchTerm;
      set
      {
        // Runs on the loop and raises both SearchTerm and HasSearchTerm after the list changes.
        GetApp().Invoke(() =>
        {
          if ( Mode == UtilityMode.ChooseTemplate )
          {
            Templates.SearchTerm = value;
          }
          else
          {
            Recents.SearchTerm = value;
          }
          OnPropertyChanged();
          OnPropertyChanged(nameof(HasSearchTerm));
        });
      }
    }

    public LegacyModel Legacy { get; }

    /// <summary>
    /// Plug-in id whose PersistentSettings hold the splash override keys.
    /// </summary>
    protected static readonly Guid s_legacySkinId = new Guid("22b59a32-7fa8-45a9-940c-8e04d58cb3a9");
    /// <summary>
    /// Application on macOS, Control elsewhere.
    /// </summary>
    protected static readonly Keys s_modif = HostUtils.RunningOnOSX ? Keys.Application : Keys.Control;

    //
    // Lifetime...
    //

    public void BindTo(Application app, PersistentSettings settings)
    {
      // app may be null, as in EndStartupEventLoop. In that case GetApp falls back to
      // Application.Instance.
      m_app = app;
      m_settings = settings;
      Animator.Instance.TargetApp = app;
    }

    public void BeginAsync(Application app, PersistentSettings settings)
    {
      // The warm-up refresh of templates and recent files runs only on the first call. The avatar
      // and Legacy loads start on every call.
      BindTo(app, settings);

      if ( !m_warmedUp )
      {
        m_warmedUp = true;
        try
        {
          BeginRefreshTemplates();
          GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseRecents));
        }
        catch ( Exception ex )
        {
          // Failures while starting the warm-up are reported and not rethrown to the skin.
          HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(BeginAsync)}", ex);
        }
      }

      RefreshAvatarAsync();
      Legacy.BeginAsync();
    }

    public void EndStartupEventLoop(Application app, PersistentSettings settings)
    {
      // keep the startup loop pumping until the main window shows, at most a minute...
      for ( int waited = 0; !IsShowingRhino && waited < 60000; waited += 2 )
      {
        app.RunIteration();
        Thread.Sleep(2);
      }

      // The app is unbound only if it is still the bound one, so a newer BindTo is left in place.
      if ( ReferenceEquals(m_app, app) )
      {
        BindTo(null, settings);
      }

      // ...then drain what is left for a short while
      for ( int drained = 0; drained < 250; drained += 2 )
      {
        app.RunIteration();
        Thread.Sleep(2);
      }
    }

    public void BeginGreeting()
    {
      // The opening state is reset first, so a new greeting starts without a leftover file.
      IsOpening = false;
      OpeningFile = null;
      IsGreeting = true;
    }

    public void EndGreeting()
    {
      // Ending requires the main window; the flags are left unchanged when it is not showing.
      if ( CanEndGreet )
      {
        IsGreeting = false;
      }
    }

    public void CloseGreeting()
    {
      // Closing follows CanCloseGreet, so nothing happens while a prompt is open.
      if ( CanCloseGreet )
      {
        IsGreeting = false;
      }
    }

    protected void BeginOpening(GreetFile file = null)
    {
      // A second open request while one is running is ignored.
      if ( IsOpening )
      {
        return;
      }

      // Once the main window shows, or outside the startup greet, the greet just closes. The
      // caller still posts the open command.
      if ( IsShowingRhino || !IsStartupGreet )
      {
        IsGreeting = false;
        return;
      }

      // On the startup greet before the window shows, the file and a status message are recorded.
      // OnRhinoIdleWaitForWindow ends the greet once the window appears.
      OpeningFile = file;
      IsOpening = true;
      RefreshMessage(file == null ?
        Localization.LocalizeString("Starting a new model...", 81) :
        string.Format(Localization.LocalizeString("Opening {0}...", 82), file.FileName));
    }

    //
    // Opening files...
    //

    private static List<FileFilter> BuildOpenFileFilters()
    {
      // The fixed Rhino and Grasshopper filters come first. Import plug-in filters follow, sorted
      // by name. An all-supported filter made of every distinct extension is then put at the
      // front.
      List<FileFilter> filters = new List<FileFilter>
      {
        new FileFilter(Localization.LocalizeString("Rhino 3D Models (*.3dm;*.3dx)", 83), ".3dm", ".3dx"),
        new FileFilter(Localization.LocalizeString("Rhino Backup 3D Model (*.3dmbak)", 86), ".3dmbak"),
        new FileFilter(Localization.LocalizeString("Rhino Worksessions (*.rws)", 84), ".rws"),
        new FileFilter(Localization.LocalizeString("Grasshopper Files (*.gh, *.ghx, *.ghz, *.ghautosave, *.ghbackup)", 85), ".gh", ".ghx", ".ghz", ".ghautosave", ".ghbackup"),
      };

      // add one filter for each file type an installed import plug-in reads...
      List<FileFilter> importers = new List<FileFilter>();
      try
      {
        foreach ( Guid id in PlugIn.GetInstalledPlugIns().Keys )
        {
          PlugInInfo info = PlugIn.GetPlugInInfo(id);
          if ( info == null || info.PlugInType != PlugInType.FileImport )
          {
            continue;
          }

          string[] descriptions = info.FileTypeDescriptions;
          string[] extensions = info.FileTypeExtensions;
          // Descriptions and extensions are paired by index up to the shorter array.
          for ( int i = 0; i < descriptions.Length && i < extensions.Length; i++ )
          {
            // Example: "*.dwg; *.dxf" gives ".dwg" and ".dxf". A bare "*" trims to an empty
            // string, which the length check drops.
            string[] exts = extensions[i]
              .Split(';')
              .Select(x => x.Trim().TrimStart('*'))
              .Where(x => x.Length > 1)
              .ToArray();
            if ( exts.Length > 0 )
            {
              importers.Add(new FileFilter(descriptions[i], exts));
            }
          }
        }
      }
      catch ( Exception ex )
      {
        // A failing plug-in query is reported, and the filters gathered so far are kept.
        HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(BuildOpenFileFilters)}", ex);
      }

      importers.Sort((l, r) => string.Compare(l.Name, r.Name, StringComparison.OrdinalIgnoreCase));
      filters.AddRange(importers);

      filters.Insert(0, new FileFilter(Localization.LocalizeString("All Supported Files (*.*)", 119), filters.SelectMany(f => f.Extensions).Distinct().ToArray()));
      return filters;
    }

    public void PromptOpenFile(RhinoGreet parent)
    {
      // TryBeginPrompt returns false while another prompt is open, and then no dialog appears.
      if ( !TryBeginPrompt() )
      {
        return;
      }

      string path;
      try
      {
        using ( Eto.Forms.OpenFileDialog dialog = new Eto.Forms.OpenFileDialog { MultiSelect = false, Title = Localization.LocalizeString("Open", 87) } )
        {
          foreach ( FileFilter filter in m_openFilters )
          {
            dialog.Filters.Add(filter);
          }
          dialog.CurrentFilterIndex = 0;

          // The dialog opens over the greet window when one is given, and over Rhino's main window
          // otherwise.
          Eto.Forms.DialogResult result = parent == null ? dialog.ShowDialog(RhinoEtoApp.MainWindow) : parent.ShowChildDialog(dialog);
          path = Eto.Forms.DialogResult.Ok == result ? dialog.FileName : string.Empty;
        }
      }
      finally
      {
        // The prompt ends before opening, so the open is not counted as a prompt.
        EndPrompt();
      }

      // A cancelled dialog leaves an empty path, so nothing opens.
      if ( string.IsNullOrWhiteSpace(path) || !File.Exists(path) )
      {
        return;
      }

      BeginOpening(GreetFile.NewRecent(path, DateTime.Now));
      m_scheduler.Post(() => OpenFromPath(path));
    }

    public void PromptImportFile()
    {
      // The greet closes first. The scheduled command makes sure a document is active, so _Import
      // has a target.
      IsGreeting = false;
      m_scheduler.Post(() =>
      {
        EnsureActiveDocument();
        RhinoApp.RunScript("_Import", false);
      });
    }

    public void OpenTemplate(double tolerance, UnitSystem units, Rhino.UI.DistanceDisplayMode display)
    {
      OpenTemplate(tolerance, units, display, null);
    }

    protected void OpenTemplate(double tolerance, UnitSystem units, Rhino.UI.DistanceDisplayMode display, GreetFile source)
    {
      BeginOpening(source);
      m_scheduler.Post(() =>
      {
        // Opens with no template and then applies the values in place. The false argument keeps
        // geometry unscaled when the units change, and the distance display is set through the
        // native call.
        RhinoDoc doc = RhinoGreetSkin.OpenDocumentFromTemplate(string.Empty);
        // If the open fails, none of the settings are applied.
        if ( doc == null )
        {
          return;
        }
        doc.AdjustModelUnitSystem(units, false);
        doc.ModelAbsoluteTolerance = tolerance;
        RHC_CRhinoDocProperties_SetDistanceDisplayMode(doc.RuntimeSerialNumber, (int) display, false);
      });
    }

    public void OpenTemplate(GreetFile template)
    {
      if ( template == null )
      {
        return;
      }

      // Dynamic templates carry settings but no file, so they take the settings path above.
      if ( GreetFile.IsDynamic(template) )
      {
        OpenTemplate(template.Tolerance, template.Units, template.DistanceDisplay, template);
        return;
      }

      // A file template must exist on disk; a missing file is ignored.
      if ( string.IsNullOrEmpty(template.Path) || !File.Exists(template.Path) )
      {
        return;
      }

      // the first template opened becomes the preferred one when none is set yet
      if ( !HasPreferredTemplate )
      {
        SetPreferredTemplate(template);
      }

      BeginOpening(template);
      string path = template.Path;
      m_scheduler.Post(() => RhinoGreetSkin.OpenDocumentFromTemplate(path));
    }

    public void EditTemplate(GreetFile template)
    {
      if ( template == null || string.IsNullOrEmpty(template.Path) || !File.Exists(template.Path) )
      {
        return;
      }

      // Opens the template file itself as a document rather than as the base of a new model.
      BeginOpening(template);
      string path = template.Path;
      m_scheduler.Post(() => OpenDocumentInteractive(path));
    }

    public void OpenRecent(GreetFile file)
    {
      if ( file == null || string.IsNullOrEmpty(file.Path) || !File.Exists(file.Path) )
      {
        return;
      }

      BeginOpening(file);
      string path = file.Path;
      m_scheduler.Post(() => OpenFromPath(path));
    }

    public void OpenPreferred()
    {
      // Does nothing when no preferred template resolves to an existing file.
      if ( TryGetPreferredTemplate(out string preferred) )
      {
        BeginOpening(null);
        m_scheduler.Post(() => RhinoGreetSkin.OpenDocumentFromTemplate(preferred));
      }
    }

    public void OpenSelectedTemplate()
    {
      GreetFile selected = m_selectedTemplate;
      if ( selected != null )
      {
        OpenTemplate(selected);
        return;
      }
      OpenEmpty();
    }

    public void SelectTemplate(int delta)
    {
      GreetFile[] templates = m_templates.ToArray();
      if ( templates.Length == 0 )
      {
        return;
      }

      // Example with 5 templates: none selected and delta -1 selects index 4. Index 3 with delta
      // +5 is clamped to 4. Index 0 with delta -1 stays 0.
      int index = m_selectedTemplate == null ? -1 : Array.IndexOf(templates, m_selectedTemplate);
      index = index < 0 ?
        (delta < 0 ? templates.Length - 1 : 0) :
        Math.Max(0, Math.Min(index + delta, templates.Length - 1));
      SelectedTemplate = templates[index];
    }

    public void OpenEmpty()
    {
      BeginOpening(null);
      // preferred may be null here; the scheduled command passes it to OpenDocumentFromTemplate
      // anyway.
      TryGetPreferredTemplate(out string preferred);
      m_scheduler.Post(() => RhinoGreetSkin.OpenDocumentFromTemplate(preferred));
    }

    public void SetPreferredTemplate(GreetFile file)
    {
      // The list is updated on the loop, and m_pendingPreferred lets TryGetPreferredTemplate
      // return the choice before the settings are written.
      GetApp().Invoke(() => m_templates.TogglePreferred(file));

      string path = file.Path;
      m_pendingPreferred = path;
      m_scheduler.Post(() =>
      {
        // our own settings change must not trigger another template refresh
        RhinoApp.AppSettingsChanged -= OnRhinoSettingsChanged;
        FileSettings.TemplateFile = path;
        RhinoApp.AppSettingsChanged += OnRhinoSettingsChanged;
        // The pending value is cleared only after the settings read back the same path; until then
        // it takes precedence over FileSettings.TemplateFile.
        if ( GreetFile.AreSamePath(FileSettings.TemplateFile, path) )
        {
          m_pendingPreferred = null;
        }
      });

      GetApp().Invoke(() => OnPropertyChanged(nameof(HasPreferredTemplate)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(CanEndGreet)));
    }

    public void TogglePin(GreetFile file)
    {
      // Acts on the templates in ChooseTemplate mode and on the recent files in any other mode.
      GetGreetFiles()?.TogglePin(file);
    }

    //
    // Links...
    //

    public void OpenExploreUrl()
    {
      OpenUrl("https://www.vendor.example/learn/?query=kind:%20jump_start&modal=null");
    }
    public void OpenForumUrl()
    {
      OpenUrl("https://forum.vendor.example/");
    }
    public void OpenLearnUrl()
    {
      OpenUrl("https://www.vendor.example/docs/guides/user-guide/");
    }
    public void OpenHelpUrl()
    {
      if ( HostUtils.RunningOnOSX )
      {
        OpenUrl("https://docs.vendor.example/rhino/8mac/help/en-us/information/welcome_to_rhinoceros.htm");
        return;
      }
      OpenUrl("https://docs.vendor.example/rhino/8/help/en-us/information/welcome_to_rhinoceros.htm");
    }
    public void OpenCitationsUrl()
    {
      OpenUrl("https://www.vendor.example/acknowledgments/");
    }
    public void OpenPrivacyPolicyUrl()
    {
      OpenUrl("https://www.vendor.example/en/privacy/new/");
    }
    public void OpenEULAUrl()
    {
      OpenUrl("https://www.vendor.example/6/eula/");
    }

    //
    // Clipboard...
    //

    protected static void SetClipboardText(string text)
    {
      // Runs on Rhino's UI thread, and the Clipboard is disposed once its text is set.
      RhinoApp.InvokeOnUiThread(new Action(() =>
      {
        using ( Clipboard clipboard = new Clipboard() )
        {
          clipboard.Text = text;
        }
      }));
    }

    public void CopyLicenseToClipboard()
    {
      StringBuilder sb = new StringBuilder();
      // The license text is trimmed and written with one trailing line break.
      sb.AppendLine(ProductLicenseText.Trim());
      SetClipboardText(sb.ToString());
    }

    public void CopyProductToClipboard()
    {
      StringBuilder sb = new StringBuilder();
      // The serial uses the cached ProductSerialText, so it is masked while product info is
      // masked.
      sb.AppendLine(ProductBuildText.Trim());
      sb.Append(ProductSerialText.Trim());
      SetClipboardText(sb.ToString());
    }

    public void CopyProductVersionToClipboard()
    {
      SetClipboardText(ProductVersionText);
    }

    public void CopySystemInfoToClipboard()
    {
      GetSystemInfoReport(SetClipboardText);
    }

    public string SystemInfoReport => GetSystemInfoText();

    public void GetSystemInfoReport(Action<string> done)
    {
      // With no bound app, the report is built inline and the callback runs on the caller's
      // thread.
      if ( m_app == null )
      {
        done(SystemInfoReport);
        return;
      }

      // gather the report with the scheduler, then hand it back on the event loop
      Application app = m_app;
      Schedule(() =>
      {
        string report = SystemInfoReport;
        app.AsyncInvoke(() => done(report));
      });
    }

    //
    // Menus...
    //

    public ContextMenu GetGreetFileMenu(GreetFile gf)
    {
      // Mode is read once when the menu is built. Pinning is always offered, and setting a default
      // only for templates.
      bool recents = UtilityMode.ChooseRecents == m_mode;

      ContextMenu menu = new ContextMenu();

      ButtonMenuItem item = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Toggle pin", 88),
        ToolTip = recents ?
          Localization.LocalizeString("Pin/unpin this file to the top", 89) :
          Localization.LocalizeString("Pin/unpin this template file to the top", 90),
      };
      item.Click += (s, e) => TogglePin(gf);
      menu.Items.Add(item);

      if ( recents )
      {
        return menu;
      }

      item = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Set as default", 91),
        ToolTip = string.Format(Localization.LocalizeString("Set as default template file used by \"{0}\" button", 92), ButtonNewText),
      };
      item.Click += (s, e) => SetPreferredTemplate(gf);
      menu.Items.Add(item);

      return menu;
    }

    public ContextMenu GetCopyProductMenu()
    {
      // In ChooseRecents mode only the combined item appears. Otherwise product info without the
      // installation line and the unmasked serial number can be copied separately.
      bool recents = UtilityMode.ChooseRecents == m_mode;

      ContextMenu menu = new ContextMenu();

      ButtonMenuItem item = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Copy Product and Serial", 93),
        ToolTip = Localization.LocalizeString("Copy both product info and serial number to clipboard", 94),
      };
      item.Click += (s, e) => CopyProductToClipboard();
      menu.Items.Add(item);

      if ( recents )
      {
        return menu;
      }

      item = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Copy Product Info", 95),
        ToolTip = Localization.LocalizeString("Copy only product info to clipboard", 96),
      };
      item.Click += (s, e) => SetClipboardText(GetProductBuildText(false));
      menu.Items.Add(item);

      item = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Copy Serial Number", 97),
        ToolTip = Localization.LocalizeString("Copy only serial number to clipboard", 98),
      };
      item.Click += (s, e) => SetClipboardText(RhinoApp.SerialNumber);
      menu.Items.Add(item);

      return menu;
    }

    //
    // Keyboard...
    //

    public bool HandleCommandKey(Keys keys, RhinoGreet parent)
    {
      // Returns true when the key was handled. Ctrl+N opens a new model on the Utility page only
      // when a preferred template exists, and Ctrl+O opens the file dialog on the Utility page.
      if ( keys <= Keys.None )
      {
        return false;
      }

      if ( HostUtils.RunningOnOSX )
      {
        return HandleMacCommandKey(keys);
      }

      switch ( keys )
      {
        case Keys.Control | Keys.N:
          if ( Page == GreetPage.Utility && HasPreferredTemplate )
          {
            OpenEmpty();
            return true;
          }
          break;
        case Keys.Control | Keys.O:
          if ( Page == GreetPage.Utility )
          {
            PromptOpenFile(parent);
            return true;
          }
          break;
      }
      return false;
    }

    protected bool HandleMacCommandKey(Keys keys)
    {
      // Arrow and Enter keys act only while choosing a template. Command with T or R switches the
      // page and the list, and Command+W closes the greet if allowed.
      bool choosingTemplate = Page == GreetPage.Utility && Mode == UtilityMode.ChooseTemplate;

      switch ( keys )
      {
        case Keys.Up:
        case Keys.Down:
          if ( choosingTemplate )
          {
            // Up moves the selection by -1 and Down by +1; SelectTemplate clamps the result at the
            // ends.
            SelectTemplate(Keys.Up == keys ? -1 : 1);
            return true;
          }
          break;
        case Keys.Enter:
          if ( choosingTemplate )
          {
            OpenSelectedTemplate();
            return true;
          }
          break;
        case Keys.Application | Keys.T:
          Page = GreetPage.Utility;
          Mode = UtilityMode.ChooseTemplate;
          return true;
        case Keys.Application | Keys.R:
          Page = GreetPage.Utility;
          Mode = UtilityMode.ChooseRecents;
          return true;
        case Keys.Application | Keys.W:
          // Returns true even when CloseGreeting refuses because a prompt is open.
          CloseGreeting();
          return true;
      }
      return false;
    }

    //
    // Skin notifications...
    //

    public void OnSkinHideSplash()
    {
      // The startup greet closes here unless a prompt is open.
      if ( IsStartupGreet && !Prompting )
      {
        IsGreeting = false;
      }
    }

    public void OnSkinMainFrameWindowCreated()
    {
    }

    public void OnSkinLicenseCheckCompleted()
    {
      RefreshMessage(Localization.LocalizeString("Rhino is Starting...", 99));
      // Runs after the license check, because the update prompt reads the settled license and
      // update state.
      Legacy.BeginUpdateCheck();
    }

    public void OnSkinBuiltInCommandsRegistered()
    {
    }

    public void OnSkinBeginLoadAtStartPlugIns(int expectedCount)
    {
      // Sets the progress total. The filters are rebuilt because the installed import plug-ins can
      // now be listed.
      ExpectedPlugins = expectedCount;
      m_openFilters = BuildOpenFileFilters();
    }

    public void OnSkinEndLoadAtStartPlugIns()
    {
      RefreshMessage(Localization.LocalizeString("Preparing viewports...", 100));
    }

    public void OnSkinBeginLoadPlugIn(string description)
    {
      m_loadedPlugs++;
      RefreshMessage(string.Format(Localization.LocalizeString("Rhino is loading plug-in: {0}", 101), description));
      if ( m_expectedPlugs > 0 )
      {
        // Example: with 8 expected, the second load gives 25.
        LoadProgress = Convert.ToInt32(m_loadedPlugs / Convert.ToSingle(m_expectedPlugs) * 100f);
      }
    }

    public void OnSkinEndLoadPlugIn()
    {
    }

    //
    // Event loop and commands...
    //

    public void InvokeOnEventLoop(Action action)
    {
      // Eto's Invoke runs the action on the loop and returns after it finishes.
      GetApp().Invoke(action);
    }

    public void PumpEventLoop()
    {
      GetApp().RunIteration();
    }

    protected Application GetApp()
    {
      // m_app is null before BindTo and after EndStartupEventLoop unbinds it.
      return m_app ?? Application.Instance;
    }

    protected void Schedule(Action command)
    {
      m_scheduler.Post(command);
    }

    protected void Exit()
    {
      m_scheduler.Post(() => RhinoApp.RunScript("_Exit", true));
    }

    protected void OpenFromPath(string path)
    {
      // The extension is lowercased, so ".GH" matches too. Grasshopper files go through command
      // scripts, after a check of the path and a check that a document is active.
      switch ( Path.GetExtension(path).ToLowerInvariant() )
      {
        case ".gh":
        // .gh and .ghx open with the Grasshopper command; the other Grasshopper formats use GH2.
        case ".ghx":
          if ( !IsScriptSafePath(path) )
          {
            return;
          }
          EnsureActiveDocument();
          RhinoApp.RunScript("!Grasshopper", false);
          RhinoApp.RunScript("!_-Grasshopper _Document _Open \"" + path + "\" _Enter", false);
          return;
        case ".ghz":
        case ".ghautosave":
        case ".ghbackup":
          if ( !IsScriptSafePath(path) )
          {
            return;
          }
          EnsureActiveDocument();
          RhinoApp.RunScript("!GH2", false);
          RhinoApp.RunScript("!_-GH2 _Open \"" + path + "\" _Enter", false);
          return;
        default:
          // Any other file opens as a Rhino document.
          OpenDocumentInteractive(path);
          return;
      }
    }

    // a path goes into a command script quoted, so it must not be able to close the quote or end the line
    protected static bool IsScriptSafePath(string path)
    {
      // Example: a path containing a double quote returns false, so OpenFromPath opens nothing.
      return path.IndexOfAny(new[] { '"', '\r', '\n' }) < 0;
    }

    protected static bool OpenDocumentInteractive(string path)
    {
      // An open document with this path is brought to the front instead of being opened again.
      RhinoDoc open = RhinoDoc.FromFilePath(path);
      if ( open != null )
      {
        open.BringToFront();
        return true;
      }

      if ( string.IsNullOrWhiteSpace(path) || !File.Exists(path) )
      {
        return false;
      }

      // Returns whether OpenInteractive produced a document.
      return RhinoDoc.OpenInteractive(path, out bool _) != null;
    }

    //
    // IModel...
    //

    void RhinoGreetState.IModel.Write(Utf8JsonWriter writer)
    {
    }

    void RhinoGreetState.IModel.Read(ref Utf8JsonReader reader)
    {
    }

    //
    // Serialization...
    //

    private void WriteModelState(Utf8JsonWriter writer)
    {
      // The mode is omitted when it is ChooseTemplate. The list keys use the prefixes that
      // ReadModelState matches.
      writer.WriteStartObject();

      if ( Mode != UtilityMode.ChooseTemplate )
      {
        writer.WriteNumber("mode", (int) Mode);
      }

      WriteGreetFiles(writer, "templates", m_templates);
      WriteGreetFiles(writer, "recents", m_recents);

      writer.WriteEndObject();
    }

    private void ReadModelState(ref Utf8JsonReader reader)
    {
      // Reads property names until the end of the object. After each name the reader is moved onto
      // its value, and names that are not listed are passed over.
      while ( reader.Read() && reader.TokenType != JsonTokenType.EndObject )
      {
        switch ( reader.TokenType )
        {
          case JsonTokenType.PropertyName:
            {
              string prop = reader.GetString();
              if ( !reader.Read() )
              {
                break;
              }
              switch ( prop )
              {
                case "mode":
                  // The stored number is cast back to UtilityMode, and the Mode setter raises the
                  // change and refreshes that list.
                  Mode = (UtilityMode) reader.GetInt32();
                  break;
                case "templates.search":
                  ReadGreetFiles(ref reader, Templates);
                  break;
                case "templates.pinned":
                  ReadPinnedFiles(ref reader, Templates);
                  break;
                case "recents.search":
                  ReadGreetFiles(ref reader, Recents);
                  break;
                case "recents.pinned":
                  ReadPinnedFiles(ref reader, Recents);
                  break;
              }
            }
            break;
        }
      }
    }
    private static void ReadGreetFiles(ref Utf8JsonReader reader, GreetFiles files)
    {
      // A null string value becomes an empty search term.
      files.SearchTerm = reader.GetString() ?? string.Empty;
    }

    private static void ReadPinnedFiles(ref Utf8JsonReader reader, GreetFiles files)
    {
      // Anything other than an array is ignored. Only non-empty strings are kept, and the whole
      // set goes to RestorePinned at once.
      if ( reader.TokenType != JsonTokenType.StartArray )
      {
        return;
      }

      List<string> pinned = new List<string>();
      while ( reader.Read() && reader.TokenType != JsonTokenType.EndArray )
      {
        if ( reader.TokenType == JsonTokenType.String )
        {
          string path = reader.GetString();
          if ( !string.IsNullOrEmpty(path) )
          {
            pinned.Add(path);
          }
        }
      }
      files.RestorePinned(pinned);
    }

    private static void WriteGreetFiles(Utf8JsonWriter writer, string prefix, GreetFiles files)
    {
      // Each key is written only when it has content: a search term, or at least one pinned file.
      // The pinned paths are written in list order.
      if ( files.HasSearchTerm )
      {
        writer.WriteString(prefix + ".search", files.SearchTerm);
      }

      if ( files.HasPinned )
      {
        writer.WriteStartArray(prefix + ".pinned");
        foreach ( GreetFile lf in files.Where(gf => gf.IsPinned) )
        {
          writer.WriteStringValue(lf.Path);
        }
        writer.WriteEndArray();
      }
    }

    private static CancellationToken NextToken(CancellationTokenSource source, out CancellationTokenSource dest)
    {
      // The old source is cancelled and disposed, and the new one is stored through dest. Callers
      // pass the same field as source and dest, so that field ends up holding the fresh source.
      source.Cancel();
      source.Dispose();

      dest = new CancellationTokenSource();
      return dest.Token;
    }

    private void OnRhinoInitialized(object sender, EventArgs e)
    {
      // Removes itself first, so this setup runs once.
      RhinoApp.Initialized -= OnRhinoInitialized;

      BeginRefreshTemplates();
      GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseRecents));
      m_openFilters = BuildOpenFileFilters();
      RhinoApp.Idle += OnRhinoIdleWaitForWindow;
      RhinoApp.AppSettingsChanged += OnRhinoSettingsChanged;
      m_scheduler.SetReady();
      IsRhinoReady = true;
      // Set before TryOpenStartupDocument, so the call can go ahead if the templates have already
      // settled.
      m_startupReady = true;
      TryOpenStartupDocument();
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsUpdateAvailable)));
    }

    private void OnRhinoIdleWaitForWindow(object sender, EventArgs e)
    {
      Window window = RhinoEtoApp.MainWindow;
      // Keeps waiting until the main window exists and is visible.
      if ( window == null || !window.Visible )
      {
        return;
      }

      RhinoApp.Idle -= OnRhinoIdleWaitForWindow;
      IsShowingRhino = true;

      // A file was asked for while the greet was up, so the greet ends once the window shows.
      if ( IsOpening )
      {
        // a file was asked for while the greet was up; once the main window shows, close the greet
        EndGreeting();
      }
    }

    private void OnRhinoSettingsChanged(object sender, EventArgs e)
    {
      // A settings change can move the template folder or file, so the templates are refreshed.
      GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseTemplate));
    }

    private void OnContentManagerRestoreContent(ContentManagerType type)
    {
      // Only the end of the template restore counts; after that the handler removes itself.
      if ( ContentManagerType.Templates == type )
      {
        ContentManager.EndRestoreContent -= OnContentManagerRestoreContent;
        m_templatesSettled = true;
        GetApp().InvokeAsync(async () =>
        {
          await TryRefreshModeAsync(UtilityMode.ChooseTemplate);
          TryOpenStartupDocument();   // the templates are restored now, so the open is safe to issue
        });
      }
    }
    protected void BeginRefreshTemplates()
    {
      // Waits for the event only when template content is still restoring and has not yet been
      // restored. The handler is removed before it is added, so a repeat call keeps a single
      // subscription.
      if ( !ContentManager.HasRestoredContent(ContentManagerType.Templates) && ContentManager.IsRestoringContent(ContentManagerType.Templates) )
      {
        ContentManager.EndRestoreContent -= OnContentManagerRestoreContent;
        ContentManager.EndRestoreContent += OnContentManagerRestoreContent;
      }
      else
      {
        // Otherwise the templates count as settled at once.
        ContentManager.EndRestoreContent -= OnContentManagerRestoreContent;
        m_templatesSettled = true;
        GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseTemplate));
      }
    }

    // opens the startup document once Rhino is ready and the templates have settled, whichever comes last
    protected void TryOpenStartupDocument()
    {
      // Needs all three: the empty-document option, Rhino ready, and templates settled.
      if ( !OpenEmptyDocument || !m_startupReady || !m_templatesSettled )
      {
        return;
      }

      // the two marks can land on different threads, so more than one caller can pass the check above;
      // only the first one opens a document
      if ( 0 != Interlocked.Exchange(ref m_openedStartupDoc, 1) )
      {
        return;
      }

      // startup stays null when no preferred template exists, and that null is passed on to the
      // open.
      TryGetPreferredTemplate(out string startup);

      // run the open on the UI thread
      GetApp().InvokeAsync(() => RhinoGreetSkin.OpenDocumentFromTemplate(startup));
    }
    private void OnLicenseStateChanged(object _1, LicenseStateChangedEventArgs _2)
    {
      // Each license change clears every cache that depends on the license and reloads the avatar.
      RefreshAccountInfo();
      RefreshProductInfo();
      RefreshLicenseInfo();
      RefreshAvatarAsync();
    }
    private void OnDocumentOpenedOrCreated(object _1, DocumentEventArgs e)
    {
      // Only documents with IsHeadless true are skipped; a null document continues.
      if ( e.Document?.IsHeadless == true )    // headless documents are not the user's models
      {
        return;
      }

      // Outside Windows, a document opening elsewhere closes the greet, unless a prompt is open or
      // the greet started the open itself.
      if ( !HostUtils.RunningOnWindows && !Prompting && !IsOpening )
      {
        IsGreeting = false;
      }

      GetApp().InvokeAsync(async () => await TryRefreshModeAsync(UtilityMode.ChooseRecents));
    }

    private void OnBeginOpenDocument(object sender, DocumentOpenEventArgs e)
    {
      if ( e.Merge || e.Reference )   // merged and referenced files do not open a model of their own
      {
        return;
      }
      OnDocumentOpenedOrCreated(sender, e);
    }
    protected async Task<Image> GetAvatarAsync()
    {
      // The avatar is loaded only for a logged-in Cloud Zoo license.
      if ( IsLoggedIntoRhinoAccounts && IsLicensedByCloudZoo )
      {
        // the avatar is fetched, copied and decoded off the event loop
        return await Task.Run<Image>(() =>
        {
          System.Drawing.Image avatar = RhinoApp.LoggedInUserAvatar;
          if ( avatar == null )
          {
            return null;
          }

          // The image is saved as PNG and read back, which turns the System.Drawing image into an
          // Eto bitmap.
          using ( MemoryStream ms = new MemoryStream() )
          {
            avatar.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            return Artist.Detach(new Eto.Drawing.Bitmap(ms), true);
          }
        });
      }
      return null;
    }
    protected GreetFiles GetGreetFiles()
    {
      // Any mode other than ChooseTemplate uses the recent files.
      if ( Mode != UtilityMode.ChooseTemplate )
      {
        return Recents;
      }
      return Templates;
    }
    protected async Task TryRefreshModeAsync(UtilityMode mode)
    {
      // Errors are reported instead of thrown, because callers start this without awaiting it.
      try
      {
        switch ( mode )
        {
          case UtilityMode.ChooseTemplate:
            {
              await RefreshTemplates(NextToken(m_tokensT, out m_tokensT));
            }
            break;
          case UtilityMode.ChooseRecents:
            {
              await RefreshRecents(NextToken(m_tokensR, out m_tokensR));
            }
            break;
        }
      }
      catch ( Exception ex )
      {
        HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(TryRefreshModeAsync)}({mode})", ex);
      }
    }

    protected async Task RefreshTemplates(CancellationToken token)
    {
      // find the standard template directory (the path value in the Advanced Settings)...
      string intdef = FileSettings.DefaultTemplateFolderForLanguageID(AppearanceSettings.LanguageIdentifier);
      string folder = !GreetFile.AreSamePath(FileSettings.TemplateFolder, intdef) ? FileSettings.TemplateFolder : m_cmgr.TargetContentPath;

      // find the user template directory...
      string user = GetUserTemplateFolder();

      // find (enumerate) all 3DM templates, search both locations...
      List<GreetFile> info = await Task.Run(() => GetTemplates(folder, user));
      // A newer refresh has cancelled this one, so its results are dropped.
      if ( token.IsCancellationRequested )
      {
        return;
      }

      // mark the default template...
      TryGetPreferredTemplate(out string pref);
      string preferred = pref ?? string.Empty;
      info.ForEach(f => f.MarkPreferred(f.IsSamePath(preferred)));

      // Raised directly: every caller in this file starts template refreshes through
      // GetApp().InvokeAsync or from OnModeChanged.
      OnPropertyChanged(nameof(HasPreferredTemplate));
      OnPropertyChanged(nameof(CanEndGreet));

      m_templates.Refresh(info);
      // The formatter supplies each template's settings line.
      await m_templates.LoadFileInfoAsync(m_formatter, token);
    }
    protected async Task RefreshRecents(CancellationToken token)
    {
      // The file scan runs off the loop. Recent files get no formatter.
      List<GreetFile> info = await Task.Run(() => GetRecents());
      if ( token.IsCancellationRequested )
      {
        return;
      }

      m_recents.Refresh(info);
      await m_recents.LoadFileInfoAsync(null, token);
    }
    protected async Task RefreshAvatarAsync()
    {
      Avatar = await GetAvatarAsync();
    }
    protected bool TryGetPreferredTemplate(out string path)
    {
      path = null;
      // The pending choice wins even when it points to a missing file. In that case the result is
      // false, even if the settings hold a valid path.
      string file = m_pendingPreferred ?? FileSettings.TemplateFile;
      if ( !string.IsNullOrEmpty(file) && File.Exists(file) )
      {
        path = file;
        return true;
      }
      return false;
    }
    protected static string GetUserTemplateFolder()
    {
      // only the Mac keeps a user "Template Files" folder beside the data directory...
      if ( !HostUtils.RunningOnOSX )
      {
        // Returns empty except on macOS, where the folder is "Template Files" beside the parent of
        // the data directory.
        return string.Empty;
      }

      string dataDir = RhinoApp.GetDataDirectory(true, false);
      string libRhino = !string.IsNullOrEmpty(dataDir) ? Path.GetDirectoryName(dataDir) ?? string.Empty : string.Empty;
      return !string.IsNullOrEmpty(libRhino) ? Path.Combine(libRhino, "Template Files") : string.Empty;
    }
    protected List<GreetFile> GetTemplates(params string[] folders)
    {
      List<GreetFile> result = new List<GreetFile>();
      HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      // Recomputed here so that files from the user folder can be marked custom.
      string user = GetUserTemplateFolder();   // files found here are marked custom

      foreach ( string folder in folders )
      {
        if ( !string.IsNullOrEmpty(folder) && Directory.Exists(folder) )
        {
          bool custom = !string.IsNullOrEmpty(user) && string.Equals(folder, user, StringComparison.OrdinalIgnoreCase);
          // Searches every subdirectory. A path already found in an earlier folder, compared by
          // full path ignoring case, is skipped.
          foreach ( string path in Directory.GetFiles(folder, "*.3dm", SearchOption.AllDirectories) )
          {
            if ( File.Exists(path) && paths.Add(Path.GetFullPath(path)) )
            {
              if ( !m_templates.TryGetGreetFile(path, out GreetFile lf) || lf == null )
              {
                lf = GreetFile.NewTemplate(path, File.GetLastWriteTime(path));
              }
              lf.MarkCustom(custom);
              result.Add(lf);
            }
          }
        }
      }

      return result;
    }
    /// <summary>
    /// Rhino files are numbered in the order the settings list them. Grasshopper recent files are
    /// added after them, reusing existing objects, and get no order number. Paths that no longer
    /// exist are skipped.
    /// </summary>
    protected List<GreetFile> GetRecents()
    {
      List<GreetFile> result = new List<GreetFile>();

      int order = 0;
      foreach ( string path in FileSettings.RecentlyOpenedFiles() )
      {
        if ( File.Exists(path) )
        {
          if ( !m_recents.TryGetGreetFile(path, out GreetFile lf) || lf == null )
          {
            lf = GreetFile.NewRecent(path, File.GetLastAccessTime(path));
          }
          lf.SetOrder(order++);
          result.Add(lf);
        }
      }

      if ( ListsGrasshopperRecents )
      {
        foreach ( GreetFile lf in FileRecents.EnumerateGrasshopper1().Concat(FileRecents.EnumerateGrasshopper2()) )
        {
          if ( File.Exists(lf.Path) )
          {
            if ( m_recents.TryGetGreetFile(lf.Path, out GreetFile match) )
            {
              result.Add(match);
            }
            else
            {
              result.Add(lf);
            }
          }
        }
      }

      return result;
    }
    protected void RefreshAccountInfo()
    {
      // Only the account text is cleared, and AccountText is raised so the UI reads it again.
      m_accountText = null;
      GetApp().Invoke(() => OnPropertyChanged(nameof(AccountText)));
    }
    protected void RefreshProductInfo()
    {
      // Clears every product and license cache, then raises each matching name on the loop.
      m_lic = null;
      m_licText = null;
      m_licExpireText = null;
      m_licExpireProg = null;
      m_licExpireWarn = null;
      m_prodBuildText = null;
      m_prodSerialText = null;
      GetApp().Invoke(() => OnPropertyChanged(nameof(ProductLicense)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ProductLicenseText)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(LicenseExpires)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ExpireProgressText)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ExpireProgress)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ExpireWarning)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ProductBuildText)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(ProductSerialText)));
    }
    protected void RefreshLicenseInfo()
    {
      // Clears the license-source caches, then raises every property derived from them.
      m_isLoggedIntoAccount = null;
      m_isLicensedByCloudZ = null;
      m_isLicensedByLanZ = null;
      m_cloudZooTeam = null;
      m_lanZooServer = null;
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsLoggedIntoRhinoAccounts)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsLicensedByCloudZoo)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsLicensedByLanZoo)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsLicensedLocally)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsCloudZooPersonal)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(IsCloudZooTeam)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(CloudZooTeamName)));
      GetApp().Invoke(() => OnPropertyChanged(nameof(LanZooServer)));
    }
    protected ProductLicense GetProductLicense()
    {
      // Cloud Zoo takes precedence over LAN Zoo, and Standalone is the fallback.
      if ( IsLicensedByCloudZoo )
      {
        return ProductLicense.ZooCloud;
      }
      if ( IsLicensedByLanZoo )
      {
        return ProductLicense.ZooLAN;
      }
      return ProductLicense.Standalone;
    }
    protected string GetProductLicenseText()
    {
      StringBuilder sb = new StringBuilder();
      // The header line is followed by one line for the license kind, then the login line for
      // Cloud Zoo.
      sb.AppendLine(Localization.LocalizeString("License Type", 102));
      if ( IsCloudZooTeam )
      {
        sb.AppendLine(string.Format(Localization.LocalizeString("Rhino Account: {0} Team", 103), CloudZooTeamName));
      }
      else if ( IsCloudZooPersonal )
      {
        sb.AppendLine(Localization.LocalizeString("Rhino Account: Personal", 104));
      }
      else if ( IsLicensedByLanZoo )
      {
        // a LAN Zoo may supply a server name...
        string svr = LanZooServer ?? String.Empty;
        if ( string.IsNullOrWhiteSpace(svr) )
        {
          sb.AppendLine(Localization.LocalizeString("LAN Zoo", 105));
        }
        else
        {
          sb.AppendLine(string.Format(Localization.LocalizeString("LAN Zoo: {0}", 106), svr));
        }
      }
      else
      {
        sb.AppendLine(Localization.LocalizeString("Standalone", 107));
      }

      if ( IsLoggedIntoRhinoAccounts && IsLicensedByCloudZoo )
      {
        // keep the part after the last " - " of the logged in name...
        string login = RhinoApp.LoggedInUserName ?? String.Empty;
        int lastIndexOf = login.LastIndexOf(" - ", StringComparison.Ordinal);
        // Example: "x - y" gives "y". A name without " - " is kept whole.
        string firstPart = lastIndexOf >= 0 ? login.Substring(lastIndexOf + 3) : login;
        sb.AppendLine(firstPart);
      }

      return sb.ToString();
    }
    protected async Task OnPageChanged()
    {
      // Each setter refreshes its caches only if the mask was actually off.
      IsMaskingLicenseInfo = true;
      IsMaskingProductInfo = true;
    }
    protected async Task OnModeChanged()
    {
      try
      {
        // Uses the same refresh as TryRefreshModeAsync. The search properties are raised
        // afterwards whether the refresh succeeded or failed.
        switch ( Mode )
        {
          case UtilityMode.ChooseTemplate:
            {
              await RefreshTemplates(NextToken(m_tokensT, out m_tokensT));
            }
            break;
          case UtilityMode.ChooseRecents:
            {
              await RefreshRecents(NextToken(m_tokensR, out m_tokensR));
            }
            break;
        }
      }
      catch ( Exception ex )
      {
        HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.OnModeChanged({m_mode})", ex);
      }

      OnPropertyChanged(nameof(SearchPlaceholderText));
      OnPropertyChanged(nameof(SearchTerm));
      OnPropertyChanged(nameof(HasSearchTerm));
      OnPropertyChanged(nameof(CanSearch));
    }
    /// <summary>
    /// Runs on a pool thread. It is true for evaluation installs, or for an expiring license with
    /// fewer than 22 days left.
    /// </summary>
    protected async Task<bool> CheckLicenseTimed() => await Task.Run(() =>
      RhinoApp.InstallationType == Installation.Evaluation ||
      RhinoApp.InstallationType == Installation.EvaluationTimed ||
      (RhinoApp.LicenseExpires && RhinoApp.DaysUntilExpiration < 22));

    protected void RefreshMessage(string message)
    {
      StatusMessage = message;
      // Runs one loop iteration so the message can show during synchronous startup work.
      PumpEventLoop();
    }
    protected static ProductBuild GetProductKind()
    {
      // Fixed to Commercial, so GetProductKindText takes the version branch.
      return ProductBuild.Commercial;
    }
    protected static string GetAccountText()
    {
      return RhinoApp.LicenseUserName;
    }
    protected static string GetProductKindText()
    {
      switch ( GetProductKind() )
      {
        case ProductBuild.WIP:
          return Localization.LocalizeString("Work In Progress", 108);
        case ProductBuild.BETA:
          return Localization.LocalizeString("BETA", 109);
        case ProductBuild.Commercial:
        default:
          // Example: major version 8 with service release 2 gives "Version 8 SR2". Service release
          // 0 gives "Version 8".
          StringBuilder sb = new StringBuilder(Localization.LocalizeString("Version", 110));
          sb.Append(' ');
          sb.Append(RhinoApp.Version.Major);
          if ( RhinoApp.ExeServiceRelease > 0 )
          {
            sb.Append(" SR");
            sb.Append(RhinoApp.ExeServiceRelease);
          }
          return sb.ToString();
      }
    }
    protected static string GetProductVersionText()
    {
      StringBuilder sb = new StringBuilder();
      DateTime dt = RhinoApp.BuildDate;

      // A build date of DateTime.MinValue is reported as a developer build.
      if ( DateTime.MinValue == dt )
      {
        sb.Append(Localization.LocalizeString("Developer Build", 111));
      }
      else
      {
        Version version = RhinoApp.Version;
        sb.Append(version.Major);
        sb.Append('.');
        sb.Append(version.Minor);
        sb.Append('.');
        sb.Append(version.Build);
        sb.Append('.');
        // The revision is padded to five digits: revision 42 prints as "00042".
        sb.Append(version.Revision.ToString("D5"));
        sb.Append(", ");
        sb.Append(GetShortDateString(dt));
      }

      return sb.ToString();
    }
    /// <summary>
    /// With extened false, the installation type line is left out; Copy Product Info uses that
    /// form.
    /// </summary>
    protected static string GetProductBuildText(bool extened = true)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(GetProductKindText());
      sb.Append(" (");
      sb.Append(GetProductVersionText());
      sb.Append(')');
      if ( extened )
      {
        sb.AppendLine();
        sb.Append(RhinoApp.InstallationTypeString);
      }
      return sb.ToString();
    }
    protected static string GetSerialNumberText(bool mask)
    {
      string sn = RhinoApp.SerialNumber;
      // With no serial, returns the same lease or retrieving message that ProductInfoText uses.
      if ( string.IsNullOrEmpty(sn) )
      {
        return RhinoApp.IsCloudZooNode ?
          Localization.LocalizeString("Invalid License Lease", 112) :
          Localization.LocalizeString("Retrieving license...", 113);
      }

      StringBuilder sb = new StringBuilder();
      sb.AppendLine(Localization.LocalizeString("Serial Number", 114));
      // Masking replaces the whole serial with three asterisks.
      sb.Append(mask ? "***" : sn);
      return sb.ToString();
    }
    protected static string GetExpireProgressText()
    {
      int days = RhinoApp.DaysUntilExpiration;
      // 0 days gives "License Expired", 1 gives "Expires Tomorrow", and any other count gives the
      // full expiry sentence.
      if ( days == 0 )
      {
        return Localization.LocalizeString("License Expired", 115);
      }

      if ( 1 == days )
      {
        return Localization.LocalizeString("Expires Tomorrow", 116);
      }

      return string.Format(Localization.LocalizeString("Expires in {0} days\nWhen expired, Rhino will not save your work.", 117), days);
    }
    protected static ExpireWarning GetExpireWarning()
    {
      int dt = RhinoApp.DaysUntilExpiration;
      // Below 4 days is LastCall, below 15 is Warn, and everything else is Inform.
      if ( dt < 4 )
      {
        return ExpireWarning.LastCall;
      }

      if ( dt < 15 )
      {
        return ExpireWarning.Warn;
      }

      return ExpireWarning.Inform;
    }
    protected static float GetExpireProgress()
    {
      if ( RhinoApp.LicenseExpires )
      {
        // Divided by a 90-day scale and not clamped: 45 days gives 0.5 and 180 gives 2.0.
        return RhinoApp.DaysUntilExpiration / 90f;
      }

      return -1f;
    }
    protected static Version GetRhinoFileVersion()
    {
      Process pc = Process.GetCurrentProcess();
      // Reads the file version of the process's first module; returns null when that has no file
      // version.
      FileVersionInfo fvi = pc.Modules[0].FileVersionInfo;
      if ( null != fvi && null != fvi.FileVersion )
      {
        return new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
      }
      return null;
    }
    protected static string GetSystemInfoText()
    {
      // The holder is disposed after the native text has been copied out with ToString.
      using ( StringHolder sh = new StringHolder() )
      {
        RHC_CRhinoApp_GetSystemInformation(sh.NonConstPointer());
        return sh.ToString();
      }
    }
    protected static bool CheckLanZooLicense()
    {
      LicenseType? lt = GetCurrentLicenseType();
      if ( lt.HasValue )
      {
        // The three network license types count as LAN Zoo; an unknown type counts as false.
        switch ( lt.GetValueOrDefault() )
        {
          case LicenseType.Network:
          case LicenseType.NetworkLoanedOut:
          case LicenseType.NetworkCheckedOut:
            return true;
        }
      }
      return false;
    }
    protected static void EnsureActiveDocument()
    {
      // Opens an empty document when none is active, so the scripts that follow have one.
      if ( RhinoDoc.ActiveDoc == null )
      {
        RhinoGreetSkin.OpenDocumentFromTemplate(string.Empty);
      }
    }
    protected static void OpenUrl(string url)
    {
      // UseShellExecute hands the address to the system's default handler.
      Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
    protected static LicenseType? GetCurrentLicenseType()
    {
      int lt = LicenseUtils.GetLicenseType(RhinoApp.CurrentRhinoId);
      // A negative type code becomes null.
      return lt < 0 ? (LicenseType?) null : (LicenseType) lt;
    }
    protected static string GetLanZooServerName()
    {
      try
      {
        return ZooCommon.ZooClientSettings.ZooServerName();
      }
      catch
      {
        // Any failure gives null. LanZooServer then caches nothing and queries again on its next
        // read.
        return null;
      }
    }
    protected static Guid GetPreviousRhinoId()
    {
      // Returns a fixed id only when the major version is 9, and Guid.Empty otherwise.
      if ( 9 == RhinoApp.Version.Major )
      {
        return new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
      }
      return Guid.Empty;
    }
    protected static string GetShortDateString(DateTime dt)
    {
      // Formats with the current culture's short date pattern.
      return dt.ToShortDateString();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
    {
      // A null or empty name is dropped. Callers use GetApp().Invoke when they need the event
      // raised on the loop.
      if ( string.IsNullOrEmpty(propName) ) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }
  }
}

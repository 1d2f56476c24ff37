/*
 * View model for the package publishing and project editing panel, built on PublisherAspect. The
 * base class gets its sub-aspects (identity, targets, servers, build path, tests) from the
 * Create…Aspect overrides, and the nested subclasses supply localized tips and validation
 * messages. The Get…Message overrides give the status text for each build, test, load, publish and
 * save stage. A change to PackageAction is routed to OnPostPackageActionChanged, which swaps the
 * main button label. Base-class events are marshalled onto the Eto UI thread through InvokeEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Exposes localized labels, tips and commands for the publisher view. Tips for fields described
  /// as required use MessageKind.Error, and those described as optional use MessageKind.Warning.
  /// </summary>
  public class MainPublisherVM
    : PublisherAspect
    , IMainPublisher
  {
    protected readonly LaunchConfigs m_options;

    /// <summary>
    /// Package unique id aspect. Only the tip and the message texts are customised here, and
    /// validation stays in the base aspect.
    /// </summary>
    protected class BIdUuid : BuildUniqueIdAspect
    {
      public BIdUuid()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Id", 228), Localization.LocalizeString("Required. This is set to both plugin package and assembly. It is a very bad idea to change this once your package is published.", 229)) )
      { }
      /// <summary>
      /// Text shown when the stored GUID differs from the one that was loaded.
      /// </summary>
      protected override string GetGuidChangedMessage()
      {
        return Localization.LocalizeString("Package Unique Id has been modified!", 230);
      }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Package unique id must be a valid GUID.", 231);
      }
    }

    /// <summary>
    /// Package icon set aspect. The tip describes two SVG icons, one for the light appearance and
    /// one for the dark.
    /// </summary>
    protected class BIdIcon : BuildImageSetAspect
    {
      public BIdIcon()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Icons", 232), Localization.LocalizeString("Required. Set of two package icons for light and dark appearance. Click to edit in SVG Editor. Use context menu to remove. Required for better package manager experience when published.", 448)))
      { }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Package image can not be empty and must be a valid SVG.", 1344);
      }
    }

    /// <summary>
    /// Package name aspect. The tip and the error text state the assembly-name character rules, and
    /// the check itself is done by the base aspect.
    /// </summary>
    protected class BIdName : BuildNameAspect
    {
      public BIdName()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Name", 235), Localization.LocalizeString("Required. This is how your plugin is known and is independent of the project file name. Must be a valid .NET assembly name. Alphanumeric characters, dots or underscores, and no spaces.", 236)))
      { }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Package name must be a valid .NET assembly name. Alphanumeric characters, dots or underscores, and no spaces.", 238);
      }
    }

    /// <summary>
    /// Description aspect. The tip and the error both end with a double quote character, which is
    /// the character being named as not allowed.
    /// </summary>
    protected class BIdDesc : BuildDescAspect
    {
      public BIdDesc()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Description", 239), Localization.LocalizeString("Required. Be specific and concise. Can not be empty or include \"", 240)))
      { }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Description can not be empty or include \"", 241);
      }
    }

    /// <summary>
    /// Optional keyword list, separated by semicolons, so its tip uses MessageKind.Warning.
    /// </summary>
    protected class BIdTags : BuildTagsAspect
    {
      public BIdTags()
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package Keywords", 1455), Localization.LocalizeString("Optional. Semicolon-separated (;) list of keywords to include in package manifest", 1456)))
      { }
      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Keywords must only include alphanumeric characters, dashes or underscores, and no spaces.", 1457);
      }
    }

    /// <summary>
    /// Version aspect with a separate error message for each of the Major, Minor and Patch fields.
    /// </summary>
    protected class BIdVers : BuildVersionAspect
    {
      public BIdVers()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Version", 242), Localization.LocalizeString("Major, Minor, and Patch are required and must be non-negative integers. PreRelease marks package as beta.", 243)))
      { }

      protected override string GetMajorErrorMessage()
      {
        return Localization.LocalizeString("Major must be non-negative integer and not larger than max integer.", 244);
      }

      protected override string GetMinorErrorMessage()
      {
        return Localization.LocalizeString("Minor must be non-negative integer and not larger than max integer.", 245);
      }

      protected override string GetPatchErrorMessage()
      {
        return Localization.LocalizeString("Patch must be non-negative integer and not larger than max integer.", 246);
      }
    }

    /// <summary>
    /// View model for the authors editing dialog, created by BIdAuth.CreateEditor. It keeps its own
    /// tip card and tip-dot flag, separate from those of the outer publisher.
    /// </summary>
    protected class BIdAuthEdit : BuildAuthorsEditorAspect, IMainAuthorsEditor
    {
      /// <summary>
      /// The setter compares references and raises PropertyChanged only when a different instance
      /// is assigned.
      /// </summary>
      public IEditorTipCard TipCard
      {
        get => m_tipCardVM;
        protected set
        {
          if (m_tipCardVM == value)
            return;
          m_tipCardVM = value;
          OnPropertyChanged(nameof(TipCard));
        }
      }

      /// <summary>
      /// Localized captions for the editor's selector, field labels and buttons, fixed once the
      /// instance is created.
      /// </summary>
      public string AuthorsSelectorTitle { get; protected set; }
        = Localization.LocalizeString("Authors", 249);
      public string AuthorsSelectorEmptyMessage { get; protected set; }
        = Localization.LocalizeString("No Authors. Click [+] to add and edit.", 640);

      public string AuthorEmailLabelText { get; protected set; }
        = Localization.LocalizeString("Email", 250);
      public string AuthorNameLabelText { get; protected set; }
        = Localization.LocalizeString("Name", 260);
      public string AuthorCompanyLabelText { get; protected set; }
        = Localization.LocalizeString("Company", 261);
      public string AuthorPhoneLabelText { get; protected set; }
        = Localization.LocalizeString("Phone", 262);
      public string AuthorAddressLabelText { get; protected set; }
        = Localization.LocalizeString("Address", 263);
      public string AuthorCountryLabelText { get; protected set; }
        = Localization.LocalizeString("Country", 264);
      public string AuthorUrlLabelText { get; protected set; }
        = Localization.LocalizeString("URL", 265);
      public string ApplyButtonText { get; protected set; }
        = Localization.LocalizeString("Apply", 266);
      public string CancelButtonText { get; protected set; }
        = Localization.LocalizeString("Cancel", 267);
      public string ShowTipDotsButtonTip { get; protected set; }
        = Localization.LocalizeString("Show or hide tip dots that provide help on build options.", 268);

      /// <summary>
      /// Raises PropertyChanged only on a real change, so a binding that writes back the same value
      /// does not loop.
      /// </summary>
      public bool ShowTipDots
      {
        get => m_showTips;
        set
        {
          if (m_showTips == value)
            return;
          m_showTips = value;
          OnPropertyChanged(nameof(ShowTipDots));
        }
      }

      /// <summary>
      /// Receives the owning authors aspect and passes it on to the base editor.
      /// </summary>
      public BIdAuthEdit(BIdAuth authors)
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Packaging Author(s)", 269), Localization.LocalizeString("Add or remove authors. Use fields to edit selected author information.", 270)), authors)
      {
        Title = Localization.LocalizeString("Edit Author(s)", 271);
      }

      /// <summary>
      /// Starts as an empty TipCardVM, so TipCard is never null unless it is set to null later.
      /// </summary>
      protected IEditorTipCard m_tipCardVM = new TipCardVM();
      protected bool m_showTips = true;

      /// <summary>
      /// Placeholder identity for a newly added author: a sample email and name, with the other
      /// five fields null.
      /// </summary>
      protected override PublisherIdentity GetNewPublisher()
      {
        return new PublisherIdentity("name@company.example", "name", null, null, null, null, null);
      }

    }

    /// <summary>
    /// Authors aspect for the package, which requires at least one valid author.
    /// </summary>
    protected class BIdAuth : BuildAuthorsAspect
    {
      public BIdAuth()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Author(s)", 272), Localization.LocalizeString("Required. Click edit to open dialog and add or remove authors. Click to \"Toggle Authors\" to select multiple.", 1470)))
      { }

      /// <summary>
      /// Passes this aspect in, so the editor works on this aspect's author list.
      /// </summary>
      protected override BuildAuthorsEditorAspect CreateEditor()
      {
        return new BIdAuthEdit(this);
      }

      protected override string GetNoAuthorTitle()
      {
        return Localization.LocalizeString("No Author", 275);
      }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Package must have at least one valid author.", 1471);
      }
    }

    protected class BIdCrgt : BuildCopyrightAspect
    {
      public BIdCrgt()
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package Copyright", 280), Localization.LocalizeString("Optional. This can be any kind of copyright message. Use the button to autofill with standard message created for selected author.", 281)))
      { }

      protected override string FormatCopyright(DateTime now, BuildAuthor author)
      {
        return string.Format("Copyright © {0} {1}", now.Year, author.Identity.Name);
      }

      protected override string FormatCopyright(DateTime now)
      {
        return string.Format("Copyright © {0}", now.Year);
      }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Copyright message can not include \"", 282);
      }
    }

    /// <summary>
    /// Optional license aspect. The error says the text cannot contain a double quote.
    /// </summary>
    protected class BIdLicn : BuildLicenseAspect
    {
      public BIdLicn()
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package License", 283), Localization.LocalizeString("Optional. This can be any kind of license name.", 284)))
      { }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("License can not include \"", 285);
      }
    }

    /// <summary>
    /// Optional package URL aspect with a single invalid-URL message.
    /// </summary>
    protected class BIdLink : BuildUrlAspect
    {
      public BIdLink()
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package URL", 286), Localization.LocalizeString("Optional. This is meant to be a direct web link to your package home page.", 287)))
      { }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Invalid package url.", 288);
      }
    }

    /// <summary>
    /// Composite identity aspect. Each factory override returns one of the localized sub-aspects
    /// declared above.
    /// </summary>
    protected class BIdentity : BuildIdentityAspect
    {
      protected override BuildUniqueIdAspect CreateGuidAspect()
      {
        return new BIdUuid();
      }

      protected override BuildImageSetAspect CreateImageSetAspect()
      {
        return new BIdIcon();
      }

      protected override BuildNameAspect CreateNameAspect()
      {
        return new BIdName();
      }

      protected override BuildDescAspect CreateDescAspect()
      {
        return new BIdDesc();
      }

      protected override BuildTagsAspect CreateTagsAspect()
      {
        return new BIdTags();
      }

      protected override BuildVersionAspect CreateVersionAspect()
      {
        return new BIdVers();
      }

      protected override BuildAuthorsAspect CreateAuthorAspect()
      {
        return new BIdAuth();
      }

      protected override BuildCopyrightAspect CreateCopyrightAspect()
      {
        return new BIdCrgt();
      }

      protected override BuildLicenseAspect CreateLicenseAspect()
      {
        return new BIdLicn();
      }

      protected override BuildUrlAspect CreateUriAspect()
      {
        return new BIdLink();
      }
    }

    /// <summary>
    /// Build target aspect. Its error text covers a failed query for available releases.
    /// </summary>
    protected class BTargets : BuildTargetsAspect
    {
      public BTargets()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Target API Version", 289), Localization.LocalizeString("Required. Build targets are queried from publicly available NuGet packages for Rhino and Grasshopper. This is the version of API your project will be compiled against. Plugin will work on newer Rhino versions but may not on older ones.", 291)))
      { }

      protected override string GetQueryErrorMessage()
      {
        return Localization.LocalizeString("Failed getting latest Rhino releases (build targets).", 292);
      }
    }

    /// <summary>
    /// Package server aspect. Its error text covers a failed query for the server list.
    /// </summary>
    protected class BDests : BuildServersAspect
    {
      public BDests()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Servers", 293), Localization.LocalizeString("Required to publish. Only used when signed in. Servers are Yak package repositories that package will be pushed to.", 294)))
      { }

      protected override string GetQueryErrorMessage()
      {
        return Localization.LocalizeString("Failed getting package servers.", 295);
      }
    }

    /// <summary>
    /// Output path aspect. The tip says the path may be absolute or relative to the project
    /// location.
    /// </summary>
    protected class BPaths : BuildPathAspect
    {
      public BPaths()
        : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Package Output Path", 301), Localization.LocalizeString("Build path can be absolute, or relative to project location. Build artifacts e.g. .RHP, .GHA, or .YAK files are placed here.", 308)))
      { }

      protected override string GetSelectPathPrompt()
      {
        return Localization.LocalizeString("Select Build Path", 309);
      }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Build path must be a non-empty valid relative or absolute directory path.", 300);
      }

      /// <summary>
      /// Both path aspects take their storage-site theme from the shared ThemeRegistry service.
      /// </summary>
      protected override StorageSiteTheme GetStorageSiteTheme()
      {
        return ThemeRegistry.Service.GetStorageSiteTheme();
      }
    }

    /// <summary>
    /// Tests path aspect. It is optional, so its tip uses MessageKind.Warning.
    /// </summary>
    protected class BTests : BuildTestsAspect
    {
      public BTests()
        : base(new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package Tests", 297), Localization.LocalizeString("When a directory of test scripts is set and check box is checked, all tests are ran after building package. Tests results are reported in Tests panel. Tests path can be absolute, or relative to project location.", 298)))
      { }

      protected override string GetSelectPathPrompt()
      {
        return Localization.LocalizeString("Select Tests Path", 299);
      }

      protected override string GetErrorMessage()
      {
        return Localization.LocalizeString("Tests path must be a non-empty valid relative or absolute directory path of test scripts.", 296);
      }

      protected override StorageSiteTheme GetStorageSiteTheme()
      {
        return ThemeRegistry.Service.GetStorageSiteTheme();
      }

      /// <summary>
      /// Runs the base path check first and returns its result and corrected path unchanged.
      /// </summary>
      protected override bool TryCheck(string path, out string corrected)
      {
        var res = base.TryCheck(path, out corrected);
        // Adds an error message under m_msgId stating that testing published packages is
        // unsupported under .NET Framework. It is pushed on every call, whatever the base check
        // found.
        Messages.Push(new Message(m_msgId, Localization.LocalizeString("Testing published packages is not supported under .NET Framework", 315), MessageKind.Error));
        return res;
      }
    }

    /// <summary>
    /// Tip card for the main panel. The setter compares references and notifies only when a
    /// different instance is assigned.
    /// </summary>
    public IEditorTipCard TipCard
    {
      get => m_tipCardVM;
      protected set
      {
        if (m_tipCardVM == value)
          return;
        m_tipCardVM = value;
        OnPropertyChanged(nameof(TipCard));
      }
    }

    /// <summary>
    /// Get-only and assigned once in the constructor. TryGetPackageActionsMenu builds a menu only
    /// when this is true.
    /// </summary>
    public bool SupportsPackageActions { get; }
    /// <summary>
    /// The two reveal-path tips. The constructor copies one of them into PathOpenButtonTip
    /// according to the target OS.
    /// </summary>
    protected string m_pathOpenTip = Localization.LocalizeString("Reveal Path in File Explorer", 310);
    protected string m_pathOpenTipMacOS = Localization.LocalizeString("Reveal Path in Finder", 311);
    protected IEditorTipCard m_tipCardVM = new TipCardVM();
    public string PackageButtonDefaultText { get; protected set; } = Localization.LocalizeString("Build Package", 314);
    public string PackageButtonTestText { get; protected set; } = Localization.LocalizeString("Build & Test", 342);
    public string PackageButtonLoadText { get; protected set; } = Localization.LocalizeString("Build & Load", 343);
    /// <summary>
    /// Vertical ellipsis glyph for the button that opens the package action menu.
    /// </summary>
    public string PackageActionButtonText { get; protected set; } = "⋮";
    /// <summary>
    /// Empty until the constructor assigns the default build label. It is later changed by
    /// OnPostPackageActionChanged.
    /// </summary>
    public string PackageButtonText { get; protected set; } = string.Empty;
    public string PublishButtonText { get; protected set; } = Localization.LocalizeString("Publish...", 320);
    public string SaveButtonText { get; protected set; } = Localization.LocalizeString("Save Changes", 323);
    public string GuidLabelText { get; protected set;} = Localization.LocalizeString("Id", 324);
    public string NameLabelText { get; protected set; } = Localization.LocalizeString("Name", 325);
    public string DescLabelText { get; protected set; } = Localization.LocalizeString("Description", 328);
    public string TagsLabelText { get; protected set; } = Localization.LocalizeString("Keywords", 1458);
    public string AuthorLabelText { get; protected set; } = Localization.LocalizeString("Author(s)", 330);
    public string AuthManageButtonTip { get; protected set; } = Localization.LocalizeString("Manage", 331);
    public string VersionLabelText { get; protected set; } = Localization.LocalizeString("Version", 332);
    public string VersionBetaOptionText { get; protected set; } = Localization.LocalizeString("PreRelease", 333);
    public string CopyrightLabelText { get; protected set; } = Localization.LocalizeString("Copyright", 334);
    public string CopyrightButtonTip { get; protected set; } = Localization.LocalizeString("Copyright ©", 335);
    public string LicenseLabelText { get; protected set; } = Localization.LocalizeString("License", 336);
    public string UrlLabelText { get; protected set; } = Localization.LocalizeString("URL", 337);
    public string DestinationLabelText { get; protected set; } = Localization.LocalizeString("Server", 1212);
    public string TargetLabelText { get; protected set; } = Localization.LocalizeString("Target", 338);
    public string BuildPathLabelText { get; protected set; } = Localization.LocalizeString("Path", 339);
    public string BuildPathPlaceholder { get; protected set; } = Localization.LocalizeString("Choose build path using Browse button, or type here", 340);
    public string TestsPathLabelText { get; protected set; } = Localization.LocalizeString("Tests", 341);
    public string PathBrowseButtonTip { get; protected set; } = Localization.LocalizeString("Choose path", 344);
    /// <summary>
    /// Filled in by the constructor from m_pathOpenTip or m_pathOpenTipMacOS.
    /// </summary>
    public string PathOpenButtonTip { get; protected set; } = string.Empty;
    public string ShowTipDotsButtonTip { get; protected set; } = Localization.LocalizeString("Show or hide tip dots that provide help on build options.", 345);
    /// <summary>
    /// Tip shown beside the version field.
    /// </summary>
    public ITipAspect VersionTip { get; protected set; }
      = new MessageTipVM(MessageKind.Warning, Localization.LocalizeString("Package Version", 247)
    , Localization.LocalizeString("This is the package version as it shows up on package server", 248));

    /// <summary>
    /// Help tip for the build, test and publish buttons. Its body joins two localized strings, and
    /// it also carries a link label and a link target.
    /// </summary>
    public ITipAspect ButtonsTip { get; protected set; }
      = new TipVM(MessageKind.Warning,
      Localization.LocalizeString("Build, Test, Publish", 348),
      Localization.LocalizeString("Build (or Build and Test) your package. Once built, click Publish to log in and push to selected package server. ", 349)
    + Localization.LocalizeString("Use Yak command line utility for advanced package management.", 1265),
      Localization.LocalizeString("Click to learn more", 1266),
      new Uri("https://docs.example/guides/yak/yak-cli-reference/"));
    /// <summary>
    /// Default titles: the publish title is assigned to Title in the constructor. The edit title is
    /// not used by the code shown here.
    /// </summary>
    protected string m_defaultPublishTitle = Localization.LocalizeString("Publish Package", 312);
    protected string m_defaultEditTitle = Localization.LocalizeString("Edit Project", 313);
    /// <summary>
    /// Backing field for EditTitle. It starts empty and the EditTitle setter keeps it from being
    /// null.
    /// </summary>
    protected string m_titleEdit = string.Empty;

    /// <summary>
    /// Title for the edit view, with change notification.
    /// </summary>
    public string EditTitle
    {
      get => m_titleEdit;
      protected set
      {
        // A null value is stored as an empty string, so assigning null when the title is already
        // empty raises no notification.
        var loc = value ?? string.Empty;
        if (m_titleEdit == loc)
          return;
        m_titleEdit = loc;
        OnPropertyChanged(nameof(EditTitle));
      }
    }
    /// <summary>
    /// Tip dots are shown by default.
    /// </summary>
    protected bool m_showTips = true;

    public bool ShowTipDots
    {
      get => m_showTips;
      set
      {
        if (m_showTips == value)
          return;
        m_showTips = value;
        OnPropertyChanged(nameof(ShowTipDots));
      }
    }

    /// <summary>
    /// Passes the launch options to the base publisher. It then sets the title, the OS-specific
    /// reveal tip, the action binding and the initial button label.
    /// </summary>
    public MainPublisherVM(LaunchConfigs options) : base(options)
    {
      Title = m_defaultPublishTitle;
      // Only TargetOS.Mac gets the Finder wording, and every other OS gets the File Explorer
      // wording.
      PathOpenButtonTip = RhinoCode.TargetOS == TargetOS.Mac ? m_pathOpenTipMacOS : m_pathOpenTip;
      // Events
      Bind(OnPostPackageActionChanged, this, nameof(PackageAction));
      // Gives the main button the plain build label, replacing the empty initializer. The handler
      // bound above swaps this label when PackageAction changes.
      PackageButtonText = PackageButtonDefaultText;
      // With this set to false, TryGetPackageActionsMenu returns false for this instance.
      SupportsPackageActions = false;
    }

    /// <summary>
    /// Reads an author list stored under the "publishers" key and uses it to replace the known
    /// publishers of the authors aspect.
    /// </summary>
    public void TryReadLegacy(IReader reader)
    {
      // If the key is absent, the known publishers are left as they are.
      if (reader.TryGetReader("publishers", out var pReader))
      {
        // The array reader is disposed at the end of the block.
        using var idsArray = pReader.ToArray<PublisherIdentity>();
        if (idsArray.TryReadArray(out var identities))
        {
          // Reset is only reached when the whole array was read, so a failed read leaves the
          // existing list untouched.
          Identity.Authors.KnownPublishers.Reset(identities);
        }
      }
    }

    /// <summary>
    /// Builds the drop-down menu of package actions. Each entry is a PackageActionCommand that sets
    /// PackageAction on this view model.
    /// </summary>
    public bool TryGetPackageActionsMenu(out IGroupMenu menu)
    {
      if (SupportsPackageActions)
      {
        var root = new CommandGroupMenu("editor.publisher.menu.actions", string.Empty);
        // The build-and-test entry is added only when CanTest is true. The load and build-only
        // entries are always added, in that order after it.
        if (CanTest)
        {
          var title = Localization.LocalizeString("Build && Test Package", 1481);
          var desc = Localization.LocalizeString("Build plugin package, load in Rhino and Grasshopper, and run tests.", 1503);
          root.Add(new CommandMenu(new PackageActionCommand(this, Rhino.Runtime.Code.Editor.Aspects.PackageAction.PackAndTest, title, desc)));
        }

        var loadTitle = Localization.LocalizeString("Build && Load Package", 1504);
        var loadDesc = Localization.LocalizeString("Build plugin package, and load in Rhino and Grasshopper for manual testing", 1505);
        root.Add(new CommandMenu(new PackageActionCommand(this, Rhino.Runtime.Code.Editor.Aspects.PackageAction.PackAndPreview, loadTitle, loadDesc)));

        var buildOnlyTitle = Localization.LocalizeString("Build Package", 1506);
        var buildOnlyDesc = Localization.LocalizeString("Just build the plugin package", 1507);
        root.Add(new CommandMenu(new PackageActionCommand(this, Rhino.Runtime.Code.Editor.Aspects.PackageAction.JustPack, buildOnlyTitle, buildOnlyDesc)));
        // Returns true together with a root menu holding two or three entries.
        menu = root;
        return true;
      }
      else
      {
        // If package actions are not supported, the out menu is null and the method returns false.
        menu = null;
        return false;
      }
    }

    /// <summary>
    /// Reports progress to this aspect's Messages. Every progress kind gets the same "Publishing
    /// Package" title.
    /// </summary>
    protected override ProgressReporter CreateProgressReporter(ProgressMessageKind kind)
    {
      return new StatusBoardProgressReporter(
        Messages,
        kind,
        Localization.LocalizeString("Publishing Package", 351)
        );
    }

    /// <summary>
    /// Factory overrides called by the base aspect: each returns the localized subclass declared
    /// above.
    /// </summary>
    protected override BuildIdentityAspect CreateBuildIdentityAspect()
    {
      return new BIdentity();
    }

    protected override BuildTargetsAspect CreateBuildTargetsAspect()
    {
      return new BTargets();
    }

    protected override BuildServersAspect CreateBuildServersAspect()
    {
      return new BDests();
    }

    protected override BuildTestsAspect CreateBuildTestsAspect()
    {
      return new BTests();
    }

    protected override BuildPathAspect CreateBuildPathAspect()
    {
      return new BPaths();
    }


    /// <summary>
    /// Status texts for the query, test, build, load, publish, authentication, connectivity and
    /// save stages. The build, load and publish arguments are not included in the text.
    /// </summary>
    protected override string GetTargetsQueryProgressMessage()
    {
      return Localization.LocalizeString("Getting Latest Rhino Releases", 352);
    }

    protected override string GetServersQueryProgressMessage()
    {
      return Localization.LocalizeString("Getting Package Servers", 353);
    }

    protected override string GetTestProgressMessage()
    {
      return Localization.LocalizeString("Running Tests", 354);
    }

    protected override string GetTestSuccessMessage()
    {
      return Localization.LocalizeString("Tests Passed", 363);
    }

    protected override string GetTestErrorMessage()
    {
      return Localization.LocalizeString("Tests Failed", 364);
    }

    protected override string GetBuildProgressMessage(ProjectPackageBuild a)
    {
      return Localization.LocalizeString("Building Package", 365);
    }

    protected override string GetBuildSuccessMessage(ProjectPackageBuild a)
    {
      return Localization.LocalizeString("Package Created Successfully", 366);
    }

    protected override string GetBuildErrorMessage()
    {
      return Localization.LocalizeString("Error Building Package", 368);
    }

    protected override string GetPreviewProgressMessage(ProjectPackageBuild build)
    {
      return Localization.LocalizeString("Loading Package", 1508);
    }

    protected override string GetPreviewSuccessMessage(ProjectPackageBuild build)
    {
      return Localization.LocalizeString("Package Loaded Successfully", 1509);
    }

    protected override string GetPreviewErrorMessage()
    {
      return Localization.LocalizeString("Error Loading Package", 1510);
    }

    protected override string GetPublishProgressMessage(ProjectPackageServer a)
    {
      return Localization.LocalizeString("Publishing Package", 369);
    }

    protected override string GetPublishSuccessMessage(ProjectPackageServer a)
    {
      return Localization.LocalizeString("Package Published Successfully", 370);
    }

    protected override string GetPublishErrorMessage()
    {
      return Localization.LocalizeString("Error Publishing Package", 371);
    }

    protected override string GetAuthErrorMessage()
    {
      return Localization.LocalizeString("Error Authenticating Package Server", 1213);
    }

    protected override string GetWebRequiredMessage()
    {
      return Localization.LocalizeString("Internet is required to build packages", 372);
    }

    protected override string GetSavedSuccessMessage()
    {
      return Localization.LocalizeString("Project Saved", 373);
    }

    protected override string GetSaveErrorMessage()
    {
      return Localization.LocalizeString("Error Saving Project", 374);
    }

    /// <summary>
    /// Runs the action on the UI thread through Eto's Application.Invoke, so property-change events
    /// raised from background work reach the bound controls.
    /// </summary>
    protected override void InvokeEvent(Action action)
    {
      Eto.Forms.Application.Instance.Invoke(action);
    }

    /// <summary>
    /// Sets the main button label from the selected PackageAction. For example, PackAndTest gives
    /// "Build &amp; Test".
    /// </summary>
    protected void OnPostPackageActionChanged()
    {
      switch (PackageAction)
      {
        case Rhino.Runtime.Code.Editor.Aspects.PackageAction.PackAndPreview:
          PackageButtonText = PackageButtonLoadText;
          break;

        case Rhino.Runtime.Code.Editor.Aspects.PackageAction.PackAndTest:
          PackageButtonText = PackageButtonTestText;
          break;

        case Rhino.Runtime.Code.Editor.Aspects.PackageAction.JustPack:
        // JustPack and any value not listed fall back to the default "Build Package" label.
        default:
          PackageButtonText = PackageButtonDefaultText;
          break;
      }
      // PackageButtonText has a plain setter with no notification, so the change is announced
      // here.
      OnPropertyChanged(nameof(PackageButtonText));
    }

    /// <summary>
    /// Menu command that selects a package action on its model without starting a build.
    /// </summary>
    protected class PackageActionCommand : AspectCommand<MainPublisherVM>
    {
      /// <summary>
      /// Action fixed at construction. Execute assigns it to the model.
      /// </summary>
      protected readonly Rhino.Runtime.Code.Editor.Aspects.PackageAction m_action;
      public PackageActionCommand(MainPublisherVM model, Rhino.Runtime.Code.Editor.Aspects.PackageAction action, string title, string desc) : base(model)
      {
        m_action = action;
        Title = title;
        Description = desc;
        CanExecute = true;
      }

      /// <summary>
      /// Sets the model's PackageAction and returns an already completed task. The label update
      /// follows from the binding set up in the constructor.
      /// </summary>
      public override Task Execute(CancellationToken token)
      {
        m_model.PackageAction = m_action;
        return Task.CompletedTask;
      }
    }
  }
}

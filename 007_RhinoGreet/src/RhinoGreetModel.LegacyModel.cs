/*
 * Builds the older splash layout's side of the greet view model. Two comparers order the template
 * and recent-file lists, and a formatter turns a template's settings into a one-line summary.
 * LegacyModel builds product, account and license text from RhinoApp. It also fetches marketing
 * settings, a card image, and news and tips feeds. Derived strings are cached in fields until
 * RefreshProductInfo sets them back to null, and every change is raised through the owning model's
 * Eto application. BeginAsync starts the network loads without waiting for them. License and
 * prompt actions go through the owner's exclusive prompt claim and its command scheduler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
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

using static RhinoGreet.Layers.Animator;
using static RhinoGreet.Models.LinkData;
using static RhinoGreet.Models.SplashSettings;

namespace RhinoGreet
{
  internal partial class RhinoGreetModel
  {
    /// <summary>
    /// Orders templates so that custom ones come before standard ones. The base comparer's
    /// TryCompare decides next, and file names decide last.
    /// </summary>
    private class TemplateComparer : GreetFileComparer
    {
      /// <summary>
      /// When both entries exist and differ in IsCustom, the custom one wins: a custom l against a
      /// standard r gives -1. Only when TryCompare returns false are the file names compared, and
      /// string.CompareTo compares them with the current culture.
      /// </summary>
      public override int Compare(GreetFile l, GreetFile r)
      {
        // custom templates, the user's own Template Files folder, sort ahead of the standard list...
        if ( l != null && r != null && l.IsCustom != r.IsCustom )
        {
          return l.IsCustom ? -1 : 1;
        }

        if ( TryCompare(l, r, out int rc) )
        {
          return rc;
        }

        return l.FileName.CompareTo(r.FileName);
      }
    }
    /// <summary>
    /// Orders recent files. TryCompare decides first, then nulls go last, then Rhino models come
    /// ahead of other files. Rhino models keep their Order and other files go newest first.
    /// </summary>
    private class RecentComparer : GreetFileComparer
    {
      public override int Compare(GreetFile l, GreetFile r)
      {
        if ( TryCompare(l, r, out int rc) )
        {
          return rc;
        }

        // Two nulls compare equal, and a null sorts after any real entry, so missing items end up
        // at the bottom.
        if ( l == null && r == null )
        {
          return 0;
        }
        if ( l == null )
        {
          return 1;
        }
        if ( r == null )
        {
          return -1;
        }

        // A Rhino model against any other file returns -1, so every Rhino model sorts ahead of,
        // for example, a Grasshopper entry.
        bool lhs = l.IsRhinoFile(), rhs = r.IsRhinoFile();
        if ( lhs != rhs )
        {
          return lhs ? -1 : 1;
        }

        if ( lhs )
        {
          // GetRecents numbers Rhino models in the sequence that FileSettings.RecentlyOpenedFiles
          // returns them, so comparing Order keeps that sequence.
          return l.Order.CompareTo(r.Order);
        }
        // The comparison is r against l, so a later Date sorts first: a file dated day 5 comes
        // before one dated day 3. Equal dates fall back to a case-insensitive path comparison,
        // which gives ties a fixed order.
        int dr = r.Date.CompareTo(l.Date);
        return dr == 0 ? string.Compare(l.Path, r.Path, StringComparison.OrdinalIgnoreCase) : dr;
      }
    }
    /// <summary>
    /// Passed to the template list's LoadFileInfoAsync; this override supplies the settings line
    /// shown for a template.
    /// </summary>
    protected class TemplateFormatter : GreetFileFormatter
    {
      /// <summary>
      /// Produces "Units: U, Tolerance: T, Distance: D" with localized labels. The tolerance double
      /// is appended with StringBuilder's default formatting, which follows the current culture.
      /// </summary>
      public override string GetDisplaySettings(Models.FileInfo.ModelSettings settings)
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(Localization.LocalizeString("Units: ", 6));
        sb.Append(settings.Units.ToString());
        sb.Append(", ");
        sb.Append(Localization.LocalizeString("Tolerance: ", 7));
        sb.Append(settings.Tolerance);
        sb.Append(", ");
        sb.Append(Localization.LocalizeString("Distance: ", 8));
        // Feet-and-inches mode gets a readable label in place of its enum name; every other mode
        // prints its enum name as is.
        if ( Rhino.UI.DistanceDisplayMode.FeetInches == settings.Display )
        {
          sb.Append("Feet & Inches");
        }
        else
        {
          sb.Append(settings.Display.ToString());
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// Created by the RhinoGreetModel constructor with that model as its owner, and reachable from
    /// it through the Legacy property.
    /// </summary>
    public class LegacyModel : INotifyPropertyChanged
    {
      /// <summary>
      /// Names a string setting in the skin plug-in's PersistentSettings. When that setting points
      /// to an existing JSON file, the file replaces the online splash settings.
      /// </summary>
      protected const string SPLASH_SETTINGS_OVERRIDE_KEY = "Rhino.Splash.SettingsOverride";
      /// <summary>
      /// Names a bool setting in the same PersistentSettings. False makes GetSplashSettingsAsync
      /// return the defaults without any request.
      /// </summary>
      protected const string SPLASH_CARD_VISIBILITY_OVERRIDE_KEY = "Rhino.Splash.ShowCards";
      /// <summary>
      /// Caps the entries that ParseFeed keeps; a feed with 40 entries yields 16.
      /// </summary>
      protected const int FEED_ITEM_LIMIT = 16;

      protected readonly RhinoGreetModel m_model;

      /// <summary>
      /// Holds the defaults until LoadMarcomAsync swaps in the loaded settings. The card getters
      /// below read through this field, so they give default answers until that swap.
      /// </summary>
      protected SplashSettings m_marcom = SplashSettings.Default;

      /// <summary>
      /// Starts empty and is replaced by LoadNewsAndTipsAsync. The replacement is never null,
      /// because GetLinkDataAsync returns an empty array on failure.
      /// </summary>
      protected IReadOnlyList<LinkData> m_news = Array.Empty<LinkData>();
      protected IReadOnlyList<LinkData> m_tips = Array.Empty<LinkData>();

      /// <summary>
      /// Lazy caches behind the matching properties: null means rebuild on the next read.
      /// RefreshProductInfo sets these fields back to null.
      /// </summary>
      protected string m_prodText;
      protected string m_splashVerText;
      protected string m_splashAccText;
      protected Image m_cardImage;
      protected Image m_cardHoverImage;
      protected bool m_showCard;
      /// <summary>
      /// Cached result of BuildLicenseStatus. It is cleared together with the text caches, so
      /// license and product text are rebuilt from the same RhinoApp state.
      /// </summary>
      protected LicenseInfo m_licInfo;

      /// <summary>
      /// Localized once here, then reused by SetPrompt each time a prompt is chosen.
      /// </summary>
      protected readonly string m_promptUpdateHeader = Localization.LocalizeString("An update is available.", 9);
      protected readonly string m_promptUpdateAction = Localization.LocalizeString("Install Now...", 10);
      protected readonly string m_promptTutorAction = Localization.LocalizeString("Getting Started Tutorials...", 11);

      public string NavBarNewText { get; protected set; } = Localization.LocalizeString("New", 12);
      public string NavBarAboutText { get; protected set; } = Localization.LocalizeString("About", 13);
      public string NavBarRecentText { get; protected set; } = Localization.LocalizeString("Recent", 14);
      public string NavBarOpenText { get; protected set; } = Localization.LocalizeString("Open...", 15);
      public string NavBarLicenseText { get; protected set; } = Localization.LocalizeString("License", 16);
      public string ButtonNewModelText { get; protected set; } = Localization.LocalizeString("New Model", 17);
      public string ButtonOpenOtherText { get; protected set; } = Localization.LocalizeString("Open Other...", 18);
      public string ButtonMoreInfoText { get; protected set; } = Localization.LocalizeString("More Info...", 19);
      public string ButtonBuyText { get; protected set; } = Localization.LocalizeString("I Love Rhino!\nI want to buy a license.", 20);
      public string ButtonEnterLicenseText { get; protected set; } = Localization.LocalizeString("Change my License Key", 21);
      public string ButtonValidateLicenseText { get; protected set; } = Localization.LocalizeString("Validate Now", 22);
      public string LicenseTrademarkText { get; protected set; } = Localization.LocalizeString("Rhinoceros is a registered trademark of Example Software Group. Rhino and PriviZa are trademarks of Example Software Group.", 23);
      public string LicenseOpenSourceText { get; protected set; } = Localization.LocalizeString("Rhino uses open source libraries. Learn more...", 24);
      public string TemplateHeader { get; protected set; } = Localization.LocalizeString("Templates:", 25);
      public string TemplateListHeader { get; protected set; } = Localization.LocalizeString("Standard templates", 26);
      public string TemplateCustomListHeader { get; protected set; } = Localization.LocalizeString("Custom templates", 118);
      public string TemplateDefaultText { get; protected set; } = Localization.LocalizeString("Default template", 27);
      public string TemplateMakeDefaultText { get; protected set; } = Localization.LocalizeString("Make default template", 28);
      public string TemplateHintTitle { get; protected set; } = Localization.LocalizeString("Select a default template.", 29);
      public string TemplateHintNotes { get; protected set; } = Localization.LocalizeString("Start modeling with units and tolerances set appropriately for your work.", 30);
      public string NewsHeader { get; protected set; } = Localization.LocalizeString("News:", 31);
      public string TipsHeader { get; protected set; } = Localization.LocalizeString("Tips:", 32);
      /// <summary>
      /// Stays empty until SetPrompt chooses an update or tutorial prompt.
      /// </summary>
      public string PromptHeader { get; protected set; } = string.Empty;
      public string PromptActionText { get; protected set; } = string.Empty;

      /// <summary>
      /// Hooks two triggers so the startup greet can switch to the Recents list. The triggers are
      /// the owner starting to greet and the recent-file count changing. They can arrive in either
      /// order, and MaybeChooseRecents rechecks every condition, so the order does not matter.
      /// </summary>
      public LegacyModel(RhinoGreetModel m)
      {
        m_model = m;
        m_model.PropertyChanged += (s, e) =>
        {
          if ( e.PropertyName == "IsGreeting" )
          {
            MaybeChooseRecents();
          }
        };
        m_model.Recents.PropertyChanged += (s, e) =>
        {
          if ( e.PropertyName == "Count" )
          {
            MaybeChooseRecents();
          }
        };
      }

      /// <summary>
      /// The assignment inside ?? builds the text once and then serves the cached copy. After
      /// RefreshProductInfo sets the field to null, the next read rebuilds it.
      /// </summary>
      public string ProductInfoText => m_prodText ?? (m_prodText = GetProductInfoText());
      /// <summary>
      /// Not cached here; it wraps the owner's ProductVersionText, which the owner caches, in
      /// parentheses.
      /// </summary>
      public string ProductInfoVersionText => $"({m_model.ProductVersionText})";
      public string SplashVersionText => m_splashVerText ?? (m_splashVerText = GetSplashVersionText());
      public string SplashAccountText => m_splashAccText ?? (m_splashAccText = GetSplashAccountText());
      public LicenseInfo LicenseStatus => m_licInfo ?? (m_licInfo = BuildLicenseStatus());

      /// <summary>
      /// Constant true in this class.
      /// </summary>
      public bool ShowNewsTips => true;
      public IReadOnlyList<LinkData> NewsLinks => m_news;
      public IReadOnlyList<LinkData> TipsLinks => m_tips;
      public bool ShowCard => m_showCard;
      /// <summary>
      /// These pass through to the current m_marcom, so their values change when LoadMarcomAsync
      /// replaces it. That is why LoadMarcomAsync raises a change for each of these names.
      /// </summary>
      public bool ShowCardLearnMore => m_marcom.GetShowLearnMore();
      public bool ShowGettingStarted => m_marcom.GetShowGettingStarted();
      public Image CardImage => m_cardImage;
      public Image CardHoverImage => m_cardHoverImage;
      public string CardLearnMoreLabel => m_marcom.GetShowLearnMoreLabel();
      public string CardLearnMoreUrl => m_marcom.GetMarcomClickUrl();
      public int CardHoverBorder => m_marcom.GetMarcomHoverBorder();

      /// <summary>
      /// Set only by SetPrompt. DoPrompt is false exactly when Prompt is None.
      /// </summary>
      public bool DoPrompt { get; protected set; }
      public PromptKind Prompt { get; protected set; }

      /// <summary>
      /// Starts the marketing and feed loads without awaiting them and returns a completed task at
      /// once. The caller therefore never waits on the network, and results arrive later as
      /// PropertyChanged events.
      /// </summary>
      public Task BeginAsync()
      {
        LoadMarcomAsync();
        LoadNewsAndTipsAsync();

        m_model.PropertyChanged += (s, e) =>
        {
          switch ( e.PropertyName )
          {
            // LegacyModel is nested in RhinoGreetModel, so these nameof expressions resolve to the
            // owner's properties. The strings therefore match the names the owner raises. A change
            // to any of them makes the cached product and account text stale.
            case nameof(IsMaskingProductInfo):
            case nameof(IsLicensedByCloudZoo):
            case nameof(IsLoggedIntoRhinoAccounts):
            case nameof(ProductVersionText):
            case nameof(ProductKindText):
              RefreshProductInfo();
              break;
          }
        };

        return Task.CompletedTask;
      }
      /// <summary>
      /// Does nothing when the settings give no click-through address or only whitespace.
      /// </summary>
      public void OpenMarcomLink()
      {
        string url = m_marcom.GetMarcomClickUrl();
        if ( !string.IsNullOrWhiteSpace(url) )
        {
          OpenUrl(url);
        }
      }
      /// <summary>
      /// A link from a feed opens only when it is non-blank and is an absolute http or https
      /// address. Anything else is ignored without a message.
      /// </summary>
      public void OpenNewsTipLink(string url)
      {
        if ( !string.IsNullOrWhiteSpace(url) && IsWebLink(url) )
        {
          OpenUrl(url);
        }
      }
      // feed entries link to web pages, so only absolute http and https addresses are opened
      private static bool IsWebLink(string url)
      {
        // The address is trimmed before parsing, so surrounding spaces are accepted. A relative
        // path, or a file or mailto scheme, fails the check.
        return Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri) &&
          (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
      }

      /// <summary>
      /// TryBeginPrompt returns false while another prompt holds the claim, so a second click does
      /// nothing. The dialog runs in a scheduled command. EndPrompt sits in finally so the claim is
      /// released even if the dialog throws; otherwise CanCloseGreet would stay false.
      /// </summary>
      public void EnterLicense()
      {
        if ( !m_model.TryBeginPrompt() )
        {
          return;
        }
        m_model.Schedule(() =>
        {
          try
          {
            RhinoApp.AskUserForRhinoLicense(true, RhinoApp.MainWindowHandle());
          }
          finally
          {
            m_model.EndPrompt();
          }
        });
      }
      /// <summary>
      /// Uses the same claim-and-schedule pattern as EnterLicense, but runs the ValidateLicense
      /// command script instead of the license dialog.
      /// </summary>
      public void ValidateLicense()
      {
        if ( !m_model.TryBeginPrompt() )
        {
          return;
        }
        m_model.Schedule(() =>
        {
          try
          {
            RhinoApp.RunScript("ValidateLicense", true);
          }
          finally
          {
            m_model.EndPrompt();
          }
        });
      }
      public void OpenBuyUrl()
      {
        OpenUrl("https://www.vendor.example/sales");
      }
      public void OpenOpenSourceUrl()
      {
        OpenUrl("http://www.vendor.example/opensource");
      }

      /// <summary>
      /// Runs on the Eto loop. The first read of IsUpdateAvailable calls the native update check
      /// and caches its answer. On macOS, or when no update is found, the tutorial prompt is chosen
      /// only for language identifier 1033 and only when the splash settings allow it. If neither
      /// applies, Prompt keeps its current value.
      /// </summary>
      public void BeginUpdateCheck()
      {
        m_model.GetApp().InvokeAsync(() =>
        {
          if ( m_model.IsUpdateAvailable && !HostUtils.RunningOnOSX )
          {
            SetPrompt(PromptKind.UpdateAvailable);
          }
          else
          {
            int langid = AppearanceSettings.LanguageIdentifier;
            if ( langid == 1033 && m_marcom.GetShowGettingStarted() )
            {
              SetPrompt(PromptKind.GettingStarted);
            }
          }
        });
      }
      /// <summary>
      /// UpdateAvailable asks the owner to Exit, which posts the _Exit command to the scheduler.
      /// GettingStarted opens the tutorials. None does nothing.
      /// </summary>
      public void InvokePromptAction()
      {
        switch ( Prompt )
        {
          case PromptKind.UpdateAvailable:
            m_model.Exit();
            break;
          case PromptKind.GettingStarted:
            OpenGettingStartedTutorials();
            break;
        }
      }
      /// <summary>
      /// The page opens immediately, but the counter update is posted to the scheduler so it runs
      /// with the other Rhino commands.
      /// </summary>
      protected void OpenGettingStartedTutorials()
      {
        OpenUrl("https://www.vendor.example/learn");
        m_model.Schedule(() =>
        {
          // A missing key counts as 0, so the first use stores 1 and the second stores 2.
          if ( !PersistentSettings.RhinoAppSettings.TryGetInteger("SplashLearnCounter", out int count) )
          {
            count = 0;
          }
          PersistentSettings.RhinoAppSettings.SetInteger("SplashLearnCounter", count + 1);
        });
      }
      /// <summary>
      /// All four prompt properties are set before any notification. They are then raised together
      /// in one Invoke, so a listener that reads one of them already sees the others updated.
      /// </summary>
      protected void SetPrompt(PromptKind kind)
      {
        Prompt = kind;
        DoPrompt = PromptKind.None != kind;

        // Only the update prompt has a header; GettingStarted shows just its action text, and None
        // clears both.
        PromptHeader = PromptKind.UpdateAvailable == kind ? m_promptUpdateHeader : string.Empty;
        switch ( kind )
        {
          case PromptKind.UpdateAvailable:
            PromptActionText = m_promptUpdateAction;
            break;
          case PromptKind.GettingStarted:
            PromptActionText = m_promptTutorAction;
            break;
          default:
            PromptActionText = string.Empty;
            break;
        }

        m_model.GetApp().Invoke(() =>
        {
          OnPropertyChanged(nameof(DoPrompt));
          OnPropertyChanged(nameof(Prompt));
          OnPropertyChanged(nameof(PromptHeader));
          OnPropertyChanged(nameof(PromptActionText));
        });
      }
      /// <summary>
      /// The caches are cleared before anything is raised, so listeners that read during the
      /// notification rebuild from current RhinoApp state. This is LegacyModel's own method,
      /// separate from the owner's RefreshProductInfo.
      /// </summary>
      protected void RefreshProductInfo()
      {
        m_prodText = null;
        m_licInfo = null;
        m_splashVerText = null;
        m_splashAccText = null;
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(ProductInfoText)));
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(LicenseStatus)));
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(SplashVersionText)));
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(SplashAccountText)));
      }
      /// <summary>
      /// Called from both triggers. Example: greeting starts with 0 recents, so nothing happens;
      /// when Count later becomes 3, Mode switches to ChooseRecents.
      /// </summary>
      protected void MaybeChooseRecents()
      {
        // the startup greet switches to 'Recents' once it is greeting and recents are available...
        if ( m_model.IsStartupGreet && m_model.IsGreeting && m_model.Recents.Count > 0 )
        {
          m_model.Mode = UtilityMode.ChooseRecents;
        }
      }
      /// <summary>
      /// Feeds the current RhinoApp license values into the static overload. GetProductKind decides
      /// whether the WIP branch applies.
      /// </summary>
      protected LicenseInfo BuildLicenseStatus()
      {
        return BuildLicenseStatus(GetProductKind(), RhinoApp.SerialNumber, RhinoApp.DaysUntilExpiration, RhinoApp.IsCloudZooNode, RhinoApp.LicenseExpires, RhinoApp.IsLicenseValidated);
      }
      /// <summary>
      /// Builds "&lt;kind&gt;  (&lt;version&gt;)" with two spaces before the parenthesis. Spaces
      /// inside the version become no-break spaces so that part does not wrap across lines.
      /// </summary>
      protected string GetSplashVersionText()
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(m_model.ProductKindText);
        sb.Append("  (");
        sb.Append(m_model.ProductVersionText.Replace(' ', '\x00A0'));
        sb.Append(')');
        return sb.ToString();
      }
      /// <summary>
      /// For Cloud Zoo, the text starts with the login line and user name, or a not-logged-in line.
      /// Otherwise it starts with the license user name, if there is one. Organization and
      /// installation type follow only when non-empty. TrimEnd drops the final line break.
      /// </summary>
      protected string GetSplashAccountText()
      {
        StringBuilder sb = new StringBuilder();
        if ( m_model.IsLicensedByCloudZoo )
        {
          if ( m_model.IsLoggedIntoRhinoAccounts )
          {
            sb.AppendLine(Localization.LocalizeString("Logged in as:", 33));
            sb.AppendLine(RhinoApp.LoggedInUserName);
          }
          else
          {
            sb.AppendLine(Localization.LocalizeString("You are not logged in.", 34));
          }
        }
        else
        {
          string user = RhinoApp.LicenseUserName;
          if ( !string.IsNullOrEmpty(user) )
          {
            sb.AppendLine(user);
          }
        }

        string org = RhinoApp.LicenseUserOrganization;
        if ( !string.IsNullOrEmpty(org) )
        {
          sb.AppendLine(org);
        }

        string inst = RhinoApp.InstallationTypeString;
        if ( !string.IsNullOrEmpty(inst) )
        {
          sb.AppendLine(inst);
        }

        return sb.ToString().TrimEnd();
      }
      /// <summary>
      /// Builds the About text line by line from the owner's cached state and RhinoApp. TrimEnd at
      /// the end removes the trailing line breaks and spaces that the parts leave behind.
      /// </summary>
      protected string GetProductInfoText()
      {
        StringBuilder sb = new StringBuilder();
        // The login line appears only for Cloud Zoo licenses.
        if ( m_model.IsLicensedByCloudZoo )
        {
          if ( m_model.IsLoggedIntoRhinoAccounts )
          {
            sb.Append(string.Format(Localization.LocalizeString("Logged in as {0}", 35), RhinoApp.LoggedInUserName));
          }
          else
          {
            sb.Append(Localization.LocalizeString("You are not logged in.", 36));
          }
          sb.AppendLine();
        }

        sb.Append(m_model.ProductKindText);
        sb.AppendLine();

        sb.Append(ProductInfoVersionText);
        sb.AppendLine();

        // Without a serial number, the text ends the license part with a status: an invalid lease
        // under Cloud Zoo, or still retrieving otherwise.
        string serial = RhinoApp.SerialNumber;
        if ( string.IsNullOrEmpty(serial) )
        {
          sb.Append(m_model.IsLicensedByCloudZoo ?
            Localization.LocalizeString("Invalid License Lease", 37) :
            Localization.LocalizeString("Retrieving license...", 38));
        }
        else
        {
          // Installation type is followed by a space and a line break. The serial line comes only
          // for non-Cloud Zoo licenses, masked while the owner masks product info.
          sb.Append(RhinoApp.InstallationTypeString);
          sb.Append(' ');
          sb.AppendLine();
          if ( !m_model.IsLicensedByCloudZoo )
          {
            // show if it's not zoo based
            sb.Append(string.Format(Localization.LocalizeString("SN: {0}", 39), m_model.IsMaskingProductInfo ? MaskSerialNumber(serial) : serial));
          }
        }
        if ( !m_model.IsLicensedByCloudZoo )
        {
          // nothing to give here if we are zoo based
          string userStr = RhinoApp.LicenseUserName;
          string orgStr = RhinoApp.LicenseUserOrganization;
          // Example: user "A" and organization "B" give "A, B"; only "B" gives "B"; neither leaves
          // an empty line, which the final TrimEnd removes.
          bool hasUser = !String.IsNullOrEmpty(userStr);
          bool hasOrg = !String.IsNullOrEmpty(orgStr);
          sb.AppendLine();
          if ( hasUser )
            sb.Append(userStr);
          if ( hasOrg )
          {
            if ( hasUser )
              sb.Append(", ");
            sb.Append(orgStr);
          }
        }

        return sb.ToString().TrimEnd();
      }
      /// <summary>
      /// Static, so the status comes only from the values passed in. There are three cases: a WIP
      /// build counts down over 45 days, an expiring license counts down over 30 days, and a
      /// permanent license is reported as valid, invalid or needing validation.
      /// </summary>
      protected static LicenseInfo BuildLicenseStatus(ProductBuild build, string serial, int daysLeft, bool zoo, bool expires, bool validated)
      {
        LicenseInfo info = new LicenseInfo();
        bool hasSerial = !string.IsNullOrEmpty(serial);

        if ( build == ProductBuild.WIP )
        {
          // Example: 9 days left gives a ClockPercent of 20, a Warn severity, a Clock badge and
          // the title "9 days left". At 0 days the text says the build has expired.
          SetBadgeByDays(info, daysLeft, 45);
          if ( 0 == daysLeft )
          {
            info.Title = Localization.LocalizeString("Beta Expired", 40);
            info.Subtitle = Localization.LocalizeString("This WIP build has expired.\nRhino will not run.", 41);
          }
          else if ( 1 == daysLeft )
          {
            info.Title = Localization.LocalizeString("Expires Tomorrow", 42);
            info.Subtitle = Localization.LocalizeString("This WIP build expires tomorrow.\nTomorrow, Rhino will not run.", 43);
          }
          else
          {
            info.Title = string.Format(Localization.LocalizeString("{0} days left", 44), daysLeft);
            info.Subtitle = string.Format(Localization.LocalizeString("This WIP build expires in {0} days.\nAfter {0} days, Rhino will not run.", 45), daysLeft);
          }

          // A Cloud Zoo node with no serial replaces the countdown text with the invalid-license
          // message and drops the badge.
          if ( zoo )
          {
            if ( hasSerial )
            {
              info.Subtitle = AppendCloudZooUser(info.Subtitle + "\n\n" + Localization.LocalizeString("You are currently using a license from Rhino Accounts.", 46));
            }
            else
            {
              info.Title = Localization.LocalizeString("License is Invalid", 47);
              info.Subtitle = Localization.LocalizeString("Your license is not valid. Rhino will not save your work.", 48);
              info.Severity = ExpireWarning.LastCall;
              info.Badge = LicenseBadge.None;
            }
          }

          return info;
        }

        if ( expires )
        {
          // Example: 45 days on a 30-day scale computes 150, which is capped at 100, with an
          // Inform severity. Expiring licenses offer both the buy and the enter buttons.
          SetBadgeByDays(info, daysLeft, 30);

          info.ShowBuyLicense = info.ShowEnterLicense = true;
          if ( 0 == daysLeft )
          {
            info.Title = Localization.LocalizeString("License Expired", 49);
            info.Subtitle = Localization.LocalizeString("Your license has expired.\nRhino will not save.", 50);
          }
          else if ( 1 == daysLeft )
          {
            info.Title = Localization.LocalizeString("Expires Tomorrow", 51);
            info.Subtitle = Localization.LocalizeString("Your license expires tomorrow.\nTomorrow, Rhino will not save your work.", 52);
          }
          else
          {
            info.Title = string.Format(Localization.LocalizeString("{0} days left", 53), daysLeft);
            info.Subtitle = string.Format(Localization.LocalizeString("Your license expires in {0} days.\nAfter {0} days, Rhino will not save your work.", 54), daysLeft);
          }

          return info;
        }

        // Non-expiring licenses always offer the enter button but never the buy button; only the
        // unvalidated case adds Validate Now.
        info.ShowEnterLicense = true;
        if ( zoo )
        {
          if ( hasSerial )
          {
            info.Title = Localization.LocalizeString("Your license is valid.", 55);
            info.Subtitle = AppendCloudZooUser(Localization.LocalizeString("You are currently using a license from the Cloud Zoo.", 56));
            info.Severity = ExpireWarning.Inform;
            info.Badge = LicenseBadge.Valid;
          }
          else
          {
            info.Title = Localization.LocalizeString("License is Invalid", 57);
            info.Subtitle = Localization.LocalizeString("Your license is not valid. Rhino will not save your work.", 58);
            info.Severity = ExpireWarning.LastCall;
            info.Badge = LicenseBadge.None;
          }
        }
        else if ( validated )
        {
          info.Title = Localization.LocalizeString("Your license is valid.", 59);
          info.Subtitle = Localization.LocalizeString("Your license is valid\nand never expires.", 60);
          info.Severity = ExpireWarning.Inform;
          info.Badge = LicenseBadge.Valid;
        }
        else
        {
          info.Title = Localization.LocalizeString("Your license requires validation.", 61);
          info.Subtitle = string.Empty;
          info.Severity = ExpireWarning.Warn;
          info.Badge = LicenseBadge.None;
          info.ShowValidateNow = true;
        }

        return info;
      }
      /// <summary>
      /// Adds a "License assigned to" line only when the user name is non-blank. The organization
      /// is added in parentheses on that same line, and only when both names are non-blank.
      /// Example: user U and organization O give "...\nLicense assigned to: U (O)"; an organization
      /// without a user adds nothing.
      /// </summary>
      protected static string AppendCloudZooUser(string subtitle)
      {
        string user = RhinoApp.LicenseUserName;
        string org = RhinoApp.LicenseUserOrganization;

        StringBuilder sb = new StringBuilder(subtitle);
        if ( !string.IsNullOrWhiteSpace(user) )
        {
          sb.Append('\n').Append(string.Format(Localization.LocalizeString("License assigned to: {0}", 62), user));
        }
        if ( !string.IsNullOrWhiteSpace(org) && !string.IsNullOrWhiteSpace(user) )
        {
          sb.Append(string.Format(Localization.LocalizeString(" ({0})", 63), org));
        }

        return sb.ToString();
      }
      protected static void SetBadgeByDays(LicenseInfo info, int daysLeft, int totalDays)
      {
        // Integer division truncates: 14 of 30 days gives 46, and 3 of 45 days gives 6. A
        // totalDays of 0 or less gives 0.
        info.ClockPercent = Math.Min(100, totalDays > 0 ? 100 * daysLeft / totalDays : 0);
        // Below 4 days is LastCall and below 15 is Warn, the same thresholds as the owner's
        // GetExpireWarning.
        if ( daysLeft < 4 )
        {
          info.Severity = ExpireWarning.LastCall;
        }
        else if ( daysLeft < 15 )
        {
          info.Severity = ExpireWarning.Warn;
        }
        else
        {
          info.Severity = ExpireWarning.Inform;
        }

        info.Badge = 0 == daysLeft ? LicenseBadge.Expired : LicenseBadge.Clock;
      }
      /// <summary>
      /// Keeps the first 14 characters and replaces the rest with a fixed mask: a 20-character
      /// serial becomes 14 characters plus "****-****". Serials of 14 characters or fewer come back
      /// unchanged.
      /// </summary>
      protected static string MaskSerialNumber(string sn)
      {
        if ( sn.Length > 14 )
        {
          return $"{sn.Substring(0, 14)}****-****";
        }
        return sn;
      }
      /// <summary>
      /// Awaits the settings, then SetRemainingDays, then swaps m_marcom. The card image is fetched
      /// only when the settings turn news and tips off. The hover image is fetched only if the main
      /// image arrived. ShowCard follows the main image. All names are raised in one Invoke after
      /// the fields are set.
      /// </summary>
      protected async Task LoadMarcomAsync()
      {
        SplashSettings settings = await GetSplashSettingsAsync();
        await settings.SetRemainingDays();

        m_marcom = settings;

        Image image = null, hover = null;
        if ( !settings.GetShowNewsTips() )
        {
          // Go get the locale skin image and that's it
          image = await GetImageOrDefaultAsync(settings.GetMarcomImageUri());
          if ( null != image )
          {
            hover = await GetImageOrDefaultAsync(settings.GetMarcomHoverImageUri());
          }
        }

        m_cardImage = image;
        m_cardHoverImage = hover;
        m_showCard = null != image;

        m_model.GetApp().Invoke(()
          =>
        {
          OnPropertyChanged(nameof(ShowNewsTips));
          OnPropertyChanged(nameof(ShowCard));
          OnPropertyChanged(nameof(ShowCardLearnMore));
          OnPropertyChanged(nameof(ShowGettingStarted));
          OnPropertyChanged(nameof(CardImage));
          OnPropertyChanged(nameof(CardHoverImage));
          OnPropertyChanged(nameof(CardLearnMoreUrl));
          OnPropertyChanged(nameof(CardHoverBorder));
          OnPropertyChanged(nameof(CardLearnMoreLabel));
        });
      }
      /// <summary>
      /// News is fetched and announced before tips are requested, so the news list can appear while
      /// the tips are still loading.
      /// </summary>
      protected async Task LoadNewsAndTipsAsync()
      {
        m_news = await InitializeNewsItemsAsync();
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(NewsLinks)));

        m_tips = await InitializeTipsItemsAsync();
        m_model.GetApp().Invoke(() => OnPropertyChanged(nameof(TipsLinks)));
      }
      /// <summary>
      /// Picks the feed from the language code. "en" keeps the English feed, "cn" uses a separate
      /// RSS feed, and any other code is placed in the host name. The English feed is passed along
      /// as the fallback.
      /// </summary>
      protected static async Task<IReadOnlyList<LinkData>> InitializeNewsItemsAsync()
      {
        string lang = TwoLetterLangName();
        string url = "http://blog.vendor.example/feeds/posts/default";
        if ( "en" != lang )
        {
          url = "cn" == lang ? "http://blog.cn.vendor.example/?feed=rss2" : $"http://blog.{lang}.vendor.example/feeds/posts/default";
        }

        return await GetLinkDataWithFallbackAsync(lang, url, "http://blog.vendor.example/feeds/posts/default");
      }
      /// <summary>
      /// Uses the same language rules as the news feed, applied to the tips feed.
      /// </summary>
      protected static async Task<IReadOnlyList<LinkData>> InitializeTipsItemsAsync()
      {
        string lang = TwoLetterLangName();
        string url = "http://tips.vendor.example/feeds/posts/default";
        if ( "en" != lang )
        {
          url = "cn" == lang ? "http://tips.cn.vendor.example/?feed=rss2" : $"http://tips.{lang}.vendor.example/feeds/posts/default";
        }
        return await GetLinkDataWithFallbackAsync(lang, url, "http://tips.vendor.example/feeds/posts/default");
      }
      /// <summary>
      /// Example: "fr" with an empty result fetches the English feed. "en" with an empty result
      /// stays empty. A failed request also counts as empty, because GetLinkDataAsync returns an
      /// empty list then.
      /// </summary>
      protected static async Task<IReadOnlyList<LinkData>> GetLinkDataWithFallbackAsync(string lang, string url, string englishUrl)
      {
        IReadOnlyList<LinkData> items = await GetLinkDataAsync(url);
        // an empty localized feed falls back to the English one...
        if ( 0 == items.Count && "en" != lang )
        {
          items = await GetLinkDataAsync(englishUrl);
        }
        return items;
      }
      protected static async Task<IReadOnlyList<LinkData>> GetLinkDataAsync(string url)
      {
        // Each request gets a new client with a 5-second timeout. Any failure, including a timeout
        // or a parse error thrown by ParseFeed, is reported and becomes an empty list, so callers
        // never see an exception.
        try
        {
          using ( HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) } )
          {
            return ParseFeed(await client.GetStringAsync(url));
          }
        }
        catch ( Exception ex )
        {
          HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(GetLinkDataAsync)}", ex);
          return Array.Empty<LinkData>();
        }
      }
      // the feeds parse as either Atom or RSS 2.0
      protected static IReadOnlyList<LinkData> ParseFeed(string body)
      {
        // An empty or whitespace body gives an empty list. Otherwise a leading byte order mark is
        // stripped after trimming, and the text is parsed. Malformed XML throws to the caller.
        List<LinkData> result = new List<LinkData>();
        if ( string.IsNullOrWhiteSpace(body) )
        {
          return result;
        }

        XDocument doc = XDocument.Parse(body.Trim().TrimStart('\uFEFF'));

        XNamespace atom = "http://www.w3.org/2005/Atom";
        // The Atom pass runs first; entries missing a title or a usable link are skipped. The
        // title is passed both as the first and as the third LinkData argument.
        foreach ( XElement entry in doc.Descendants(atom + "entry") )
        {
          // The limit is checked before each add, so at most FEED_ITEM_LIMIT entries are kept.
          if ( result.Count >= FEED_ITEM_LIMIT )
          {
            break;
          }

          string title = ((string) entry.Element(atom + "title") ?? string.Empty).Trim();
          string link = null;
          foreach ( XElement lx in entry.Elements(atom + "link") )
          {
            // The first link with no rel or rel "alternate" wins: an entry with a "self" link
            // followed by an "alternate" link takes the second.
            string rel = (string) lx.Attribute("rel");
            if ( null == rel || "alternate" == rel )
            {
              link = (string) lx.Attribute("href");
              break;
            }
          }

          if ( !string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(link) )
          {
            result.Add(new LinkData(title, link, title));
          }
        }
        // The RSS pass runs only when the Atom pass found nothing usable; it reads non-namespaced
        // item, title and link elements.
        if ( result.Count > 0 )
        {
          return result;
        }

        foreach ( XElement item in doc.Descendants("item") )
        {
          if ( result.Count >= FEED_ITEM_LIMIT )
          {
            break;
          }

          string title = ((string) item.Element("title") ?? string.Empty).Trim();
          string link = ((string) item.Element("link") ?? string.Empty).Trim();
          if ( !string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(link) )
          {
            result.Add(new LinkData(title, link, title));
          }
        }

        return result;
      }
      /// <summary>
      /// Makes a culture from the language identifier and takes characters 3 and 4 of its name,
      /// lowercased: "fr-FR" gives "fr" and "zh-CN" gives "cn". "en-US", names shorter than 5
      /// characters, and identifiers the CultureInfo constructor rejects all give "en".
      /// </summary>
      protected static string TwoLetterLangName()
      {
        // the region part of the culture name, "en" for US English and on failure
        try
        {
          CultureInfo ci = new CultureInfo(AppearanceSettings.LanguageIdentifier);
          if ( "en-US" != ci.Name && ci.Name.Length >= 5 )
          {
            return ci.Name.Substring(3, 2).ToLowerInvariant();
          }
        }
        catch
        {
        }
        return "en";
      }
      protected static async Task<Image> GetImageOrDefaultAsync(Uri uri)
      {
        // A null address returns null without any request, which LoadMarcomAsync reads as "no
        // card".
        if ( null == uri )
        {
          return null;
        }
        try
        {
          // Uses a 3-second timeout. The downloaded bytes are decoded into an Eto bitmap, which
          // passes through Artist.Detach. Any failure is reported and returns null.
          using ( HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) } )
          {
            using ( MemoryStream ms = new MemoryStream(await client.GetByteArrayAsync(uri)) )
            {
              return Artist.Detach(new Eto.Drawing.Bitmap(ms), true);
            }
          }
        }
        catch ( Exception ex )
        {
          HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(GetImageOrDefaultAsync)}", ex);
          return null;
        }
      }
      /// <summary>
      /// Steps in order: card visibility switched off gives the defaults. The code then waits for
      /// the installation type, and an undefined type gives the defaults. Next comes the local
      /// override file if one is configured, or else the online settings. Any exception is reported
      /// and also gives the defaults.
      /// </summary>
      protected static async Task<SplashSettings> GetSplashSettingsAsync()
      {
        try
        {
          if ( !GetSplashCardVisibility() )
          {
            return SplashSettings.Default;
          }

          Installation kind = await QueryInstallKindAsync();
          if ( Installation.Undefined == kind )
          {
            return SplashSettings.Default;
          }

          // a local settings file overrides the online one...
          if ( TryGetSettingsFile(out string settingsFile) )
          {
            // The local file's folder is handed to SetBase. If the file deserializes to null, no
            // online request follows and the defaults are returned.
            string json = File.ReadAllText(settingsFile);
            SplashSettings settings = JsonSerializer.Deserialize<SplashSettings>(json);
            if ( null != settings )
            {
              string baseFolder = Path.GetDirectoryName(settingsFile) ?? string.Empty;
              settings.SetBase(baseFolder);
              settings.SetKind(kind);
              return settings;
            }
          }
          else
          {
            // The address includes RhinoApp's major version. The Accept-Language header carries
            // the culture name of the current language identifier.
            Uri uri = new Uri($"https://www.vendor.example/api/rhino/{RhinoApp.Version.Major}/splash/settings.json");
            using ( HttpClient client = new HttpClient() )
            {
              CultureInfo ci = new CultureInfo(AppearanceSettings.LanguageIdentifier);
              client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(ci.Name));

              string json = await client.GetStringAsync(uri);
              SplashSettings settings = JsonSerializer.Deserialize<SplashSettings>(json);
              if ( null != settings )
              {
                settings.SetKind(kind);
                return settings;
              }
            }
          }
        }
        catch ( Exception ex )
        {
          HostUtils.ExceptionReport($"{nameof(RhinoGreet)}.{nameof(GetSplashSettingsAsync)}", ex);
        }

        return SplashSettings.Default;
      }
      /// <summary>
      /// Polls every 100 ms on a pool thread until the installation type is defined or 30 seconds
      /// pass, which is about 300 polls at most. On timeout the loop breaks with Undefined still in
      /// kind, and GetSplashSettingsAsync turns that into the defaults.
      /// </summary>
      protected static async Task<Installation> QueryInstallKindAsync()
      {
        Installation result = Installation.Undefined;
        using ( CancellationTokenSource ts = new CancellationTokenSource(30000)/*30 seconds*/ )
        {
          result = await Task.Run(async () =>
          {
            Installation kind = RhinoApp.InstallationType;
            while ( Installation.Undefined == kind )
            {
              await Task.Delay(100); // 1/10th of a second

              if ( ts.Token.IsCancellationRequested )
              {
                break;
              }

              kind = RhinoApp.InstallationType;
            }

            return kind;
          });
        }

        return result;
      }
      protected static bool GetSplashCardVisibility()
      {
        // Missing plug-in settings count as visible; otherwise the stored bool is used, with true
        // as its default.
        PersistentSettings settings = PersistentSettings.FromPlugInId(s_legacySkinId);
        return null == settings || settings.GetBool(SPLASH_CARD_VISIBILITY_OVERRIDE_KEY, true);
      }
      protected static bool TryGetSettingsFile(out PersistentSettings settings)
      {
        // Succeeds whenever the skin plug-in's PersistentSettings can be obtained.
        settings = PersistentSettings.FromPlugInId(s_legacySkinId);
        return null != settings;
      }
      protected static bool TryGetSettingsFile(out string settingsFile)
      {
        // Returns true only when the setting names a non-blank path to an existing file; otherwise
        // the out value stays null.
        settingsFile = null;
        PersistentSettings settings;
        if ( TryGetSettingsFile(out settings) )
        {
          string file = settings.GetString(SPLASH_SETTINGS_OVERRIDE_KEY, null);
          if ( !string.IsNullOrWhiteSpace(file) && File.Exists(file) )
          {
            settingsFile = file;
            return true;
          }
        }
        return false;
      }

      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
      {
        // A null or empty name is dropped, not raised. Raising happens on the calling thread, so
        // callers wrap it in Invoke to reach the Eto loop.
        if ( string.IsNullOrEmpty(propName) ) return;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
      }

      public enum LicenseBadge
      {
        None,
        Clock,
        Valid,
        Expired,
      }
      /// <summary>
      /// Plain holder filled by BuildLicenseStatus. Title and Subtitle start empty rather than
      /// null, and ClockPercent is set only in the countdown cases.
      /// </summary>
      public class LicenseInfo
      {
        public ExpireWarning Severity { get; set; }
        public LicenseBadge Badge { get; set; }
        public int ClockPercent { get; set; }
        public bool ShowBuyLicense { get; set; }
        public bool ShowEnterLicense { get; set; }
        public bool ShowValidateNow { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
      }
      /// <summary>
      /// The prompt chosen by SetPrompt; None means no prompt is shown.
      /// </summary>
      public enum PromptKind
      {
        None,
        UpdateAvailable,
        GettingStarted,
      }
    }
  }
}

/*
 * Builds an options-dialog page that shows the application's update status and lets the user turn
 * updates and usage statistics on or off, pick an update stability level and store an e-mail
 * address. The dialog page returns one panel, created together with the page. The panel builds its
 * controls in InitializeComponent, then fills them on load from CheckForUpdates, RhinoApp and the
 * registry. The checkbox, drop-down and e-mail box write their values back through their change
 * handlers as soon as they change. The status area is filled once on load from a single
 * ProductUpdateStatus snapshot.
 */
using UpdatesAndStatistics.Updates;
using System;
using System.IO;
using System.Text;
using Eto.Drawing;
using SolbeLor;
using Microsoft.Win32;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Resources;
using Rhino.UI;
using Rhino.UI.Controls;
using StabilityLevel = SolbeLor.StabilityLevel;
using Eto.Forms;

namespace UpdatesAndStatistics.Updates
{
  internal class UpdatesAndStatisticsOptions : OptionsDialogPage
  {
    /// <summary>
    /// Created together with the page, and PageControl returns this same instance on every call.
    /// </summary>
    private readonly TelteRaUpdateOptionsPageControl m_page_control = new TelteRaUpdateOptionsPageControl();

    public UpdatesAndStatisticsOptions() : base("Updates and Statistics") { }

    public override string LocalPageTitle { get { return Localization.LocalizeString("Updates and Statistics", this, 409); } }

    public override object PageControl
    {
      get { return m_page_control; }
    }

    public override void OnHelp()
    {
      RhinoHelp.Show("Options/Updates_and_Statistics.htm");
    }
  }

  // Eto.Forms implementation
  public sealed class TelteRaUpdateOptionsPageControl : Panel
  {
    /// <summary>
    /// Drop-down item that pairs a stability level with its localized label, so the selection
    /// handler and UpdateStabilityLevel can read the level back from an item.
    /// </summary>
    private class StabilityLevelDescription : ListItem
    {
      public StabilityLevelDescription(SolbeLor.StabilityLevel level, string description)
      {
        StabilityLevel = level;
        // Text is what the drop-down displays, and Description backs ToString, so both show the
        // same label.
        Description = Text = description;
      }

      public SolbeLor.StabilityLevel StabilityLevel { get; }

      private string Description { get; }

      public override string ToString()
      {
        return Description;
      }
    }

    // Controls
    CheckBox checkbox_UseNewSystem;
    Panel panel1;
    Panel panelUpdates;
    Panel panelStatistics;
    TextBox textEmailAddress;
    Label label1;
    Label lblUpdateStatus;
    Label lblAvailableVersion;
    Label lblDownloading;
    Label lblPercentDownloaded;
    Label lblInstallInstructions;
    Panel panelDownloading;
    Label lblInstallerFilename;
    Label lblDownloadHost;
    Label label2;
    DropDown comboStabilityLevel;
    ImageView imgUpdate;
    Panel panelUpdateFrequency;
    TextBox textHostId;
    Label label5;
    Label lblLastCheckDate;
    Label label4;
    LinkButton linklabel2;
    Label lblInstalledVersion;
    Label lblVersionInfo;
    LinkButton linklabelCheckNow;

    public TelteRaUpdateOptionsPageControl()
    {
      InitializeComponent();
      linklabelCheckNow.Font = EtoFonts.NormalFont;
      linklabel2.Font = EtoFonts.NormalFont;
      lblUpdateStatus.Font = EtoFonts.BoldHeadingFont;
      lblInstallInstructions.Font = EtoFonts.NormalFont;
      checkbox_UseNewSystem.Font = EtoFonts.NormalFont;
    }

    /// <summary>
    /// Reading opens the per-user key read-only and yields null when the key or value is missing.
    /// Writing creates the key if needed and stores blank or whitespace-only input as an empty
    /// string, so "   " is saved as "".
    /// </summary>
    private static string UserEmailAddress
    {
      get
      {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\TelteRa", false))
        {
          return (string)key?.GetValue("email");
        }
      }
      set
      {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TelteRa"))
        {
          if (key != null)
          {
            if (string.IsNullOrWhiteSpace(value))
              value = "";
            key.SetValue("email", value);
          }
        }
      }
    }

    /// <summary>
    /// Items must be added to the drop-down before UpdateStabilityLevel runs at the end, because it
    /// searches those items for the stored level.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      lblInstalledVersion.Text = Localization.LocalizeString("Installed Version:", 340);
      lblVersionInfo.Text = GetRhinoVersion();
      linklabelCheckNow.Text = Localization.LocalizeString("Check Now...", 278);
      linklabel2.Text = Localization.LocalizeString("Learn more about usage statistics", 279);
      checkbox_UseNewSystem.Checked = CheckForUpdates.UseNewUpdateSystem;
      // The checkbox is locked when internet access is disallowed or the status value is 2, but it
      // still shows the stored setting.
      if (RhinoApp.IsInternetAccessAllowed == false)
      {
        checkbox_UseNewSystem.Enabled = false;
      }

      if (RhinoApp.UpdatesAndStatisticsStatus == 2)
      {
        checkbox_UseNewSystem.Enabled = false;
      }

      SetUpdatePanelsEnabled(checkbox_UseNewSystem.Checked.GetValueOrDefault());
      linklabelCheckNow.Enabled = RhinoApp.IsInternetAccessAllowed;
      textEmailAddress.Text = UserEmailAddress;

      var installationType = RhinoApp.InstallationType;
      // Non-beta installs always show the frequency row and get the two release levels. Beta
      // installs show the row only when daily builds are enabled, so a Beta install with daily
      // builds off gets an empty, hidden drop-down.
      if (installationType != Installation.Beta &&
        installationType != Installation.BetaLab)
      {
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(
          StabilityLevel.Stable,
          Localization.LocalizeString("Service Release", 75)));
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(
          StabilityLevel.ReleaseCandidate,
          Localization.LocalizeString("Service Release Candidate", 28)));

        panelUpdateFrequency.Visible = true;
      }
      else
      {
        panelUpdateFrequency.Visible = CheckForUpdates.DailyBuildsEnabled;
      }

      // Daily levels are added after any release levels, so the drop-down always lists them in
      // that order.
      if (CheckForUpdates.DailyBuildsEnabled)
      {
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(
          StabilityLevel.Daily,
          Localization.LocalizeString("Stabilization", 112)));
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(
          StabilityLevel.Trunk,
          Localization.LocalizeString("Bleeding Edge", 277)));
      }

      string keyName = @"Software\TelteRa\";
      if (Environment.Is64BitProcess)
      {
        keyName = @"Software\Wow6432Node\TelteRa";
      }

      var instanceIdKey = Registry.LocalMachine.OpenSubKey(keyName);
      // The host id is shown only when the value is a non-empty string. Otherwise the read-only
      // box keeps its empty text.
      if (instanceIdKey?.GetValue("Instance") is string instanceId && !string.IsNullOrEmpty(instanceId))
      {
        textHostId.Text = instanceId;
      }

      UpdateStabilityLevel();
      UpdateStatus();
    }

    /// <summary>
    /// A null status means the service could not be reached. Otherwise one of three branches
    /// applies: ready to install, downloading (only when some percent has arrived), or up to date.
    /// For example, a download at 0% falls into the up-to-date branch.
    /// </summary>
    private void SetLabelsFromStatus(ProductUpdateStatus status)
    {
      lblInstallInstructions.Visible = false;
      lblPercentDownloaded.Visible = false;
      var availableVersionTitle = Localization.LocalizeString("Version ", 406);
      // Enabled state is taken from the stored setting rather than from the checkbox.
      SetUpdatePanelsEnabled(CheckForUpdates.UseNewUpdateSystem);
      if (status == null)
      {
        lblUpdateStatus.Text = Localization.LocalizeString("The TelteRa Update Service is unavailable", 251);
        imgUpdate.Image = Bitmap.FromResource("UpdatesAndStatistics.Updates.UpdateError.png");
        panelDownloading.Visible = false;
      }
      else
      {
        if (status.IsUpdateAvailable)
        {
          lblUpdateStatus.Text = Localization.LocalizeString("A new version of Rhino is ready to install.", 252);
          lblInstallInstructions.Visible = true;
          lblDownloading.Text = Localization.LocalizeString("Downloaded:", 253);
          imgUpdate.Image = Bitmap.FromResource("UpdatesAndStatistics.Updates.UpdateAvailable.png");
        }
        else if (status.IsUpdateDownloading && status.DownloadPercentComplete > 0)
        {
          lblUpdateStatus.Text = Localization.LocalizeString("Downloading a new version of Rhino now.", 254);
          panelDownloading.Visible = true;
          lblPercentDownloaded.Visible = true;
          if (status.DownloadingVersion != null)
            lblAvailableVersion.Text = availableVersionTitle + status.DownloadingVersion;
          lblDownloading.Text = Localization.LocalizeString("Downloading:", 255);
          imgUpdate.Image = Bitmap.FromResource("UpdatesAndStatistics.Updates.UpdateDownloading.png");
        }
        else
        {
          lblUpdateStatus.Text = Localization.LocalizeString("This Rhino is up-to-date", 256);
          panelDownloading.Visible = false;
          imgUpdate.Image = Bitmap.FromResource("UpdatesAndStatistics.Updates.UpToDate.png");
        }
        // DateTime.MinValue marks a check that has never run and is shown as "Never".
        lblLastCheckDate.Text = status.LastCheckDate == DateTime.MinValue ? Localization.LocalizeString("Never", 453) : status.LastCheckDate.ToString();
        // When both versions are set, AvailableVersion overwrites the DownloadingVersion text set
        // above.
        if (status.AvailableVersion != null)
          lblAvailableVersion.Text = availableVersionTitle + status.AvailableVersion;
        if (!String.IsNullOrEmpty(status.InstallerPath))
          lblInstallerFilename.Text = Path.GetFileName(status.InstallerPath);
        // One decimal place, so 42.57 becomes "42.6% downloaded". The label is visible only in the
        // downloading branch.
        lblPercentDownloaded.Text = String.Format(Localization.LocalizeString("{0:0.0}% downloaded", 407), status.DownloadPercentComplete);
        if (status.LastCheckUri != null)
          lblDownloadHost.Text = Localization.LocalizeString("From ", 408) + status.LastCheckUri.Host;
      }
    }

    /// <summary>
    /// The setting is written immediately, and an indeterminate (null) state counts as unchecked.
    /// </summary>
    private void checkbox_UseNewSystem_CheckedChanged(object sender, EventArgs e)
    {
      CheckForUpdates.UseNewUpdateSystem = checkbox_UseNewSystem.Checked.GetValueOrDefault();
      SetUpdatePanelsEnabled(checkbox_UseNewSystem.Checked.GetValueOrDefault());
    }

    /// <summary>
    /// Both panels toggle together. The download details sit inside panelStatistics, so they follow
    /// as well.
    /// </summary>
    private void SetUpdatePanelsEnabled(bool enabled)
    {
      panelUpdates.Enabled = enabled;
      panelStatistics.Enabled = enabled;
    }

    private void UpdateStatus()
    {
      ProductUpdateStatus status = CheckForUpdates.GetUpdateStatus();
      SetLabelsFromStatus(status);
    }

    /// <summary>
    /// Selects the first item whose level matches the stored minimum. If nothing matches, the
    /// selection is left as it was. Items of another type give null and never match.
    /// </summary>
    private void UpdateStabilityLevel()
    {
      var level = CheckForUpdates.MinimumStabilityLevel;
      for (int i = 0; i < comboStabilityLevel.Items.Count; i++)
      {
        var item = comboStabilityLevel.Items[i] as StabilityLevelDescription;
        if (level == item?.StabilityLevel)
        {
          comboStabilityLevel.SelectedIndex = i;
          break;
        }
      }
    }

    /// <summary>
    /// The selection is written to CheckForUpdates at once. A selected value that is not a
    /// StabilityLevelDescription is ignored.
    /// </summary>
    private void comboStabilityLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (comboStabilityLevel.SelectedValue is StabilityLevelDescription item)
        CheckForUpdates.MinimumStabilityLevel = item.StabilityLevel;
    }

    /// <summary>
    /// Every edit to the text, keystroke by keystroke, is written straight to the registry.
    /// </summary>
    private void textEmailAddress_TextChanged(object sender, EventArgs e)
    {
      UserEmailAddress = textEmailAddress.Text;
    }

    private void linkLabel2_LinkClicked(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product.example/5/usage_statistics.asp") { UseShellExecute = true });
    }

    private void linkLabelCheckNow_LinkClicked(object sender, EventArgs e)
    {
      CheckForUpdates.ManualCheckForUpdates();
    }

    private string GetRhinoVersion()
    {
      var versionInfo = new StringBuilder();
      var ver = RhinoApp.Version;
      versionInfo.Append(" (");
      if (RhinoApp.BuildDate == DateTime.MinValue)
      {
        versionInfo.Append("Developer Build");
      }
      else
      {
        versionInfo.Append($"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}").Append(", ");
        versionInfo.Append(RhinoApp.BuildDate.ToString("yyyy-MM-dd"));
      }

      versionInfo.Append(")");

      return versionInfo.ToString();
    }

    /// <summary>
    /// Creates the controls and wires their handlers before OnLoad assigns real values, which
    /// replace the bracketed placeholder texts. The layout puts the checkbox above panel1. panel1
    /// stacks the updates panel, a right-aligned Check Now link, and the statistics panel, which
    /// also holds the download details above the usage-statistics fields.
    /// </summary>
    void InitializeComponent()
    {
      checkbox_UseNewSystem = new CheckBox { Text = Localization.LocalizeString("Enable Updates and Usage Statistics", 343) };
      checkbox_UseNewSystem.CheckedChanged += checkbox_UseNewSystem_CheckedChanged;
      panel1 = new Panel { Padding = new Padding(6) };
      panelUpdates = new Panel();
      panelStatistics = new Panel();
      panelUpdateFrequency = new Panel();
      panelDownloading = new Panel();
      linklabel2 = new LinkButton { Text = Localization.LocalizeString("Learn more about usage statistics", 349) };
      linklabel2.Click += linkLabel2_LinkClicked;
      label1 = new Label { Text = Localization.LocalizeString("Send my e-mail address with usage statistics:", 350), };
      textEmailAddress = new TextBox();
      textEmailAddress.TextChanged += textEmailAddress_TextChanged;
      textHostId = new TextBox { ShowBorder = false, BackgroundColor = Colors.Transparent, ReadOnly = true };
      this.ApplyTheme(textHostId, c => c.TextColor = ThemeSettings.Content.Text.Disabled);
      label5 = new Label { Text = Localization.LocalizeString("Host:", 351) };
      this.ApplyTheme(label5, c => c.TextColor = ThemeSettings.Content.Text.Disabled);
      label2 = new Label
      {
        VerticalAlignment = VerticalAlignment.Center,
        TextAlignment = TextAlignment.Left,
        Text = Localization.LocalizeString("Update frequency:", 352)
      };
      comboStabilityLevel = new DropDown();
      comboStabilityLevel.SelectedIndexChanged += comboStabilityLevel_SelectedIndexChanged;
      label4 = new Label
      {
        VerticalAlignment = VerticalAlignment.Center,
        TextAlignment = TextAlignment.Left,
        Text = Localization.LocalizeString("Last checked: ", 353)
      };
      lblInstalledVersion = new Label { Text = Localization.LocalizeString("Installed Version:", 354) };
      lblVersionInfo = new Label { Font = SystemFonts.Bold() };
      lblLastCheckDate = new Label { VerticalAlignment = VerticalAlignment.Center, Text = "Unknown" };
      linklabelCheckNow = new LinkButton { Text = "Check Now..." };
      linklabelCheckNow.Click += linkLabelCheckNow_LinkClicked;


      // updates section

      imgUpdate = new ImageView { Size = new Size(64, 64) };
      lblUpdateStatus = new Label { Font = SystemFonts.Bold(SystemFonts.Default().Size + 1) };
      this.ApplyTheme(lblUpdateStatus, c => c.TextColor = ThemeSettings.Content.Highlight);
      lblUpdateStatus.Text = Localization.LocalizeString("An update is [available | not available | downloading now]", 355);
      lblInstallInstructions = new Label { Text = Localization.LocalizeString("Close Rhino to install the new version.", 356) };

      lblDownloadHost = new Label { Text = "[HOSTNAME]" };
      lblDownloading = new Label { Text = Localization.LocalizeString("Downloading:", 357) };
      lblAvailableVersion = new Label { Text = "[VERSION]" };
      lblInstallerFilename = new Label { Text = "[INSTALLER]" };
      lblPercentDownloaded = new Label { Text = "[PERCENT]% downloaded" };

      Padding = new Padding(6);
      var spacing = new Size(6, 6);

      var updateSinceTable = new TableLayout
      {
        Padding = 6,
        Spacing = spacing,
        Rows =
        {
          new TableRow(imgUpdate, new TableLayout
          {
            Spacing = new Size(10, 10),
            Rows = { lblUpdateStatus, lblInstallInstructions }
          })
        }
      };
      this.ApplyTheme(updateSinceTable, c => c.BackgroundColor = ThemeSettings.Content.List.Enabled.Background);

      var statusPanelBorder = new Panel
      {
        Padding = 1,
        Content = updateSinceTable
      };
      this.ApplyTheme(statusPanelBorder, c => c.BackgroundColor = ThemeSettings.Content.List.Enabled.Border);


      var updatePanelsTable = new TableLayout
      {
        Spacing = spacing,
        Rows =
        {
          statusPanelBorder,
          new TableLayout
          {
            Spacing = spacing,
            Rows =
            {
              new TableRow(lblInstalledVersion, lblVersionInfo),
              new TableRow(label2, comboStabilityLevel),
              new TableRow(label4, lblLastCheckDate)
            }
          }
        }
      };

      panelUpdates.Content = updatePanelsTable;

      panelDownloading.Content = new TableLayout
      {
        Spacing = spacing,
        Rows =
        {
          new TableRow(lblDownloading, new TableLayout
          {
            Spacing = spacing,
            Rows =
            {
              lblAvailableVersion,
              lblInstallerFilename,
              lblDownloadHost,
              lblPercentDownloaded
            }
          })
        }
      };

      var lblUlp = new LabelSeparator
      {
        Padding = 10,
        Text = Localization.LocalizeString("Usage Statistics", 358)
      };

      var statsLayout = new TableLayout
      {
        Padding = 10,
        Spacing = spacing,
        Rows =
        {
          linklabel2,
          label1,
          textEmailAddress,
          new TableLayout(new TableRow (label5, textHostId)),
        }
      };
      panelStatistics.Content = new TableLayout
      {
        Spacing = spacing,
        Rows =
        {
          panelDownloading,
          null,
          lblUlp,
          statsLayout
        }
      };

      panel1.Content = new TableLayout
      {
        Spacing = spacing,
        Rows =
        {
          panelUpdates,
          Eto.Forms.TableLayout.Horizontal(null, linklabelCheckNow),
          panelStatistics
        }
      };


      // layout

      Content = new TableLayout
      {
        Spacing = spacing,
        Rows =
        {
          checkbox_UseNewSystem,
          panel1
        }
      };
    }
  }
}

/*
 * A panel for the updates and usage statistics options. InitializeComponent builds the controls
 * and wires their events, and OnLoad fills them from CheckForUpdates settings, registry values and
 * the current update status. Each edit is written back as soon as it happens: the checkbox, the
 * stability drop-down and the e-mail box store their setting on change, with no apply step. Within
 * this panel the update labels are filled only once, on load, through UpdateStatus and
 * SetLabelsFromStatus.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Microsoft.Win32;
using Rhino;
using Rhino.Commands;
using Rhino.Resources;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Theme;

namespace Toolbars.Updates
{
  public sealed class TelteRaUpdateOptionsPageControl : Panel
  {
    /// <summary>
    /// A drop-down entry that pairs a stability level with its localized caption, so the selection
    /// handler can read the level back from the chosen item.
    /// </summary>
    private class StabilityLevelDescription : ListItem
    {
      public StabilityLevelDescription(SolbeLor.StabilityLevel level, string description)
      {
        StabilityLevel = level;
        Description = Text = description;
      }

      public SolbeLor.StabilityLevel StabilityLevel { get; }

      private string Description { get; }

      public override string ToString()
      {
        return Description;
      }
    }

    private CheckBox checkbox_UseNewSystem;
    private Panel panel1;
    private TextBox textEmailAddress;
    private Label label1;
    private Label lblUpdateStatus;
    private Label lblAvailableVersion;
    private Label lblDownloading;
    private Label lblPercentDownloaded;
    private Label lblInstallInstructions;
    private Panel panelDownloading;
    private Label lblInstallerFilename;
    private Label lblDownloadHost;
    private Label label2;
    private DropDown comboStabilityLevel;
    private ImageView imgUpdate;
    private Panel panelUpdateFrequency;
    private TextBox textHostId;
    private Label label5;
    private Label lblLastCheckDate;
    private Label label4;
    private LinkButton linklabel2;
    private Label lblInstalledVersion;
    private Label lblVersionInfo;
    private LinkButton linklabelCheckNow;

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
    /// Holds the per-user e-mail value under the current user's TelteRa registry key. Reads return
    /// null when the key is absent. Writes store blank or whitespace-only input as an empty string,
    /// and they skip the write if the key can't be created.
    /// </summary>
    static string UserEmailAddress
    {
      get
      {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\TelteRa"))
        {
          return (string)key?.GetValue("email");
        }
      }
      set
      {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TelteRa"))
        {
          if (key == null)
            return;

          if (string.IsNullOrWhiteSpace(value))
            value = "";
          key.SetValue("email", value);
        }
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      lblInstalledVersion.Text = Localization.LocalizeString("Installed Version:", 340);
      lblVersionInfo.Text = GetRhinoVersion();
      linklabelCheckNow.Text = Localization.LocalizeString("Check Now...", 278);
      linklabel2.Text = Localization.LocalizeString("Learn more about usage statistics", 279);

      checkbox_UseNewSystem.Checked = CheckForUpdates.UseNewUpdateSystem;

      // Remote internet access is disallowed, so updates can't be configured.
      if (!RhinoApp.IsInternetAccessAllowed)
      {
        checkbox_UseNewSystem.Enabled = false;
      }

      // Updates and usage statistics have been disabled by the administrator.
      if (RhinoApp.UpdatesAndStatisticsStatus == 2)
      {
        checkbox_UseNewSystem.Enabled = false;
      }

      // Checked is a nullable bool, so this comparison keeps an indeterminate state from enabling
      // the settings panel.
      panel1.Enabled = checkbox_UseNewSystem.Checked == true;
      textEmailAddress.Text = UserEmailAddress;

      // Non-beta installs always get the two service-release levels and a visible frequency panel.
      // Beta installs show the panel only when daily builds are enabled, because otherwise the
      // drop-down would have no entries.
      var installation_type = RhinoApp.InstallationType;
      if (installation_type != ApplicationSettings.Installation.Beta &&
          installation_type != ApplicationSettings.Installation.BetaLab)
      {
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(SolbeLor.StabilityLevel.ServiceRelease, Localization.LocalizeString("Service Release", 75)));
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(SolbeLor.StabilityLevel.ServiceReleaseCandidate, Localization.LocalizeString("Service Release Candidate", 28)));
        panelUpdateFrequency.Visible = true;
      }
      else
      {
        panelUpdateFrequency.Visible = CheckForUpdates.DailyBuildsEnabled;
      }

      // The daily-build levels are appended after any service-release entries, so a non-beta
      // install with daily builds enabled lists four levels.
      if (CheckForUpdates.DailyBuildsEnabled)
      {
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(SolbeLor.StabilityLevel.DailyBuild, Localization.LocalizeString("Stabilization", 112)));
        comboStabilityLevel.Items.Add(new StabilityLevelDescription(SolbeLor.StabilityLevel.DevBuild, Localization.LocalizeString("Bleeding Edge", 277)));
      }

      string clientKey = Environment.Is64BitProcess ? @"Software\Wow6432Node\TelteRa" : @"Software\TelteRa\";
      var localMachineKey = Registry.LocalMachine.OpenSubKey(clientKey);
      string instString = localMachineKey?.GetValue("Instance") as string;
      if (!string.IsNullOrEmpty(instString)) textHostId.Text = instString;
      // This must run after the drop-down is filled, because it selects the entry matching the
      // stored minimum level. If none matches, for example DailyBuild stored on a non-beta install
      // with daily builds off, nothing is selected.
      UpdateStabilityLevel();
      UpdateStatus();
    }

    /// <summary>
    /// Shows one of three states in priority order. An available update wins over a download in
    /// progress, and a download counts only once it passes 0%, so a status reporting downloading at
    /// 0.0 is shown as up-to-date.
    /// </summary>
    void SetLabelsFromStatus(SolbeLor.ProductUpdateStatus status)
    {
      lblInstallInstructions.Visible = false;
      lblPercentDownloaded.Visible = false;
      string version_string = Localization.LocalizeString("Version ", 406);

      panel1.Enabled = CheckForUpdates.UseNewUpdateSystem;
      // A null status from GetUpdateStatus is shown as an unavailable service; the detail labels
      // keep their previous text.
      if (null == status)
      {
        lblUpdateStatus.Text = Localization.LocalizeString("The TelteRa Update Service is unavailable", 251);
        imgUpdate.Image = Bitmap.FromResource("Toolbars.Updates.UpdateError.png");
        panelDownloading.Visible = false;
      }
      else
      {
        if (status.IsUpdateAvailable)
        {
          lblUpdateStatus.Text = Localization.LocalizeString("A new version of Rhino is ready to install.", 252);
          lblInstallInstructions.Visible = true;
          lblDownloading.Text = Localization.LocalizeString("Downloaded:", 253);
          imgUpdate.Image = Bitmap.FromResource("Toolbars.Updates.UpdateAvailable.png");
        }
        else if (status.IsUpdateDownloading && status.DownloadPercentComplete > 0.0)
        {
          lblUpdateStatus.Text = Localization.LocalizeString("Downloading a new version of Rhino now.", 254);
          panelDownloading.Visible = true;
          lblPercentDownloaded.Visible = true;
          if (status.DownloadingVersion != null)
          {
            lblAvailableVersion.Text = version_string + status.DownloadingVersion;
          }
          lblDownloading.Text = Localization.LocalizeString("Downloading:", 255);
          imgUpdate.Image = Bitmap.FromResource("Toolbars.Updates.UpdateDownloading.png");
        }
        else
        {
          lblUpdateStatus.Text = Localization.LocalizeString("This Rhino is up-to-date", 256);
          panelDownloading.Visible = false;
          imgUpdate.Image = Bitmap.FromResource("Toolbars.Updates.UpToDate.png");
        }

        // DateTime.MinValue marks a status that has never been checked.
        lblLastCheckDate.Text = (status.LastCheckDate!=DateTime.MinValue)? status.LastCheckDate.ToString() : Localization.LocalizeString("Never", 453);
        // This runs after the downloading branch, so a non-null AvailableVersion overwrites the
        // downloading version text.
        if (status.AvailableVersion != null)
        {
          lblAvailableVersion.Text = version_string + status.AvailableVersion;
        }
        if (!string.IsNullOrEmpty(status.InstallerPath))
        {
          lblInstallerFilename.Text = System.IO.Path.GetFileName(status.InstallerPath);
        }
        // The percentage is formatted even when the label is hidden; for example, 42.37 becomes
        // "42.4% downloaded".
        lblPercentDownloaded.Text = string.Format(Localization.LocalizeString("{0:0.0}% downloaded", 407), status.DownloadPercentComplete);
        if (status.LastCheckUri != null)
        {
          lblDownloadHost.Text = Localization.LocalizeString("From ", 408) + status.LastCheckUri.Host;
        }
      }
    }

    /// <summary>
    /// GetValueOrDefault treats an indeterminate checkbox as unchecked, which turns the new system
    /// off and disables the panel.
    /// </summary>
    void checkbox_UseNewSystem_CheckedChanged(object sender, EventArgs e)
    {
      CheckForUpdates.UseNewUpdateSystem = checkbox_UseNewSystem.Checked.GetValueOrDefault();
      panel1.Enabled = checkbox_UseNewSystem.Checked.GetValueOrDefault();
    }

    private void UpdateStatus()
    {
      SolbeLor.ProductUpdateStatus status = CheckForUpdates.GetUpdateStatus();
      SetLabelsFromStatus(status);
    }

    private void UpdateStabilityLevel()
    {
      var level = CheckForUpdates.MinimumStabilityLevel;
      for (int i = 0; i < comboStabilityLevel.Items.Count; i++)
      {
        if (!(comboStabilityLevel.Items[i] is StabilityLevelDescription desc))
          continue;

        if (level == desc.StabilityLevel)
        {
          comboStabilityLevel.SelectedIndex = i;
          break;
        }
      }
    }

    private void comboStabilityLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A cleared selection or an item of another type leaves the stored level unchanged.
      if (!(comboStabilityLevel.SelectedValue is StabilityLevelDescription desc))
        return;

      CheckForUpdates.MinimumStabilityLevel = desc.StabilityLevel;
    }

    private void textEmailAddress_TextChanged(object sender, EventArgs e)
    {
      // This fires on every text change, so the registry value is rewritten as the user types.
      UserEmailAddress = textEmailAddress.Text;
    }

    private void linkLabel2_LinkClicked(object sender, EventArgs e)
    {
      // UseShellExecute lets the system open the address with its default handler instead of
      // treating it as an executable.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"http://www.product.example/5/usage_statistics.asp") { UseShellExecute = true });
    }

    private void linkLabelCheckNow_LinkClicked(object sender, EventArgs e)
    {
      CheckForUpdates.ManualCheckForUpdates();
    }

    private string GetRhinoVersion()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      Version v = RhinoApp.Version;
      DateTime build_date = RhinoApp.BuildDate;
      sb.Append(Localization.LocalizeString("Work In Progress", 73));
      sb.Append(" (");

      if (build_date == DateTime.MinValue)
        sb.Append("Developer Build");
      else
      {
        sb.Append(string.Format("{0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision)).Append(", ");
        sb.Append(build_date.ToString("yyyy-MM-dd"));
      }
      sb.Append(")");

      return sb.ToString();
    }

    /// <summary>
    /// Creates every control and hooks its events. The layout stacks the checkbox above panel1,
    /// which holds the status box, the version and frequency rows, the downloading panel, an empty
    /// null row and the usage statistics section. Disabling panel1 therefore disables everything
    /// except the checkbox.
    /// </summary>
    void InitializeComponent()
    {
      checkbox_UseNewSystem = new CheckBox();
      panel1 = new Panel();
      linklabel2 = new LinkButton();
      label1 = new Label();
      textEmailAddress = new TextBox();
      textHostId = new TextBox();
      label5 = new Label();
      panelUpdateFrequency = new Panel();
      label2 = new Label();
      comboStabilityLevel = new DropDown();
      label4 = new Label();
      lblInstalledVersion = new Label();
      lblVersionInfo = new Label();
      lblLastCheckDate = new Label();
      linklabelCheckNow = new LinkButton();
      imgUpdate = new ImageView();
      lblUpdateStatus = new Label();
      lblInstallInstructions = new Label();
      panelDownloading = new Panel();
      lblDownloadHost = new Label();
      lblDownloading = new Label();
      lblAvailableVersion = new Label();
      lblInstallerFilename = new Label();
      lblPercentDownloaded = new Label();
      checkbox_UseNewSystem.Text = Localization.LocalizeString("Enable Updates and Usage Statistics", 343);
      checkbox_UseNewSystem.CheckedChanged += checkbox_UseNewSystem_CheckedChanged;
      panel1.Padding = 6;
      linklabel2.Text = Localization.LocalizeString("Learn more about usage statistics", 349);
      linklabel2.Click += linkLabel2_LinkClicked;
      label1.Text = Localization.LocalizeString("Send my e-mail address with usage statistics:", 350);
      textEmailAddress.TextChanged += textEmailAddress_TextChanged;

      textHostId.ShowBorder = false;
      textHostId.BackgroundColor = Colors.Transparent;
      textHostId.ReadOnly = true;
      this.ApplyTheme(textHostId, c => c.TextColor = ThemeSettings.Content.Text.Disabled);

      label5.Text = Localization.LocalizeString("Host:", 351);
      this.ApplyTheme(label5, c => c.TextColor = ThemeSettings.Content.Text.Disabled);

      label2.Text = Localization.LocalizeString("Update frequency:", 352);
      label2.VerticalAlignment = VerticalAlignment.Top;
      label2.TextAlignment = TextAlignment.Left;
      comboStabilityLevel.SelectedIndexChanged += comboStabilityLevel_SelectedIndexChanged;

      label4.Text = Localization.LocalizeString("Last checked: ", 353);
      label4.VerticalAlignment = VerticalAlignment.Top;
      label4.TextAlignment = TextAlignment.Left;

      lblInstalledVersion.Text = Localization.LocalizeString("Installed Version:", 354);
      lblVersionInfo.Font = SystemFonts.Bold();
      lblLastCheckDate.Text = "Unknown";
      lblLastCheckDate.VerticalAlignment = VerticalAlignment.Top;
      linklabelCheckNow.Text = "Check Now...";
      linklabelCheckNow.Click += linkLabelCheckNow_LinkClicked;
      imgUpdate.Size = new Size(64,64);


      lblUpdateStatus.Font = SystemFonts.Bold(SystemFonts.Default().Size + 1);
      this.ApplyTheme(lblUpdateStatus, c => c.TextColor = ThemeSettings.Content.Highlight);
      lblUpdateStatus.Text = Localization.LocalizeString("An update is [available | not available | downloading now]", 355);
      lblInstallInstructions.Text = Localization.LocalizeString("Close Rhino to install the new version.", 356);
      lblDownloadHost.Text = "[HOSTNAME]";
      lblDownloading.Text = Localization.LocalizeString("Downloading:", 357);
      lblAvailableVersion.Text = "[VERSION]";
      lblInstallerFilename.Text = "[INSTALLER]";
      lblPercentDownloaded.Text = "[PERCENT]% downloaded";

      Padding = 6;

      Size control_spacing = new Size(6, 6);

      var table = new TableLayout
      {
        Padding = 6,
        Spacing = control_spacing,
        Rows =
        {
          new TableRow(imgUpdate, new TableLayout
          {
            Spacing = new Size(10,10), Rows = { lblUpdateStatus, lblInstallInstructions }
          })
        }
      };
      this.ApplyTheme(table, c => c.BackgroundColor = ThemeSettings.Content.List.Enabled.Background);

      var boundary1 = new Panel
      {
        Padding = 1,
        Content = table,
      };
      this.ApplyTheme(boundary1, c =>
      {
        c.BackgroundColor = ThemeSettings.Content.List.Enabled.Border;
      });

      var boundary2 = new TableLayout
      {
        Spacing = control_spacing,
        Rows =
        {
          new TableRow(lblInstalledVersion, lblVersionInfo),
          new TableRow(label2, comboStabilityLevel),
          new TableRow(label4, lblLastCheckDate),
          new TableRow(new TableCell(), TableLayout.Horizontal(null, linklabelCheckNow)),
        }
      };

      panelDownloading.Content = new TableLayout
      {
        Spacing = control_spacing,
        Rows =
        {
          new TableRow(lblDownloading, new TableLayout {Spacing = control_spacing, Rows = {
            lblAvailableVersion, lblInstallerFilename, lblDownloadHost, lblPercentDownloaded
          }})
        }
      };

      var separator = new LabelSeparator
      {
        Padding = 10,
        Text = Localization.LocalizeString("Usage Statistics", 358)
      };

      var boundary3 = new TableLayout
      {
        Padding = 10,
        Spacing = control_spacing,
        Rows =
        {
          linklabel2,
          label1,
          textEmailAddress,
          new TableLayout(new TableRow(label5, textHostId))
        }
      };

      panel1.Content = new TableLayout
      {
        Spacing = control_spacing,
        Rows =
        {
          boundary1,
          boundary2,
          panelDownloading,
          null,
          separator,
          boundary3
        }
      };

      Content = new TableLayout
      {
        Spacing = control_spacing,
        Rows =
        {
          checkbox_UseNewSystem,
          panel1,
        }
      };
    }
  }
}

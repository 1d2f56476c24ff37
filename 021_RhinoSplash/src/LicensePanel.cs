/*
 * Shows the license state as a splash panel. On Load it sets fonts, enables license entry unless
 * running on a server, and starts Init. Init reads the license properties of RhinoApp off the UI
 * thread and fills in the title, subtitle, icon and a countdown clock. Expiring licenses go
 * through InitColorsByDays, which maps the days left to a clock fill and to a green, orange or red
 * color shared by the clock and the title. Non-expiring licenses are split into Cloud Zoo nodes
 * and validated or unvalidated licenses. The buttons hand off to SplashController to change the
 * key, validate or switch tabs.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Rhino.Runtime;
using Rhino.UI;
using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  public sealed class LicensePanel : UserControl
  {
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Countdown dial. InitColorsByDays sets how full it is and its color. It is hidden for an
    /// expired license and for every non-expiring one, where imgGreenCheck may show instead.
    /// </summary>
    private Clock clock1;
    private Button btnValidateNow;
    private PictureBox imgGreenCheck;
    private Label labelTitle;
    private Label labelSubtitle;
    private TableLayoutPanel tableLayoutPanel1;
    private TableLayoutPanel tableLayoutPanel2;
    private TableLayoutPanel tableLayoutPanel3;
    private Label labelTrademark;
    private LinkLabel linkOpenSource;
    private Button btnILoveRhino;
    private Button btnEnterLicense;
    private Button btnEvaluateRhino;

    public LicensePanel()
    {
      FormUtilities.InitializeUserControl(this);
      InitializeComponent();
    }
    /// <summary>
    /// Title, TitleColor and Subtitle only forward to labelTitle and labelSubtitle. Init and
    /// InitColorsByDays set the heading through them.
    /// </summary>
    public string Title
    {
      get { return labelTitle.Text; }
      set { labelTitle.Text = value; }
    }
    public Color TitleColor
    {
      get { return labelTitle.ForeColor; }
      set { labelTitle.ForeColor = value; }
    }
    public string Subtitle
    {
      get { return labelSubtitle.Text; }
      set { labelSubtitle.Text = value; }
    }
    private void InitClock(int percentFilled, Color color)
    {
      clock1.PercentFull = percentFilled;
      clock1.ForeColor = color;
    }

    readonly Color m_color_red = Color.DarkRed;
    readonly Color m_color_orange = Color.DarkOrange;
    readonly Color m_color_green = Color.Green;

    /// <summary>
    /// Turns the days left into the clock fill and a color used by both the clock and the title.
    /// Below 15 days the color is orange, below 4 it is red, and otherwise it is green. The red
    /// test runs second, so it wins for small values.
    /// </summary>
    void InitColorsByDays(int daysLeft, int totalDays = 30)
    {
      // Integer percent of totalDays, capped at 100. For example, 10 days of 30 gives 1000/30 =
      // 33, so the clock is a third full and orange. 45 days gives 150, which is capped to 100,
      // and the color is green.
      int complete_percent = Math.Min(100, (100*daysLeft)/totalDays);
      Color color = m_color_green;
      if (daysLeft < 15)
      {
        color = m_color_orange;
      }
      if (daysLeft < 4)
      {
        color = m_color_red;
      }
      // At zero days the clock is replaced by the expired image on imgGreenCheck. The title still
      // turns red, since 0 is below 4.
      if (0 == daysLeft)
      {
        clock1.Visible = false;
        imgGreenCheck.Visible = true;
        imgGreenCheck.Image = global::RhinoSplash.Properties.Resources.LicenseExpired;
      }
      else
      {
        clock1.Visible = true;
        InitClock(complete_percent, color);
      }
      TitleColor = color;
    }


    /// <summary>
    /// In design mode nothing here runs, so the designer never touches RhinoApp.
    /// </summary>
    private void LicensePanel_Load(object sender, EventArgs e)
    {
      if (DesignMode)
      {
        return;
      }

      // License entry stays disabled through the refresh below. Afterwards it is re-enabled only
      // when not running on a server.
      btnEnterLicense.Enabled = false;
      // The refresh is skipped until SplashController reports Rhino as initialized.
      if (SplashController.RhinoIsInitialized)
        Rhino.RhinoApp.RefreshRhinoLicense();

      Font title_font, header_font, default_font;
      if (DesignMode)
      {
        title_font = SystemFonts.CaptionFont;
        header_font = SystemFonts.CaptionFont;
        default_font = SystemFonts.MessageBoxFont;
      }
      else
      {
        title_font = Fonts.TitleFont;
        header_font = Fonts.BoldHeadingFont;
        default_font = Fonts.NormalFont;
      }

      labelTitle.Font = title_font;
      labelSubtitle.Font = header_font;
      labelTrademark.Font = default_font;

      linkOpenSource.Font = default_font;
      btnEnterLicense.Font = default_font;
      btnEvaluateRhino.Font = default_font;
      btnILoveRhino.Font = default_font;
      btnValidateNow.Font = default_font;

      btnEnterLicense.Enabled = !HostUtils.RunningOnServer;

      // Load returns as soon as Init reaches its first await, and the rest of Init finishes later.
      Init();
    }


    /// <summary>
    /// Fills the panel from the license state in three branches: expiring, Cloud Zoo node, or
    /// other. Each RhinoApp property read that may be slow runs inside Task.Run. When Init is
    /// called on the UI thread, as from Load or a click handler, the code after each await resumes
    /// there, so the controls are updated on the thread that owns them.
    /// </summary>
    internal async Task Init()
    {
      this.LocalizeControl();
      if (DesignMode)
        return;

      var install_type = Rhino.RhinoApp.InstallationType;
      linkOpenSource.Visible = true;
      btnEvaluateRhino.Visible = true;
      btnILoveRhino.Visible = false;

      btnEvaluateRhino.Visible = false;
      bool license_expires = await Task.Run(() => { return Rhino.RhinoApp.LicenseExpires; });
      if (license_expires)
      {
        int days_left = await Task.Run(() => { return Rhino.RhinoApp.DaysUntilExpiration; });
        InitColorsByDays(days_left);
        btnILoveRhino.Visible = true;
        // At zero days the evaluate button is relabeled and given the red X image, and the
        // subtitle says saving is off.
        if (days_left == 0)
        {
          Title = Localization.LocalizeString("License Expired", 31);
          Subtitle = Localization.LocalizeString("Your license has expired.\r\nRhino will not save.", 32);
          btnEvaluateRhino.Text = Localization.LocalizeString("Continue Without Saving", 74);
          btnEvaluateRhino.Image = Properties.Resources.RedXForButton;
        }
        else if (days_left == 1)
        {
          Title = Localization.LocalizeString("Expires Tomorrow", 33);
          Subtitle = Localization.LocalizeString("Your license expires tomorrow.\r\nTomorrow, Rhino will not save your work.", 34);
        }
        else
        {
          // Two or more days land here, with the count placed into both the title and the
          // subtitle.
          Title = string.Format(Localization.LocalizeString("{0} days left", 36), days_left);
          Subtitle = string.Format(Localization.LocalizeString("Your license expires in {0} days.\r\nAfter {0} days, Rhino will not save your work.", 50), days_left);
        }
      }
      else
      {
        // A license without expiry on a Cloud Zoo node is judged by its serial number, and a null
        // or empty serial is shown as invalid.
        bool can_check_out = await Task.Run(() => { return Rhino.RhinoApp.IsCloudZooNode; });
        if (can_check_out)
        {
          // this is a Zoo node
          string serial = Rhino.RhinoApp.SerialNumber;
          if (string.IsNullOrEmpty(serial))
          {
            TitleColor = m_color_red;
            Title = Localization.LocalizeString("License is Invalid", 42);
            Subtitle = Localization.LocalizeString("Your license is not valid. Rhino will not save your work.", 38);
            imgGreenCheck.Visible = false;
          }
          else
          {
            TitleColor = m_color_green;
            Title = Localization.LocalizeString("Your license is valid.", 44);
            string cloud_zoo_str = Localization.LocalizeString("You are currently using a license from the Cloud Zoo.", 28);
            string username = await Task.Run(() => { return Rhino.RhinoApp.LicenseUserName; });
            string organization = await Task.Run(() => { return Rhino.RhinoApp.LicenseUserOrganization; });
            if (!string.IsNullOrWhiteSpace(username))
              cloud_zoo_str += "\n" + string.Format(Localization.LocalizeString("License assigned to: {0}", 39), username);
            // The organization is appended in parentheses only when a user name was appended too,
            // so it always follows the name on the same line.
            if (!string.IsNullOrWhiteSpace(organization) && !string.IsNullOrWhiteSpace(username))
              cloud_zoo_str += string.Format(Localization.LocalizeString(" ({0})", 47), organization);
            imgGreenCheck.Visible = true;
            Subtitle = cloud_zoo_str;
          }
          // The clock only has meaning for expiring licenses, so both non-expiring paths hide it.
          clock1.Visible = false;
        }
        else
        {
          // A license that is neither expiring nor from the Cloud Zoo is either validated (green,
          // with the check image) or needs validation (orange, with an empty subtitle).
          bool validated = await Task.Run(() => { return Rhino.RhinoApp.IsLicenseValidated; });
          if (validated)
          {
            TitleColor = m_color_green;
            Title = Localization.LocalizeString("Your license is valid.", 51);
            Subtitle = Localization.LocalizeString("Your license is valid\r\nand never expires.", 52);
            imgGreenCheck.Visible = true;
          }
          else
          {
            TitleColor = m_color_orange;
            Title = Localization.LocalizeString("Your license requires validation.", 18);
            Subtitle = "";
            imgGreenCheck.Visible = false;
          }
          clock1.Visible = false;
        }
      }
    }


    private void btnEnterLicense_Click(object sender, EventArgs e)
    {
      SplashController.Commands.ChangeLicenseKey();
    }

    /// <summary>
    /// Sets SplashController.ChildDialogVisible while the license dialog is requested on the UI
    /// thread through InvokeOnUiThread. It then starts Init again so the panel reflects the
    /// resulting license state, and clears the flag.
    /// </summary>
    private void btnUseTheZoo_Click(object sender, EventArgs e)
    {
      SplashController.ChildDialogVisible = true;
      Rhino.RhinoApp.InvokeOnUiThread(new Action(()=>{
        Rhino.RhinoApp.AskUserForRhinoLicense(false, Rhino.RhinoApp.MainWindowHandle());
      }));
      Init();
      this.Invalidate();
      SplashController.ChildDialogVisible = false;
    }

    /// <summary>
    /// UseShellExecute is set so that Process.Start hands the web address to the default browser
    /// rather than treating it as an executable.
    /// </summary>
    private void btnILoveRhino_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product.example/sales") { UseShellExecute = true });
    }

    private void btnValidateNow_Click(object sender, EventArgs e)
    {
      SplashController.Commands.RunScript("ValidateLicense");
    }

    private void btnEvaluateRhino_Click(object sender, EventArgs e)
    {
      // Moves on to the Recent tab when a recent file exists, and to the New tab otherwise.
      SplashController.SetActiveTab( SplashController.RecentFileExists ? Tabs.Recent : Tabs.New);
    }

    private void linkLicenseAgreement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"http://www.product.example/eula/product/6") { UseShellExecute = true });
    }

    private void openSource_LinkClicked(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"http://www.product.example/opensource") { UseShellExecute = true });
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree. tableLayoutPanel1 holds the icon column (tableLayoutPanel2) and the
    /// text column (tableLayoutPanel3), whose rows 0 to 6 stack the title, subtitle, three buttons,
    /// trademark and open-source link. btnValidateNow sits directly on the panel beside the table.
    /// Sizes and positions come from the resource file through ApplyResources.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicensePanel));
      this.btnValidateNow = new Button();
      this.imgGreenCheck = new PictureBox();
      this.labelTitle = new Label();
      this.labelSubtitle = new Label();
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.tableLayoutPanel2 = new TableLayoutPanel();
      this.tableLayoutPanel3 = new TableLayoutPanel();
      this.btnILoveRhino = new Button();
      this.btnEnterLicense = new Button();
      this.btnEvaluateRhino = new Button();
      this.labelTrademark = new Label();
      this.linkOpenSource = new LinkLabel();
      this.clock1 = new Clock();
      ((System.ComponentModel.ISupportInitialize)(this.imgGreenCheck)).BeginInit();
      this.tableLayoutPanel1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.tableLayoutPanel3.SuspendLayout();
      this.SuspendLayout();
      //
      // btnValidateNow
      //
      this.btnValidateNow.BackColor = Color.FromArgb(200, 0, 0);
      this.btnValidateNow.FlatAppearance.BorderColor = Color.DarkRed;
      this.btnValidateNow.FlatAppearance.MouseDownBackColor = Color.FromArgb(200, 0, 0);
      this.btnValidateNow.FlatAppearance.MouseOverBackColor = Color.FromArgb(230, 0, 0);
      resources.ApplyResources(this.btnValidateNow, "btnValidateNow");
      this.btnValidateNow.ForeColor = Color.White;
      this.btnValidateNow.Name = "btnValidateNow";
      this.btnValidateNow.UseVisualStyleBackColor = false;
      this.btnValidateNow.Click += new EventHandler(this.btnValidateNow_Click);
      //
      // imgGreenCheck
      //
      this.imgGreenCheck.Image = global::RhinoSplash.Properties.Resources.ValidationComplete;
      resources.ApplyResources(this.imgGreenCheck, "imgGreenCheck");
      this.imgGreenCheck.Name = "imgGreenCheck";
      this.imgGreenCheck.TabStop = false;
      //
      // labelTitle
      //
      this.labelTitle.AutoEllipsis = true;
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.ForeColor = Color.Green;
      this.labelTitle.Name = "labelTitle";
      //
      // labelSubtitle
      //
      resources.ApplyResources(this.labelSubtitle, "labelSubtitle");
      this.labelSubtitle.Name = "labelSubtitle";
      //
      // tableLayoutPanel1
      //
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      //
      // tableLayoutPanel2
      //
      resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
      this.tableLayoutPanel2.Controls.Add(this.imgGreenCheck, 0, 0);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      //
      // tableLayoutPanel3
      //
      resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
      this.tableLayoutPanel3.Controls.Add(this.labelTitle, 0, 0);
      this.tableLayoutPanel3.Controls.Add(this.labelSubtitle, 0, 1);
      this.tableLayoutPanel3.Controls.Add(this.btnILoveRhino, 0, 2);
      this.tableLayoutPanel3.Controls.Add(this.btnEnterLicense, 0, 3);
      this.tableLayoutPanel3.Controls.Add(this.btnEvaluateRhino, 0, 4);
      this.tableLayoutPanel3.Controls.Add(this.labelTrademark, 0, 5);
      this.tableLayoutPanel3.Controls.Add(this.linkOpenSource, 0, 6);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      //
      // btnILoveRhino
      //
      this.btnILoveRhino.BackColor = Color.FromArgb(200, 0, 0);
      this.btnILoveRhino.FlatAppearance.BorderColor = Color.DarkRed;
      this.btnILoveRhino.FlatAppearance.MouseDownBackColor = Color.FromArgb(200, 0, 0);
      this.btnILoveRhino.FlatAppearance.MouseOverBackColor = Color.FromArgb(230, 0, 0);
      resources.ApplyResources(this.btnILoveRhino, "btnILoveRhino");
      this.btnILoveRhino.ForeColor = Color.White;
      this.btnILoveRhino.Image = global::RhinoSplash.Properties.Resources.Heart3;
      this.btnILoveRhino.Name = "btnILoveRhino";
      this.btnILoveRhino.UseVisualStyleBackColor = false;
      this.btnILoveRhino.Click += new EventHandler(this.btnILoveRhino_Click);
      //
      // btnEnterLicense
      //
      this.btnEnterLicense.BackColor = Color.WhiteSmoke;
      this.btnEnterLicense.FlatAppearance.BorderColor = Color.Gainsboro;
      this.btnEnterLicense.FlatAppearance.MouseDownBackColor = Color.WhiteSmoke;
      this.btnEnterLicense.FlatAppearance.MouseOverBackColor = Color.Gainsboro;
      resources.ApplyResources(this.btnEnterLicense, "btnEnterLicense");
      this.btnEnterLicense.Image = global::RhinoSplash.Properties.Resources.Key;
      this.btnEnterLicense.Name = "btnEnterLicense";
      this.btnEnterLicense.UseVisualStyleBackColor = false;
      this.btnEnterLicense.Click += new EventHandler(this.btnEnterLicense_Click);
      //
      // btnEvaluateRhino
      //
      this.btnEvaluateRhino.BackColor = Color.WhiteSmoke;
      this.btnEvaluateRhino.FlatAppearance.BorderColor = Color.Gainsboro;
      this.btnEvaluateRhino.FlatAppearance.MouseDownBackColor = Color.WhiteSmoke;
      this.btnEvaluateRhino.FlatAppearance.MouseOverBackColor = Color.Gainsboro;
      resources.ApplyResources(this.btnEvaluateRhino, "btnEvaluateRhino");
      this.btnEvaluateRhino.Image = global::RhinoSplash.Properties.Resources.GreenCheckForButton;
      this.btnEvaluateRhino.Name = "btnEvaluateRhino";
      this.btnEvaluateRhino.UseVisualStyleBackColor = false;
      this.btnEvaluateRhino.Click += new EventHandler(this.btnEvaluateRhino_Click);
      //
      // labelTrademark
      //
      resources.ApplyResources(this.labelTrademark, "labelTrademark");
      this.labelTrademark.ForeColor = Color.Gray;
      this.labelTrademark.Name = "labelTrademark";
      //
      // linkOpenSource
      //
      this.linkOpenSource.ActiveLinkColor = Color.Firebrick;
      resources.ApplyResources(this.linkOpenSource, "linkOpenSource");
      this.linkOpenSource.LinkBehavior = LinkBehavior.HoverUnderline;
      this.linkOpenSource.LinkColor = Color.Gray;
      this.linkOpenSource.Name = "linkOpenSource";
      this.linkOpenSource.TabStop = true;
      this.linkOpenSource.VisitedLinkColor = Color.Gray;
      this.linkOpenSource.Click += new EventHandler(this.openSource_LinkClicked);
      //
      // clock1
      //
      resources.ApplyResources(this.clock1, "clock1");
      this.clock1.ForeColor = Color.FromArgb(0, 192, 0);
      this.clock1.Name = "clock1";
      this.clock1.OutlineColor = Color.FromArgb(64, 64, 64);
      this.clock1.PercentFull = 12;
      //
      // LicensePanel
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.Transparent;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.btnValidateNow);
      this.Name = "LicensePanel";
      this.Load += new EventHandler(this.LicensePanel_Load);
      ((System.ComponentModel.ISupportInitialize)(this.imgGreenCheck)).EndInit();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel3.ResumeLayout(false);
      this.tableLayoutPanel3.PerformLayout();
      this.ResumeLayout(false);
    }

  }
}

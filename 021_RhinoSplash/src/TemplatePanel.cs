/*
 * Lists the template files of the template folder as links and shows the name and notes of the
 * hovered template in a side panel. The list is filled the first time the panel becomes visible,
 * and the file matching FileSettings.TemplateFile is remembered as the default link. Entering a
 * link highlights it at once. Leaving a link only starts a 25 ms timer whose tick falls back to
 * the default template, and entering another link in time stops that timer, so moving between
 * links does not flash the default's notes. When no default exists, the fallback is the title and
 * notes captured at Load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Rhino.ApplicationSettings;
using Rhino.FileIO;
using Rhino.UI;
using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  class TemplatePanel : UserControl
  {
    /// <summary>
    /// The link last highlighted. Its background is reset to transparent when another link is
    /// entered or the hide timer fires.
    /// </summary>
    LinkLabel m_active_link;
    /// <summary>
    /// Link of the file matching FileSettings.TemplateFile, or null when no file matched. It is
    /// shown whenever no link is hovered.
    /// </summary>
    LinkLabel m_default_template_link;

    /// <summary>
    /// Set after the first visible pass, so the folder is scanned only once per panel.
    /// </summary>
    bool m_icons_added;

    private IContainer components;
    public IconView TemplateList;
    private Label labelTemplates;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private TableLayoutPanel tableLayoutPanel1;
    private Panel SelectTemplatePanel;
    private Label labelTitle;
    private Label labelNotes;

    public TemplatePanel()
    {
      FormUtilities.InitializeUserControl(this);

      InitializeComponent();
      TemplateList.LinkMouseEnter += TemplateList_LinkMouseEnter;
      TemplateList.LinkMouseLeave += TemplateList_LinkMouseLeave;

      // Horizontal scrolling is switched off while AutoScroll is off, and AutoScroll is turned
      // back on afterwards, leaving the list with vertical scrolling only.
      TemplateList.WrapContents = false;
      TemplateList.AutoScroll = false;
      TemplateList.HorizontalScroll.Enabled = false;
      TemplateList.HorizontalScroll.Maximum = 0;
      TemplateList.HorizontalScroll.Visible = false;
      TemplateList.AutoScroll = true;

      // The 25 ms delay gives the pointer time to reach a neighbouring link before the default is
      // shown again.
      m_hide_timer.Tick += m_hide_timer_Tick;
      m_hide_timer.Interval = 25;
    }

    private void TemplatePanel_Load(object sender, EventArgs e)
    {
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

      labelNotes.Font = default_font;
      labelTemplates.Font = header_font;
      labelTitle.Font = header_font;
      TemplateList.Font = default_font;

      this.LocalizeControl();
      // Captured after LocalizeControl, so the fallback texts are the localized designer texts
      // used when there is no default template.
      m_unselected_title = labelTitle.Text;
      m_unselected_notes = labelNotes.Text;
    }

    /// <summary>
    /// Shows the default template when one was found, and otherwise restores the captured texts.
    /// </summary>
    private void HighlightDefaultTemplate()
    {
      if( null!=m_default_template_link )
        HighlightTemplate(m_default_template_link);
      else
      {
        labelNotes.Text = m_unselected_notes;
        labelTitle.Text = m_unselected_title;
      }
    }

    /// <summary>
    /// Fires after a link was left without another being entered. It clears the old highlight and
    /// shows the default.
    /// </summary>
    void m_hide_timer_Tick(object sender, EventArgs e)
    {
      m_active_link.BackColor = Color.Transparent;
      HighlightDefaultTemplate();
    }

    /// <summary>
    /// Only starts the timer. The notes stay until the timer ticks or another link is entered.
    /// </summary>
    void TemplateList_LinkMouseLeave(object sender, LinkClickedEventArgs e)
    {
      var l = sender as LinkLabel;
      if (null == l)
        return;
      m_hide_timer.Start();
    }

    readonly Color m_hover_color = Color.FromArgb(235, 235, 235);
    readonly Timer m_hide_timer = new Timer();
    private string m_unselected_title;
    private string m_unselected_notes;

    /// <summary>
    /// Reads the notes stored in the 3dm file whose path is the link's data, cleans them for
    /// display, and puts the file name and notes into the side panel. It also stops the hide timer
    /// and records the link as active, which is how entering a link cancels a pending fallback.
    /// </summary>
    void HighlightTemplate(LinkLabel l)
    {
      if (l == null)
        return;

      string file_path = (string)l.Links[0].LinkData;
      string file_notes = File3dm.ReadNotes(file_path);
      if (file_notes == null)
        file_notes = "";

      // Leading blanks, line breaks, tabs and quotes are cut, then a leading comment marker with
      // its slashes. For example, "  // Notes\r\nMore" becomes "Notes\r\nMore", and the \r to \n
      // swap then turns it into "Notes\n\nMore".
      file_notes = file_notes.TrimStart(" \r\n\t\'".ToCharArray());
      if (file_notes.StartsWith("//"))
        file_notes = file_notes.TrimStart(" /\r\n\t".ToCharArray());
      file_notes = file_notes.Replace('\r', '\n');

      // The default template gets a localized prefix, with its path matched case-insensitively.
      if (file_path.Equals(FileSettings.TemplateFile, StringComparison.OrdinalIgnoreCase))
        file_notes = Localization.LocalizeString("Your Default Template.\r\n\r\n", 16) + file_notes;

      labelTitle.Text = Path.GetFileNameWithoutExtension(file_path);
      labelNotes.Text = file_notes;

      m_hide_timer.Stop();
      m_active_link = l;
    }

    void TemplateList_LinkMouseEnter(object sender, LinkClickedEventArgs e)
    {
      if (m_active_link != null)
        m_active_link.BackColor = Color.Transparent;
      var l = sender as LinkLabel;
      HighlightTemplate(l);
    }

    private void TemplatePanel_VisibleChanged(object sender, EventArgs e)
    {
      if(DesignMode)
        return;

      if (!Visible)
        return;

      if (m_icons_added)
        return;

      // A missing folder adds no links, but the list is still marked as filled and the fallback
      // texts are shown.
      string template_folder = FileSettings.TemplateFolder;
      bool template_folder_exists = Directory.Exists(template_folder);
      if (template_folder_exists)
      {
        string template_file = FileSettings.TemplateFile;
        string[] filenames = Directory.GetFiles(template_folder, "*.3dm");
        foreach (string file_path in filenames)
        {
          if( string.IsNullOrEmpty(file_path) )
            continue;
          // The extension is checked again because Directory.GetFiles with a three-letter pattern
          // such as *.3dm also matches longer extensions that begin with .3dm.
          string file_extension = Path.GetExtension(file_path).ToLowerInvariant();
          if (file_extension != ".3dm")
            continue;

          bool default_file = file_path.Equals(template_file, StringComparison.OrdinalIgnoreCase);
          if (default_file)
          {
            m_default_template_link = TemplateList.AddLink(Path.GetFileNameWithoutExtension(file_path), file_path, true);
          }
          else
          {
            TemplateList.AddLink(Path.GetFileNameWithoutExtension(file_path), file_path, false);
          }
        }
      }
      m_icons_added = true;
      // The first highlight is queued through SplashController.ViewInvoke instead of running here.
      SplashController.ViewInvoke(new MethodInvoker(HighlightDefaultTemplate));
    }

    private void DrawPanelBackgroundFlat(object sender, PaintEventArgs e)
    {
      Panel p = sender as Panel;
      if (p == null)
        return;

      var panel_rect = p.ClientRectangle;
      // DrawRectangle covers one pixel more than the rectangle's width and height, so shrinking by
      // one keeps the right and bottom border lines inside the client area.
      panel_rect.Width -= 1;
      panel_rect.Height -= 1;
      Brush br = new SolidBrush(UiColors.UpdatesAvailableBackground);
      e.Graphics.FillRectangle(br, panel_rect);
      e.Graphics.DrawRectangle(new Pen(m_hover_color, 1.0f), panel_rect);
    }

    private void SelectTemplatePanel_Paint(object sender, PaintEventArgs e)
    {
      DrawPanelBackgroundFlat(sender, e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(TemplatePanel));
      this.labelTemplates = new Label();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.TemplateList = new IconView();
      this.SelectTemplatePanel = new Panel();
      this.labelTitle = new Label();
      this.labelNotes = new Label();
      this.tableLayoutPanel1.SuspendLayout();
      this.SelectTemplatePanel.SuspendLayout();
      this.SuspendLayout();
      //
      // labelTemplates
      //
      resources.ApplyResources(this.labelTemplates, "labelTemplates");
      this.labelTemplates.ForeColor = Color.FromArgb(140, 55, 55);
      this.labelTemplates.Name = "labelTemplates";
      //
      // openFileDialog1
      //
      this.openFileDialog1.FileName = "openFileDialog1";
      //
      // tableLayoutPanel1
      //
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.TemplateList, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.SelectTemplatePanel, 1, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      //
      // TemplateList
      //
      resources.ApplyResources(this.TemplateList, "TemplateList");
      this.TemplateList.Name = "TemplateList";
      //
      // SelectTemplatePanel
      //
      this.SelectTemplatePanel.BackColor = Color.Transparent;
      this.SelectTemplatePanel.Controls.Add(this.labelTitle);
      this.SelectTemplatePanel.Controls.Add(this.labelNotes);
      resources.ApplyResources(this.SelectTemplatePanel, "SelectTemplatePanel");
      this.SelectTemplatePanel.Name = "SelectTemplatePanel";
      this.SelectTemplatePanel.Paint += new PaintEventHandler(this.SelectTemplatePanel_Paint);
      //
      // labelTitle
      //
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.AutoEllipsis = true;
      this.labelTitle.Name = "labelTitle";
      //
      // labelNotes
      //
      resources.ApplyResources(this.labelNotes, "labelNotes");
      this.labelNotes.Name = "labelNotes";
      //
      // TemplatePanel
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.labelTemplates);
      this.Name = "TemplatePanel";
      this.Load += new EventHandler(this.TemplatePanel_Load);
      this.VisibleChanged += new EventHandler(this.TemplatePanel_VisibleChanged);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.SelectTemplatePanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}

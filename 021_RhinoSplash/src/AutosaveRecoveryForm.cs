/*
 * A dialog that offers to open an autosaved backup, the original file, or both, and reports the
 * choice through RecoveryAction and DialogResult. Setting BackupFile or OriginalFile fills that
 * side's labels with the file's name and, if the file exists, its modified time, size, folder and
 * a thumbnail. On load, the labels and picture boxes inside the choice panels are hidden after
 * localization. panel_Paint then draws their text and images straight onto each panel. The panel
 * under the mouse, tracked in lastMouseEnterPanel, gets a gradient and a border.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  partial class AutosaveRecoveryForm : Form
  {
    /// <summary>
    /// Holds the path exactly as assigned; the getter returns it even when the file does not exist.
    /// </summary>
    private string m_backupFile;
    private string m_originalFile;

    /// <summary>
    /// Panel currently shown as highlighted, or null; set by MouseEnter, cleared by MouseLeave and
    /// compared against in panel_Paint.
    /// </summary>
    private Panel lastMouseEnterPanel = null;

    public AutosaveRecoveryForm()
    {
      RhinoWindows.Forms.FormUtilities.Initialize(this);
      this.InitializeComponent();

      // Starts at None so that closing the dialog without clicking a panel reports no choice.
      this.RecoveryAction = RecoveryAction.None;
    }

    public string BackupFile
    {
      get { return m_backupFile; }
      set
      {
        m_backupFile = value;
        // The name is set before the existence check, so a missing path still shows its file name
        // while the other labels keep their designer text.
        this.m_LabelBackupFileTitle.Text = System.IO.Path.GetFileName(value);

        if(!System.IO.File.Exists(value))
          return;

        DateTime lwt = System.IO.File.GetLastWriteTime(value);
        // For example, a file written 5 minutes ago shows "Modified: 5 minutes ago".
        this.m_LabelBackupFileModified.Text = Rhino.UI.Localization.LocalizeString("Modified: ", 1) + FriendlyDateFormat(lwt);

        System.IO.FileInfo info = new System.IO.FileInfo(value);
        // For example, 2,500,000 bytes shows as "2 MB".
        this.m_LabelBackupFileSize.Text = FriendlyFilesizeFormat(info.Length);

        this.m_LabelBackupFileFolder.Text = System.IO.Path.GetDirectoryName(value);

        // With no thumbnail the picture box keeps a null Image, and panel_Paint draws an empty
        // grey box in its place.
        Image img = ThumbnailCache.Instance.GetThumbnail(value);
        if(img != null)
        {
          // The thumbnail is redrawn into a new bitmap the size of the picture box, because
          // panel_Paint draws images at their own size with no scaling.
          Image newImg = new System.Drawing.Bitmap(this.m_imgBackupFile.Width,
                                                   this.m_imgBackupFile.Height);
          ThumbnailCache.DrawImageToImage(img, ref newImg);
          this.m_imgBackupFile.Image = newImg;
        }
      }
    }

    public string OriginalFile
    {
      get { return m_originalFile; }
      set
      {
        m_originalFile = value;
        this.m_LabelOriginalFileTitle.Text = System.IO.Path.GetFileName(value);

        if(!System.IO.File.Exists(value))
          return;

        DateTime lwt = System.IO.File.GetLastWriteTime(value);
        this.m_LabelOriginalFileModified.Text = Rhino.UI.Localization.LocalizeString("Modified: ", 2) + FriendlyDateFormat(lwt);

        System.IO.FileInfo info = new System.IO.FileInfo(value);
        this.m_LabelOriginalFileSize.Text = FriendlyFilesizeFormat(info.Length);

        this.m_LabelOriginalFileFolder.Text = System.IO.Path.GetDirectoryName(value);

        Image img = ThumbnailCache.Instance.GetThumbnail(value);
        if(img != null)
        {
          Image newImg = new System.Drawing.Bitmap(this.m_imgBackupFile.Width,
                                                   this.m_imgBackupFile.Height);
          ThumbnailCache.DrawImageToImage(img, ref newImg);
          this.m_imgOriginalFile.Image = newImg;
        }
      }
    }

    /// <summary>
    /// Integer division truncates each unit, so 1023 gives "1023 bytes", 1536 gives "1 KB" and
    /// 1,572,864 gives "1 MB".
    /// </summary>
    static private string FriendlyFilesizeFormat(long length)
    {
      if(length < 1024) //1KB
        return string.Format(Rhino.UI.Localization.LocalizeString("{0} bytes", 3), length);
      if(length < (1024 * 1024)) //1MB
        return string.Format(Rhino.UI.Localization.LocalizeString("{0} KB", 4), length / 1024);
      if(length < (1024 * 1024 * 1024)) //1GB
        return string.Format(Rhino.UI.Localization.LocalizeString("{0} MB", 5), length / (1024 * 1024));
      return string.Format(Rhino.UI.Localization.LocalizeString("{0} GB", 6), length / (1024 * 1024 * 1024));
    }

    static private string FriendlyDateFormat(DateTime d)
    {
      //If this is in the past
      TimeSpan ts = d - DateTime.Now;
      // A negative span means d is in the past; the absolute value is used below because every
      // count is shown as a positive number.
      if(ts.TotalMinutes < 0)
      {
        if(Math.Abs(ts.TotalSeconds) < 60)
          return string.Format(Rhino.UI.Localization.LocalizeString("{0} seconds ago", 7), (int)Math.Abs(ts.TotalSeconds));
        // Spans under 90 minutes are shown in minutes, so 75 minutes earlier gives "75 minutes
        // ago" rather than a clock time.
        if(Math.Abs(ts.TotalMinutes) < 90)
          return string.Format(Rhino.UI.Localization.LocalizeString("{0} minutes ago", 8), (int)Math.Abs(ts.TotalMinutes));
        if(d.DayOfYear == DateTime.Now.DayOfYear)
          return string.Format(Rhino.UI.Localization.LocalizeString("Today at {0}", 9), d.ToShortTimeString());
        // Compares calendar dates, so 23:30 the previous day gives "Yesterday at" plus the short
        // time.
        if(d.Date == DateTime.Now.Date.AddDays(-1))
          return string.Format(Rhino.UI.Localization.LocalizeString("Yesterday at {0}", 10), d.ToShortTimeString());
        // Anything older than yesterday falls back to the full date and time in the current
        // culture.
        return d.ToString();
      }
      // In the future...
      if(Math.Abs(ts.TotalSeconds) < 60)
        return string.Format(Rhino.UI.Localization.LocalizeString("{0} seconds from now", 11), (int)Math.Abs(ts.TotalSeconds));
      if(Math.Abs(ts.TotalMinutes) < 90)
        return string.Format(Rhino.UI.Localization.LocalizeString("{0} minutes from now", 12), (int)Math.Abs(ts.TotalMinutes));
      if(d.DayOfYear == DateTime.Now.DayOfYear)
        return string.Format(Rhino.UI.Localization.LocalizeString("Today at {0}", 13), d.ToShortTimeString());
      // Any future time under 48 hours away that is not today is labelled "Tomorrow".
      if(ts.TotalDays < 2)
        return string.Format(Rhino.UI.Localization.LocalizeString("Tomorrow at {0}", 14), d.ToShortTimeString());
      return d.ToString();
    }

    public RecoveryAction RecoveryAction { get; set; }

    private void panel_MouseEnter(object sender, EventArgs e)
    {
      if(!(sender is Panel))
        return;
      Panel p = (Panel)sender;
      lastMouseEnterPanel = p;
      // Changing BackColor invalidates the panel, which makes panel_Paint run and draw the
      // gradient for the panel now held in lastMouseEnterPanel.
      p.BackColor = Color.LightCyan;
    }

    private void panel_MouseLeave(object sender, EventArgs e)
    {
      if(!(sender is Panel))
        return;

      if(lastMouseEnterPanel != null)
      {
        // only actually unhighlight the panel if we aren't inside it anymore
        Rectangle rect = lastMouseEnterPanel.RectangleToScreen(lastMouseEnterPanel.ClientRectangle);
        // Leaves the highlight and tracking unchanged while the cursor is still within the panel's
        // screen rectangle.
        if(rect.Contains(Cursor.Position))
          return;

        // Resetting to White repaints the panel without the highlight; tracking is cleared below
        // either way.
        lastMouseEnterPanel.BackColor = Color.White;
      }
      lastMouseEnterPanel = null;
    }

    private void panel_AutomaticBackupClick(object sender, EventArgs e)
    {
      RecoveryAction = RecoveryAction.OpenBackup;
      // Setting DialogResult on a modal form closes it; the caller reads RecoveryAction
      // afterwards.
      base.DialogResult = DialogResult.OK;
    }

    private void panel_OriginalClick(object sender, EventArgs e)
    {
      RecoveryAction = RecoveryAction.OpenOriginal;
      base.DialogResult = DialogResult.OK;
    }

    private void panel_BothClick(object sender, EventArgs e)
    {
      RecoveryAction = RecoveryAction.OpenBoth;
      base.DialogResult = DialogResult.OK;
    }

    private void cancel_Click(object sender, EventArgs e)
    {
      RecoveryAction = RecoveryAction.None;
      base.DialogResult = DialogResult.Cancel;
    }

    private void AutosaveRecoveryForm_Load(object sender, EventArgs e)
    {
      // Localization runs while the child controls still exist, so their Text values are
      // translated before panel_Paint reads them.
      this.LocalizeForm();

      // find all the Labels and PictureBoxes in the panels and set them to be invisible
      // we'll manage painting them, but we still need them around so the localizer works
      foreach(System.Windows.Forms.Control ctrl in panel1.Controls)
      {
        // Only panels directly inside panel1 are handled, so label1 and label2 stay visible and
        // draw themselves.
        if(ctrl is Panel)
        {
          foreach(Control child in ctrl.Controls)
          {
            // hide the child (we're managing the painting)
            child.Visible = false;
          }
        }
      }
    }

    private void panel_MouseMove(object sender, MouseEventArgs e)
    {

    }

    // we'll manage painting the highlight behind the panel ourselves - since the panel
    // just highlights itself rather than its parts, and it has a hard time with portions
    // of the form being semi transparent
    private void panel_Paint(object sender, PaintEventArgs e)
    {
      // Shared by all three choice panels.
      Panel panel = sender as Panel;
      if(panel == null)
        return;

      // The gradient runs vertically, from the top of the panel to its bottom edge.
      if(panel == lastMouseEnterPanel)
      {
        // this is a gradient from FCFDFF to EDF5FF, and a 1px border of B9D7FC
        // the colors are sorta offset so the panel will read properly
        System.Drawing.Drawing2D.LinearGradientBrush backgroundBrush = new
          System.Drawing.Drawing2D.LinearGradientBrush(panel.ClientRectangle.Location,
                                                       new Point(0, panel.ClientRectangle.Height),
                                                       Color.FromArgb(252, 253, 255),
                                                       Color.FromArgb(237, 245, 255)
                                                      );

        e.Graphics.FillRectangle(backgroundBrush, panel.ClientRectangle);
      }
      else
      {
        e.Graphics.FillRectangle(Brushes.White, panel.ClientRectangle);
      }

      // manually draw each control in the panel that supports it
      foreach(Control control in panel.Controls)
      {
        Label label = control as Label;
        if(label != null)
        {
          // Labels are drawn at their Location, in panel coordinates, using the hidden label's own
          // text, font and colour.
          e.Graphics.DrawString(label.Text, label.Font, new SolidBrush(label.ForeColor), label.Location);
        }

        PictureBox pictureBox = control as PictureBox;
        if(pictureBox != null)
        {
          if(pictureBox.Image != null)
          {
            // draw the image if we have one
            e.Graphics.DrawImage(pictureBox.Image, pictureBox.Location);
          }
          else
          {
            // draw an empty box in it's place
            Rectangle rect = pictureBox.ClientRectangle;
            // The box goes at the picture box's position, shrunk by 1 px on each side.
            rect.Location = pictureBox.Location;
            rect.Inflate(-1, -1);
            e.Graphics.FillRectangle(new SolidBrush(Color.WhiteSmoke), rect);
            e.Graphics.DrawRectangle(new Pen(Color.LightGray, 1f), rect);
          }
        }
      }

      // The border is drawn last so that it sits on top of the drawn labels and images.
      if(panel == lastMouseEnterPanel)
      {
        var rect = panel.ClientRectangle;
        rect.Inflate(-1, -1);
        // match the border highlight color
        e.Graphics.DrawRectangle(new Pen(Color.FromArgb(185, 215, 252), 1f), rect);
      }
    }
  }
}

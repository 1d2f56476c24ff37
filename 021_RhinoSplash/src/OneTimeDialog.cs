/*
 * Shows a WinForms dialog and remembers, per user, whether it has ever been shown, by keeping a
 * per-type value in the current user's registry. Showing the form sets that flag, so a caller can
 * check HasBeenShown before showing the dialog and skip it on later runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using RhinoWindows.Controls;
using RhinoWindows.Forms;

namespace RhinoSplash
{
  internal class OneTimeDialog : Form
  {
    private System.ComponentModel.IContainer components;

    public bool HasBeenShown
    {
      get
      {
        // GetType() gives the runtime type, so each derived dialog gets its own flag, named from
        // its full type name plus " Shown". Any non-empty string stored there counts as shown.
        string key_path = this.GetType().ToString();
        using (RegistryKey options_key = Registry.CurrentUser.OpenSubKey(@"Software\TelteRa\Rhinoceros\5.0\Global Options\Privacy"))
        {
          if (null == options_key)
            return false;

          var value = options_key.GetValue(key_path + " Shown") as String;
          if (String.IsNullOrEmpty(value))
            return false;
        }

        return true;
      }

      set
      {
        string key_path = this.GetType().ToString();
        using (RegistryKey options_key = Registry.CurrentUser.CreateSubKey(@"Software\TelteRa\Rhinoceros\5.0\Global Options\Privacy"))
        {
          // If CreateSubKey gives back no key, the flag is silently left unchanged.
          if (null == options_key)
            return;
          if (value)
            options_key.SetValue(key_path + " Shown", "yes");
          else
            options_key.DeleteValue(key_path + " Shown", false);
        }
      }
    }

    public OneTimeDialog()
    {
      FormUtilities.Initialize(this);
      this.InitializeComponent();
    }

    protected override void OnShown(EventArgs e)
    {
      // The flag is written before base.OnShown raises the Shown event, so handlers of that event
      // already see HasBeenShown as true.
      this.HasBeenShown = true;
      base.OnShown(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(284, 262);
      this.Name = "OneTimeDialog";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "OneTimeDialog";
      this.ResumeLayout(false);
    }
  }
}

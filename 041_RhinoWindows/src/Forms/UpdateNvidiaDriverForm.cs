/*
 * Shows a driver update dialog that opens a web page in the default browser on close, unless the
 * user chose Later or turned the dialog off. m_show_web_page starts true and is read in
 * FormClosing. Every way of closing, including the window's close box, therefore opens the page
 * unless a handler cleared the flag first. The show-again choice is stored per user in the
 * registry as the string "0" or "1". When Shown finds "0", the form closes itself at once without
 * opening the page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RhinoWindows.Forms
{
  public class UpdateNvidiaDriverForm : Form
  {
    bool m_show_web_page = true;
    readonly string options_key_path = $"SOFTWARE\\TelteRa\\Rhinoceros\\{9}.0\\Global Options";
    readonly string value_name = "ShowNvidiaUpdateDialog";

    /// <summary>
    /// A missing key or value reads as true. Only the exact string "0" reads as false.
    /// </summary>
    private bool AlwaysShowDialog
    {
      get
      {
        RegistryKey keyPath = Registry.CurrentUser.OpenSubKey(options_key_path);
        if (keyPath == null)
          return true;
        var val = keyPath.GetValue(value_name);
        if (val == null)
          return true;

        if ((string)val == "0")
          return false;
        return true;
      }
      set
      {
        // CreateSubKey opens the key, or creates it if absent. Storing false also clears
        // m_show_web_page, so the current close will not open the page.
        RegistryKey keyPath = Registry.CurrentUser.CreateSubKey(options_key_path);
        if (value)
          keyPath.SetValue(value_name, "1");
        else
        {
          // change m_show_web_page to false because if user changes settings and still
          // opens the drive dialog she doesn't meant it.
          m_show_web_page = false;
          keyPath.SetValue(value_name, "0");
        }
      }
    }

    private Panel panel1;
    private PictureBox pictureBox1;
    private Label label2;
    private Label label1;
    private Button btnUpdateNow;
    private Button btnUpdateLater;
    private CheckBox alwaysShowDialog;
    private IContainer components;

    public UpdateNvidiaDriverForm()
    {
      InitializeComponent();
    }

    private void btnUpdateNow_Click(object sender, EventArgs e)
    {
      m_show_web_page = true;
      Close();
    }

    private void UpdateNvidiaDriverForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (m_show_web_page)
      {
        string url = "http://www.cadvendor.example/go/nvidia_drivers";
        // UseShellExecute must be true for a URL to open through the shell's default handler. On
        // .NET Core it defaults to false.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true});
      }
    }

    private void btnUpdateLater_Click(object sender, EventArgs e)
    {
      m_show_web_page = false;
      Close();
    }

    private void UpdateNvidiaDriverForm_Shown(object sender, EventArgs e)
    {
      if (!AlwaysShowDialog)
      {
        m_show_web_page = false;
        Close();
      }
    }

    /// <summary>
    /// InitializeComponent sets Checked to true before it attaches this handler, so building the
    /// form writes nothing to the registry.
    /// </summary>
    private void alwaysShowDialog_CheckedChanged(object sender, EventArgs e)
    {
      AlwaysShowDialog = alwaysShowDialog.Checked;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateNvidiaDriverForm));
      this.panel1 = new System.Windows.Forms.Panel();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.btnUpdateNow = new System.Windows.Forms.Button();
      this.btnUpdateLater = new System.Windows.Forms.Button();
      this.alwaysShowDialog = new System.Windows.Forms.CheckBox();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BackColor = System.Drawing.Color.White;
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Name = "panel1";
      // 
      // pictureBox1
      // 
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Image = global::RhinoWindows.Properties.Resources.nvidia_quardo_logo;
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // btnUpdateNow
      // 
      resources.ApplyResources(this.btnUpdateNow, "btnUpdateNow");
      this.btnUpdateNow.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnUpdateNow.Name = "btnUpdateNow";
      this.btnUpdateNow.UseVisualStyleBackColor = true;
      this.btnUpdateNow.Click += new System.EventHandler(this.btnUpdateNow_Click);
      // 
      // btnUpdateLater
      // 
      resources.ApplyResources(this.btnUpdateLater, "btnUpdateLater");
      this.btnUpdateLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnUpdateLater.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
      this.btnUpdateLater.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
      this.btnUpdateLater.Name = "btnUpdateLater";
      this.btnUpdateLater.UseVisualStyleBackColor = true;
      this.btnUpdateLater.Click += new System.EventHandler(this.btnUpdateLater_Click);
      // 
      // alwaysShowDialog
      // 
      resources.ApplyResources(this.alwaysShowDialog, "alwaysShowDialog");
      this.alwaysShowDialog.Checked = true;
      this.alwaysShowDialog.CheckState = System.Windows.Forms.CheckState.Checked;
      this.alwaysShowDialog.Name = "alwaysShowDialog";
      this.alwaysShowDialog.UseVisualStyleBackColor = true;
      this.alwaysShowDialog.CheckedChanged += new System.EventHandler(this.alwaysShowDialog_CheckedChanged);
      // 
      // UpdateNvidiaDriverForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.alwaysShowDialog);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.btnUpdateNow);
      this.Controls.Add(this.btnUpdateLater);
      this.Controls.Add(this.panel1);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UpdateNvidiaDriverForm";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateNvidiaDriverForm_FormClosing);
      this.Shown += new System.EventHandler(this.UpdateNvidiaDriverForm_Shown);
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

  }
}

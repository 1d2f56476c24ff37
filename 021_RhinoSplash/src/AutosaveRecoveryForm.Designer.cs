namespace RhinoSplash
{
  partial class AutosaveRecoveryForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutosaveRecoveryForm));
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_panelBothFiles = new System.Windows.Forms.Panel();
      this.label23 = new System.Windows.Forms.Label();
      this.pictureBox8 = new System.Windows.Forms.PictureBox();
      this.m_labelBothFiles = new System.Windows.Forms.Label();
      this.m_panelOriginalFile = new System.Windows.Forms.Panel();
      this.label17 = new System.Windows.Forms.Label();
      this.pictureBox6 = new System.Windows.Forms.PictureBox();
      this.m_imgOriginalFile = new System.Windows.Forms.PictureBox();
      this.m_LabelOriginalFileFolder = new System.Windows.Forms.Label();
      this.label19 = new System.Windows.Forms.Label();
      this.m_LabelOriginalFileTitle = new System.Windows.Forms.Label();
      this.m_LabelOriginalFileSize = new System.Windows.Forms.Label();
      this.m_LabelOriginalFileModified = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.m_panelBackupFile = new System.Windows.Forms.Panel();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.m_imgBackupFile = new System.Windows.Forms.PictureBox();
      this.m_LabelBackupFileFolder = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.m_LabelBackupFileTitle = new System.Windows.Forms.Label();
      this.m_LabelBackupFileSize = new System.Windows.Forms.Label();
      this.m_LabelBackupFileModified = new System.Windows.Forms.Label();
      this.btnCancel = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      this.m_panelBothFiles.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).BeginInit();
      this.m_panelOriginalFile.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_imgOriginalFile)).BeginInit();
      this.m_panelBackupFile.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_imgBackupFile)).BeginInit();
      this.SuspendLayout();
      //
      // panel1
      //
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BackColor = System.Drawing.Color.White;
      this.panel1.Controls.Add(this.m_panelBothFiles);
      this.panel1.Controls.Add(this.m_panelOriginalFile);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.m_panelBackupFile);
      this.panel1.Name = "panel1";
      //
      // m_panelBothFiles
      //
      this.m_panelBothFiles.Controls.Add(this.label23);
      this.m_panelBothFiles.Controls.Add(this.pictureBox8);
      this.m_panelBothFiles.Controls.Add(this.m_labelBothFiles);
      resources.ApplyResources(this.m_panelBothFiles, "m_panelBothFiles");
      this.m_panelBothFiles.Name = "m_panelBothFiles";
      this.m_panelBothFiles.Click += new System.EventHandler(this.panel_BothClick);
      this.m_panelBothFiles.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
      this.m_panelBothFiles.MouseEnter += new System.EventHandler(this.panel_MouseEnter);
      this.m_panelBothFiles.MouseLeave += new System.EventHandler(this.panel_MouseLeave);
      this.m_panelBothFiles.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
      //
      // label23
      //
      resources.ApplyResources(this.label23, "label23");
      this.label23.ForeColor = System.Drawing.Color.DarkBlue;
      this.label23.Name = "label23";
      //
      // pictureBox8
      //
      this.pictureBox8.Image = global::RhinoSplash.Properties.Resources.rightarrow_alpha;
      resources.ApplyResources(this.pictureBox8, "pictureBox8");
      this.pictureBox8.Name = "pictureBox8";
      this.pictureBox8.TabStop = false;
      //
      // m_labelBothFiles
      //
      resources.ApplyResources(this.m_labelBothFiles, "m_labelBothFiles");
      this.m_labelBothFiles.Name = "m_labelBothFiles";
      //
      // m_panelOriginalFile
      //
      this.m_panelOriginalFile.Controls.Add(this.label17);
      this.m_panelOriginalFile.Controls.Add(this.pictureBox6);
      this.m_panelOriginalFile.Controls.Add(this.m_imgOriginalFile);
      this.m_panelOriginalFile.Controls.Add(this.m_LabelOriginalFileFolder);
      this.m_panelOriginalFile.Controls.Add(this.label19);
      this.m_panelOriginalFile.Controls.Add(this.m_LabelOriginalFileTitle);
      this.m_panelOriginalFile.Controls.Add(this.m_LabelOriginalFileSize);
      this.m_panelOriginalFile.Controls.Add(this.m_LabelOriginalFileModified);
      resources.ApplyResources(this.m_panelOriginalFile, "m_panelOriginalFile");
      this.m_panelOriginalFile.Name = "m_panelOriginalFile";
      this.m_panelOriginalFile.Click += new System.EventHandler(this.panel_OriginalClick);
      this.m_panelOriginalFile.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
      this.m_panelOriginalFile.MouseEnter += new System.EventHandler(this.panel_MouseEnter);
      this.m_panelOriginalFile.MouseLeave += new System.EventHandler(this.panel_MouseLeave);
      this.m_panelOriginalFile.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
      //
      // label17
      //
      resources.ApplyResources(this.label17, "label17");
      this.label17.ForeColor = System.Drawing.Color.DarkBlue;
      this.label17.Name = "label17";
      //
      // pictureBox6
      //
      this.pictureBox6.Image = global::RhinoSplash.Properties.Resources.rightarrow_alpha;
      resources.ApplyResources(this.pictureBox6, "pictureBox6");
      this.pictureBox6.Name = "pictureBox6";
      this.pictureBox6.TabStop = false;
      //
      // m_imgOriginalFile
      //
      resources.ApplyResources(this.m_imgOriginalFile, "m_imgOriginalFile");
      this.m_imgOriginalFile.Name = "m_imgOriginalFile";
      this.m_imgOriginalFile.TabStop = false;
      //
      // m_LabelOriginalFileFolder
      //
      resources.ApplyResources(this.m_LabelOriginalFileFolder, "m_LabelOriginalFileFolder");
      this.m_LabelOriginalFileFolder.ForeColor = System.Drawing.Color.DarkBlue;
      this.m_LabelOriginalFileFolder.Name = "m_LabelOriginalFileFolder";
      //
      // label19
      //
      resources.ApplyResources(this.label19, "label19");
      this.label19.Name = "label19";
      //
      // m_LabelOriginalFileTitle
      //
      resources.ApplyResources(this.m_LabelOriginalFileTitle, "m_LabelOriginalFileTitle");
      this.m_LabelOriginalFileTitle.Name = "m_LabelOriginalFileTitle";
      //
      // m_LabelOriginalFileSize
      //
      resources.ApplyResources(this.m_LabelOriginalFileSize, "m_LabelOriginalFileSize");
      this.m_LabelOriginalFileSize.Name = "m_LabelOriginalFileSize";
      //
      // m_LabelOriginalFileModified
      //
      resources.ApplyResources(this.m_LabelOriginalFileModified, "m_LabelOriginalFileModified");
      this.m_LabelOriginalFileModified.Name = "m_LabelOriginalFileModified";
      //
      // label2
      //
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      //
      // label1
      //
      resources.ApplyResources(this.label1, "label1");
      this.label1.ForeColor = System.Drawing.Color.DarkBlue;
      this.label1.Name = "label1";
      //
      // m_panelBackupFile
      //
      this.m_panelBackupFile.BackColor = System.Drawing.Color.White;
      this.m_panelBackupFile.Controls.Add(this.label5);
      this.m_panelBackupFile.Controls.Add(this.label4);
      this.m_panelBackupFile.Controls.Add(this.pictureBox1);
      this.m_panelBackupFile.Controls.Add(this.m_imgBackupFile);
      this.m_panelBackupFile.Controls.Add(this.m_LabelBackupFileFolder);
      this.m_panelBackupFile.Controls.Add(this.label3);
      this.m_panelBackupFile.Controls.Add(this.m_LabelBackupFileTitle);
      this.m_panelBackupFile.Controls.Add(this.m_LabelBackupFileSize);
      this.m_panelBackupFile.Controls.Add(this.m_LabelBackupFileModified);
      resources.ApplyResources(this.m_panelBackupFile, "m_panelBackupFile");
      this.m_panelBackupFile.Name = "m_panelBackupFile";
      this.m_panelBackupFile.Click += new System.EventHandler(this.panel_AutomaticBackupClick);
      this.m_panelBackupFile.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
      this.m_panelBackupFile.MouseEnter += new System.EventHandler(this.panel_MouseEnter);
      this.m_panelBackupFile.MouseLeave += new System.EventHandler(this.panel_MouseLeave);
      this.m_panelBackupFile.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
      //
      // label5
      //
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      //
      // label4
      //
      resources.ApplyResources(this.label4, "label4");
      this.label4.ForeColor = System.Drawing.Color.DarkBlue;
      this.label4.Name = "label4";
      //
      // pictureBox1
      //
      this.pictureBox1.Image = global::RhinoSplash.Properties.Resources.rightarrow_alpha;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      //
      // m_imgBackupFile
      //
      resources.ApplyResources(this.m_imgBackupFile, "m_imgBackupFile");
      this.m_imgBackupFile.Name = "m_imgBackupFile";
      this.m_imgBackupFile.TabStop = false;
      //
      // m_LabelBackupFileFolder
      //
      resources.ApplyResources(this.m_LabelBackupFileFolder, "m_LabelBackupFileFolder");
      this.m_LabelBackupFileFolder.ForeColor = System.Drawing.Color.DarkBlue;
      this.m_LabelBackupFileFolder.Name = "m_LabelBackupFileFolder";
      //
      // label3
      //
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      //
      // m_LabelBackupFileTitle
      //
      resources.ApplyResources(this.m_LabelBackupFileTitle, "m_LabelBackupFileTitle");
      this.m_LabelBackupFileTitle.Name = "m_LabelBackupFileTitle";
      //
      // m_LabelBackupFileSize
      //
      resources.ApplyResources(this.m_LabelBackupFileSize, "m_LabelBackupFileSize");
      this.m_LabelBackupFileSize.Name = "m_LabelBackupFileSize";
      //
      // m_LabelBackupFileModified
      //
      resources.ApplyResources(this.m_LabelBackupFileModified, "m_LabelBackupFileModified");
      this.m_LabelBackupFileModified.Name = "m_LabelBackupFileModified";
      //
      // btnCancel
      //
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.cancel_Click);
      //
      // AutosaveRecoveryForm
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.panel1);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AutosaveRecoveryForm";
      this.Load += new System.EventHandler(this.AutosaveRecoveryForm_Load);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.m_panelBothFiles.ResumeLayout(false);
      this.m_panelBothFiles.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).EndInit();
      this.m_panelOriginalFile.ResumeLayout(false);
      this.m_panelOriginalFile.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_imgOriginalFile)).EndInit();
      this.m_panelBackupFile.ResumeLayout(false);
      this.m_panelBackupFile.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_imgBackupFile)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label m_LabelBackupFileFolder;
    private System.Windows.Forms.Label m_labelBothFiles;
    private System.Windows.Forms.Label m_LabelBackupFileModified;
    private System.Windows.Forms.Label m_LabelBackupFileSize;
    private System.Windows.Forms.Label m_LabelBackupFileTitle;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.PictureBox m_imgBackupFile;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Panel m_panelBothFiles;
    private System.Windows.Forms.Label label23;
    private System.Windows.Forms.PictureBox pictureBox8;
    private System.Windows.Forms.Panel m_panelOriginalFile;
    private System.Windows.Forms.Label label17;
    private System.Windows.Forms.PictureBox pictureBox6;
    private System.Windows.Forms.PictureBox m_imgOriginalFile;
    private System.Windows.Forms.Label m_LabelOriginalFileFolder;
    private System.Windows.Forms.Label label19;
    private System.Windows.Forms.Label m_LabelOriginalFileTitle;
    private System.Windows.Forms.Label m_LabelOriginalFileSize;
    private System.Windows.Forms.Label m_LabelOriginalFileModified;
    private System.Windows.Forms.Panel m_panelBackupFile;
    private System.Windows.Forms.Label label5;
  }
}

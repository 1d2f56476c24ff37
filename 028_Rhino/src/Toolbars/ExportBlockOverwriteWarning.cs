/*
 * Shows a modal conflict dialog with three clickable choice panels, a Skip button and a Cancel
 * button. Before showing it, the caller sets Source and Destination, which push the strings into
 * all three panels; Destination also loads the destination file's preview image into the replace
 * panel, and SetInstanceDefinition renders a block definition preview into the don't-copy panel.
 * Each choice records an OverwriteModeFlag, takes a snapshot of the "do for all" checkbox, sets
 * DialogResult.OK and closes. Once ShowDialog returns, the caller reads OverwriteMode and
 * DoForAllConfilicts; Cancel closes with DialogResult.Cancel and leaves both untouched.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Runtime;

namespace Toolbars
{
  internal class ExportBlockOverwriteWarning : Form
  {
    protected string m_sSource;
    protected string m_sDestination;
	/// <summary>
	/// Starts at CopyAndReplace, so a cancelled dialog still reports that value unless the caller
	/// assigns OverwriteMode first.
	/// </summary>
	protected OverwriteModeFlag m_OverwriteMode = OverwriteModeFlag.CopyAndReplace;
    /// <summary>
    /// Snapshot of the checkbox taken only when a choice is clicked; it stays false after Cancel.
    /// </summary>
    protected bool m_bDoForAll;

    /// <summary>
    /// The values start at 1, so the default zero of the type is not a member.
    /// </summary>
    internal enum OverwriteModeFlag 
    { 
      CopyAndReplace = 1, 
      DontCopy = 2, 
      CopyButKeepBoth = 3, 
	  Skip = 4
    };

    public ExportBlockOverwriteWarning()
    {
      InitializeComponent();
    }

    private void button1_Click(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// If the document or the definition can't be found, the panel's preview is left unchanged. The
    /// panel's Preview setter draws the bitmap into a new scaled bitmap of its own before the using
    /// block disposes b, so the panel keeps no reference to it.
    /// </summary>
    public void SetInstanceDefinition(uint documentId, Guid instanceDefinitionId)
    {
      RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(documentId);
      if( null != doc )
      {
        Rhino.DocObjects.InstanceDefinition def = doc.InstanceDefinitions.Find(instanceDefinitionId, true);
        if( null != def )
        {
          using( Bitmap b = def.CreatePreviewBitmap(DefinedViewportProjection.Perspective, new Size(78, 55)) )
          {
            panelDontCopy.Preview = b;
          }
        }
      }
    }

    /// <summary>
    /// Reads and writes the live checkbox, unlike DoForAllConfilicts, which returns the value
    /// captured when a choice was clicked.
    /// </summary>
    public bool DoThisForAllConflicts
    {
      get{ return this.checkBoxDoForAll.Checked; }
      set{ checkBoxDoForAll.Checked = value; }
    }

    public string Source
    {
      get{ return this.m_sSource; }
      set 
      { 
        this.m_sSource = value;
        this.panelCopyAndReplace.Source = value;
        this.panelCopyKeepBoth.Source = value;
        this.panelDontCopy.Source = value;
      }
    }

    public string Destination
    {
      get { return this.m_sDestination; }
      set 
      { 
        this.m_sDestination = value;
        this.panelCopyAndReplace.Destination = value;
        this.panelCopyKeepBoth.Destination = value;
        this.panelDontCopy.Destination = value;

        // Clearing first means a missing file or a failed read leaves no preview from an earlier
        // destination; setting null also disposes the bitmap the panel previously held.
        this.panelCopyAndReplace.Preview = null;
        try
        {
          if (!String.IsNullOrWhiteSpace(value) && System.IO.File.Exists(value))
          {
            panelCopyAndReplace.Preview = File3dm.ReadPreviewImage(value);
          }
        }
        catch (Exception ex)
        {
          // Read errors are reported and not rethrown, so the dialog still opens, with an empty
          // replace preview.
          HostUtils.ExceptionReport(ex);
        }
      }
    }

	/// <summary>
	/// Mode and checkbox state are stored before Close so they can still be read after ShowDialog
	/// returns.
	/// </summary>
	private void OnButtonClick(OverwriteModeFlag flag)
	{
	  this.m_OverwriteMode = flag;
      this.m_bDoForAll = this.checkBoxDoForAll.Checked;
	  this.DialogResult = DialogResult.OK;
	  Close();
	}

    private void panelCopyAndReplace_Click(object sender, System.EventArgs e)
    {
      OnButtonClick(OverwriteModeFlag.CopyAndReplace);
    }

    private void panelDontCopy_Click(object sender, System.EventArgs e)
    {
      OnButtonClick(OverwriteModeFlag.DontCopy);
    }

    private void panelCopyKeepBoth_Click(object sender, System.EventArgs e)
    {
      OnButtonClick(OverwriteModeFlag.CopyButKeepBoth);
    }

    private void buttonSkip_Click(object sender, System.EventArgs e)
    {
      OnButtonClick(OverwriteModeFlag.Skip);
    }

	public OverwriteModeFlag OverwriteMode
    {
      get { return m_OverwriteMode; }
      set { m_OverwriteMode = value; }
    }

    /// <summary>
    /// Set only in OnButtonClick.
    /// </summary>
    public bool DoForAllConfilicts
    { get{ return m_bDoForAll; } }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( components != null )
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button buttonSkip;
    private System.Windows.Forms.CheckBox checkBoxDoForAll;
    private ExportBlockOverwriteWarningItem panelCopyKeepBoth;
    private ExportBlockOverwriteWarningItem panelDontCopy;
    private ExportBlockOverwriteWarningItem panelCopyAndReplace;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportBlockOverwriteWarning));
      this.panel1 = new System.Windows.Forms.Panel();
      this.panelCopyKeepBoth = new Toolbars.ExportBlockOverwriteWarningItem();
      this.panelDontCopy = new Toolbars.ExportBlockOverwriteWarningItem();
      this.panelCopyAndReplace = new Toolbars.ExportBlockOverwriteWarningItem();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonSkip = new System.Windows.Forms.Button();
      this.checkBoxDoForAll = new System.Windows.Forms.CheckBox();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BackColor = System.Drawing.SystemColors.Window;
      this.panel1.Controls.Add(this.panelCopyKeepBoth);
      this.panel1.Controls.Add(this.panelDontCopy);
      this.panel1.Controls.Add(this.panelCopyAndReplace);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Name = "panel1";
      // 
      // panelCopyKeepBoth
      // 
      this.panelCopyKeepBoth.BackColor = System.Drawing.SystemColors.Window;
      this.panelCopyKeepBoth.Destination = null;
      this.panelCopyKeepBoth.ItemType = Toolbars.ExportBlockOverwriteWarningItem.ItemTypeID.copy_keep_both;
      resources.ApplyResources(this.panelCopyKeepBoth, "panelCopyKeepBoth");
      this.panelCopyKeepBoth.Name = "panelCopyKeepBoth";
      this.panelCopyKeepBoth.Preview = null;
      this.panelCopyKeepBoth.Source = null;
      this.panelCopyKeepBoth.Click += new System.EventHandler(this.panelCopyKeepBoth_Click);
      // 
      // panelDontCopy
      // 
      this.panelDontCopy.BackColor = System.Drawing.SystemColors.Window;
      this.panelDontCopy.Destination = "destination place holder, don't localize";
      this.panelDontCopy.ItemType = Toolbars.ExportBlockOverwriteWarningItem.ItemTypeID.dont_copy;
      resources.ApplyResources(this.panelDontCopy, "panelDontCopy");
      this.panelDontCopy.Name = "panelDontCopy";
      this.panelDontCopy.Preview = null;
      this.panelDontCopy.Source = "source place holder, don't localize";
      this.panelDontCopy.Click += new System.EventHandler(this.panelDontCopy_Click);
      // 
      // panelCopyAndReplace
      // 
      this.panelCopyAndReplace.BackColor = System.Drawing.SystemColors.Window;
      this.panelCopyAndReplace.Destination = "destination place holder, don't localize";
      this.panelCopyAndReplace.ItemType = Toolbars.ExportBlockOverwriteWarningItem.ItemTypeID.copy_and_replace;
      resources.ApplyResources(this.panelCopyAndReplace, "panelCopyAndReplace");
      this.panelCopyAndReplace.Name = "panelCopyAndReplace";
      this.panelCopyAndReplace.Preview = null;
      this.panelCopyAndReplace.Source = "source place holder, don't localize";
      this.panelCopyAndReplace.Click += new System.EventHandler(this.panelCopyAndReplace_Click);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.ForeColor = System.Drawing.Color.Blue;
      this.label1.Name = "label1";
      // 
      // buttonCancel
      // 
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.button1_Click);
      // 
      // buttonSkip
      // 
      resources.ApplyResources(this.buttonSkip, "buttonSkip");
      this.buttonSkip.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonSkip.Name = "buttonSkip";
      this.buttonSkip.UseVisualStyleBackColor = true;
      this.buttonSkip.Click += new System.EventHandler(this.buttonSkip_Click);
      // 
      // checkBoxDoForAll
      // 
      resources.ApplyResources(this.checkBoxDoForAll, "checkBoxDoForAll");
      this.checkBoxDoForAll.Name = "checkBoxDoForAll";
      this.checkBoxDoForAll.UseVisualStyleBackColor = true;
      // 
      // ExportBlockOverwriteWarning
      // 
      this.AcceptButton = this.buttonCancel;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.checkBoxDoForAll);
      this.Controls.Add(this.buttonSkip);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.panel1);
      this.ForeColor = System.Drawing.SystemColors.ControlText;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ExportBlockOverwriteWarning";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}

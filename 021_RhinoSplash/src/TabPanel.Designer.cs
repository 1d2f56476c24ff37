namespace RhinoSplash
{
  partial class TabPanel
  {
    System.ComponentModel.IContainer components = null;
    public System.Windows.Forms.Label NewTab;
    public System.Windows.Forms.Label RecentTab;
    public System.Windows.Forms.Label OpenTab;
    public System.Windows.Forms.Label LicenseTab;

    protected override void Dispose (bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent ()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabPanel));
      NewTab = new System.Windows.Forms.Label();
      RecentTab = new System.Windows.Forms.Label();
      OpenTab = new System.Windows.Forms.Label();
      LicenseTab = new System.Windows.Forms.Label();
      SuspendLayout();
      // 
      // NewTab
      // 
      resources.ApplyResources(NewTab, "NewTab");
      NewTab.BackColor = System.Drawing.Color.WhiteSmoke;
      NewTab.Name = "NewTab";
      NewTab.Click += new System.EventHandler(TabClick);
      NewTab.MouseEnter += new System.EventHandler(TabMouseOver);
      NewTab.MouseLeave += new System.EventHandler(TabMouseLeave);
      // 
      // RecentTab
      // 
      resources.ApplyResources(RecentTab, "RecentTab");
      RecentTab.BackColor = System.Drawing.Color.White;
      RecentTab.Name = "RecentTab";
      RecentTab.Click += new System.EventHandler(TabClick);
      RecentTab.MouseEnter += new System.EventHandler(TabMouseOver);
      RecentTab.MouseLeave += new System.EventHandler(TabMouseLeave);
      // 
      // OpenTab
      // 
      resources.ApplyResources(OpenTab, "OpenTab");
      OpenTab.BackColor = System.Drawing.Color.WhiteSmoke;
      OpenTab.Name = "OpenTab";
      OpenTab.Click += new System.EventHandler(m_OpenButton_Click);
      OpenTab.MouseDown += new System.Windows.Forms.MouseEventHandler(OpenButtonMouseDown);
      OpenTab.MouseEnter += new System.EventHandler(TabMouseOver);
      OpenTab.MouseLeave += new System.EventHandler(TabMouseLeave);
      OpenTab.MouseUp += new System.Windows.Forms.MouseEventHandler(OpenButtonMouseUp);
      // 
      // LicenseTab
      // 
      resources.ApplyResources(LicenseTab, "LicenseTab");
      LicenseTab.BackColor = System.Drawing.Color.WhiteSmoke;
      LicenseTab.Name = "LicenseTab";
      LicenseTab.Click += new System.EventHandler(TabClick);
      LicenseTab.MouseEnter += new System.EventHandler(TabMouseOver);
      LicenseTab.MouseLeave += new System.EventHandler(TabMouseLeave);
      // 
      // TabPanel
      // 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      BackColor = System.Drawing.Color.WhiteSmoke;
      Controls.Add(LicenseTab);
      Controls.Add(OpenTab);
      Controls.Add(RecentTab);
      Controls.Add(NewTab);
      Name = "TabPanel";
      Load += new System.EventHandler(TabPanel_Load);
      Paint += new System.Windows.Forms.PaintEventHandler(TabPanel_Paint);
      ResumeLayout(false);
    }
  }
}

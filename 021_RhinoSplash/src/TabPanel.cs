/*
 * A tab strip of labels for the New, Recent and License pages, plus an Open label that acts as a
 * button. Clicking a tab sets ActiveTab, whose setter raises TabDeactivated for the old tab and
 * then TabActivated for the new one. The panel's own handlers for these events recolor the labels,
 * and other listeners can switch the page content. Hover handlers tint inactive tabs, and Paint
 * draws borders that make the active tab look joined to the area below.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  internal partial class 
  TabPanel : UserControl
  {
    public event EventHandler<TabActivatedEventArgs> TabActivated;
    public event EventHandler<TabDeactivatedEventArgs> TabDeactivated;

    readonly Color activeTabColor = UiColors.ActiveTabColor;
    readonly Color inactiveTabColor = UiColors.InactiveTabColor;
    readonly Color hoverTabColor = UiColors.TabHoverColor;
    /// <summary>
    /// The hover handlers pass this to GetTabLabel, which throws unless it is New, Recent or
    /// License.
    /// </summary>
    Tabs m_activeTab;

    public TabPanel ()
    {
      FormUtilities.InitializeUserControl(this);
      InitializeComponent();
      TabActivated += TabPanel_TabActivated;
      TabDeactivated += TabPanel_TabDeactivated;
      // Overrides the designer's back colors, so every label, the Open label included, starts
      // inactive.
      foreach (Control control in Controls)
      {
        Label tab = control as Label;
        if (tab != null)
          tab.BackColor = inactiveTabColor;
      }
    }

    void TabPanel_TabDeactivated (object sender, TabDeactivatedEventArgs e)
    {
      Label ctrl = GetTabLabel(e.tab);
      ctrl.BackColor = inactiveTabColor;
    }

    void TabPanel_TabActivated (object sender, TabActivatedEventArgs e)
    {
      Label ctrl = GetTabLabel(e.tab);
      ctrl.BackColor = activeTabColor;
    }

    void TabMouseOver (object sender, EventArgs e)
    {
      Label ctrl = sender as Label;
      if (ctrl == null)
        return;
      // The active tab keeps its active color under the mouse.
      if (ctrl == GetTabLabel(ActiveTab))
        return;
      ctrl.BackColor = hoverTabColor;
    }

    public Tabs ActiveTab
    {
      get { return m_activeTab; }
      set
      {
        // Reassigning the current tab raises no events and does not repaint. A side equal to
        // NoActiveTab skips its event, so switching from NoActiveTab to New raises only
        // TabActivated.
        if (value == m_activeTab)
          return;
        if (m_activeTab != Tabs.NoActiveTab && TabActivated != null)
        {
          TabDeactivatedEventArgs args = new TabDeactivatedEventArgs();
          args.tab = m_activeTab;
          TabDeactivated(this, args);
        }

        m_activeTab = value;

        if (m_activeTab != Tabs.NoActiveTab && TabActivated != null)
        {
          TabActivatedEventArgs args = new TabActivatedEventArgs();
          args.tab = ActiveTab;
          TabActivated(this, args);
        }
        Invalidate();
      }
    }

    Label GetTabLabel (Tabs tab)
    {
      switch (tab)
      {
        case Tabs.New:
          return NewTab;
        case Tabs.Recent:
          return RecentTab;
        case Tabs.License:
          return LicenseTab;
        default:
          // Only the three page tabs map to labels; NoActiveTab and any other value throw.
          throw new Exception("Unexpected tab: " + tab.ToString());
      }
    }

    void TabClick (object sender, EventArgs e)
    {
      Label label = sender as Label;
      if (label == NewTab)
        ActiveTab = Tabs.New;
      else if (label == RecentTab)
        ActiveTab = Tabs.Recent;
      else if (label == LicenseTab)
        ActiveTab = Tabs.License;
      else
      {
        if (label != null)
          throw new Exception("Unexpected TabClick: " + label.Name);
        throw new Exception("Unexpected TabClick");
      }
    }

    void TabMouseLeave (object sender, EventArgs e)
    {
      Label l = sender as Label;
      if (l == null)
        return;
      Label ctrl = GetTabLabel(ActiveTab);
      if (l != ctrl)
        l.BackColor = inactiveTabColor;
    }

    void m_OpenButton_Click (object sender, EventArgs e)
    {
      // The Open label is a button rather than a page tab, so it never becomes ActiveTab.
      SplashController.ShowFileOpenDialog();
    }

    /// <summary>
    /// Mouse down and mouse up switch to the active color and then the hover color, so the label
    /// looks like a pressed button.
    /// </summary>
    void OpenButtonMouseDown (object sender, MouseEventArgs e)
    {
      Label l = sender as Label;
      if (l != null)
        l.BackColor = activeTabColor;
    }

    void OpenButtonMouseUp (object sender, MouseEventArgs e)
    {
      Label l = sender as Label;
      if (l != null)
        l.BackColor = hoverTabColor;
    }

    void TabPanel_Load (object sender, EventArgs e)
    {
      WinFormExtensions.LocalizeControl(this);
      Font f = DesignMode ? SystemFonts.MessageBoxFont : Rhino.UI.Fonts.HeadingFont;
      RecentTab.Font = f;
      NewTab.Font = f;
      OpenTab.Font = f;
      LicenseTab.Font = f;
      // One pixel shorter than the strip, leaving room for the bottom line drawn in Paint.
      RecentTab.Height = Height - 1;
      NewTab.Height = Height - 1;
      OpenTab.Height = Height - 1;
      LicenseTab.Height = Height - 1;
      // Tabs run left to right as New, Recent, Open and License, with a one-pixel gap where Paint
      // draws the active tab's side borders.
      RecentTab.Left = NewTab.Right + 1;
      OpenTab.Left = RecentTab.Right + 1;
      LicenseTab.Left = OpenTab.Right + 1;
    }

    void TabPanel_Paint (object sender, PaintEventArgs e)
    {
      Rectangle bounds = ClientRectangle;
      Label tab;
      switch (ActiveTab)
      {
        case Tabs.New:
          tab = NewTab;
          break;
        case Tabs.Recent:
          tab = RecentTab;
          break;
        case Tabs.License:
          tab = LicenseTab;
          break;
        default:
          return;
      }
      Rectangle tabrect = tab.ClientRectangle;
      tabrect.Offset(tab.Location);
      Pen borderpen = new Pen(UiColors.Border);
      Pen activetabpen = new Pen(UiColors.ActiveTabColor);
      // The bottom edge is drawn in the active tab color under the active tab and in the border
      // color elsewhere, so the active tab looks open onto the page below. Vertical lines then
      // outline its sides and the strip's left edge.
      e.Graphics.DrawLine(activetabpen, tabrect.Left, bounds.Bottom - 1, tabrect.Right - 1, bounds.Bottom - 1);
      e.Graphics.DrawLine(borderpen, bounds.Left, bounds.Bottom - 1, tabrect.Left - 1, bounds.Bottom - 1);
      e.Graphics.DrawLine(borderpen, tabrect.Right, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
      e.Graphics.DrawLine(borderpen, tabrect.Left - 1, bounds.Top, tabrect.Left - 1, bounds.Bottom);
      e.Graphics.DrawLine(borderpen, tabrect.Right, bounds.Top, tabrect.Right, bounds.Bottom);
      e.Graphics.DrawLine(borderpen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
    }
  }

  class TabActivatedEventArgs : EventArgs
  {
    public Tabs tab;
  }

  class TabDeactivatedEventArgs : EventArgs
  {
    public Tabs tab;
  }
}

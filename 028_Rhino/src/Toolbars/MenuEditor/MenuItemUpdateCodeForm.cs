/*
 * Shows a modal dialog with sample plug-in source code, C# by default or C++ when bCPP is set,
 * that registers an update callback for one menu item. Edit checks its arguments, builds the form,
 * has InitializeEditor fill it, shows it modally and disposes it. InitializeEditor works out the
 * file, menu and item GUIDs and identifier suffixes from the RuiFile and the item's owning menu
 * control, then passes them to SetSharpText or SetCPPText. The other buttons copy the code to the
 * clipboard or open a help page.
 */
using System;
using System.Windows.Forms;
using Rhino.UI.Controls.Internal;
using Rhino.UI;
using RhinoWindows;

namespace Toolbars.MenuEditor
{
  sealed partial class MenuItemUpdateCodeForm : Form
  {
    /// <summary>
    /// Set only by InitializeEditor; the File property reads m_rui_file.
    /// </summary>
    RuiFile m_rui_file;
    EditMenuItem m_edit_menu_item;

    /// <summary>
    /// Returns the dialog's result, or Abort if anything after the argument checks throws; the
    /// exception is reported and not rethrown. A null owner falls back to Rhino's main window.
    /// </summary>
    static internal DialogResult Edit(IWin32Window owner, RuiFile rui_file, EditMenuItem item, bool bCPP)
    {
      if (null == rui_file)
        throw new ArgumentNullException("rui_file");
      if (null == item)
        throw new ArgumentNullException("item");

      try
      {
        MenuItemUpdateCodeForm form = new MenuItemUpdateCodeForm();

        form.InitializeEditor(rui_file, ref item, bCPP);

        if (null == owner)
          owner = RhinoWinApp.MainWindow;

        DialogResult result = form.ShowDialog(owner);

        form.Dispose();

        return result;
      }
      catch (Exception x)
      {
        Rhino.Runtime.HostUtils.ExceptionReport(x);
      }

      return DialogResult.Abort;
    }

    private readonly Rhino.UI.InitializeFormOrUserControlComponent m_InitializeFormOrUserControlComponent = new Rhino.UI.InitializeFormOrUserControlComponent();

    MenuItemUpdateCodeForm()
    {
      InitializeComponent();

      m_InitializeFormOrUserControlComponent.AttachToForm(this, Rhino.Toolbars.ToolBarsPlugin.ThePlugIn);

      if (components == null)
        components = new System.ComponentModel.Container();
    }

    void InitializeEditor(RuiFile ruiFile, ref EditMenuItem item, bool bCPP)
    {
      // Swaps the icon, picture and captions for C++ versions; otherwise the C# picture and text
      // from the designer resources stay.
      if (bCPP)
      {
        Icon = Toolbars.Properties.Resources.CPlusPlusIcon;
        pictureBox1.Image = Toolbars.Properties.Resources.CPlusPlus;
        Text = Rhino.UI.Localization.LocalizeString("C++ Plug-in Code", 302);
        labelCodeType.Text = Rhino.UI.Localization.LocalizeString("C++ Menu item update code", 303);
      }

      m_rui_file = ruiFile;
      m_edit_menu_item = item;

      // With no file the GUID stays empty, so the generated code then holds an all-empty GUID.
      Guid idFile = (null == File) ? Guid.Empty : File.ID;
      Guid idMenu = Guid.Empty;
      // If the item's owner is not a SubMenuEditorUserControl, the menu GUID stays empty and the
      // menu name suffix is empty.
      SubMenuEditorUserControl menu_treeview = m_edit_menu_item.Owner as SubMenuEditorUserControl;
      if (null != menu_treeview && null != menu_treeview.RhinoMenus)
        idMenu = menu_treeview.RhinoMenus.m_idMenu;

      // Fallback when the menu has no GUID of its own and its m_idFile is empty: the top menu of
      // the file's ExtendRhinoMenus stands in.
      if (Guid.Empty == idMenu && null != menu_treeview && null != menu_treeview.RhinoMenus && Guid.Empty == menu_treeview.RhinoMenus.m_idFile && null != File)
        idMenu = File.ExtendRhinoMenus.ExtendRhinoMenusTopMenu.ID;

      string sMenuVariableName = (null == menu_treeview || null == menu_treeview.RhinoMenus) ? "" : menu_treeview.RhinoMenus.m_sMenuString;
      sMenuVariableName = ConvertToVariableName(sMenuVariableName);

      string sMenuItemVariableName = (null == m_edit_menu_item.RuiCreateMenu) ? "" : m_edit_menu_item.RuiCreateMenu.m_sMenuString;
      sMenuItemVariableName = ConvertToVariableName(sMenuItemVariableName);

      // Uses the RuiCreateMenu item GUID when there is one and it is non-empty, otherwise the edit
      // item's own ID.
      Guid idMenuItem = (null == m_edit_menu_item.RuiCreateMenu || Guid.Empty == m_edit_menu_item.RuiCreateMenu.m_idMenuItem)
                      ? m_edit_menu_item.ID
                      : m_edit_menu_item.RuiCreateMenu.m_idMenuItem;

      if (bCPP)
        SetCPPText(idFile, idMenu, idMenuItem, sMenuVariableName, sMenuItemVariableName);
      else
        SetSharpText(idFile, idMenu, idMenuItem, sMenuVariableName, sMenuItemVariableName);

      // Puts the caret at the start with nothing selected.
      textBoxCode.SelectionStart = 0;
      textBoxCode.SelectionLength = 0;
    }

    /// <summary>
    /// Replaces each character that is not an ASCII letter or digit with an underscore, keeping the
    /// length, so "&amp;File Open" becomes "_File_Open"; an empty string gives an empty result.
    /// </summary>
    string ConvertToVariableName(string sSource)
    {
      string sOut = string.Empty;
      for (int i = 0; i < sSource.Length; i++)
      {
        char ch = sSource[i];
        bool bOk = false;
        if (ch >= 'A' && ch <= 'Z')
          bOk = true;
        else if (ch >= 'a' && ch <= 'z')
          bOk = true;
        else if (ch >= '0' && ch <= '9')
          bOk = true;

        if (bOk)
          sOut += ch;
        else
          sOut += "_";
      }

      return sOut;
    }

    /// <summary>
    /// The suffixes are appended to m_idMenu and m_idItem so each menu and item gets its own member
    /// names; the GUIDs are written with Guid.ToString and wrapped in doubled quotes, which the
    /// verbatim literal turns into single quotes.
    /// </summary>
    void SetSharpText(Guid idFile, Guid idMenu, Guid idItem, string sMenu, string sMenuItem)
    {
      textBoxCode.Text
      =
      @"public class MyPlugIn : Rhino.PlugIns.PlugIn
{
  protected override LoadReturnCode OnLoad(ref string errorMessage)
  {
    // Override your plug-ins OnLoad method and add this call
    Rhino.UI.RuiUpdateUi.RegisterMenuItem(m_idFile, m_idMenu" + sMenu + ", m_idItem" + sMenuItem + @", UpdateMenuItem);
    // Your code....
    return 1;
  }

  // Add these members to your derived class
  Guid m_idFile = new Guid(""" + idFile.ToString() + @""");
  Guid m_idMenu" + sMenu + @" = new Guid(""" + idMenu.ToString() + @""");
  Guid m_idItem" + sMenuItem + @" = new Guid(""" + idItem.ToString() + @""");

  // Add this method to your derived class
  void UpdateMenuItem(object sender, Rhino.UI.RuiUpdateUi cmdui)
  {
    // Enable menu item
    if (cmdui.MenuItemID == m_idItem" + sMenuItem + @")
      cmdui.Enabled = true;
  }
}
";
    }

    /// <summary>
    /// Each GUID is written twice: as a comment in its string form and as a C++ struct initializer
    /// built by Utilities.GuidToCppStructString.
    /// </summary>
    void SetCPPText(Guid idFile, Guid idMenu, Guid idItem, string sMenu, string sMenuItem)
    {
      textBoxCode.Text =
@"public class MyPlugIn : CRhinoUtilityPlugIn
{
  //Add these members to your derived CRhinoPlugIn class
  // " + idFile.ToString() +
  @"
  static const UUID m_idFile = " + Utilities.GuidToCppStructString(idFile) +
  @";
  // " + idMenu.ToString() +
  @"
  static const UUID m_idMenu" + sMenu + " = " + Utilities.GuidToCppStructString(idMenu) +
  @";
  // " + idItem.ToString() +
  @"
  static const UUID m_idMenuItem" + sMenuItem + " = " + Utilities.GuidToCppStructString(idItem) +
  @";

  CMyRuiOnUpdateMenuItems m_MyUpdateMenuItems;
};

class CMyRuiOnUpdateMenuItems : public CRuiOnUpdateMenuItems
{
public:
  CMyRuiOnUpdateMenuItems()
  {
    //Register OnUpdateMenuItem callback for this item
    RegisterMenuItem(idFile, idMenu, idMenuItem);
  };
  void OnUpdateMenuItem(CRuiUpdateUi& cmdui)
  {
    // Enable menu item
    if (idMenuItem" + sMenuItem + @" == cmdui.MenuItemUUID())
      cmdui.Enable(true);
  };
};
";
    }

    private void buttonClipboard_Click(object sender, EventArgs e)
    {
      // Copies whatever the text box holds at the moment, including any edits the user has made.
      Clipboard.SetText(textBoxCode.Text);
    }

    private void buttonHelp_Click(object sender, EventArgs e)
    {
      Rhino.UI.RhinoHelp.Show("ToolbarsAndMenus/Workspace_Editor.htm");
    }

    RuiFile File
    {
      get { return m_rui_file; }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Xml;

namespace Toolbars
{
  /// <summary>The macros of a toolbar file (element "macros").</summary>
  class MacroCollection : Rhino.UI.Generic.Collection<Macro>
  {
    public MacroCollection(RuiFile file) : base(file)
    {
    }

    public static string RuiFileNodeName => "macros";

    protected override string NodeName => RuiFileNodeName;

    public static MacroCollection CreateFromXmlNode(RuiFile file, XmlNode node)
    {
      var macros = new MacroCollection(file);
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.Name == Macro.NodeName || child.Name == "macro")
          macros.AddRead(Macro.Read(child));
      }
      return macros;
    }

    /// <summary>The macro copied into this file from the item of the other file, if one was.</summary>
    public Macro ImportedItemFrom(Guid fileId, Guid itemId)
    {
      foreach (var macro in this)
      {
        if (macro.m_ImportedFromFile == fileId && macro.m_ImportedFromItem == itemId)
          return macro;
      }
      return null;
    }

    /// <summary>
    /// Counts the menu items and toolbar buttons of this file that use the macro (from the library file
    /// libraryId, or from this file when it is empty), adding each to its list.
    /// </summary>
    public int MacroReferenceCount(Guid libraryId, Guid macroId, ref List<MenuItem> menuItems, ref List<ToolBarItem> leftButtons, ref List<ToolBarItem> rightButtons)
    {
      int count = 0;
      foreach (var toolBar in File.ToolBars)
      {
        foreach (var button in toolBar)
        {
          if (button.LeftMacroId == macroId && button.LeftMacroLibraryId == libraryId)
          {
            leftButtons.Add(button);
            count++;
          }
          if (button.RightMacroId == macroId && button.RightMacroLibraryId == libraryId)
          {
            rightButtons.Add(button);
            count++;
          }
        }
      }
      foreach (var menus in new[] { File.Menus, File.ExtendRhinoMenus })
      {
        foreach (var menu in menus)
          count += menu.MacroReferenceCount(libraryId, macroId, menuItems);
      }
      return count;
    }
  }
}

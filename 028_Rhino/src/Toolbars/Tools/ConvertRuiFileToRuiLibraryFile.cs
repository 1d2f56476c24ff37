using System;
using System.Xml;
using Toolbars;

namespace Rhino.UI.Internal.Tools
{
  /// <summary>
  /// Makes a macro library of a toolbar file: the file with the id given, keeping what a library holds
  /// (its macros, icons, bitmaps and scripts) and dropping its menus, toolbars and groups.
  /// </summary>
  static class ConvertRuiFileToRuiLibraryFile
  {
    public static bool Convert(string ruiFileName, string libraryFileName, Guid libraryId)
    {
      var document = RuiTextElements.Load(ruiFileName);
      var root = document.DocumentElement;
      if (root == null || root.Name != "RhinoUI")
        return false;
      root.SetAttribute("guid", libraryId.ToString());
      foreach (var name in new[] { MenuCollection.RuiFileNodeName(true), MenuCollection.RuiFileNodeName(false), ToolBarGroupCollection.RuiFileNodeName, ToolBarCollection.RuiFileNodeName })
      {
        foreach (var node in root.SelectNodes(name))
          root.RemoveChild((XmlNode)node);
      }
      document.Save(libraryFileName);
      return true;
    }
  }
}

/*
 * Exports Rhino's main menus to an XML file of nested rhino_menu and rhino_menu_item elements,
 * then opens the AssignRhinoMenuBitmaps dialog. RunCommand fills m_menus and passes
 * WriteNewHandler to FileWriter.WriteNew, which reads the menus through that field. The field
 * therefore has to be set before the write, and it is cleared afterwards. When the file already
 * exists, the menus are written to a temporary file instead. ProcessNode then copies the macro and
 * macro_file attributes from each old item with the same menu path and text onto the new item, and
 * the result replaces the old file, which is kept as a _bak copy.
 */
using System;
using System.IO;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI.XML;
using Toolbars.InteropWrappers;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandTestMenuAssignBitmaps : Command
  {
    /// <summary>
    /// Null outside RunCommand, so WriteNewHandler writes nothing if it is called then.
    /// </summary>
    private MRuiCreateMenu m_menus = null;
    public override string EnglishName => "TestMenuAssignBitmaps";

    /// <summary>
    /// Opens the element and writes only the attributes that hold a value: runtime_id when above
    /// zero, item_index when zero or more, each GUID when it is not empty, and separator only when
    /// true, written as "True". The caller must close the element with WriteEndElement.
    /// </summary>
    private void WriteMenuStartElement(System.Xml.XmlWriter writer, string sElement, MRuiCreateMenu menu)
    {
      writer.WriteStartElement(sElement);
      string sMenuString = StringParse.MenuStringToXmlString(menu.m_sMenuString);
      if (!string.IsNullOrEmpty(sMenuString))
        writer.WriteAttributeString("text", sMenuString);
      if (menu.m_RuntimeMenuItemID > 0U)
        writer.WriteAttributeString("runtime_id", menu.m_RuntimeMenuItemID.ToString());
      if (menu.m_iMenuItemIndex >= 0)
        writer.WriteAttributeString("item_index", menu.m_iMenuItemIndex.ToString());
      if (Guid.Empty != menu.m_idFile)
        writer.WriteAttributeString("file_guid", menu.m_idFile.ToString());
      if (Guid.Empty != menu.m_idMenu)
        writer.WriteAttributeString("menu_guid", menu.m_idMenu.ToString());
      if (Guid.Empty != menu.m_idMenuItem)
        writer.WriteAttributeString("menu_item_guid", menu.m_idMenuItem.ToString());
      if (menu.m_bIsSeporator)
        writer.WriteAttributeString("separator", menu.m_bIsSeporator.ToString());
    }

    /// <summary>
    /// An item with a submenu is written as a nested rhino_menu built from that submenu, so the
    /// item's own attributes are not written. Every other item becomes an empty rhino_menu_item
    /// element.
    /// </summary>
    private void WriteMenu(System.Xml.XmlWriter writer, MRuiCreateMenu menu)
    {
      WriteMenuStartElement(writer, "rhino_menu", menu);
      foreach (MRuiCreateMenu item in menu.m_MenuItems)
      {
        if (item.m_SubMenu != null)
        {
          WriteMenu(writer, item.m_SubMenu);
        }
        else
        {
          WriteMenuStartElement(writer, "rhino_menu_item", item);
          writer.WriteEndElement();
        }
      }
      writer.WriteEndElement();
    }
    private void WriteNewHandler(System.Xml.XmlWriter writer)
    {
      if (m_menus != null)
      {
        writer.WriteStartElement("rhino_menus");
        // Each top-level entry becomes a rhino_menu, even one that has no items.
        foreach (MRuiCreateMenu menu in m_menus.m_MenuItems)
          WriteMenu(writer, menu);
        writer.WriteEndElement();
      }
    }

    private string FileName
    {
      get { return RhinoXmlUiRuiManager.RhinoMenuBitmapsFromMacroFileName; }
    }

    /// <summary>
    /// The suffix goes after the whole name, extension included.
    /// </summary>
    private string TempFileName
    {
      get { return FileName + "_temp"; }
    }

    /// <summary>
    /// Builds an XPath string literal for value, because an XPath 1.0 literal cannot escape its own
    /// quote. A value with no single quote is wrapped in single quotes, and one with no double
    /// quote in double quotes. A value with both is split and joined by concat, so a'b"c becomes
    /// concat('a',"'",'b"c').
    /// </summary>
    private static string XPathLiteral(string value)
    {
      if (value.IndexOf('\'') < 0)
        return "'" + value + "'";
      if (value.IndexOf('"') < 0)
        return "\"" + value + "\"";
      return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }

    private void ProcessNode(System.Xml.XmlNode rhinoMenusTemp, System.Xml.XmlNode node, System.Xml.XmlDocument doc)
    {
      if (node != null)
      {
        try
        {
          if (string.Compare(node.Name, "rhino_menu_item", StringComparison.InvariantCultureIgnoreCase) == 0)
          {
            string sOldMenuString = string.Empty;
            if (StringParse.GetNodeAttributeString(node, "text", ref sOldMenuString))
            {
              if (!string.IsNullOrEmpty(sOldMenuString))
              {
                bool bNodeIsSeparator = false;
                StringParse.GetNodeAttributeBool(node, "separator", ref bNodeIsSeparator);
                if (!bNodeIsSeparator)
                {
                  // The path is built from the bottom up. An item Open under a menu File gives
                  // /rhino_menus/rhino_menu[@text='File']/rhino_menu_item[@text='Open']. An
                  // ancestor without text must also have no text in doc.
                  string text = "/" + node.Name + "[@text=" + XPathLiteral(sOldMenuString) + "]";
                  // Stops at the root menus element, whose name is added separately below.
                  for (System.Xml.XmlNode parentNode = node.ParentNode; (object)rhinoMenusTemp != (object)parentNode && parentNode != null; parentNode = parentNode.ParentNode)
                  {
                    System.Xml.XmlAttribute parentText = parentNode.Attributes == null ? null : parentNode.Attributes["text"];
                    text = "/" + parentNode.Name + (parentText == null ? "[not(@text)]" : "[@text=" + XPathLiteral(parentText.Value) + "]") + text;
                  }
                  // The query is anchored at the old document's root menus element.
                  string sQuery = "/" + rhinoMenusTemp.Name + text;
                  // SelectSingleNode returns the first match in document order, so when several
                  // old items share the same path and text, only the first one supplies macros.
                  System.Xml.XmlNode tempRhinoMenuItem = doc.SelectSingleNode(sQuery);
                  // Only macro_file and macro carry over; every other attribute keeps the value
                  // written from the live menus.
                  if (tempRhinoMenuItem != null)
                  {
                    string sX = string.Empty;
                    string sY = string.Empty;
                    if (StringParse.GetNodeAttributeString(tempRhinoMenuItem, "macro_file", ref sX))
                      SetNodeAttribute(node, "macro_file", sX);
                    if (StringParse.GetNodeAttributeString(tempRhinoMenuItem, "macro", ref sY))
                      SetNodeAttribute(node, "macro", sY);
                  }
                }
              }
            }
          }
        }
        catch (Exception exception)
        {
          // A failure on one node is reported and does not stop the walk into its children or on
          // to its siblings.
          HostUtils.ExceptionReport(exception);
        }

        if (node.FirstChild != null)
        {
          foreach (System.Xml.XmlNode each_node in node)
            ProcessNode(rhinoMenusTemp, each_node, doc);
        }
      }
    }

    /// <summary>
    /// Creates the attribute only for a non-empty value, but an existing attribute is overwritten
    /// even with an empty one.
    /// </summary>
    private void SetNodeAttribute(System.Xml.XmlNode node, string sAttr, string sValue)
    {
      System.Xml.XmlAttributeCollection attributes = node == null || node.Attributes == null ? null : node.Attributes;
      System.Xml.XmlNode attr = attributes == null ? null : attributes.GetNamedItem(sAttr);
      if (attr == null && !string.IsNullOrEmpty(sValue) && node != null && node.OwnerDocument != null && node.Attributes != null)
      {
        System.Xml.XmlAttribute tempAttr = node.OwnerDocument.CreateAttribute(sAttr);
        attr = node.Attributes.Append(tempAttr);
      }
      if (attr != null)
      {
        attr.Value = sValue;
      }
    }

    protected override Result RunCommand(RhinoDoc rhinodoc, RunMode mode)
    {
      m_menus = new MRuiCreateMenu();
      RuiUtilities.GetRhinoMainMenus(ref m_menus);

      if (m_menus.m_MenuItems.Count > 0)
      {
        // With no existing file, the menus are written straight to FileName and nothing is merged.
        bool fileExists = System.IO.File.Exists(FileName);

        Rhino.UI.XML.FileWriter.WriteNew((fileExists) ? TempFileName : FileName, Encoding.UTF8, WriteNewHandler);

        if (fileExists)
        {
          try
          {
            // Copy the macro references of the existing file onto the matching
            // "rhino_menu_item" nodes of the newly written menus, matched by their
            // menu text, then save the result over the existing file.
            System.Xml.XmlDocument docTemp = new System.Xml.XmlDocument();
            // A null resolver keeps the load from fetching external DTDs or entities.
            docTemp.XmlResolver = null;
            docTemp.Load(TempFileName);
            System.Xml.XmlNode tempRhinoMenus = docTemp.SelectSingleNode("rhino_menus");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FileName);
            System.Xml.XmlNode docRhinoMenus = doc.SelectSingleNode("rhino_menus");

            // If either file lacks a root rhino_menus element, no macros are copied, but the new
            // file still replaces the old one.
            if (tempRhinoMenus != null && docRhinoMenus != null)
            {
              foreach (System.Xml.XmlNode each_node in tempRhinoMenus)
                ProcessNode(tempRhinoMenus, each_node, doc);
            }

            // update edit file
            System.IO.File.Copy(FileName, FileName + "_bak", true);
            // The backup made just above overwrites any earlier one. An exception before this save
            // leaves FileName unchanged.
            docTemp.Save(FileName);
            File.Delete(TempFileName);
          }
          catch (Exception ex)
          {
            HostUtils.ExceptionReport(ex);
          }
        }
      }

      // The dialog is shown whether or not menus were found and whether or not the merge
      // succeeded.
      AssignRhinoMenuBitmaps assignBitmapsDialog = new AssignRhinoMenuBitmaps();
      assignBitmapsDialog.ShowDialog(RhinoWindows.RhinoWinApp.MainWindow);
      assignBitmapsDialog.Dispose();

      m_menus = null;
      return Result.Success;
    }
  }
}

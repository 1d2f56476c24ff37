using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rhino.UI;

namespace Toolbars
{
  /// <summary>Shows the host's menus as the menu-pictures file lists them, each item with the macro whose picture it takes.</summary>
  class AssignRhinoMenuBitmaps : Form
  {
    public AssignRhinoMenuBitmaps()
    {
      Text = Localization.LocalizeString("Menu Pictures", 412);
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      ClientSize = new System.Drawing.Size(400, 360);
      var tree = new TreeView { Name = "treeMenus", Dock = DockStyle.Fill };
      var ok = new Button { Text = Localization.LocalizeString("OK", 404), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
      Controls.Add(tree);
      Controls.Add(ok);
      // One button serves as both accept and cancel, so Enter and Esc both close with OK.
      AcceptButton = CancelButton = ok;
      var fileName = RhinoXmlUiRuiManager.RhinoMenuBitmapsFromMacroFileName;
      // A missing file leaves the tree empty and shows no error.
      if (!File.Exists(fileName))
        return;
      // No resolver, so external DTDs and entities are not fetched; malformed XML still throws
      // from Load.
      var document = new XmlDocument { XmlResolver = null };
      document.Load(fileName);
      if (document.DocumentElement != null)
        AddNodes(tree.Nodes, document.DocumentElement);
    }

    static void AddNodes(TreeNodeCollection nodes, XmlElement menu)
    {
      foreach (XmlElement item in menu.ChildNodes.OfType<XmlElement>())
      {
        var macro = item.GetAttribute("macro");
        // GetAttribute returns empty for a missing attribute, so items without a macro show only
        // their text.
        var node = nodes.Add(item.GetAttribute("text") + (string.IsNullOrEmpty(macro) ? string.Empty : "  (" + macro + ")"));
        // Recursion depth follows the nesting of the file.
        AddNodes(node.Nodes, item);
      }
    }
  }
}

/*
 * Holds the toolbars of one file and builds them from its "tool_bars" element.
 */
using System.Xml;

namespace Toolbars
{
  /// <summary>The toolbars of a toolbar file (element "tool_bars").</summary>
  class ToolBarCollection : Rhino.UI.Generic.Collection<ToolBar>
  {
    public ToolBarCollection(RuiFile file) : base(file)
    {
    }

    public static string RuiFileNodeName => "tool_bars";

    protected override string NodeName => RuiFileNodeName;

    public static ToolBarCollection CreateFromXmlNode(RuiFile file, XmlNode node)
    {
      var toolBars = new ToolBarCollection(file);
      foreach (XmlNode child in node.ChildNodes)
      {
        // Child elements other than "tool_bar" are skipped without error.
        if (child.Name == ToolBar.NodeName)
          toolBars.AddRead(ToolBar.Read(child));
      }
      return toolBars;
    }
  }
}

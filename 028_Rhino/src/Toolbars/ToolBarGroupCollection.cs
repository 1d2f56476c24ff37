/*
 * Reads the group list of a toolbar file from its XML. Each matching child element becomes a
 * group, and the list keeps the file it belongs to.
 */
using System.Xml;

namespace Toolbars
{
  /// <summary>The toolbar groups of a toolbar file (element "tool_bar_groups").</summary>
  class ToolBarGroupCollection : Rhino.UI.Generic.Collection<ToolBarGroup>
  {
    public ToolBarGroupCollection(RuiFile file) : base(file)
    {
    }

    public static string RuiFileNodeName => "tool_bar_groups";

    protected override string NodeName => RuiFileNodeName;

    public static ToolBarGroupCollection CreateFromXmlNode(RuiFile file, XmlNode node)
    {
      var groups = new ToolBarGroupCollection(file);
      foreach (XmlNode child in node.ChildNodes)
      {
        // Children with other names are skipped, so an unknown element does not stop the read.
        if (child.Name == ToolBarGroup.NodeName)
          groups.AddRead(ToolBarGroup.Read(child));
      }
      return groups;
    }
  }
}

using System.Xml;

namespace Toolbars
{
  /// <summary>
  /// The menus of a toolbar file (element "menus"), or the menus it adds to the host's own menus
  /// (element "extend_rhino_menus").
  /// </summary>
  class MenuCollection : Rhino.UI.Generic.Collection<Menu>
  {
    readonly bool m_extend_rhino_menus;

    public MenuCollection(RuiFile file, bool extendRhinoMenus) : base(file)
    {
      m_extend_rhino_menus = extendRhinoMenus;
    }

    public static string RuiFileNodeName(bool extendRhinoMenus) => extendRhinoMenus ? "extend_rhino_menus" : "menus";

    protected override string NodeName => RuiFileNodeName(m_extend_rhino_menus);

    /// <summary>The first of the menus added to the host's menus: the one their items go to.</summary>
    public Menu ExtendRhinoMenusTopMenu => m_extend_rhino_menus ? Item(0) : null;

    public static MenuCollection CreateFromXmlNode(RuiFile file, XmlNode node, bool extendRhinoMenus)
    {
      var menus = new MenuCollection(file, extendRhinoMenus);
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.Name == Menu.NodeName)
          menus.AddRead(Menu.Read(child));
      }
      return menus;
    }
  }
}

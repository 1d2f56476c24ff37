using System;
using System.Xml;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// What the items of a toolbar file have in common (macros, toolbars and their buttons, groups,
  /// menus and their items): an id, the file that holds them, a localized name, and where an imported
  /// item came from. Each item reads and writes its own element of the file.
  /// </summary>
  abstract class RuiFileItem : IDisposable
  {
    internal Guid m_ImportedFromFile;
    internal Guid m_ImportedFromItem;

    public Guid ID { get; internal set; } = Guid.NewGuid();
    public virtual RuiFile File { get; internal set; }
    public LocalizedText Text { get; private set; } = new LocalizedText();

    public string TextString
    {
      get => Text.Text;
      set => Text.Text = value;
    }

    /// <summary>Gives the item a new id.</summary>
    public void CreateID() => ID = Guid.NewGuid();

    /// <summary>A copy with the same id; a collection stores copies of what it is given.</summary>
    internal abstract RuiFileItem CloneItem();

    /// <summary>Copies this item's common data (id, name, import source) into a new item of its kind.</summary>
    protected T CopyTo<T>(T copy) where T : RuiFileItem
    {
      copy.ID = ID;
      copy.File = File;
      copy.Text = Text.Clone();
      copy.m_ImportedFromFile = m_ImportedFromFile;
      copy.m_ImportedFromItem = m_ImportedFromItem;
      return copy;
    }

    /// <summary>Reads the common attributes ("guid", import source) and the "text" child.</summary>
    protected void ReadCommon(XmlNode node)
    {
      if (StringParse.TryGetAttributeGuid(node, "guid", out var id))
        ID = id;
      StringParse.TryGetAttributeGuid(node, "ImportedFromFileGuid", out m_ImportedFromFile);
      StringParse.TryGetAttributeGuid(node, "ImportedFromItemGuid", out m_ImportedFromItem);
      var text = node["text"];
      if (text != null)
        Text = LocalizedText.Read(text);
    }

    protected void WriteCommonAttributes(XmlWriter writer)
    {
      writer.WriteAttributeString("guid", ID.ToString());
      if (m_ImportedFromFile != Guid.Empty)
        writer.WriteAttributeString("ImportedFromFileGuid", m_ImportedFromFile.ToString());
      if (m_ImportedFromItem != Guid.Empty)
        writer.WriteAttributeString("ImportedFromItemGuid", m_ImportedFromItem.ToString());
    }

    internal abstract void Write(XmlWriter writer);

    public virtual void Dispose()
    {
    }

    /// <summary>The macro of a button or menu item: in this file, or in the library file whose id is given.</summary>
    protected Macro FindMacro(Guid libraryId, Guid macroId)
    {
      if (macroId == Guid.Empty)
        return null;
      var file = (libraryId == Guid.Empty || libraryId == File?.ID) ? File : Rhino.UI.RuiEnvironment.LibraryFileCollection.File(libraryId);
      return file?.Macros.ItemFrom(macroId);
    }
  }
}

// Stand-in for the older node editor's SDK: the base of everything that can live in a document: its
// names, identity, canvas attributes and the document callbacks.
using System;
using System.Collections.Generic;
using System.Drawing;
#if WINFORMS
using System.Windows.Forms;
#endif
using GH_IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public abstract class GH_DocumentObject : IGH_DocumentObject, GH_ISerializable
  {
    public delegate void ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);

    protected IGH_Attributes m_attributes;
    internal GH_Document m_document;
    internal IGH_Component m_owner;

    protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name;
      NickName = nickname;
      Description = description;
      Category = category;
      SubCategory = subCategory;
    }

    public virtual string Name { get; set; }
    public virtual string NickName { get; set; }
    public string Description { get; set; }
    /// <summary>The description of this object in particular; by default its description.</summary>
    public virtual string InstanceDescription => Description;
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
    public abstract Guid ComponentGuid { get; }
    public virtual GH_Exposure Exposure => GH_Exposure.primary;
    public virtual IEnumerable<string> Keywords => null;
    protected virtual Bitmap Icon => null;
    public Bitmap Icon_24x24 => m_iconOverride ?? Icon;
    Bitmap m_iconOverride;

    /// <summary>An icon shown instead of the type's own (null for the type's own).</summary>
    public void SetIconOverride(Bitmap icon) => m_iconOverride = icon;
    public virtual bool Obsolete => false;

    /// <summary>
    /// The object's help page (HTML); by default its description.
    /// </summary>
    protected internal virtual string HtmlHelp_Source() => Description;

    /// <summary>
    /// Asks the viewports to redraw the object's preview; the stand-in has no viewports.
    /// </summary>
    public void ExpirePreview(bool redraw) { }

    public IGH_Attributes Attributes
    {
      get
      {
        if (m_attributes is null)
          CreateAttributes();
        return m_attributes;
      }
      set => m_attributes = value;
    }

    public abstract void CreateAttributes();

    /// <summary>Gives the object a new identity (for a copy of another object).</summary>
    public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();
    public void NewInstanceGuid(Guid id) => InstanceGuid = id;

    /// <summary>Forgets the icon drawn from Icon so that the next request draws it again (the stand-in keeps no cache).</summary>
    public void DestroyIconCache() { }

    /// <summary>Tells the listeners what changed on the object.</summary>
    public void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(type));
    public void OnObjectChanged(GH_ObjectEventType type, object tag) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(type) { Tag = tag });
    public void OnObjectChanged(string customType, object tag) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(GH_ObjectEventType.Custom) { CustomType = customType, Tag = tag });

    /// <summary>Has the document solve again when asked; active objects also drop their data first.</summary>
    public virtual void ExpireSolution(bool recompute)
    {
      if (recompute)
        OnPingDocument()?.NewSolution(false);
    }

    /// <summary>
    /// The document this object was added to; for parameters of a component, the component's document.
    /// </summary>
    public GH_Document OnPingDocument() => m_owner is null ? m_document : m_owner.OnPingDocument();

    /// <summary>
    /// Raised by the editor when a user changes the object on the canvas.
    /// </summary>
    public event ObjectChangedEventHandler ObjectChanged;

    public delegate void DisplayExpiredEventHandler(IGH_DocumentObject sender, bool redraw);

    /// <summary>Raised when the object's look on the canvas changed and must be drawn again.</summary>
    public event DisplayExpiredEventHandler DisplayExpired;

    /// <summary>Tells the canvas that the object must be drawn again (the stand-in has no canvas; listeners are told).</summary>
    public void OnDisplayExpired(bool redraw) => DisplayExpired?.Invoke(this, redraw);

    public virtual void AddedToDocument(GH_Document document) { }
    public virtual void RemovedFromDocument(GH_Document document) { }
    public virtual void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument) { }
    public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }

#if WINFORMS
    /// <summary>
    /// The editor builds the object's context menu from these; the stand-in has no menus of its own.
    /// </summary>
    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

    /// <summary>
    /// Hosts a control as an item of a menu.
    /// </summary>
    public static ToolStripControlHost Menu_AppendCustomItem(ToolStripDropDown menu, Control control)
    {
      var item = new ToolStripControlHost(control);
      menu.Items.Add(item);
      return item;
    }

    /// <summary>The editor's context menu of the object: the items of its type (AppendAdditionalMenuItems); true when it has any.</summary>
    public virtual bool AppendMenuItems(ToolStripDropDown menu)
    {
      AppendAdditionalMenuItems(menu);
      return menu.Items.Count > 0;
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);

    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
    {
      var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked };
      if (click is object)
        item.Click += click;
      menu.Items.Add(item);
      return item;
    }

    public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
    {
      var separator = new ToolStripSeparator();
      menu.Items.Add(separator);
      return separator;
    }

    /// <summary>A text box item whose key presses go to the handler.</summary>
    public static GUI.GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GUI.GH_MenuTextBox.KeyDownEventHandler keydown, GUI.GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled, int width, bool lockOnFocus)
    {
      var box = new GUI.GH_MenuTextBox(menu, text, lockOnFocus) { Enabled = enabled, Width = width };
      if (keydown is object)
        box.KeyDown += keydown;
      if (textchanged is object)
        box.TextChanged += textchanged;
      return box;
    }

    /// <summary>Moves the item to just after the first item with one of the given texts; false when there is none.</summary>
    public static bool Menu_MoveItem(ToolStripItem item, params string[] insertAfter)
    {
      var items = item?.Owner?.Items;
      if (items is null)
        return false;
      foreach (ToolStripItem other in items)
        if (other != item && Array.IndexOf(insertAfter, other.Text) >= 0)
        {
          items.Remove(item);
          items.Insert(items.IndexOf(other) + 1, item);
          return true;
        }
      return false;
    }
#endif

    /// <summary>
    /// Undo records go to the document's undo helper; auto-saves belong to the editor's window (none here).
    /// </summary>
    public void RecordUndoEvent(string name) => OnPingDocument()?.UndoUtil.RecordEvent(new Undo.GH_UndoRecord(name));
    public void TriggerAutoSave() { }

    public virtual bool Write(GH_IWriter writer)
    {
      writer.SetString("Name", Name);
      writer.SetString("NickName", NickName);
      writer.SetString("Description", Description);
      writer.SetGuid("InstanceGuid", InstanceGuid);
      return true;
    }

    public virtual bool Read(GH_IReader reader)
    {
      if (reader.ItemExists("Name")) Name = reader.GetString("Name");
      if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
      if (reader.ItemExists("Description")) Description = reader.GetString("Description");
      if (reader.ItemExists("InstanceGuid")) InstanceGuid = reader.GetGuid("InstanceGuid");
      return true;
    }
  }
}

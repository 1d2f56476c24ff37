using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.UI;

namespace Toolbars
{
  /// <summary>
  /// The toolbar files that are open (or, for library files, the open macro libraries): each has an id
  /// and a short name (its alias) that the host and the commands find it by.
  /// </summary>
  class RuiFileCollection : IEnumerable<RuiFile>
  {
    readonly List<RuiFile> m_files = new List<RuiFile>();
    readonly bool m_library_files;

    public RuiFileCollection(bool libraryFiles)
    {
      m_library_files = libraryFiles;
    }

    public event EventHandler<RuiFileCollectionEventArgs> Added;
    public event EventHandler<RuiFileCollectionEventArgs> Removed;

    public int Count => m_files.Count;

    /// <summary>The file at the index; null outside the collection.</summary>
    public RuiFile FileFrom(int index) => index >= 0 && index < m_files.Count ? m_files[index] : null;

    public RuiFile File(int index) => FileFrom(index);

    public RuiFile File(Guid id) => FileFrom(FileIndex(id));

    /// <summary>The file loaded from the path (compared as full paths, case not minded).</summary>
    public RuiFile File(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return null;
      var path = Path.GetFullPath(fileName);
      return m_files.FirstOrDefault(f => !string.IsNullOrEmpty(f.FileName) && string.Equals(Path.GetFullPath(f.FileName), path, StringComparison.OrdinalIgnoreCase));
    }

    public int FileIndex(Guid id) => id == Guid.Empty ? -1 : m_files.FindIndex(f => f.ID == id);

    public int FileAliasIndex(string alias) => string.IsNullOrEmpty(alias) ? -1 : m_files.FindIndex(f => string.Equals(f.FileAlias, alias, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The alias of a file loaded from the path: its name without extension, with the lowest number
    /// after it that no other open file's alias has ("default", "default1", ...).
    /// </summary>
    public string BuildFileAlias(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return string.Empty;
      var root = Path.GetFileNameWithoutExtension(fileName);
      var alias = root;
      for (int i = 1; m_files.Exists(f => !string.Equals(f.FileName, fileName, StringComparison.OrdinalIgnoreCase) && string.Equals(f.FileAlias, alias, StringComparison.OrdinalIgnoreCase)); i++)
        alias = root + i;
      return alias;
    }

    /// <summary>
    /// Reads the file and adds it; returns its index, or -1 when it cannot be read. A file that is
    /// open already is read again only with allowDuplicate.
    /// </summary>
    public int LoadFile(string fileName, bool printErrors, bool validatePlugIn, bool allowDuplicate)
    {
      if (!allowDuplicate && File(fileName) != null)
        return m_files.IndexOf(File(fileName));
      var file = new RuiFile(m_library_files);
      if (!file.LoadFile(fileName, printErrors, validatePlugIn))
      {
        file.Dispose();
        return -1;
      }
      m_files.Add(file);
      Added?.Invoke(this, new RuiFileCollectionEventArgs(file));
      return m_files.Count - 1;
    }

    /// <summary>Closes the file at the index (saving it first when it was changed and saveIfModified); false when there is none or saving failed.</summary>
    public bool CloseFile(int index, bool saveIfModified, bool printErrors, bool suppressMessageBox)
    {
      var file = FileFrom(index);
      if (file == null)
        return false;
      if (saveIfModified && file.IsModified && !file.SaveFile(printErrors, suppressMessageBox))
        return false;
      m_files.RemoveAt(index);
      Removed?.Invoke(this, new RuiFileCollectionEventArgs(file));
      file.Dispose();
      return true;
    }

    /// <summary>The item with the id of the menu with the id in the file with the id (sub-menus searched too).</summary>
    public MenuItem MenuItemFromId(Guid fileId, Guid menuId, Guid menuItemId)
    {
      var file = File(fileId);
      if (file == null)
        return null;
      foreach (var menus in new[] { file.Menus, file.ExtendRhinoMenus })
      {
        var menu = FindMenu(menus, menuId);
        if (menu != null)
          return menu.FirstOrDefault(item => item.ID == menuItemId);
      }
      return null;
    }

    static Menu FindMenu(IEnumerable<Menu> menus, Guid id)
    {
      foreach (var menu in menus)
      {
        if (menu.ID == id)
          return menu;
        var sub = FindMenu(menu.Where(item => item.SubMenu != null).Select(item => item.SubMenu), id);
        if (sub != null)
          return sub;
      }
      return null;
    }

    public IEnumerator<RuiFile> GetEnumerator() => m_files.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

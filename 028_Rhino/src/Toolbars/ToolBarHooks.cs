/*
 * Connects native toolbar and menu code to the managed RUI file system through delegates. SetHooks
 * hands the delegates to native code, and each delegate looks up the open RUI files in
 * RuiEnvironment.FileCollection. The lookup uses GUIDs, indexes, names or aliases passed across
 * the boundary. Some hooks are dispatchers that branch on an integer command id and return 1/0, a
 * count or a Guid, using Guid.Empty for failure. Text goes back through native string pointers.
 * The modified-notification hook makes the managed collection events call back into a native
 * callback that is stored when native code registers it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Controls.Internal;
using RhinoWindows.Controls;
using static RhinoWindows.Forms.WindowsInterop;

namespace Toolbars
{
  /// <summary>
  /// Every hook delegate lives in a static readonly field, so it stays reachable for as long as the
  /// class is loaded. This keeps the function pointers given to native code in SetHooks from being
  /// invalidated by garbage collection.
  /// </summary>
  static class ToolBarHooks
  {
    internal delegate void OnMenuWmCommandCallback(Guid fileId, Guid menuId, Guid menuItemId, ulong wParam);
    /// <summary>
    /// Menu command handler: a menu item identified by file, menu and item GUIDs is resolved to its
    /// macro, and that macro is run. Menu items with no macro do nothing.
    /// </summary>
    static readonly OnMenuWmCommandCallback g_menu_wm_command = OnMenuWmCommand;
    private static void OnMenuWmCommand(Guid fileId, Guid menuId, Guid menuItemId, ulong wParam)
    {
      var macro = RhinoXmlUiRuiManager.MacroFromMenuItem(fileId, menuId, menuItemId);
      if (macro != null)
        Utilities.RunScript(null, macro, true);
    }
    internal delegate void GetMenuItemMessageCallback(Guid fileId, Guid menuId, Guid menuItemId, ulong id, IntPtr outputOnWString);
    /// <summary>
    /// Fills a native string with the help text of the macro behind a menu item. The output string
    /// is left untouched when no macro is found.
    /// </summary>
    static readonly GetMenuItemMessageCallback g_get_menu_item_message = OnGetMenuItemMessage;
    private static void OnGetMenuItemMessage(Guid fileId, Guid menuId, Guid menuItemId, ulong id, IntPtr outputOnWString)
    {
      var macro = RhinoXmlUiRuiManager.MacroFromMenuItem(fileId, menuId, menuItemId);
      if (macro != null)
        StringWrapper.SetStringOnPointer(outputOnWString, macro.HelpTextString);
    }

    internal delegate void WmInitMenuPopUpCallback(IntPtr hMenu, Guid fileId, Guid menuId, Guid menuItemId, ulong wParam, ulong lParam);
    static readonly WmInitMenuPopUpCallback g_wm_init_menu_pop_up = OnWmInitMenuPopUp;
    private static void OnWmInitMenuPopUp(IntPtr hMenu, Guid fileId, Guid menuId, Guid menuItemId, ulong wParam, ulong lParam)
    {
    }

    internal delegate Guid PlugInFromMenuItemCallback(Guid fileId, Guid menuId, Guid menuItemId);
    /// <summary>
    /// Tells native code which plug-in owns a menu item, for demand loading.
    /// </summary>
    static readonly PlugInFromMenuItemCallback g_plug_in_from_menu_item = OnPlugInFromMenuItem;
    /// <summary>
    /// Returns the owning file's plug-in id only when the item exists, belongs to a file and is
    /// flagged IsDemandLoadUpdatePlugIn. Every other case yields Guid.Empty.
    /// </summary>
    private static Guid OnPlugInFromMenuItem(Guid fileId, Guid menuId, Guid menuItemId)
    {
      var item = RuiEnvironment.FileCollection.MenuItemFromId(fileId, menuId, menuItemId);
      if (item != null)
      {
        if (item.File != null && item.IsDemandLoadUpdatePlugIn)
          return item.File.PlugInId;
      }
      return Guid.Empty;
    }
    internal delegate bool ExportBlockOverwriteWarningCallback(IntPtr hWndParent, uint documentId, Guid blockId, IntPtr blockNameString, IntPtr exportFileNameString, ref int mode, ref int doForAllConflicts);
    /// <summary>
    /// Shows the block-export overwrite dialog. The user's choices are passed back to native code
    /// through the two ref ints.
    /// </summary>
    static readonly ExportBlockOverwriteWarningCallback g_export_block_overwrite_warning = OnExportBlockOverwriteWarning;
    static bool OnExportBlockOverwriteWarning(IntPtr hWndParent, uint documentId, Guid blockId, IntPtr blockNameString, IntPtr exportFileNameString, ref int mode, ref int doForAllConflicts)
    {
      // The document is resolved from its runtime serial number first. An unknown serial returns
      // false without showing any dialog.
      RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(documentId);
      if (doc == null)
        return false;
      // rc stays false unless the dialog closes with OK. Cancel and exceptions therefore both
      // report false to native code.
      bool rc = false;
      try
      {
        using (var dlg = new ExportBlockOverwriteWarning())
        {
          dlg.Source = StringHolder.GetString(blockNameString);
          dlg.Destination = StringHolder.GetString(exportFileNameString);
          dlg.SetInstanceDefinition(documentId, blockId);
          // ProxyParentWindow wraps the native window handle so the modal dialog is owned by the
          // caller's window.
          rc = DialogResult.OK == dlg.ShowDialog(new ProxyParentWindow(hWndParent));
          if (rc)
          {
            mode = (int)dlg.OverwriteMode;
            doForAllConflicts = dlg.DoForAllConfilicts ? 1 : 0;
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions are reported rather than allowed to cross back into native code. rc is still
        // false at that point if the dialog never returned OK.
        HostUtils.ExceptionReport(ex);
      }
      return rc;
    }

    internal delegate int RhinoUiFileIntCallback(int commandId, Guid uuid1, Guid uuid2, IntPtr stringPointer, int i);
    /// <summary>
    /// Integer-result dispatcher for RUI file queries. uuid1 usually names the file and uuid2 an
    /// item in it, stringPointer is an in/out native string, and i is an extra integer argument.
    /// Unknown command ids and every case that ends in break fall through to the final return of 0.
    /// </summary>
    static readonly RhinoUiFileIntCallback g_rhino_ui_file_int = OnRhinoUiFileInt;
    private static int OnRhinoUiFileInt(int commandId, Guid uuid1, Guid uuid2, IntPtr stringPointer, int i)
    {
      switch (commandId)
      {
        case 0: // GetRuiFileCount
          return RuiEnvironment.FileCollection.Count;

        // Writes the file name of the file with id uuid1 into stringPointer. Returns 1 when found
        // and 0 otherwise.
        case 3:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui != null)
            StringWrapper.SetStringOnPointer(stringPointer, rui.FileName);
          return rui != null ? 1 : 0; // success
        }
        case 4:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui != null)
            StringWrapper.SetStringOnPointer(stringPointer, rui.FileAlias);
          return rui != null ? 1 : 0; // success
        }
        case 6:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            return 0;
          return RuiEnvironment.FileCollection.CloseFile(RuiEnvironment.FileCollection.FileIndex(rui.ID), true, true, true) ? 1 : 0;
        }
        case 7:
        {
          String s = StringHolder.GetString(stringPointer);
          RuiFile rui = (i != 0) ? RuiEnvironment.FileCollection.File(RuiEnvironment.FileCollection.FileAliasIndex(s)) : RuiEnvironment.FileCollection.File(s);
          return rui != null ? 1 : 0; // success
        }
        case 8:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            return 0;
          return rui.SaveFile(true) ? 1 : 0;
        }
        case 9:
        {
          String s = StringHolder.GetString(stringPointer);
          RuiFile rui = RuiEnvironment.FileCollection.File(s);
          if (rui != null)
            return 0; // Fail new name already in collection
          rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            return 0;
          return rui.SaveFile(s, true) ? 1 : 0;
        }
        case 10:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          return rui != null ? rui.ToolBarGroups.Count : 0;
        }
        case 23:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          return rui != null ? rui.Macros.Count : 0;
        }
        case 33:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          return rui?.Bitmaps.GetBitmapCollection(BitmapCollections.CollectionImageSize.Medium)?.IdCount ?? 0;
        }
        case 13:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.ToolBarGroups.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.Text.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 26:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.Text.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 27:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.HelpText.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 28:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.ToolTip.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 30:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.MenuText.LocaleText(i, true));
            return 1;
          }

          break;
        }
        case 29:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, item.ButtonText.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 31:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
            Utilities.RunScript(null, item, i == 1);
          return item != null ? 1 : 0;
        }
        case 32:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            return 0;
          var item = rui.Macros.ItemFrom(uuid2);
          if (item != null)
            StringWrapper.SetStringOnPointer(stringPointer, item.Script);
          return item != null ? 1 : 0;
        }
        case 14:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.ToolBarGroups.ItemFrom(uuid2);
          return item != null && item.Visible ? 1 : 0;
        }
        case 15:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.ToolBarGroups.ItemFrom(uuid2);
          if (item == null) return 0;
          bool rc = item.Visible;
          item.Visible = i != 0;
          return rc ? 1 : 0;
        }
        case 16:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.ToolBarGroups.ItemFrom(uuid2);
          return item != null && !item.IsFloating ? 1 : 0;
        }
        case 17:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var item = rui.ToolBarGroups.ItemFrom(uuid2);
          return item != null && item.IsFloating ? 1 : 0;
        }
        case 20:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var group = rui.ToolBarGroups.ItemFrom(uuid2);
          return group != null ? group.Count : 0;
        }
        case 36:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          return rui != null ? rui.ToolBars.Count : 0;
        }
        case 38:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) return 0;
          var tool_bar = rui.ToolBars.ItemFrom(uuid2);
          if (tool_bar != null)
          {
            StringWrapper.SetStringOnPointer(stringPointer, tool_bar.Text.LocaleText(i, true));
            return 1;
          }
          break;
        }
        case 43: // GetSideToolbarVisible
        // query for sidebar-1 and/or sidebar-mru visibility
        {
          ToolBarGroupDockBar db;
          if (i == 1)
            db = RhinoXmlUiRuiManager.SidebarMRU;
          else
            db = RhinoXmlUiRuiManager.Sidebar1;
          if (db == null || !db.IsVisible)
            return 0;
          return 1; // true
        }
        case 46: // ShowToolBar
        {
          string tool_bar_name = StringHolder.GetString(stringPointer);
          return RhinoXmlUiRuiManager.ShowToolBar(false, Guid.Empty, tool_bar_name, i != 0) ? 1 : 0;
        }

        case 47: // ShowToolBarIndex
        {
          string tool_bar_name = StringHolder.GetString(stringPointer);
          return RhinoXmlUiRuiManager.ShowToolBar(true, uuid1, tool_bar_name, i != 0) ? 1 : 0;
        }
      }
      return 0;
    }

    internal delegate void RhinoUiFileModifiedCallback(Guid fileId, Guid itemId, Guid eventId);
    /// <summary>
    /// Native code passes its modification callback through this registration hook. From then on,
    /// file opens and closes and macro adds, edits and deletes are forwarded to that callback. The
    /// handler fields hold the subscribed delegates.
    /// </summary>
    internal delegate void RhinoUiFileRegisterModifiedCallback(RhinoUiFileModifiedCallback callback);
    static readonly RhinoUiFileRegisterModifiedCallback g_rhino_ui_file_register_modified = OnRhinoUiFileRegisterModified;
    private static EventHandler<RuiFileCollectionEventArgs> g_file_collection_added;
    private static EventHandler<RuiFileCollectionEventArgs> g_file_collection_removed;
    private static RhinoUiFileModifiedCallback g_rhino_ui_file_modified_callback;
    private static Rhino.UI.Generic.Collection<Macro>.ModifyItemHandler g_macros_item_modified;
    private static Rhino.UI.Generic.Collection<Macro>.ItemEventHandler g_macros_item_added;
    private static Rhino.UI.Generic.Collection<Macro>.ItemEventHandler g_macros_item_deleted;
    /// <summary>
    /// Subscribes to collection Added/Removed and stores the native callback. It then hooks the
    /// macro events of every file already loaded, because files opened earlier raise no Added
    /// event.
    /// </summary>
    private static void OnRhinoUiFileRegisterModified(RhinoUiFileModifiedCallback callback)
    {
      RuiEnvironment.FileCollection.Added += g_file_collection_added = FileCollectionAdded;
      RuiEnvironment.FileCollection.Removed += g_file_collection_removed = FileCollectionRemoved;
      g_rhino_ui_file_modified_callback = callback;
      for (int rui_index = 0; rui_index < RuiEnvironment.FileCollection.Count; rui_index++)
      {
        HookFile(RuiEnvironment.FileCollection.File(rui_index));
      }
    }

    /// <summary>
    /// A null file is ignored. Each call stores its handlers in the shared g_macros_* fields, so
    /// those fields hold the delegates from the last file hooked.
    /// </summary>
    private static void HookFile(RuiFile file)
    {
      if (file == null)
        return;
      file.Macros.ItemModified += g_macros_item_modified = MacrosItemModified;
      file.Macros.ItemAdded += g_macros_item_added = MacrosItemAdded;
      file.Macros.ItemDeleted += g_macros_item_deleted = MacrosItemDeleted;
    }

    /// <summary>
    /// A newly opened file has its macros hooked before the open event is reported, so macro
    /// changes made in response to the notification are also forwarded.
    /// </summary>
    private static void FileCollectionAdded(object sender, RuiFileCollectionEventArgs e)
    {
      HookFile(e.File);
      CallModifiedHook(e.FileId, Guid.Empty, UnsafeNativeMethods.CRhToolbarHooks_FileOpenEventId());
    }

    /// <summary>
    /// A closed file is reported with an empty item id, the same shape as the open event.
    /// </summary>
    private static void FileCollectionRemoved(object sender, RuiFileCollectionEventArgs e)
    {
      CallModifiedHook(e.FileId, Guid.Empty, UnsafeNativeMethods.CRhToolbarHooks_FileClosedEventId());
    }

    /// <summary>
    /// Macro events report the owning file's ID, the macro's ID and the matching native event id.
    /// For edits, newItem is the one reported.
    /// </summary>
    private static void MacrosItemModified(Rhino.UI.Generic.Collection<Macro> sender, Macro oldItem, Macro newItem)
    {
      CallModifiedHook(newItem.File.ID, newItem.ID, UnsafeNativeMethods.CRhToolbarHooks_MacroModifiedEventId());
    }

    private static void MacrosItemAdded(Rhino.UI.Generic.Collection<Macro> sender, int index, Macro item)
    {
      CallModifiedHook(item.File.ID, item.ID, UnsafeNativeMethods.CRhToolbarHooks_MacroNewEventId());
    }

    private static void MacrosItemDeleted(Rhino.UI.Generic.Collection<Macro> sender, int index, Macro item)
    {
      CallModifiedHook(item.File.ID, item.ID, UnsafeNativeMethods.CRhToolbarHooks_MacroDeleteEventId());
    }

    /// <summary>
    /// Until native code registers a callback, the field is null and every notification is dropped.
    /// </summary>
    private static void CallModifiedHook(Guid fileId, Guid itemId, Guid actionId)
    {
      g_rhino_ui_file_modified_callback?.Invoke(fileId, itemId, actionId);
    }

    internal delegate IntPtr RhinoUiFileGetBitmapHandleCallback(Guid fileId, Guid bitmapId, int menuBitmap);
    /// <summary>
    /// Returns a GDI bitmap handle for a bitmap in an RUI file, sized for toolbars when menuBitmap
    /// is 0 and for tabs otherwise.
    /// </summary>
    static readonly RhinoUiFileGetBitmapHandleCallback g_rhino_ui_file_get_bitmap_handle = OnRhinoUiFileGetBitmapHandle;
    static IntPtr OnRhinoUiFileGetBitmapHandle(Guid fileId, Guid bitmapId, int menuBitmap)
    {
      try
      {
        IntPtr hBitmap = IntPtr.Zero;
        // don't use ruiManager.FindFileCollection or we could end up opening
        // files that never should have been open
        RuiFile rui = RuiEnvironment.FileCollection.File(fileId);
        if (rui != null)
        {
          Size size = menuBitmap == 0 ? RuiSettings.ToolBarBitmapSize(true) : RuiSettings.TabBitmapSize(true);
          // GetHbitmap creates a separate GDI handle, so the managed Bitmap can be disposed right
          // away and the returned handle passes to the caller. A missing file or bitmap returns
          // IntPtr.Zero.
          Bitmap bitmap = rui.GetBitmap(bitmapId, size);
          if (bitmap != null)
          {
            hBitmap = bitmap.GetHbitmap();
            bitmap.Dispose();
          }
        }
        return hBitmap;
      }
      catch
      {
      }
      // Any exception is swallowed and reported to native code as IntPtr.Zero.
      return IntPtr.Zero;
    }

    internal delegate Guid RhinoUiFileGuidCallback(int commandId, IntPtr stringPointer, Guid uuid1, Guid uuid2, Guid uuid3, int i);
    /// <summary>
    /// Guid-result dispatcher. uuid1, uuid2 and uuid3 name a file, an item and a sub-item, and i is
    /// usually an index. Guid.Empty signals failure for unknown ids and every case that breaks.
    /// </summary>
    static readonly RhinoUiFileGuidCallback g_rhino_ui_file_guid = OnRhinoUiFileGuid;
    static Guid OnRhinoUiFileGuid(int commandId, IntPtr stringPointer, Guid uuid1, Guid uuid2, Guid uuid3, int i)
    {
      switch (commandId)
      {
        case 1:// GetRuiFileFromIndex
        {
          // Maps the collection index i to a file ID. An index out of range returns Guid.Empty.
          RuiFile file = RuiEnvironment.FileCollection.File(i);
          if (file != null)
            return file.ID;
          break;
        }
        case 2: // GetRuiFileFromName
        {
          String s = StringHolder.GetString(stringPointer);
          // As in the integer dispatcher, a nonzero i resolves the string as an alias instead of a
          // file name.
          RuiFile file = (i != 0) ? RuiEnvironment.FileCollection.File(RuiEnvironment.FileCollection.FileAliasIndex(s)) : RuiEnvironment.FileCollection.File(s);
          if (file != null)
            return file.ID;
          break;
        }
        case 5:
        {
          String s = StringHolder.GetString(stringPointer);
          // Loads the file at the path in stringPointer and returns its ID. Failure is detected by
          // whether the returned index resolves to a file.
          int index = RuiEnvironment.FileCollection.LoadFile(s, true, true, false);
          RuiFile file = RuiEnvironment.FileCollection.File(index);
          if (file != null)
            return file.ID;
          break;
        }
        case 11:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var group = rui.ToolBarGroups.ItemFrom(i);
          if (group != null)
            return group.ID;
          break;
        }
        case 24:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var item = rui.Macros.ItemFrom(i);
          return item?.ID ?? Guid.Empty;
        }
        case 25:
        {
            RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
            if (rui == null) break;
            var item = rui.Macros.ItemFrom(uuid2);
            return item?.BitmapId ?? Guid.Empty;
        }

        case 12: // GetContainingDockBarId
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var group = rui.ToolBarGroups.ItemFrom(i);
          if (group != null && group.DockBar != null)
            return group.DockBar.Id;
          break;
        }
        case 18: // GetGroupActiveItemId
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var group = rui.ToolBarGroups.ItemFrom(uuid2);
          if (group != null)
            return group.ActiveGroupItem;
          break;
        }
        case 19: // SetGroupActiveItemId
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null)
            break;
          ToolBarGroup group = rui.ToolBarGroups.ItemFrom(uuid2);
          if (group == null || group.ItemFrom(uuid3) == null)
            break;
          Guid rc = group.ActiveGroupItem;
          group.ActiveGroupItem = uuid3;
          return rc;
        }
        case 21:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var group = rui.ToolBarGroups.ItemFrom(uuid2);
          if (group == null) break;
          var item = group.ItemFrom(i);
          if (item != null)
            return item.ID;
          break;
        }
        case 22:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var group = rui.ToolBarGroups.ItemFrom(uuid2);
          if (group == null) break;
          var item = group.ItemFrom(uuid3);
          if (item != null)
            return item.ToolBarID;
          break;
        }
        case 37:
        {
          RuiFile rui = RuiEnvironment.FileCollection.File(uuid1);
          if (rui == null) break;
          var tool_bar = rui.ToolBars.ItemFrom(i);
          if (tool_bar != null)
            return tool_bar.ID;
          break;
        }
      }

      return Guid.Empty;
    }

    internal delegate void RhinoUiFileVoidCallback(int commandId, int i1, int i2);
    static readonly RhinoUiFileVoidCallback g_rhino_ui_file_void = OnRhinoUiFileVoid;
    /// <summary>
    /// Commands with no result.
    /// </summary>
    static void OnRhinoUiFileVoid(int commandId, int i1, int i2)
    {
      switch (commandId)
      {
        case 42: // ShowSideToolbar
        {
          // Case 42: i1 == 1 picks the MRU sidebar and any other value picks sidebar 1; a nonzero
          // i2 shows it and zero hides it.
          Guid dockBarId = i1 == 1 ? RhinoXmlUiRuiManager.SidebarMRUID : RhinoXmlUiRuiManager.Sidebar1Id;
          if (i2 != 0)
            DockBar.Show(dockBarId);
          else
            DockBar.Hide(dockBarId);
          break;
        }

        case 48: // LoadRuiFileAliases
          RhinoXmlUiRuiManager.PostLoadToolBarsAndRestoreDockBarPositionAndStates();
          break;
      }
    }
    internal delegate int RhinoUiFileSizeCallback(int commandId, int mode, ref Point2d size);
    static readonly RhinoUiFileSizeCallback g_rhino_ui_file_size = OnRhinoUiFileSize;
    /// <summary>
    /// Size dispatcher: results go out, or for case 52 come in, through the ref Point2d. The return
    /// is 1 on success and 0 for an unknown command or an unmatched size.
    /// </summary>
    static int OnRhinoUiFileSize(int commandId, int mode, ref Point2d size)
    {
      switch (commandId)
      {
        case 39: // GetRuiFileTabBitmapSize
          size.X = RuiSettings.TabBitmapSize(false).Width;
          size.Y = RuiSettings.TabBitmapSize(false).Height;
          return 1; // success
        case 53: // GetRuiFileTabHeight
        {
          // Bit 0 of mode means checked and bit 1 means bitmap button. Example: mode 3 selects
          // CheckedButtonAndBitmapButton, mode 1 CheckedButton, and mode 2 or 0 BitmapButton.
          bool checkedState = ((mode & 1) != 0);
          bool realButton = ((mode & 2) != 0);
          size.Y = ToolBarGroupControl.TabHeight(checkedState && realButton ?
            RuiSettings.ItemDisplayStyle.CheckedButtonAndBitmapButton :
            (checkedState ? RuiSettings.ItemDisplayStyle.CheckedButton : RuiSettings.ItemDisplayStyle.BitmapButton));
          size.X = ToolBarGroupControl.TabWidthFromBitmapTabHeight();
          return 1; // success
        }
        case 54: // GetRuiFileToolBarGroupRoundCornerRadius
          size.X = ToolBarGroupControl.RoundCornerRadius;
          size.Y = ToolBarGroupControl.RoundCornerDiagonal;
          return 1; // success
        case 51: // GetRuiFileToolBarIconSize
          size.X = Rhino.UI.Controls.RuiSettings.ToolBarBitmapSize(false).Width;
          size.Y = RuiSettings.ToolBarBitmapSize(false).Height;
          return 1;
        case 52: // SetRuiFileToolBarIconSize
        {
          // The incoming size is truncated to ints and must equal one of the three collection
          // sizes exactly. Any other size returns 0 and leaves the toolbar setting unchanged.
          Size toolbar_icon_size = new Size( (int)size.X, (int)size.Y );
          if( toolbar_icon_size.Equals( BitmapCollections.BitmapSize( BitmapCollections.CollectionImageSize.Small ) ) )
            Rhino.UI.Controls.RuiSettings.ToolBar = BitmapCollections.CollectionImageSize.Small;
          else if( toolbar_icon_size.Equals( BitmapCollections.BitmapSize( BitmapCollections.CollectionImageSize.Medium ) ) )
            Rhino.UI.Controls.RuiSettings.ToolBar = BitmapCollections.CollectionImageSize.Medium;
          else if (toolbar_icon_size.Equals(BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Large)))
            Rhino.UI.Controls.RuiSettings.ToolBar = BitmapCollections.CollectionImageSize.Large;
          else
            return 0;
          return 1;
        }
      }
      return 0;
    }
    internal delegate IntPtr RhinoUiFileBitmapSizesCallback(ref int count);
    static readonly RhinoUiFileBitmapSizesCallback g_rhino_ui_file_bitmap_sizes = OnRhinoUiFileBitmapSizes;
    /// <summary>
    /// Cached array of the Small, Medium and Large bitmap sizes, plus the handle that pins it.
    /// </summary>
    private static Point2d[] g_rui_file_sizes;
    private static System.Runtime.InteropServices.GCHandle g_rui_file_sizes_handle;
    /// <summary>
    /// The array is built once on first call and pinned, so the address returned to native code
    /// stays valid and unmoved across calls. count is set to the array length, 3.
    /// </summary>
    private static unsafe IntPtr OnRhinoUiFileBitmapSizes(ref int count)
    {
      if (g_rui_file_sizes == null)
      {
        g_rui_file_sizes = new Point2d[3];
        // these need to be in the same order as Size::CollectionImageSize
        Size size = BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Small);
        g_rui_file_sizes[0].X = size.Width;
        g_rui_file_sizes[0].Y = size.Height;
        size = BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Medium);
        g_rui_file_sizes[1].X = size.Width;
        g_rui_file_sizes[1].Y = size.Height;
        size = BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Large);
        g_rui_file_sizes[2].X = size.Width;
        g_rui_file_sizes[2].Y = size.Height;
        g_rui_file_sizes_handle = System.Runtime.InteropServices.GCHandle.Alloc(g_rui_file_sizes, System.Runtime.InteropServices.GCHandleType.Pinned);
      }
      count = g_rui_file_sizes.Length;
      return g_rui_file_sizes_handle.AddrOfPinnedObject();
    }

    internal delegate void RhinoUiPopUpToolBarCallback(IntPtr sToolbar);
    static readonly RhinoUiPopUpToolBarCallback g_rhino_ui_pop_up_tool_bar = OnRhinoUiPopUpToolBar;
    static void OnRhinoUiPopUpToolBar(IntPtr stringPointer)
    {
      // The toolbar pops up at the current mouse cursor position in screen coordinates.
      System.Drawing.Point pt = Cursor.Position;
      string toolbar_name = StringHolder.GetString(stringPointer);
      RhinoXmlUiRuiManager.PopUpToolBar(pt, toolbar_name);
    }

    internal delegate void RhinoUiLoadRuiFilesCallback();
    static readonly RhinoUiLoadRuiFilesCallback g_rhino_ui_load_rui_files = OnRhinoUiLoadRuiFiles;
    static void OnRhinoUiLoadRuiFiles()
    {
      RhinoXmlUiRuiManager.LoadToolBarFiles();
    }

    internal delegate void RhinoUiOnLoadPlugInCallback(Guid plugInId, IntPtr plugInFileNamePointer);
    static readonly RhinoUiOnLoadPlugInCallback g_rhino_ui_on_load_plug_in = OnRhinoUiOnLoadPlugIn;
    static void OnRhinoUiOnLoadPlugIn(Guid plugInId, IntPtr plugInFileNamePointer)
    {
      // A null name pointer becomes an empty string, so OnLoadPLugIn always receives a non-null
      // file name.
      string plugInFileName = plugInFileNamePointer == IntPtr.Zero ? string.Empty : System.Runtime.InteropServices.Marshal.PtrToStringUni(plugInFileNamePointer);
      RhinoXmlUiRuiManager.OnLoadPLugIn(plugInId, plugInFileName);
    }
    internal delegate void RhinoUiFileUintCallback(uint runtimeSerialNumber);
    static RhinoUiFileUintCallback _showCommandDockSiteCallback = null;
    internal delegate void RhinoUiConvertToolBarFilesCallback(IntPtr fileList, bool loaded);
    static readonly RhinoUiConvertToolBarFilesCallback g_rhino_ui_convert_tool_bar_files = OnRhinoUiConvertToolBarFiles;
    static void OnRhinoUiConvertToolBarFiles(IntPtr fileList, bool loaded)
    {
      // The wrapper reads from the native string list lazily on each access, so fileList must stay
      // valid while ConvertToolBars enumerates it.
      RhinoXmlUiRuiManager.ConvertToolBars(new StringArray(fileList), loaded);
    }

    /// <summary>
    /// Read-only IEnumerable view over a native string array pointer. It copies nothing up front.
    /// </summary>
    private class StringArray : IEnumerable<String>
    {
      readonly IntPtr m_pointer;
      public StringArray(IntPtr pointer)
      {
        m_pointer = pointer;
      }

      /// <summary>
      /// Indexes outside 0..Count-1 return null instead of throwing. Each read copies one string
      /// into a temporary StringHolder, which is disposed after conversion.
      /// </summary>
      String this[int index]
      {
        get
        {
          if (index < 0 || index >= Count)
            return null;
          using (StringHolder sh = new StringHolder())
          {
            IntPtr ptr_sh = sh.NonConstPointer();
            UnsafeNativeMethods.ON_StringArray_Get(m_pointer, index, ptr_sh);
            return sh.ToString();
          }
        }
      }
      int Count
      {
        // Count is queried from native code on every use, including each MoveNext, so it follows
        // changes to the underlying array.
        get { return UnsafeNativeMethods.ON_StringArray_Count(m_pointer); }
      }

      public IEnumerator<string> GetEnumerator()
      {
        return new StringArrayEnumerator(this);
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      class StringArrayEnumerator : IEnumerator<string>
      {
        readonly StringArray m_string_array;
        /// <summary>
        /// Starts before the first element. Reading Current before the first MoveNext hits index
        /// -1, which the indexer turns into null.
        /// </summary>
        int m_index = -1;
        public StringArrayEnumerator(StringArray stringArray)
        {
          m_string_array = stringArray;
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Advances first, then tests against Count. With an empty array, the first call moves to 0
        /// and returns false.
        /// </summary>
        public bool MoveNext()
        {
          m_index++;
          return m_index < m_string_array.Count;
        }

        public void Reset()
        {
          m_index = -1;
        }

        public string Current
        {
          get { return m_string_array[m_index]; }
        }

        object IEnumerator.Current
        {
          get { return Current; }
        }
      }
    }

    /// <summary>
    /// Registers the hooks with native code. The block-export warning is always installed. The menu
    /// and RUI file hooks are installed only when the new tab panels are off, so with them on,
    /// native code never reaches those handlers.
    /// </summary>
    internal static void SetHooks()
    {
      UnsafeNativeMethods.CRhCmnToolBarsCallbacks_SetHooks(g_export_block_overwrite_warning);
      if (!RuiSettings.UseNewTabPanels)
      {
        UnsafeNativeMethods.CRhCmnToolBarsCallbacks_SetMenuHooks(g_menu_wm_command, g_get_menu_item_message, g_wm_init_menu_pop_up, g_plug_in_from_menu_item);
        UnsafeNativeMethods.CRhCmnToolBarsCallbacks_SetRhinoUiFileHooks(
          g_rhino_ui_file_int, g_rhino_ui_file_guid, g_rhino_ui_file_void, g_rhino_ui_file_size,
          g_rhino_ui_file_bitmap_sizes, g_rhino_ui_pop_up_tool_bar,
          g_rhino_ui_load_rui_files,
          g_rhino_ui_on_load_plug_in, g_rhino_ui_convert_tool_bar_files, g_rhino_ui_file_get_bitmap_handle,
          g_rhino_ui_file_register_modified, _showCommandDockSiteCallback);
      }

      // Registers a named callback that stores UpdateNvidiaDriverMessage's return value under the
      // "result" key of the callback arguments.
      HostUtils.RegisterNamedCallback("Toolbars.RhinoXmlUiRuiManager.UpdateNvidiaDriverMessageHook", (s, a) =>
                                                                                                     {
                                                                                                       a.Set("result", RhinoXmlUiRuiManager.UpdateNvidiaDriverMessage());
                                                                                                     });
    }
  }
}

/*
 * Declares the native entry points the toolbar code calls through P/Invoke: event-id and
 * licence-mode lookups, access to native string arrays, and registration of managed callbacks.
 * Every entry resolves by name in the rhcommon_c library on its first call.
 */
using System;
using System.Runtime.InteropServices;

namespace Toolbars
{
  /// <summary>The entry points of the host's native core (rhcommon_c) that the toolbar files use.</summary>
  static class UnsafeNativeMethods
  {
    /// <summary>
    /// A bare name lets the runtime add the platform's library extension when it searches for the
    /// file.
    /// </summary>
    const string Core = "rhcommon_c";

    /// <summary>The core's licence modes; a number it gives outside them reads as InvalidMode.</summary>
    internal enum LicenseManagerRuntimeModeConsts
    {
      /// <summary>
      /// -1 is the only named member; other int values still fit in the enum type.
      /// </summary>
      InvalidMode = -1
    }

    [DllImport(Core)]
    internal static extern int CRhRhinoExpiredMessage_ModeFromSerialNumber(int messageSerialNumber);

    /// <summary>Tells the core that a pop-up toolbar may take the focus while a pick runs.</summary>
    [DllImport(Core)]
    internal static extern void RHC_RhSetToolbarHasFocusInGet();

    [DllImport(Core)]
    internal static extern Guid CRhToolbarHooks_FileOpenEventId();

    [DllImport(Core)]
    internal static extern Guid CRhToolbarHooks_FileClosedEventId();

    [DllImport(Core)]
    internal static extern Guid CRhToolbarHooks_MacroNewEventId();

    [DllImport(Core)]
    internal static extern Guid CRhToolbarHooks_MacroModifiedEventId();

    [DllImport(Core)]
    internal static extern Guid CRhToolbarHooks_MacroDeleteEventId();

    [DllImport(Core)]
    internal static extern int ON_StringArray_Count(IntPtr stringArray);

    /// <summary>
    /// Get writes the element at index into a native string holder passed by pointer, and Count
    /// gives the bound for that index.
    /// </summary>
    [DllImport(Core)]
    internal static extern void ON_StringArray_Get(IntPtr stringArray, int index, IntPtr stringHolder);

    /// <summary>
    /// The delegates passed here must stay referenced on the managed side for as long as native
    /// code may call them; otherwise the garbage collector can free them.
    /// </summary>
    [DllImport(Core)]
    internal static extern void CRhCmnToolBarsCallbacks_SetHooks(ToolBarHooks.ExportBlockOverwriteWarningCallback exportBlockOverwriteWarning);

    [DllImport(Core)]
    internal static extern void CRhCmnToolBarsCallbacks_SetMenuHooks(ToolBarHooks.OnMenuWmCommandCallback menuWmCommand,
      ToolBarHooks.GetMenuItemMessageCallback getMenuItemMessage, ToolBarHooks.WmInitMenuPopUpCallback wmInitMenuPopUp,
      ToolBarHooks.PlugInFromMenuItemCallback plugInFromMenuItem);

    [DllImport(Core)]
    internal static extern void CRhCmnToolBarsCallbacks_SetRhinoUiFileHooks(ToolBarHooks.RhinoUiFileIntCallback fileInt,
      ToolBarHooks.RhinoUiFileGuidCallback fileGuid, ToolBarHooks.RhinoUiFileVoidCallback fileVoid,
      ToolBarHooks.RhinoUiFileSizeCallback fileSize, ToolBarHooks.RhinoUiFileBitmapSizesCallback bitmapSizes,
      ToolBarHooks.RhinoUiPopUpToolBarCallback popUpToolBar, ToolBarHooks.RhinoUiLoadRuiFilesCallback loadRuiFiles,
      ToolBarHooks.RhinoUiOnLoadPlugInCallback onLoadPlugIn, ToolBarHooks.RhinoUiConvertToolBarFilesCallback convertToolBarFiles,
      ToolBarHooks.RhinoUiFileGetBitmapHandleCallback getBitmapHandle, ToolBarHooks.RhinoUiFileRegisterModifiedCallback registerModified,
      ToolBarHooks.RhinoUiFileUintCallback showCommandDockSite);
  }
}

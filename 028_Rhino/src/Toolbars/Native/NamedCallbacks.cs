/*
 * Registers a fixed set of string-keyed callbacks with the RhinoCommon host so that native code
 * can reach managed handlers by name. One static method does all the registering, and it must run
 * before any of these names can be dispatched. Most handlers are inline lambdas that ignore their
 * arguments and only echo their own registration string to the command line. Four names are bound
 * to private methods instead; these read named parameters from the event arguments and resolve a
 * RhinoDoc from a runtime serial number. The class keeps no fields, so no state passes between
 * handlers or calls.
 */
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Internal;
using Rhino.UI.Internal.TabPanels;
using System.Diagnostics.Eventing.Reader;

namespace Toolbars.Native
{
  /// <summary>
  /// Holds only static members and no fields, so each callback relies solely on the sender and the
  /// NamedParametersEventArgs it is passed.
  /// </summary>
  internal static class NamedCallbacks
  {
    /// <summary>
    /// Calls HostUtils.RegisterNamedCallback once per name, in a fixed order, and returns no value.
    /// The string passed first is the key the handler is registered under. Because lookup goes by
    /// that text, a changed prefix, separator or spelling gives a different key. Some keys start
    /// with "Rhino.UI.Internal.NamedCallbacks." and others with
    /// "Rhino.UI.Internal.TabPanels.NamedCallbacks.", and the two prefixes must not be swapped.
    /// </summary>
    public static void SetNamedCallbacks()
    {
      // Every inline lambda takes the (sender, args) pair that a NamedParametersEventArgs handler
      // expects. None of them reads either argument or sets any value on args.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.RegisterUnmanagedPanel",
        (s, a) =>
        {
          // Writes the registration key word for word, so the command-line output shows which
          // native name was dispatched, for example
          // "Rhino.UI.Internal.TabPanels.NamedCallbacks.RegisterUnmanagedPanel".
          RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.RegisterUnmanagedPanel");
        });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RestoreTabPanelCollections",
        (s, a) =>
        {
          RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RestoreTabPanelCollections");
        });

      // Bound to a method group rather than a lambda, so calls under this key run
      // LoadInitialToolbars, which reads a window serial number and does not write to the command
      // line.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.LoadInitialToolbars", LoadInitialToolbars);

      // The key ends in "LoadRuiForPlugin" while the handler is GetLoadRuiForPlugin. Renaming the
      // method does not change the key, but editing the string does.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.LoadRuiForPlugin", GetLoadRuiForPlugin);

      // Runs PostLoadToolBarsAndRestoreDockBarPositionAndStates. Unlike the logging lambdas, this
      // handler resolves a document and falls back to the active one.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.PostLoadToolBarsAndRestoreDockBarPositionAndStates", PostLoadToolBarsAndRestoreDockBarPositionAndStates);

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.MessageFromCore", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.MessageFromCore");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.MessageFromCoreDockingContainer", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.MessageFromCoreDockingContainer");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.MRDocumentModelWindowController", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.MRDocumentModelWindowController");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.GetSidebarWindow", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.GetSidebarWindow");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateWindowsDockSite", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateWindowsDockSite");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockWindowsCControlBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockWindowsCControlBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.RemoveDockedWindowsCControlBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.RemoveDockedWindowsCControlBar");
      });

      // Some keys include "::" and further dotted segments after the NamedCallbacks prefix. These
      // are kept as literal text inside the key and are not split or parsed anywhere in this
      // class.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhUiDockBar::CalcFixedLayout", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhUiDockBar::CalcFixedLayout");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBar::CreateRhinoDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBar::CreateRhinoDockBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::ShowDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::ShowDockBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::FloatDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::FloatDockBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::DockDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::DockDockBar");
      });

      // This key and the next differ only in their last segments ("rhLoadState" and
      // "rhSaveState"). Each one is logged as its own full string.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::CRhDockState.rhLoadState", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::CRhDockState.rhLoadState");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::OnCWinAppSaveAllModified.rhSaveState", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoUiDockBarManager::OnCWinAppSaveAllModified.rhSaveState");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CMainFrame::CreateMenuBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CMainFrame::CreateMenuBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CMainFrame::ShowMenuBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CMainFrame::ShowMenuBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoTabbedDockBarDialog::GetOpenTabIds", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoTabbedDockBarDialog::GetOpenTabIds");
      });

      // The key text here and in the matching WriteLine must stay identical to what callers send,
      // spelling included, or the message will no longer match the name that was dispatched.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.AtiveContainerItem", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.AtiveContainerItem");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.SetAtiveContainerItem", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.SetAtiveContainerItem");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiOpenDockbarTab", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiOpenDockbarTab");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiCloseDockbarTab", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiCloseDockbarTab");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiRegisteredDockbarTabs", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiRegisteredDockbarTabs");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.DockBarsFromId", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.DockBarsFromId");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiIsTabVisible", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiIsTabVisible");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.DockBarContainsEnabledTabs", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.DockBarContainsEnabledTabs");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiDockBarTabUpdateIcon", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiDockBarTabUpdateIcon");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.OpenTabOnDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.OpenTabOnDockBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.RhinoUiOpenCloseDockbarTab", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.RhinoUiOpenCloseDockbarTab");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnUpdatePanelsContainers", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnUpdatePanelsContainers");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ContainersMenuOnCommand", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ContainersMenuOnCommand");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.GetWindowLayoutMenuItems", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.GetWindowLayoutMenuItems");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowLayoutOnCommand", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowLayoutOnCommand");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowToolBarsToAddToMenu", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowToolBarsToAddToMenu");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowToolBarsMenuOnCommand", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowToolBarsMenuOnCommand");
      });

      // One of the few keys under the shorter "Rhino.UI.Internal.NamedCallbacks." prefix among the
      // toolbar and status-bar entries. It still only logs.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.PopUpToolBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.NamedCallbacks.PopUpToolBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.PushStatusBarButton", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.PushStatusBarButton");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::SetStatusBarMessagePane", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::SetStatusBarMessagePane");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhAppSettingsData::SyncStatusBarPane", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhAppSettingsData::SyncStatusBarPane");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoStatusBar::SetHighlightUpgradePane", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoStatusBar::SetHighlightUpgradePane");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateStatusBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateStatusBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateSingleMessagePane", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CreateSingleMessagePane");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.SetMenuHelpText", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.SetMenuHelpText");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ModelAidSettingsChangedHook", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ModelAidSettingsChangedHook");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.GumballContextMenu.ShowHook", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.GumballContextMenu.ShowHook");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.IsOSnapDockBarVisible", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.IsOSnapDockBarVisible");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ShowRhinoDockBar", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ShowRhinoDockBar");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.IsDockBarVisible", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.IsDockBarVisible");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ToolBarReset", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ToolBarReset");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockLocation", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockLocation");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ToggleLockDockedWindows", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ToggleLockDockedWindows");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockingLocationLocked", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.DockingLocationLocked");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.LockDockingLocation", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.LockDockingLocation");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ChangePanelIcon", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ChangePanelIcon");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowLayoutNames", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.WindowLayoutNames");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.ImportWindowLayout", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.ImportWindowLayout");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.RestoreWindowLayout", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.RestoreWindowLayout");
      });

      // Bound to DeleteWindowLayout, which reads an explicit document serial number and a layout
      // name from args instead of using the window-serial helper.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.DeleteWindowLayout", DeleteWindowLayout);

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnDarkModeChanged", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnDarkModeChanged");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::HideControlBars", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::HideControlBars");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::RestoreControlBars", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::RestoreControlBars");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::RestoreFullscreen", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CRhinoApp::RestoreFullscreen");
      });

      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnDropRhcFiles", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.OnDropRhcFiles");
      });

      // The last registration. Once SetNamedCallbacks returns, every name in this method has a
      // handler attached.
      HostUtils.RegisterNamedCallback("Rhino.UI.Internal.TabPanels.NamedCallbacks.CNamedCallbacks::GetToolBarOrContainerList", (s, a) =>
      {
        RhinoApp.WriteLine("Rhino.UI.Internal.TabPanels.NamedCallbacks.CNamedCallbacks::GetToolBarOrContainerList");
      });
    }

    /// <summary>
    /// Resolves a document in two steps: first from the window runtime serial number carried in
    /// args, then from the active document if that fails. It sets nothing on args and writes
    /// nothing to the command line.
    /// </summary>
    private static void PostLoadToolBarsAndRestoreDockBarPositionAndStates(object sender,
                                                                           NamedParametersEventArgs args)
    {
      // Starts as null so that the fallback test below covers both cases: no serial number was
      // supplied, or the lookup found no document.
      RhinoDoc doc = null;
      // The lookup only runs when args carries a window runtime serial number. Without one, doc
      // stays null.
      if (args.TryGetWindowRuntimeSerialNumber(out uint serial_number))
        doc = RhinoDoc.FromRuntimeSerialNumber(serial_number);
      // A single null test covers a missing serial number and an unknown one. For example, a
      // serial number that matches no open document leaves doc null here, and RhinoDoc.ActiveDoc
      // is used instead.
      if (doc is null)
        doc = RhinoDoc.ActiveDoc;
    }


    /// <summary>
    /// Differs from the post-load handler: there is no fallback to the active document, so without
    /// a window serial number the method returns at once.
    /// </summary>
    private static void LoadInitialToolbars(object sender, NamedParametersEventArgs args)
    {
      // Returns early when args has no window runtime serial number, so the document lookup below
      // only runs with a serial number in hand.
      if (!args.TryGetWindowRuntimeSerialNumber(out uint serial_number))
        return;
      // Is not checked for null. A serial number that matches no open document leaves doc empty,
      // and nothing here reacts to that.
      var doc = RhinoDoc.FromRuntimeSerialNumber(serial_number);
    }

    /// <summary>
    /// Needs two named parameters, "plugInId" as a Guid and "plugInFileName" as a string. If either
    /// is missing or has the wrong type, it returns without any further work.
    /// </summary>
    private static void GetLoadRuiForPlugin(object sender, NamedParametersEventArgs args)
    {
      // The Guid is checked first, so a call without a valid "plugInId" returns before
      // "plugInFileName" is ever read.
      if (!args.TryGetGuid("plugInId", out var guid))
        return;
      // Reached only when the Guid was found. Returns when no string is stored under
      // "plugInFileName".
      if (!args.TryGetString("plugInFileName", out string path))
        return;
    }

    /// <summary>
    /// Reads the document serial number from the explicit "rhino_doc_sn" key as an unsigned int,
    /// then reads the layout "name". Only when both are present does it look up the document.
    /// </summary>
    private static void DeleteWindowLayout(object sender, NamedParametersEventArgs args)
    {
      // Returns when "rhino_doc_sn" is missing or not readable as an unsigned int. In that case
      // "name" is never read.
      if (!args.TryGetUnsignedInt("rhino_doc_sn", out uint doc_sn))
        return;
      // Returns when no string "name" is supplied, so a call that carries only the serial number
      // stops here.
      if (!args.TryGetString("name", out string name))
        return;
      // Runs only after both parameters were read. The result is null when no open document has
      // that runtime serial number.
      var doc = RhinoDoc.FromRuntimeSerialNumber(doc_sn);
    }
  }
}

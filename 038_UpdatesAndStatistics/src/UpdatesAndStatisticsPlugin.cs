using System.Collections.Generic;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;
using UpdatesAndStatistics.Updates;

namespace UpdatesAndStatistics
{
  ///<summary>
  /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
  /// class. DO NOT create instances of this class yourself. It is the
  /// responsibility of Rhino to create an instance of this class.</para>
  /// <para>To complete plug-in information, please also see all PlugInDescription
  /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
  /// "Show All Files" to see it in the "Solution Explorer" window).</para>
  ///</summary>
  public class UpdatesAndStatisticsPlugin : PlugIn
  {
    protected override void OnShutdown()
    {
      AskAndInstallUpdates();
    }

    private void AskAndInstallUpdates()
    {
      // Automated or batch sessions have no user to answer a modal prompt, so no question is
      // asked.
      if (RhinoApp.IsRunningAutomated || RhinoApp.IsRunningBatchMode)
        return;
      if (!CheckForUpdates.IsUpdateAvailable)
        return;
      // Launching the installer while another copy of the same executable runs could replace files
      // in use, so the offer is only made to the last instance.
      if (CheckForUpdates.CountRunningRhinoProcesses() > 1)
        return; // other instances of Rhino are running
      Rhino.Runtime.Notifications.Notification note = new()
      {
        Message = Localization.LocalizeString("An update is ready to be installed. Do you want to install it now?", 179),
        Title = Localization.LocalizeString("Update Available", 195),
        ConfirmButtonTitle = Localization.LocalizeString("Yes", 226),
        CancelButtonTitle = Localization.LocalizeString("No", 227)
      };
      // Only Confirm starts the installer; declining just lets shutdown continue with nothing
      // installed.
      note.ButtonClicked = delegate (Rhino.Runtime.Notifications.ButtonType btnType)
      {
        if (btnType == Rhino.Runtime.Notifications.ButtonType.Confirm)
        {
          // The modal is hidden before launching so the installer is not started beneath an open
          // dialog.
          note.HideModal();
          CheckForUpdates.InstallUpdates();
        }
      };
      Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(note);
      note.ShowModal();
    }

    /// <summary>
    /// Loading at startup ensures OnShutdown runs even if no command of this plug-in was used.
    /// </summary>
    public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

    protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
    {
      pages.Add(new UpdatesAndStatisticsOptions());
    }
  }
}

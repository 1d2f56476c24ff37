/*
 * Modal wait dialog with two modes. Given an external process, it blocks until the process exits:
 * its Closing handler refuses to close until CanClose is set or the process has exited, and the
 * Exited event closes the dialog through the UI thread. Given a file path, it opens the file in
 * this Rhino once shown and polls every quarter second, for up to ten seconds, until a document
 * for that path exists and is no longer opening. OpenFile then returns that document, or null if
 * none appeared in time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.Resources;
using Rhino.Resources.Assets.Rhino.Eto;

namespace BlockEdit.UI
{
  class ShellExecuteForm : Dialog
  {
    public static void ShowForm(Process process)
    {
      if (process == null)
        return;
      using var dialog = new ShellExecuteForm(process);
      dialog.ShowModal(RhinoEtoApp.MainWindow);
    }

    public static RhinoDoc OpenFile(string filename)
    {
      // Blank or missing paths return null without showing the dialog.
      if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
        return null;
      using var dialog = new ShellExecuteForm(filename);
      dialog.ShowModal(RhinoEtoApp.MainWindow);
      return dialog.Document;
    }

    private ShellExecuteForm(Process process)
    {
      Process = process;
      CreateUi();
      Closing += ShellExecuteFormClosing;
      // Process raises Exited only when EnableRaisingEvents is true.
      process.EnableRaisingEvents = true;
      process.Exited += (sender, args) =>
      {
        // AsyncInvoke queues CloseDialog on the UI thread, since Exited can arrive on another
        // thread.
        Application.Instance.AsyncInvoke(CloseDialog);
      };
    }

    private ShellExecuteForm(string fileName)
    {
      FileName = fileName;
      CreateUi();
      Shown += OnFormShown;
    }

    private Process Process { get; set; }

    private bool CanClose { get; set; }

    private string FileName { get; set; }

    private uint DocumentSerialNumber { get; set; }

    /// <summary>
    /// Looked up from the stored serial number on every read rather than holding the document
    /// itself.
    /// </summary>
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

    private void ShellExecuteFormClosing(object sender, System.ComponentModel.CancelEventArgs args)
    {
      if (CanClose)
        return;
      // A process that has already exited also allows closing, even if the Exited callback has not
      // run yet.
      if (Process != null && Process.HasExited)
        return;
      args.Cancel = true;
    }

    private void OnFormShown(object sender, EventArgs args)
    {
      // Unsubscribes so the file is opened only on the first Shown.
      Shown -= OnFormShown;
      var startTime = DateTime.UtcNow;
      // If shown at time t, ticks before t+10 s keep waiting; the first tick after that closes the
      // dialog with no document.
      var giveUpTime = startTime.AddSeconds(10.0);
      // At 0.25 s per tick, about 40 ticks fit in the ten-second window.
      FileOpenTimer = new UITimer { Interval = 0.25 };
      FileOpenTimer.Elapsed += (c, e) =>
      {
        var doc = RhinoDoc.FromFilePath(FileName);
        // A document that exists but is still opening counts as not opened.
        var opened = doc != null && !doc.IsOpening;
        if (!opened && DateTime.UtcNow < giveUpTime)
          return;

        // Only a fully opened document is recorded; a timeout leaves DocumentSerialNumber at 0.
        if (opened)
          DocumentSerialNumber = doc.RuntimeSerialNumber;
        KillTimer();
        CloseDialog();
      };

      FileOpenTimer.Start();
      // The out value is discarded; success is judged only by the polling above.
      RhinoDoc.Open(FileName, out _);
    }

    /// <summary>
    /// Replaces any running timer with a one-shot delay before closing; for example, 2 closes the
    /// dialog about two seconds later.
    /// </summary>
    private void CloseDialog(int delayInSeconds)
    {
      KillTimer();
      FileOpenTimer = new UITimer { Interval = delayInSeconds };
      FileOpenTimer.Elapsed += (c, e) =>
      {
        KillTimer();
        CloseDialog();
      };
      FileOpenTimer.Start();
    }

    /// <summary>
    /// Clears the field before stopping and disposing, so a later call sees null and returns at
    /// once.
    /// </summary>
    private void KillTimer()
    {
      if (FileOpenTimer == null)
        return;
      var timer = FileOpenTimer;
      FileOpenTimer = null;
      timer.Stop();
      timer.Dispose();
    }

    private UITimer FileOpenTimer;

    private void CloseDialog()
    {
      // CanClose must be set first, or the Closing handler would cancel the close while the
      // process is still running.
      CanClose = true;
      Close();
    }

    private void CreateUi()
    {
      this.UseRhinoStyle();
      Title = Localization.LocalizeString("Editing Linked Block", this, 65);
      Resizable = false;
      ShowInTaskbar = false;

      var size = new Size(32, 32);
      var image = Icons.TryGet(ResourceIds.Svg_renderStopSvg, size);
      var imageView = new ImageView { Image = image };

      var label = new Label { Text = Localization.LocalizeString("Waiting for the instance of Rhino which is editing the linked block to close.", this, 66) };

      var layout = new RhinoDialogTableLayout();
      layout.Padding = new Padding(20, 20);
      layout.Rows.Add(new TableRow(imageView, label));
      Content = layout;

    }
  }
}

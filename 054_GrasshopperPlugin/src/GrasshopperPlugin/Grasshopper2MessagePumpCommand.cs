/*
 * Command-line front end for the UI-thread message pump monitor. It stops at once where the
 * monitor is not supported, then loops on an option prompt until Enter or cancel. Each pass
 * rebuilds the prompt from the monitor's live state, so the toggles and the threshold show current
 * values. Enter starts the monitor if it is off; option picks change monitor settings, toggle its
 * window, or print or clear its report, then re-prompt. Enable starts the monitor, prints any
 * start error, and otherwise shows its form.
 */
using System.Runtime.InteropServices;

using GrasshopperPlugin.MessagePump;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace GrasshopperPlugin;

/// <summary>
/// Toggles the message pump starvation monitor and writes a report of what it has seen.
/// </summary>
[Guid("3F0B7C2E-5D91-4A6B-9C58-2E7D1A8F4B60")]
[CommandStyle(Style.ScriptRunner)]
public class Grasshopper2MessagePumpCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2MessagePump";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    if (!MessagePumpMonitor.IsSupported)
    {
      RhinoApp.WriteLine("GH2MessagePump only works on Windows, it relies on Win32 message hooks.");
      return Result.Failure;
    }

    while (true)
    {
      var on = MessagePumpMonitor.IsRunning;

      var go = new GetOption();
      go.SetCommandPrompt(on
        ? "Message pump monitor is on. Press Enter to leave it running"
        : "Message pump monitor is off. Press Enter to turn it on");
      go.AcceptNothing(true);

      var monitor = new OptionToggle(on, "Off", "On");
      var hook_sent = new OptionToggle(MessagePumpMonitor.HookSentMessages, "Off", "On");
      // The threshold is bounded from 100 ms to 600000 ms, and the prompt rejects values outside
      // that range.
      var threshold = new OptionInteger(MessagePumpMonitor.ThresholdMs, 100, 600000);

      go.AddOptionToggle("Monitor", ref monitor);
      go.AddOptionInteger("Threshold", ref threshold, "Milliseconds a viewport may stay dirty, or the pump stay silent, before it is reported");
      go.AddOptionToggle("SentMessages", ref hook_sent);
      go.AddOption("Window");
      go.AddOption("Report");
      go.AddOption("Reset");

      var result = go.Get();

      // Enter with no option picked ends the command. It turns the monitor on only when it was
      // off, so a running monitor is left as it is.
      if (result == GetResult.Nothing)
      {
        // Enter with nothing highlighted: start the monitor if it is off and get out
        if (!on)
        {
          Enable();
        }

        return Result.Success;
      }

      // Escape or any other non-option result ends the command without changing the monitor.
      if (result != GetResult.Option)
      {
        return Result.Cancel;
      }

      switch (go.Option().EnglishName)
      {
        case "Monitor":
          // By the time Get returns, the toggle already holds the flipped value, so true means the
          // user has just switched the monitor on.
          if (monitor.CurrentValue)
          {
            Enable();
          }
          else
          {
            MessagePumpMonitor.Stop();
            RhinoApp.WriteLine("GH2MessagePump: monitor stopped.");
          }
          break;

        case "Threshold":
          // The new value goes straight to the monitor, and the next pass shows it in the prompt.
          MessagePumpMonitor.ThresholdMs = threshold.CurrentValue;
          break;

        case "SentMessages":
          MessagePumpMonitor.HookSentMessages = hook_sent.CurrentValue;
          break;

        case "Window":
          MessagePumpMonitorForm.Toggle();
          break;

        case "Report":
          MessagePumpMonitor.WriteReport(s => RhinoApp.WriteLine(s));
          break;

        case "Reset":
          MessagePumpMonitor.Reset();
          RhinoApp.WriteLine("GH2MessagePump: tallies and episodes cleared.");
          break;
      }
    }
  }

  private static void Enable()
  {
    // On failure the error text is printed and the form is not shown.
    if (!MessagePumpMonitor.Start(out var error))
    {
      RhinoApp.WriteLine("GH2MessagePump: " + error);
      return;
    }

    RhinoApp.WriteLine(
      "GH2MessagePump: monitoring the UI thread message pump, threshold {0} ms. " +
      "Starvation reports go to the command line and the GH2 log.",
      MessagePumpMonitor.ThresholdMs);
    MessagePumpMonitorForm.ShowOrRaise();
  }
}

/*
 * Waits for a given number of milliseconds and then passes its number input straight to the
 * output. The wait checks for cancellation, so a cancelled solution can stop it early.
 */
using System;
using System.Threading;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// A test component that causes delays to occur.
  /// </summary>
  [IoId("00000000-05ab-4a66-9dea-dab74e9358e8")]
  [Author("ObleDor")]
  public sealed class DelayingComponent : Component
  {
    public DelayingComponent() : base(new Nomen("Wait!", "Wait for 10 seconds.", "Params", "Util", 7, Rank.Hidden)) { }
    public DelayingComponent(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var delay = inputs.AddInteger("Delay", "Ms", "Milliseconds.", Access.Item);
      delay.Set(5000);
      var number = inputs.AddNumber("Number", "In", "Just a number.", Access.Item);
      number.Set(1.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Number", "Out", "Same as input.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int delay);
      access.GetItem(1, out double number);
      DateTime now = DateTime.UtcNow;
      // A delay of zero or less skips the loop, so the number is output at once.
      while ((DateTime.UtcNow - now).TotalMilliseconds < delay)
      {
        // Cancellation is checked about every 10 ms, so an aborted solution stops the wait almost
        // at once by throwing.
        access.Solution.Token.ThrowIfCancellationRequested();
        Thread.Sleep(10);
      }
      access.SetItem(0, number);
    }
  }
}

/*
 * Drives a number picker control through its headless callbacks. One test paints it onto a
 * graphics whose handler records line calls. The other counts invalidations, presses Up, and
 * checks that the value rose and that a repaint was asked for.
 */
using System.Collections.Generic;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Numberline;

namespace Grasshopper2Tests
{
  /// <summary>The number picker hosted in its own control.</summary>
  public class NumberPickerControlTests
  {
    public NumberPickerControlTests() => Core.Start();

    /// <summary>A headless graphics that keeps the name of each line drawn.</summary>
    public class LineRecorder : Eto.Headless.GraphicsHandler
    {
      /// <summary>
      /// Static because DispatchProxy builds the handler itself, so the test reads the record
      /// through the type; it is cleared at the start of the test.
      /// </summary>
      public static readonly List<string> Calls = new List<string>();

      protected override object Call(string name, MethodInfo method, object[] args)
      {
        if (name == "DrawLine")
          Calls.Add(name);
        return base.Call(name, method, args);
      }
    }

    [Fact]
    public void PaintDrawsThePicker()
    {
      LineRecorder.Calls.Clear();
      var control = new NumberPickerControl { Size = new Size(100, 20) };
      var graphics = new Graphics(DispatchProxy.Create<Graphics.IHandler, LineRecorder>());
      // The paint and key callbacks are reached through the Eto callback source, so the test calls
      // them as the platform would, without a window.
      var callback = (Drawable.ICallback)((Eto.ICallbackSource)control).Callback;
      callback.OnPaint(control, new PaintEventArgs(graphics, new RectangleF(0, 0, 100, 20)));

      // The centre marker at least is a line.
      Assert.NotEmpty(LineRecorder.Calls);
    }

    /// <summary>A headless drawable that counts the repaints asked of it.</summary>
    public class RepaintRecorder : Eto.Headless.Handler
    {
      public static int Count;

      protected override object Call(string name, MethodInfo method, object[] args)
      {
        if (name == "Invalidate")
          Count++;
        return base.Call(name, method, args);
      }
    }

    [Fact]
    public void StepThroughTheKeyboardRepaints()
    {
      var platform = Eto.Platform.Instance;
      platform.Add<Drawable.IHandler>(DispatchProxy.Create<Drawable.IHandler, RepaintRecorder>);
      NumberPickerControl control;
      // The recording handler is registered only while the control is made; the finally puts the
      // plain headless handler back for later tests, even if construction throws.
      try { control = new NumberPickerControl(); }
      finally { platform.Add<Drawable.IHandler>(DispatchProxy.Create<Drawable.IHandler, Eto.Headless.Handler>); }

      // Reset after construction, so invalidations made while building do not count.
      RepaintRecorder.Count = 0;
      var callback = (Drawable.ICallback)((Eto.ICallbackSource)control).Callback;
      callback.OnKeyDown(control, new KeyEventArgs(Keys.Up, KeyEventType.KeyDown));

      Assert.True(control.Picker.Value > 0);
      Assert.True(RepaintRecorder.Count > 0);
    }
  }
}

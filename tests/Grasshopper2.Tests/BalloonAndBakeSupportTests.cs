/*
 * Checks where TextBalloonF draws and which type assistants report ZupportsBake. The balloon tests
 * swap headless Eto handlers for recorders that log calls into static lists, and clear those lists
 * before each balloon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Where a text balloon points, and which type assistants claim to bake.</summary>
  public class BalloonAndBakeSupportTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test.
    /// </summary>
    public BalloonAndBakeSupportTests() => Core.Start();

    /// <summary>A headless path that keeps the points of each AddLines call.</summary>
    public class PathRecorder : Eto.Headless.Handler
    {
      /// <summary>
      /// Static, so every proxy instance the platform creates writes to this one list.
      /// </summary>
      public static readonly List<PointF[]> Lines = new List<PointF[]>();

      /// <summary>
      /// DispatchProxy sends every handler call here. Passing each call on to the base keeps the
      /// path working, so the balloon still builds normally.
      /// </summary>
      protected override object Call(string name, MethodInfo method, object[] args)
      {
        if (name == "AddLines")
          Lines.Add(((IEnumerable<PointF>)args[0]).ToArray());
        return base.Call(name, method, args);
      }
    }

    [Fact]
    public void BalloonBesideItsTipPointsAtTheTip()
    {
      var platform = Eto.Platform.Instance;
      // The platform keeps the path factory it found first, so that copy is set aside too.
      var cached = typeof(Eto.Platform).GetField("createGraphicsPath", BindingFlags.Instance | BindingFlags.NonPublic);
      var kept = cached.GetValue(platform);
      // The platform has to forget its cached factory as well, or new paths would skip the
      // recorder.
      platform.Add<GraphicsPath.IHandler>(DispatchProxy.Create<GraphicsPath.IHandler, PathRecorder>);
      cached.SetValue(platform, null);
      try
      {
        var tip = new PointF(100, 50);
        foreach (var side in new[] { 2, 3 })
        {
          // Cleared for each side, so points recorded for one side cannot satisfy the check for
          // the other.
          PathRecorder.Lines.Clear();
          using (TextBalloonF.Create(StandardFonts.Sans(FontSize.Small, FontStyle.Italic), tip, side, 200, "Profiler"))
            Assert.Contains(PathRecorder.Lines.SelectMany(p => p), p => Math.Abs(p.X - tip.X) < 0.01 && Math.Abs(p.Y - tip.Y) < 0.01);
        }
      }
      finally
      {
        // Restores the plain headless handler and the cached factory, so later tests draw without
        // recording.
        platform.Add<GraphicsPath.IHandler>(DispatchProxy.Create<GraphicsPath.IHandler, Eto.Headless.Handler>);
        cached.SetValue(platform, kept);
      }
    }

    /// <summary>A headless graphics that keeps where each text is drawn.</summary>
    public class TextRecorder : Eto.Headless.GraphicsHandler
    {
      public static readonly List<float> Lefts = new List<float>();

      protected override object Call(string name, MethodInfo method, object[] args)
      {
        // The first float argument is taken as the text's left x.
        if (name == "DrawText")
          Lefts.Add(args.OfType<float>().First());
        return base.Call(name, method, args);
      }
    }

    [Fact]
    public void BalloonBesideItsTipDrawsItsTextInside()
    {
      TextRecorder.Lefts.Clear();
      var graphics = new Graphics(DispatchProxy.Create<Graphics.IHandler, TextRecorder>());
      using (var balloon = TextBalloonF.Create(StandardFonts.Sans(FontSize.Small, FontStyle.Italic), new PointF(100, 50), 2, 200, "Profiler"))
      {
        balloon.Draw(graphics, new Grasshopper2.UI.Skinning.Shade(Colors.White));
        Assert.Equal(balloon.InnerBounds.Left, Assert.Single(TextRecorder.Lefts), 3);
      }
    }

    [Fact]
    public void OnlyAssistantsThatMakeGeometryClaimToBake()
    {
      // Doubles make no geometry, so they must not claim bake support; points must.
      Assert.False(TypeAssistantServer.FindByType(typeof(double)).ZupportsBake);
      Assert.True(TypeAssistantServer.FindByType(typeof(Point3d)).ZupportsBake);
    }
  }
}

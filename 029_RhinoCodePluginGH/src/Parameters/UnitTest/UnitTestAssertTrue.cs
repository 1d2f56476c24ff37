using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;

namespace RhinoCodePluginGH.Parameters.UnitTest
{
  /// <summary>
  /// Input parameter that shows PASS or FAIL for all incoming booleans and replaces its data with
  /// that single result.
  /// </summary>
  public sealed class UnitTestAssertTrue : GH_Param<GH_Boolean>
  {
    const string DEFAULT_NAME = "Assert True";
    const string DEFAULT_NICKNAME = "AT";

    readonly Bitmap m_icon;

    protected override Bitmap Icon => m_icon;

    public override Guid ComponentGuid => new Guid("0890a32c-4e30-4f06-a98f-ed62b45838cf");

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override GH_ParamKind Kind => GH_ParamKind.input;

    /// <summary>
    /// Result of the last assertion.
    /// </summary>
    public bool AssertTrue { get; private set; }

    public override string NickName
    {
      get => base.NickName;
      set
      {
        base.NickName = value;
        // Expires the solution because the nickname is included in failure messages.
        this.ExpireSolution(true);
      }
    }

    public UnitTestAssertTrue() : base(DEFAULT_NAME, DEFAULT_NICKNAME, "Asserts all input values for truthy", "Maths", "Operators", GH_ParamAccess.tree)
    {
      m_icon = AssemblyResources.GetBitmap(GetType().Assembly, "ScriptComponent");
      WireDisplay = GH_ParamWireDisplay.faint;
    }

    private sealed class AssertTrueAttributes : GH_Attributes<UnitTestAssertTrue>
    {
      /// <summary>
      /// Selected variants are darker shades of the pass and fail colours.
      /// </summary>
      static readonly Color s_assertTrueColor = Color.FromArgb(208, 231, 0);
      static readonly Color s_assertFalseColor = Color.FromArgb(255, 0, 72);
      static readonly Color s_assertTrueColorSelected = Color.FromArgb(159, 177, 0);
      static readonly Color s_assertFalseColorSelected = Color.FromArgb(180, 0, 51);

      readonly UnitTestAssertTrue m_owner;

      public AssertTrueAttributes( UnitTestAssertTrue component ) : base(component)
      {
        m_owner = component;
      }

      protected override void Layout()
      {
        // Fixed 128 by 64 size regardless of content.
        Bounds = new RectangleF(Pivot.X, Pivot.Y, 128, 64);
      }

      protected override void Render( GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel )
      {
        switch (channel)
        {
          case GH_CanvasChannel.Wires:
            RenderIncomingWires(canvas.Painter, m_owner.Sources, m_owner.WireDisplay);
            break;
          case GH_CanvasChannel.Objects:
            DrawAssertion(canvas, graphics);
            break;
          default:
            base.Render(canvas, graphics, channel);
            break;
        }
      }

      void DrawAssertion( GH_Canvas canvas, Graphics graphics )
      {
        var bounds = Bounds;

        // Skips drawing when the box, grown by 10 units, is off screen.
        if (!canvas.Viewport.IsVisible(ref bounds, 10))
          return;

        GH_PaletteStyle style = GH_CapsuleRenderEngine.GetImpliedStyle(GH_Palette.Black, Selected, Owner.Locked, true);
        string text;
        Color color;

        // A locked parameter shows SKIP in grey, whatever the last result was.
        if (m_owner.Locked)
        {
          text = "SKIP";
          color = Color.DarkGray;
        }
        else
        {
          text = m_owner.AssertTrue ? "PASS" : "FAIL";
          color = m_owner.AssertTrue ?
              (Selected ? s_assertTrueColorSelected : s_assertTrueColor) :
              (Selected ? s_assertFalseColorSelected : s_assertFalseColor);
        }

        var rec = GH_Convert.ToRectangle(Bounds);

        GH_Capsule capsule = GH_Capsule.CreateCapsule(rec, GH_Palette.Black, 3, 20);
        capsule.AddInputGrip(InputGrip.Y);
        capsule.AddOutputGrip(OutputGrip.Y);
        capsule.RenderEngine.RenderGrips_Alternative(graphics);
        capsule.RenderEngine.RenderBackground_Alternative(graphics, color, false);
        capsule.RenderEngine.RenderOutlines(graphics, canvas.Viewport.Zoom, style);

        // Below half scale the text would be unreadable, so only the capsule is drawn.
        if (graphics.Transform.Elements[0] < 0.5f)
        {
          return;
        }

        var originalFont = GH_FontServer.StandardAdjusted;

        using var font = new Font(originalFont.FontFamily, originalFont.Size * 2, FontStyle.Italic);
        using var fontBrush = new SolidBrush(Color.White);

        var textSize = graphics.MeasureString(text, font);
        // Centres the text; for a 128 wide box and 60 wide text, x is rec.X + 34.
        var x = rec.X + (rec.Width - textSize.Width) / 2;
        var y = rec.Y + (rec.Height - textSize.Height) / 2;

        graphics.DrawString(text, font, fontBrush, x, y);
      }
    }

    public override void CreateAttributes()
    {
      m_attributes = new AssertTrueAttributes(this);
    }

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    public override void AppendAdditionalMenuItems( System.Windows.Forms.ToolStripDropDown menu )
    {
      Menu_AppendWireDisplay(menu);
      Menu_AppendDisconnectWires(menu);
    }
#endif

    public override void PostProcessData()
    {
      base.PostProcessData();

      // Old messages are cleared first so only failures from this solution remain.
      this.ClearRuntimeMessages();

      if (m_data.DataCount > 0)
      {
        AssertTrue = AssertStructure(m_data);
      }
      else
      {
        // Empty input counts as a failure, not a pass.
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No Data");
        AssertTrue = false;
      }

      // Input data is dropped and replaced with one boolean at path {0}, index 0.
      m_data.Clear();

      var p = new GH_Path(0);
      m_data.EnsurePath(p);
      m_data.Insert(new GH_Boolean(AssertTrue), p, 0);
    }

    bool AssertStructure( IGH_Structure data )
    {
      // Null until the first item, so the result starts from that item rather than a fixed true.
      bool? assert = null;
      foreach (var path in data.Paths)
      {
        var i = 0;
        foreach (var goo in data.get_Branch(path))
        {
          bool b = false;
          // Anything that is not a GH_Boolean, including null, counts as false.
          if (goo is GH_Boolean gh_b)
          {
            b = gh_b.Value;
          }

          if (!b)
          {
            var nickName = $"{NickName}: ";
            // The path with the item index appended locates the failing value, for example
            // {0;1}(2) style output.
            var message = $"Expected True, Received False - {path.AppendElement(i)}";
            // The nickname prefix is omitted while the name is still a default.
            if (NickName == DEFAULT_NAME || NickName == DEFAULT_NICKNAME)
              nickName = string.Empty;

            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, nickName + message);
          }

          if (assert.HasValue)
          {
            assert &= b;
          }
          else
          {
            assert = b;
          }

          i++;
        }
      }

      // Only reached with data, so null cannot occur from the caller shown; any false makes the
      // result false.
      return assert.GetValueOrDefault();
    }
  }
}

/*
 * Wraps a native angle constraint, defined by a separate angle identifier object and a target
 * angle held in radians, and provides its editing panel. The panel shows the target in degrees,
 * converting with RhinoMath in both directions, and routes every edit through UpdateConstraint so
 * the sketch is re-solved. Programmatic updates to the numeric box go through SetTargetAngleInput,
 * which keeps them from firing the edit handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.UI.Controls;

namespace ConstraintsUI.ConstraintsSDK
{
  partial class UnsafeNativeMethods
  {
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateAngleConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AngleConstraintSetIdentifier(IntPtr pConstraint, IntPtr pIdentifier);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double AngleConstraintGetTargetAngle(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AngleConstraintSetTargetAngle(IntPtr pConstraint, double targetAngle);
  }
}

namespace ConstraintsUI.ConstraintsSDK
{
  class AngleConstraint : SketchConstraint
  {
    public AngleConstraint() : base(UnsafeNativeMethods.CreateAngleConstraint())
    {}

    internal AngleConstraint(Constraints constraints, Guid id) : base(constraints, id)
    {}

    internal AngleConstraint(IntPtr ptr) : base(ptr)
    {}

    /// <summary>
    /// Rebuilt from this constraint on each read by ConstraintsAngleIdentifier.FromAngleConstraint.
    /// Flip swaps the lines on the returned object and then passes it back through
    /// SetAngleIdentifier.
    /// </summary>
    public ConstraintsAngleIdentifier AngleIdentifier
    {
      get
      {
        return ConstraintsAngleIdentifier.FromAngleConstraint(this);
      }
    }

    public void SetAngleIdentifier(ConstraintsAngleIdentifier identifier)
    {
      // A null identifier is ignored and the current one stays in place.
      if (identifier != null)
      {
        UnsafeNativeMethods.AngleConstraintSetIdentifier(NonConstPointer(), identifier.ConstPointer());
      }
    }

    public double TargetAngle
    {
      get { return UnsafeNativeMethods.AngleConstraintGetTargetAngle(ConstPointer()); }
      set { UnsafeNativeMethods.AngleConstraintSetTargetAngle(NonConstPointer(), value); }
    }

    public override ConstraintPanel UserInterfacePanel()
    {
      return new AngleConstraintPanel();
    }
  }

  class AngleConstraintPanel : ConstraintPanel
  {
    Eto.Forms.Label targetAngleLabel;
    NumericUpDownWithUnitParsing targetAngleInput;
    Eto.Forms.Button flipButton;

    public AngleConstraintPanel()
    {
      targetAngleLabel = new Eto.Forms.Label();
      targetAngleInput = new NumericUpDownWithUnitParsing(true);
      flipButton = new Eto.Forms.Button();

      targetAngleInput.DecimalPlaces = 3;
      targetAngleInput.Suffix = "°";
      // The range in degrees excludes exactly 0 and 360.
      targetAngleInput.MinValue = 0.001;
      targetAngleInput.MaxValue = 359.999;
      targetAngleLabel.Text = "Target angle: ";
      flipButton.Text = "Flip";

      var layout = new Eto.Forms.TableLayout();
      layout.Padding = new Eto.Drawing.Padding(2);
      layout.Spacing = new Eto.Drawing.Size(5, 5);
      layout.Rows.Add(new Eto.Forms.TableRow(new Eto.Forms.TableLayout
        (new Eto.Forms.TableRow(targetAngleLabel, targetAngleInput))
      ));
      layout.Rows.Add(new Eto.Forms.TableRow(flipButton));
      layout.Rows.Add(null);
      Content = layout;
      // The value box's handler is not attached here; SetTargetAngleInput attaches it, so box
      // edits reach the constraint only after RefreshPanel or Flip has run.
      flipButton.Click += FlipButton_Click;
    }

    void FlipButton_Click(object sender, EventArgs e)
    {
      UpdateConstraint<AngleConstraint>((constraint) =>
      {
        // Only line-pair angles are flipped; for other identifier kinds the action changes
        // nothing, though UpdateConstraint still replaces, solves and commits.
        if (constraint.AngleIdentifier is ConstraintsLineAngleIdentifier lineAngle)
        {
          var temp = lineAngle.LineOneIdentifier;
          lineAngle.LineOneIdentifier = lineAngle.LineTwoIdentifier;
          lineAngle.LineTwoIdentifier = temp;
          constraint.SetAngleIdentifier(lineAngle);
          // Swapping the lines measures the angle from the other side, so the target becomes its
          // complement to a full turn: π/2 (90°) becomes 3π/2 (270°).
          double targetAngle = RhinoMath.TwoPI - constraint.TargetAngle;
          constraint.TargetAngle = targetAngle;
          SetTargetAngleInput(RhinoMath.ToDegrees(targetAngle));
        }
      });
    }

    void TargetAngleInput_ValueChanged(object sender, EventArgs e)
    {
      // The box holds degrees and the constraint stores radians, so 45 becomes about 0.785.
      var targetAngle = RhinoMath.ToRadians(targetAngleInput.Value);
      UpdateConstraint<AngleConstraint>((angle) =>
      {
        angle.TargetAngle = targetAngle;
      });
    }

    public override void RefreshPanel()
    {
      if (DataContext is ConstraintViewModel viewModel && viewModel.Constraint is AngleConstraint angleConstraint)
      {
        targetAngleInput.Enabled = true;
        SetTargetAngleInput(RhinoMath.ToDegrees(angleConstraint.TargetAngle));
        flipButton.Enabled = angleConstraint.AngleIdentifier is ConstraintsLineAngleIdentifier;
      }
      else
      {
        targetAngleInput.Enabled = false;
        flipButton.Enabled = false;
      }
    }

    void SetTargetAngleInput(double targetAngle)
    {
      // The handler is detached while the value is assigned, so a refresh does not call
      // UpdateConstraint, which would add an undo record and re-solve. Removing the handler before
      // adding it keeps repeated calls from stacking handlers.
      targetAngleInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.OnCommit;
      targetAngleInput.ValueChanged -= TargetAngleInput_ValueChanged;
      targetAngleInput.Value = targetAngle;
      targetAngleInput.ValueChanged += TargetAngleInput_ValueChanged;
      targetAngleInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.OnValueChanged;
    }
  }
}

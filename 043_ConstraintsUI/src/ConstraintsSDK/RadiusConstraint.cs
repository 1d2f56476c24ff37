/*
 * Wraps a native radius constraint that ties an arc identifier to a target radius, and provides a
 * panel with a numeric box for the radius. The panel reads the constraint on refresh and pushes
 * box edits back through UpdateConstraint, which re-solves the sketch. SetRadiusValue updates the
 * box without triggering that path.
 */
using System;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Runtime.InteropWrappers;
using Rhino.Geometry;
using Rhino.UI.Controls;

namespace ConstraintsUI.ConstraintsSDK
{
  partial class UnsafeNativeMethods
  {
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateRadiusConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RadiusConstraintSetArcIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RadiusConstraintGetArcIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RadiusConstraintGetRadius(IntPtr pConstraint);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RadiusConstraintSetRadius(IntPtr pConstraint, double targetAngle);
  }
}

namespace ConstraintsUI.ConstraintsSDK
{
  class RadiusConstraint : SketchConstraint
  {
    public RadiusConstraint() : base(UnsafeNativeMethods.CreateRadiusConstraint())
    {}

    internal RadiusConstraint(Constraints constraints, Guid id) : base(constraints, id)
    {}

    internal RadiusConstraint(IntPtr ptr) : base(ptr)
    {}

    public ConstraintObjectIdentifier ArcIdentifier
    {
      get
      {
        // Starting values are Guid.Empty and ComponentIndex.Unset, so a native call that writes
        // nothing yields ConstraintObjectIdentifier.Unset.
        Guid id = Guid.Empty;
        ComponentIndex componentIndex = ComponentIndex.Unset;
        UnsafeNativeMethods.RadiusConstraintGetArcIdentifier(ConstPointer(), ref id, ref componentIndex);
        return new ConstraintObjectIdentifier(id, componentIndex);
      }
      set
      {
        UnsafeNativeMethods.RadiusConstraintSetArcIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
      }
    }

    public double Radius
    {
      get { return UnsafeNativeMethods.RadiusConstraintGetRadius(ConstPointer()); }
      set { UnsafeNativeMethods.RadiusConstraintSetRadius(NonConstPointer(), value); }
    }

    public override ConstraintPanel UserInterfacePanel()
    {
      return new RadiusConstraintPanel();
    }
  }

  class RadiusConstraintPanel : ConstraintPanel
  {
    Eto.Forms.Label objectNameLabel;
    NumericUpDownWithUnitParsing radiusInput;

    public RadiusConstraintPanel()
    {
      objectNameLabel = new Eto.Forms.Label();
      radiusInput = new NumericUpDownWithUnitParsing(true);
      var radiusLabel = new Eto.Forms.Label() { Text = "Radius: " };

      radiusInput.DecimalPlaces = 3;

      var layout = new Eto.Forms.TableLayout();
      // The null cell fills the second column of the name row; the trailing null row takes the
      // spare height so the rows stay at the top.
      layout.Rows.Add(new Eto.Forms.TableRow(objectNameLabel, null));
      layout.Rows.Add(new Eto.Forms.TableRow(radiusLabel, radiusInput));
      layout.Rows.Add(null);
      // ValueChanged is not subscribed here; SetRadiusValue attaches it, so the box edits the
      // constraint only after the first RefreshPanel that finds a radius constraint.
      Content = layout;
    }

    void SetRadiusValue(double value)
    {
      // The handler is detached while the value is assigned, so a refresh does not call
      // UpdateConstraint, which would add an undo record and re-solve. Removing the handler before
      // adding it keeps repeated refreshes from stacking handlers.
      radiusInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.OnCommit;
      radiusInput.ValueChanged -= RadiusInput_ValueChanged;
      radiusInput.Value = value;
      radiusInput.ValueChanged += RadiusInput_ValueChanged;
      radiusInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.OnValueChanged;
    }

    void RadiusInput_ValueChanged(object sender, EventArgs e)
    {
      UpdateConstraint<RadiusConstraint>((radius) =>
      {
        // Reads the box when the edit is applied and writes the value unconverted as the radius.
        radius.Radius = radiusInput.Value;
      });
    }

    public override void RefreshPanel()
    {
      if (DataContext is ConstraintViewModel viewModel && viewModel.Constraint is RadiusConstraint radiusConstraint)
      {
        // The minimum is twice the model absolute tolerance, so a tolerance of 0.001 gives 0.002;
        // it is set before the value is pushed into the box.
        radiusInput.MinValue = viewModel.Document.ModelAbsoluteTolerance * 2;
        SetRadiusValue(radiusConstraint.Radius);
        radiusInput.Enabled = true;
        objectNameLabel.Text = Utils.GetIdentifierName(radiusConstraint.ArcIdentifier, radiusConstraint.DocSerialNumber);
      }
      else
      {
        radiusInput.Enabled = false;
        objectNameLabel.Text = "";
      }
    }
  }
}

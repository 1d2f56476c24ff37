/*
 * Wraps a native anchor constraint that ties one object identifier to a 2D anchor point, and
 * supplies the Eto panel that edits it. The P/Invoke declarations extend the shared
 * UnsafeNativeMethods class. AnchorConstraint reads its values through the const pointer and
 * writes them through the non-const pointer. The panel asks the user for a point, projects it onto
 * the sketch plane surface, and passes the surface parameters to UpdateConstraint, which stores
 * the change, re-solves and commits.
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
    /// <summary>
    /// Returns a new native anchor constraint; the public constructor passes this pointer straight
    /// to the base constructor.
    /// </summary>
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateAnchorConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AnchorConstraintSetIdentifier(IntPtr pConstraint, Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AnchorConstraintGetIdentifier(IntPtr pConstraint, ref Guid id, ref ComponentIndex componentIndex);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AnchorConstraintGetAnchorPoint(IntPtr pConstraint, ref Point3d point);
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void AnchorConstraintSetAnchorPoint(IntPtr pConstraint, Point2d point);
  }
}

namespace ConstraintsUI.ConstraintsSDK
{
  class AnchorConstraint : SketchConstraint
  {
    public AnchorConstraint() : base(UnsafeNativeMethods.CreateAnchorConstraint())
    {}

    internal AnchorConstraint(Constraints constraints, Guid id) : base(constraints, id)
    {}

    internal AnchorConstraint(IntPtr ptr) : base(ptr)
    {}

    public ConstraintObjectIdentifier Identifier
    {
      get
      {
        Guid id = Guid.Empty;
        // Starts from Guid.Empty and ComponentIndex.Unset, so a native call that writes nothing
        // yields a value equal to ConstraintObjectIdentifier.Unset.
        ComponentIndex componentIndex = ComponentIndex.Unset;
        UnsafeNativeMethods.AnchorConstraintGetIdentifier(ConstPointer(), ref id, ref componentIndex);
        return new ConstraintObjectIdentifier(id, componentIndex);
      }
      set
      {
        UnsafeNativeMethods.AnchorConstraintSetIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
      }
    }

    public Point2d AnchorPoint
    {
      get
      {
        // The native side fills a 3D point; only X and Y are kept, matching the Point2d the setter
        // sends.
        Point3d point = Point3d.Unset;
        UnsafeNativeMethods.AnchorConstraintGetAnchorPoint(ConstPointer(), ref point);
        return new Point2d(point.X, point.Y);
      }
      set
      {
        UnsafeNativeMethods.AnchorConstraintSetAnchorPoint(NonConstPointer(), value);
      }
    }

    public override ConstraintPanel UserInterfacePanel()
    {
      return new AnchorConstraintPanel();
    }
  }

  class AnchorConstraintPanel : ConstraintPanel
  {
    Eto.Forms.Label objectLabel;
    Eto.Forms.Button setAnchorPointBtn;

    public AnchorConstraintPanel()
    {
      objectLabel = new Eto.Forms.Label();
      setAnchorPointBtn = new Eto.Forms.Button { Text = "Set anchor point" };

      var layout = new Eto.Forms.TableLayout();
      layout.Padding = new Eto.Drawing.Padding(2);
      layout.Spacing = new Eto.Drawing.Size(5, 5);
      layout.Rows.Add(new Eto.Forms.TableRow(objectLabel));
      layout.Rows.Add(new Eto.Forms.TableRow(setAnchorPointBtn));
      // The empty trailing row takes the spare height so the label and button stay at the top.
      layout.Rows.Add(null);
      Content = layout;

      setAnchorPointBtn.Click += SetAnchorPointBtn_Click;
    }

    void SetAnchorPointBtn_Click(object sender, EventArgs e)
    {
      if (DataContext is ConstraintViewModel constraintViewModel && constraintViewModel.SketchPlaneObject != null)
      {
        // The sketch plane geometry is taken as a Surface so the picked 3D point can be turned
        // into (u, v) parameters.
        var surface = constraintViewModel.SketchPlaneObject.SketchPlane as Surface;

        var res = Rhino.Input.RhinoGet.GetPoint("Set anchor point", false, out var point);
        // The constraint changes only when the pick succeeds and a closest point is found on the
        // surface; a cancelled pick leaves it untouched.
        if (res == Rhino.Commands.Result.Success && surface.ClosestPoint(point, out double u, out double v))
        {
          UpdateConstraint<AnchorConstraint>((constraint) =>
          {
            // The anchor is stored in the surface's parameter space, not as world coordinates: a
            // pick whose closest point lies at parameters (2.5, 4) stores (2.5, 4).
            constraint.AnchorPoint = new Point2d(u, v);
          });
        }
      }
    }

    public override void RefreshPanel()
    {
      if (DataContext is ConstraintViewModel viewModel && viewModel.Constraint is AnchorConstraint anchorConstraint)
      {
        // Shows a readable name for the anchored object, resolved in the document the constraint
        // is associated with.
        objectLabel.Text = Utils.GetIdentifierName(anchorConstraint.Identifier, anchorConstraint.DocSerialNumber);
      }
      else
      {
        objectLabel.Text = "";
      }
    }
  }
}

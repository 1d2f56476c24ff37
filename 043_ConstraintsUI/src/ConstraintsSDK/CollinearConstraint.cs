/*
 * Wraps a native collinear constraint whose data is a list of object identifiers, exposed through
 * IConstraintObjectIdentifierListProvider, and supplies a list-based panel for it.
 */
using System;
using System.Runtime.InteropServices;

namespace ConstraintsUI.ConstraintsSDK
{
  partial class UnsafeNativeMethods
  {
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateCollinearConstraint();
  }
}

namespace ConstraintsUI.ConstraintsSDK
{
  class CollinearConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
  {
    public CollinearConstraint() : base(UnsafeNativeMethods.CreateCollinearConstraint())
    {}

    internal CollinearConstraint(Constraints constraints, Guid id) : base(constraints, id)
    {}

    internal CollinearConstraint(IntPtr ptr) : base(ptr)
    {}

    /// <summary>
    /// These two methods are what the provider interface exposes to ConstraintObjectIdentifierList,
    /// which is given this constraint as its provider.
    /// </summary>
    public IntPtr ListConstPtr()
    {
      return UnsafeNativeMethods.GetCollinearIdentifierListConst(ConstPointer());
    }

    public IntPtr ListNonConstPtr()
    {
      return UnsafeNativeMethods.GetCollinearIdentifierList(NonConstPointer());
    }

    /// <summary>
    /// Created on first access and reused, so every read of IdentifierList on this wrapper returns
    /// the same list object.
    /// </summary>
    ConstraintObjectIdentifierList identifierList;
    public ConstraintObjectIdentifierList IdentifierList
    {
      get
      {
        if (identifierList == null)
          identifierList = new ConstraintObjectIdentifierList(this);
        return identifierList;
      }
    }

    public override ConstraintPanel UserInterfacePanel()
    {
      return new CollinearConstraintPanel();
    }
  }

  class CollinearConstraintPanel : IdentifierListConstraintPanel
  {
    public override void RefreshPanel()
    {
      if (DataContext is ConstraintViewModel viewModel && viewModel.Constraint is CollinearConstraint parallelConstraint)
      {
        // Fills the list view from the constraint's identifiers, using the view model's document
        // to resolve them; with no collinear constraint the view is cleared.
        ListView.SetList(parallelConstraint.IdentifierList, viewModel.Document);
      }
      else
      {
        ListView.Clear();
      }
    }

    /// <summary>
    /// Tells the base panel which creation command belongs to this constraint type.
    /// </summary>
    protected override Commands.ConstraintsCreationCmd GetCorrespondingCommand()
    {
      return Commands.CollinearConstraintCmd.Instance;
    }
  }
}

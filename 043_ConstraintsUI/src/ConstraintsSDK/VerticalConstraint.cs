/*
 * Wraps a native vertical constraint and exposes the list of object identifiers it holds to
 * ConstraintObjectIdentifierList through IConstraintObjectIdentifierListProvider.
 */
using System;
using System.Runtime.InteropServices;

namespace ConstraintsUI.ConstraintsSDK
{
  partial class UnsafeNativeMethods
  {
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr CreateVerticalConstraint();
    [DllImport(Constants.ConstraintsSDKLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr VerticalConstraintGetIdentifierListConst(IntPtr pConstraint);
  }

  class VerticalConstraint : SketchConstraint, IConstraintObjectIdentifierListProvider
  {
    public VerticalConstraint() : base(UnsafeNativeMethods.CreateVerticalConstraint())
    {}

    internal VerticalConstraint(Constraints constraints, Guid id) : base(constraints, id)
    {}

    internal VerticalConstraint(IntPtr ptr) : base(ptr)
    {}

    /// <summary>
    /// Created on first access and cached, so each wrapper hands out one list object, which is
    /// given this constraint as its provider.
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

    /// <summary>
    /// Returns the native identifier list belonging to this constraint, looked up through its const
    /// pointer.
    /// </summary>
    public IntPtr ListConstPtr()
    {
      return UnsafeNativeMethods.VerticalConstraintGetIdentifierListConst(ConstPointer());
    }

    public IntPtr ListNonConstPtr()
    {
      return UnsafeNativeMethods.VerticalConstraintGetIdentifierListConst(NonConstPointer());
    }
  }
}

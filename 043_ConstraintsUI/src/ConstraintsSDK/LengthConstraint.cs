/*
 * Wraps a native length constraint in which every member forwards to a native call, reading
 * through the const pointer and writing through the non-const one, so the target length and line
 * identifier live on the native side.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
  internal class LengthConstraint : SketchConstraint
  {
    public LengthConstraint() : base(UnsafeNativeMethods.CreateLengthConstraint()) { }

    internal LengthConstraint(Constraints constraints, Guid id) : base(constraints, id) { }

    internal LengthConstraint(IntPtr ptr) : base(ptr) { }

    public ConstraintsLineIdentifier LineIdentifier { get => ConstraintsLineIdentifier.FromLengthConstraint(this); }

    public void SetLineIdentifier(ConstraintsLineIdentifier identifier)
    {
      // A null identifier is ignored, and the current line stays as it was.
      if (identifier != null)
        UnsafeNativeMethods.LengthConstraintSetLineIdentifier(NonConstPointer(), identifier.ConstPointer());
    }
    public double TargetLength
    { 
      get => UnsafeNativeMethods.LengthConstraintGetTargetLength(ConstPointer());
      set => UnsafeNativeMethods.LengthConstraintSetTargetLength(NonConstPointer(), value);
    }

    public override ConstraintPanel UserInterfacePanel()
    {
      return new LengthConstraintPanel();
    }
  }
}

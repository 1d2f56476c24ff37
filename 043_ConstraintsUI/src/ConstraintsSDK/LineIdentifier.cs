/*
 * Wraps the native line identifiers that a length constraint uses to name a line, either as a
 * curve or as a pair of points. Like the angle identifiers, a wrapper is either a view on a
 * LengthConstraint, whose identifier pointer is fetched on each const access, or it holds a native
 * pointer directly. Both factories read the native type id to choose a subclass, and return null
 * when there is no identifier or no type id.
 */
using System;

using Rhino.Geometry;


namespace ConstraintsUI.ConstraintsSDK
{
  public class ConstraintsLineIdentifier : Rhino.Runtime.CommonObject
  {
    /// <summary>
    /// Matched against LineIdentifierTypeId in both factories; a non-empty id that matches neither
    /// one falls back to the base class.
    /// </summary>
    public static readonly Guid CurveLineIdentifierTypeId = new Guid("37518CC0-4778-4342-A0A3-554781D8CDBE");
    public static readonly Guid PointPointLineIdentifierTypeId = new Guid("E6772B2E-8A40-4437-AEBB-F3F0C4D0830F");

    /// <summary>
    /// View form: the LengthConstraint is kept as parent with index -1, and the native pointer is
    /// looked up through it in _InternalGetConstPointer.
    /// </summary>
    internal ConstraintsLineIdentifier(LengthConstraint length)
    {
      ConstructConstObject(length, -1);
    }

    /// <summary>
    /// Wraps the pointer directly as non-const; the public subclass constructors pass a newly
    /// created native identifier here.
    /// </summary>
    internal ConstraintsLineIdentifier(IntPtr ptr)
    {
      ConstructNonConstObject(ptr);
    }

    /// <summary>
    /// Returns a native copy flagged for memory pressure and drops the parent, so the wrapper stops
    /// following the LengthConstraint.
    /// </summary>
    internal override IntPtr _InternalDuplicate(out bool applymempressure)
    {
      applymempressure = true;
      var ptr = UnsafeNativeMethods.DuplicateLineIdentifier(ConstPointer());
      m__parent = null;
      return ptr;
    }

    /// <summary>
    /// Fetched anew on every call, so it reflects the constraint's current identifier; without a
    /// LengthConstraint parent it returns IntPtr.Zero.
    /// </summary>
    internal override IntPtr _InternalGetConstPointer()
    {
      var lengthConstraint = m__parent as LengthConstraint;
      if(lengthConstraint != null)
        return UnsafeNativeMethods.LengthConstraintGetLineIdentifier(lengthConstraint.ConstPointer());
      return IntPtr.Zero;
    }

    /// <summary>
    /// Reads the identifier pointer only to learn its type. For instance, a
    /// PointPointLineIdentifierTypeId id gives a ConstraintsPointPointLineIdentifier that views
    /// lengthConstraint instead of holding the pointer.
    /// </summary>
    internal static ConstraintsLineIdentifier FromLengthConstraint(LengthConstraint lengthConstraint)
    {
      var identifierPtr = UnsafeNativeMethods.LengthConstraintGetLineIdentifier(lengthConstraint.ConstPointer());
      if (identifierPtr == IntPtr.Zero)
        return null;
      var id = UnsafeNativeMethods.LineIdentifierTypeId(identifierPtr);
      if (id == Guid.Empty)
        return null;
      if (id == CurveLineIdentifierTypeId)
        return new ConstraintsCurveLineIdentifier(lengthConstraint);
      if (id == PointPointLineIdentifierTypeId)
        return new ConstraintsPointPointLineIdentifier(lengthConstraint);
      return new ConstraintsLineIdentifier(lengthConstraint);
    }

    /// <summary>
    /// Wraps ptr itself as a non-const object of the matching subclass; a zero pointer or an empty
    /// type id returns null.
    /// </summary>
    public static ConstraintsLineIdentifier FromPtr(IntPtr ptr)
    {
      if (ptr == IntPtr.Zero)
        return null;
      var id = UnsafeNativeMethods.LineIdentifierTypeId(ptr);
      if (id == Guid.Empty)
        return null;

      if (id == CurveLineIdentifierTypeId)
        return new ConstraintsCurveLineIdentifier(ptr);
      if (id == PointPointLineIdentifierTypeId)
        return new ConstraintsPointPointLineIdentifier(ptr);
      return new ConstraintsLineIdentifier(ptr);
    }
  }

  /// <summary>
  /// Names the line as one curve, given by an object id and component index.
  /// </summary>
  class ConstraintsCurveLineIdentifier : ConstraintsLineIdentifier
  {
    /// <summary>
    /// Initializes an empty ConstraintsCurveLIneIdentifier
    /// </summary>
    public ConstraintsCurveLineIdentifier()
      : base(UnsafeNativeMethods.CreateCurveLineIdentifier())
    {
    }

    internal ConstraintsCurveLineIdentifier(LengthConstraint length) : base(length)
    {
    }

    internal ConstraintsCurveLineIdentifier(IntPtr ptr) : base(ptr)
    {
    }

    /// <summary>
    /// Each get returns a new identifier built from native values; Guid.Empty and
    /// ComponentIndex.Unset remain for any part the native call does not set.
    /// </summary>
    public ConstraintObjectIdentifier LineIdentifier
    {
      get
      {
        var objId = Guid.Empty;
        var comp = ComponentIndex.Unset;        
        UnsafeNativeMethods.CurveLineIdentifierGetLineIdentifier(ConstPointer(), ref objId, ref comp);
        return new ConstraintObjectIdentifier(objId, comp);
      }
      set
      {
        UnsafeNativeMethods.CurveLineIdentifierSetLineIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
      }
    }
  }

  /// <summary>
  /// Names the line by two point identifiers, each an object id plus component index.
  /// </summary>
  class ConstraintsPointPointLineIdentifier : ConstraintsLineIdentifier
  {
    /// <summary>
    /// Initializes an empty ConstraintsPointPointLineIdentifier
    /// </summary>
    public ConstraintsPointPointLineIdentifier()
      : base(UnsafeNativeMethods.CreatePointPointLineIdentifier())
    {
    }

    internal ConstraintsPointPointLineIdentifier(LengthConstraint lengthConstraint) : base(lengthConstraint)
    {
    }

    internal ConstraintsPointPointLineIdentifier(IntPtr ptr) : base(ptr)
    {
    }

    /// <summary>
    /// Like the other identifier properties, a get returns a copy, and only the setter changes the
    /// native identifier.
    /// </summary>
    public ConstraintObjectIdentifier PointOneIdentifier
    {
      get
      {        
        var objId = Guid.Empty;
        var comp = ComponentIndex.Unset;
        UnsafeNativeMethods.PointPointLineIdentifierGetPointOneIdentifier(ConstPointer(), ref objId, ref comp);
        return new ConstraintObjectIdentifier(objId, comp);
      }
      set
      {
        UnsafeNativeMethods.PointPointLineIdentifierSetPointOneIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
      }
    }

    public ConstraintObjectIdentifier PointTwoIdentifier
    {
      get
      {
        var objId = Guid.Empty;
        var comp = ComponentIndex.Unset;
        UnsafeNativeMethods.PointPointLineIdentifierGetPointTwoIdentifier(ConstPointer(), ref objId, ref comp);
        return new ConstraintObjectIdentifier(objId, comp);
      }
      set
      {
        UnsafeNativeMethods.PointPointLineIdentifierSetPointTwoIdentifier(NonConstPointer(), value.ObjectId, ref value.ComponentIndex);
      }
    }
  }
}

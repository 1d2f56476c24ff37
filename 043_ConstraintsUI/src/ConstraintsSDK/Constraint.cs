/*
 * Base wrapper for native sketch constraints, built on RhinoCommon's CommonObject. A wrapper is
 * either bound to a Constraints set by id, looking up its native pointer on every access, or it
 * owns a native object directly. Properties forward to UnsafeNativeMethods, using the const
 * pointer for reads and the non-const pointer for writes. CreateNonConst turns a raw native
 * pointer into the matching subclass by type id. FindConstraint locates a constraint in a document
 * through its sketch plane object.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.DocObjects.Tables;
using Rhino.UI;

namespace ConstraintsUI.ConstraintsSDK
{
  /// <summary>
  /// Base class for all constraints
  /// </summary>
  class Constraint : Rhino.Runtime.CommonObject
  {
    #region types
    /// <summary>
    /// The id for the constraint type.
    /// </summary>
    public static readonly Guid AngleConstraintId = new Guid("CD4BBE35-8C28-4AC4-B560-9630CBCD3928");
    /// <summary>
    /// CreateNonConst compares each of these type ids with ConstraintTypeId to pick the wrapper
    /// class.
    /// </summary>
    public static readonly Guid LengthConstraintId = new Guid("C9F91DF8-B2C4-41C7-BA98-9BE1D6067259");
    public static readonly Guid AnchorConstraintId = new Guid("8AE0DDFE-9A52-486F-82DA-CCB02CCC2873");
    public static readonly Guid EqualLengthConstraintId = new Guid("47961ACC-2FC3-44C2-BA34-2F061968DAEB");
    public static readonly Guid EqualAngleConstraintId = new Guid("D94AA751-ECC5-4E73-B592-488CE6E58AEE");
    public static readonly Guid TangentArcConstraintId = new Guid("E0543DF1-53EF-41BF-9B8B-F9F5EAB1C163");
    public static readonly Guid CollinearConstraintId = new Guid("2BB7A223-0D62-48F9-B9BC-1ACC487E9E28");
    public static readonly Guid LengthRatioConstraintId = new Guid("9538963F-A0C1-4468-9D95-0979E9550A2E");
    public static readonly Guid ParallelConstraintId = new Guid("883160BD-7F9B-4C98-ADE5-8FE2A2ACD36E");
    public static readonly Guid PerpendicularConstraintId = new Guid("CF5F7865-9E77-4458-AC64-84ABA46B5B89");
    public static readonly Guid OnLineConstraintId = new Guid("F7C6E72A-0373-4145-B1EC-268FFEDCC5B6");
    public static readonly Guid VerticalConstraintId = new Guid("55F20AA0-00DB-4179-A083-04D1348E9B42");
    public static readonly Guid HorizontalConstraintId = new Guid("4434582B-96D6-4190-88BD-FAE53A938AF1");
    public static readonly Guid CoincidentConstraintId = new Guid("F84D4D10-4824-4C57-B337-1C21728096E5");
    public static readonly Guid PointOnCurveConstraintId = new Guid("362DB4E3-1C75-4331-9FF9-5BF492137B58");
    public static readonly Guid PointAlongCurveConstraintId = new Guid("B0F6B951-7973-43A0-9DA8-F2FC53283E8F");
    public static readonly Guid EqualRadiusConstraintId = new Guid("09E64ACA-CC29-4C8E-AD49-6170816F881C");
    public static readonly Guid RadiusConstraintId = new Guid("E4A5A9C6-6D68-4814-A3CA-5C350F68CF60");
    public static readonly Guid OffsetConstraintId = new Guid("B1748E06-2EC6-4AA8-8CFF-020C5E0A3459");
    public static readonly Guid AlignedLengthConstraintId = new Guid("4D7D87E0-6116-411C-87C5-595E937A178A");
    #endregion

    #region constructors
    /// <summary>
    /// Id of this constraint inside its parent Constraints set; it is set only by the set-bound
    /// constructor and read only by the pointer lookup.
    /// </summary>
    Guid m_id = Guid.Empty;
    internal Constraint(Constraints constraints, Guid id)
    {
      // Registers the set as parent without storing a native pointer; the pointer is resolved
      // later through the parent and m_id.
      ConstructConstObject(constraints, -1);
      m_id = id;
    }

    internal Constraint(IntPtr ptr)
    {
      // This wrapper owns the native object, and memory pressure is reported so the garbage
      // collector accounts for its native size.
      ConstructNonConstObject(ptr);
      ApplyMemoryPressure();
    }
    #endregion

    public Guid Id
    {
      get { return UnsafeNativeMethods.ConstraintId(ConstPointer()); }
    }

    public string Name
    {
      // The native name is written into a StringWrapper and copied out as a managed string.
      get
      {
        var rc = new StringWrapper();
        UnsafeNativeMethods.ConstraintName(ConstPointer(), rc.NonConstPointer);
        return rc.ToString();
      }
      set
      {
        // The value is marshalled through a StringWrapper whose pointer the native setter reads.
        var sw = new StringWrapper(value);
        UnsafeNativeMethods.ConstraintSetName(NonConstPointer(), sw.NonConstPointer);
      }
    }


    /// <summary>
    /// Copies the native list of associated objects into a new managed array on every read.
    /// </summary>
    public ConstraintObjectIdentifier[] AssociatedIdentifiers
    {
      get
      {
        var arr = new SimpleConstraintObjectIdentifierArray();
        UnsafeNativeMethods.ConstraintGetAssociatedObjects(ConstPointer(), arr.CppPtr);
        return arr.ToArray();
      }
    }

    public bool SupportsWidget
    {
      get { return UnsafeNativeMethods.ConstraintSupportsWidget(ConstPointer()); }
    }

    public bool WidgetIsShown
    {
      get { return UnsafeNativeMethods.ConstraintWidgetIsShown(ConstPointer()); }
    }

    public bool ShowWidget(bool show)
    {
      return UnsafeNativeMethods.ConstraintShowWidget(ConstPointer(), show);
    }

    public Guid TypeId
    {
      get { return UnsafeNativeMethods.ConstraintTypeId(ConstPointer()); }
    }

    public string TypeName
    {
      get
      {
        // The wrapper is disposed only after the string has been copied out.
        using (var sw = new StringWrapper())
        {
          UnsafeNativeMethods.ConstraintTypeName(ConstPointer(), sw.NonConstPointer);
          return sw.ToString();
        }
      }
    }

    /// <summary>
    /// Runtime serial number of the document the native constraint is associated with; the panels
    /// pass it to Utils.GetIdentifierName.
    /// </summary>
    public uint DocSerialNumber => UnsafeNativeMethods.ConstraintDocAssociation(ConstPointer());

    /// <summary>
    /// Returns null when the native side produces no image for the requested size; otherwise the
    /// native bitmap is converted to a managed Bitmap.
    /// </summary>
    public Bitmap GetIcon(Size size, bool forView)
    {
      var dibPtr = UnsafeNativeMethods.ConstraintGetIcon(ConstPointer(), size.Width, size.Height, forView);
      if (dibPtr != IntPtr.Zero)
        return RhinoDib.ToBitmap(dibPtr, true);
      return null;
    }

    internal override IntPtr _InternalGetConstPointer()
    {
      // Resolves the pointer afresh on each call from the parent set and m_id; without a
      // Constraints parent it returns IntPtr.Zero.
      var constraints = m__parent as Constraints;
      if (constraints != null)
        return UnsafeNativeMethods.ConstraintsConstraintFromId(constraints.ConstPointer(), m_id);
      return IntPtr.Zero;
    }

    internal override IntPtr _InternalDuplicate(out bool applymempressure)
    {
      // The duplicate is made before m__parent is cleared, because ConstPointer still resolves
      // through the parent. After clearing, this wrapper is detached and its Constraints property
      // returns null.
      applymempressure = true;
      var rc = UnsafeNativeMethods.ConstraintDuplicate(ConstPointer());
      m__parent = null;
      return rc;
    }

    public Constraints Constraints => m__parent as Constraints;

    public Guid ConstraintsSetId => UnsafeNativeMethods.ConstraintSetId(ConstPointer());

    public bool CanCreateConstraintFromObjRefs(RhinoDoc doc, IEnumerable<ConstraintObjectIdentifier> identifiers)
    {
      // The identifiers are copied into a temporary native array that is disposed once the native
      // check returns; the document is passed by runtime serial number.
      using (var arr = new SimpleConstraintObjectIdentifierArray(identifiers)) {
        return UnsafeNativeMethods.ConstraintCanCreateConstraintFromObjRefs(NonConstPointer(), doc.RuntimeSerialNumber, arr.CppPtr);
      }
    }

    public bool IsDimension => UnsafeNativeMethods.ConstraintIsDimension(ConstPointer());

    public double DimensionValue {
      get => UnsafeNativeMethods.ConstraintGetDimensionValue(ConstPointer()); 
      set => UnsafeNativeMethods.ConstraintSetDimensionValue(NonConstPointer(), value); 
    }

    public string DimensionSuffix
    {
      get
      {
        using (var sw = new StringWrapper())
        {
          UnsafeNativeMethods.ConstraintGetDimensionSuffix(ConstPointer(), sw.NonConstPointer);
          return sw.ToString();
        }
      }
    }

    public double DimensionMinumum => UnsafeNativeMethods.ConstraintDimensionMinimum(ConstPointer());

    public double DimensionMaximum => UnsafeNativeMethods.ConstraintDimensionMaximum(ConstPointer());

    public void DrawPreview(RhinoDoc doc, DisplayPipeline pipe)
    {
      // Draws nothing when either argument is null.
      if (doc == null || pipe == null)
        return; 

      UnsafeNativeMethods.ConstraintDrawPreview(ConstPointer(), doc.RuntimeSerialNumber, pipe.NonConstPointer());
    }

    internal static Constraint CreateNonConst(IntPtr ptr)
    {
      // A null native pointer gives null instead of an empty wrapper.
      if (ptr == IntPtr.Zero)
        return null;

      // Each type id declared above has a case; an unrecognised id falls through to a plain
      // Constraint wrapper, which still exposes the base properties.
      var constraintId = UnsafeNativeMethods.ConstraintTypeId(ptr);
      if (constraintId == LengthConstraintId)
        return new LengthConstraint(ptr);
      if (constraintId == AngleConstraintId)
        return new AngleConstraint(ptr);
      if (constraintId == AnchorConstraintId)
        return new AnchorConstraint(ptr);
      if (constraintId == EqualLengthConstraintId)
        return new EqualLengthConstraint(ptr);
      if (constraintId == EqualAngleConstraintId)
        return new EqualAngleConstraint(ptr);
      if (constraintId == TangentArcConstraintId)
        return new TangentArcConstraint(ptr);
      if (constraintId == CollinearConstraintId)
        return new CollinearConstraint(ptr);
      if (constraintId == LengthRatioConstraintId)
        return new LengthRatioConstraint(ptr);
      if (constraintId == ParallelConstraintId)
        return new ParallelConstraint(ptr);
      if (constraintId == PerpendicularConstraintId)
        return new PerpendicularConstraint(ptr);
      if (constraintId == OnLineConstraintId)
        return new OnLineConstraint(ptr);
      if (constraintId == VerticalConstraintId)
        return new VerticalConstraint(ptr);
      if (constraintId == HorizontalConstraintId)
        return new HorizontalConstraint(ptr);
      if (constraintId == CoincidentConstraintId)
        return new CoincidentConstraint(ptr);
      if (constraintId == PointOnCurveConstraintId)
        return new PointOnCurveConstraint(ptr);
      if (constraintId == PointAlongCurveConstraintId)
        return new PointAlongCurveConstraint(ptr);
      if (constraintId == EqualRadiusConstraintId)
        return new EqualRadiusConstraint(ptr);
      if (constraintId == RadiusConstraintId)
        return new RadiusConstraint(ptr);
      if (constraintId == OffsetConstraintId)
        return new OffsetConstraint(ptr);
      if (constraintId == AlignedLengthConstraintId)
        return new AlignedLengthConstraint(ptr);
      return new Constraint(ptr);
    }

    public Constraint DuplicateConstraint()
    {
      // The copy is a standalone native object owned by the returned wrapper and typed through
      // CreateNonConst; the result is null when duplication fails.
      var pConstraint = UnsafeNativeMethods.ConstraintDuplicate(ConstPointer());
      if (pConstraint == IntPtr.Zero)
        return null;
      return CreateNonConst(pConstraint);
    }

    public static Constraint FindConstraint(RhinoDoc doc, Guid constraintId)
    {
      // The sketch plane object holding the constraint is found first and then asked for the
      // constraint by id; the result is null if no such object exists.
      var sketchPlaneObject = SketchPlaneObject.FindSketchPlaneObjectForConstraint(doc, constraintId);
      if (sketchPlaneObject != null)
      {
        return sketchPlaneObject.SketchConstraints.FromId(constraintId);
      }
      return null;
    }

    /// <summary>
    /// Subclasses with an editor return their panel here; the base returns null, meaning no panel.
    /// </summary>
    public virtual ConstraintPanel UserInterfacePanel()
    {
      return null;
    }
  }
}

using System;
using Rhino.Geometry;

namespace ConstraintsUI.ConstraintsSDK
{
  /// <summary>
  /// Represents an identifier of a single object or a sub-object. For example
  /// this can be an identifier to an object or to a curve or a surface or a mesh.
  /// In the case of a mesh, the identifier can contain an index to reference a sub-object of the mesh - e. g. a face or an edge. 
  /// If the identifier contains the index type ComponentIndexType.InvalidType, 
  /// the identifier does not contain any subobject information.
  /// </summary>
  public struct ConstraintObjectIdentifier
  {
    /// <summary>
    /// Holds an empty object id and an unset component index, so both IsSet and IsSubObject are
    /// false.
    /// </summary>
    public static readonly ConstraintObjectIdentifier Unset = new ConstraintObjectIdentifier(Guid.Empty, ComponentIndex.Unset);

    public Guid ObjectId;
    public ComponentIndex ComponentIndex;

    public ConstraintObjectIdentifier(Guid objectId, ComponentIndex componentIndex)
    {
      ObjectId = objectId;
      ComponentIndex = componentIndex;
    }

    /// <summary>
    /// Tests if this identifier refers to a sub object. For example a curve's start or end point, or a surface's edge.
    /// </summary>
    public bool IsSubObject
    {
      // Depends only on the component index. The object id can still be empty.
      get { return !ComponentIndex.IsUnset(); }
    }

    /// <summary>
    /// Tests if this identifier has been set. The ObjectId of a constraint identifier is only set if it refers to an actual object
    /// in the document.
    /// </summary>
    public bool IsSet
    {
      get { return ObjectId != Guid.Empty; }
    }

    /// <summary>
    /// Two identifiers are equal when the object id, the component index and the index type all
    /// match. Two Unset values compare equal.
    /// </summary>
    public static bool operator ==(ConstraintObjectIdentifier first, ConstraintObjectIdentifier second)
    {
      return first.ObjectId == second.ObjectId &&
             first.ComponentIndex.Index == second.ComponentIndex.Index &&
             first.ComponentIndex.ComponentIndexType == second.ComponentIndex.ComponentIndexType;
    }

    public static bool operator !=(ConstraintObjectIdentifier first, ConstraintObjectIdentifier second)
    {
      return !(first == second);
    }

    /// <summary>
    /// Any object that is not a ConstraintObjectIdentifier, including null, is unequal.
    /// </summary>
    public override bool Equals(Object obj)
    {
      if (obj is ConstraintObjectIdentifier)
      {
        ConstraintObjectIdentifier constraintObjectIdentifier = (ConstraintObjectIdentifier)obj;
        return this == constraintObjectIdentifier;
      }
      return false;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}

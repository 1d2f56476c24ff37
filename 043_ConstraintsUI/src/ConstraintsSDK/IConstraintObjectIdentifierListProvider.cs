/*
 * Contract for types exposing an identifier list plus its const and non-const native pointers.
 */
using System;

namespace ConstraintsUI.ConstraintsSDK
{
  public interface IConstraintObjectIdentifierListProvider
  {
    IntPtr ListConstPtr();
    IntPtr ListNonConstPtr();
    ConstraintObjectIdentifierList IdentifierList { get; }
  }
}

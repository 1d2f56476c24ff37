/*
 * Flags that describe the shape of a type, the ways a value can be duplicated, and how well a pair
 * matches.
 */
using System;

namespace Grasshopper2.Types
{
  [Flags]
  public enum TypeFlavour
  {
    Unset          = 0,
    /// <summary>
    /// The bits used are 0, 1, 3, 4, 5 and 8, leaving 2, 6 and 7 free. Flags can be combined, so
    /// Class | Sealed = 24.
    /// </summary>
    Struct         = 1 << 0,
    NullableStruct = 1 << 1,
    Class          = 1 << 3,
    Sealed         = 1 << 4,
    Abstract       = 1 << 5,
    Interface      = 1 << 8,
  }

  [Flags]
  public enum DuplicationMethods
  {
    Struct                     = 1 << 0,
    Nullable                   = 1 << 1,
    IAssistant                 = 1 << 2,
    IAssistantReimplementation = 1 << 3,
    IClonable                  = 1 << 4,
    ISerializable              = 1 << 5,
    IStorable                  = 1 << 6,

    /// <summary>
    /// All = 127.
    /// </summary>
    All  = Struct | Nullable | IAssistant | IAssistantReimplementation | IClonable | ISerializable | IStorable,
    /// <summary>
    /// Safe = 1 + 2 + 16 + 32 + 64 = 115, which is All without IAssistant (4) and
    /// IAssistantReimplementation (8).
    /// </summary>
    Safe = Struct | Nullable | IClonable | ISerializable | IStorable,
  }

  public enum PairMatch
  {
    /// <summary>
    /// None is zero, so an unset PairMatch reads as None.
    /// </summary>
    None,
    Direct,
    Implied,
  }
}

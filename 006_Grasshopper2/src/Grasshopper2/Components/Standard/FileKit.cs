/*
 * Three file slot names, plus a Flags set of file details whose members are distinct bits, so they
 * can be combined with |.
 */
using System;

namespace Grasshopper2.Components.Standard;

public enum FileSlot { A, B, C }

[Flags]
public enum FileDetails
{
  Unset = 1,
  Missing = 2,
  Name = 4,
  Folder = 8,
  Size = 1024,
  Created = 65536,
  CreatedUtc = 131072,
  Modified = 262144,
  ModifiedUtc = 524288,
  /// <summary>
  /// Common equals 1 + 4 + 1024 + 65536 + 262144 = 329709. CommonUtc swaps in the Utc bits for
  /// created and modified.
  /// </summary>
  Common = Unset | Name | Size | Created | Modified,
  CommonUtc = Unset | Name | Size | CreatedUtc | ModifiedUtc
}

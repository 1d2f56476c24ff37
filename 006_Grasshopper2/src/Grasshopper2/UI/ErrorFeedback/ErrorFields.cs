/*
 * Flags choosing which error fields show; Common is 28, and All, 63, sets all six bits.
 */
using System;

namespace Grasshopper2.UI.ErrorFeedback;

///<summary>Fields shown for an error.</summary>
[Flags]
public enum ErrorFields {
  None = 0,
  Origin = 1,
  Location = 2,
  Message = 4,
  Explanation = 8,
  Suggestions = 16,
  Identifier = 32,
  Common = Message | Explanation | Suggestions,
  All = 63,
}

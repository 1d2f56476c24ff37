/*
 * Exception whose message is paired with a separate Details string.
 */
using System;

namespace Grasshopper2.Components
{
  class VerificationException : Exception
  {
    public VerificationException(string text, string details)
      : base(text)
    {
      Details = details;
    }
    public string Details { get; }
  }
}

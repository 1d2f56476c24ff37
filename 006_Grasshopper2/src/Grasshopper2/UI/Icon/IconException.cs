/*
 * Exception thrown by AbstractIcon.FromCode when compiled code yields no icon.
 */
using System;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconException : Exception
  {
    public IconException(string message)
    : base(message) { }
  }
}

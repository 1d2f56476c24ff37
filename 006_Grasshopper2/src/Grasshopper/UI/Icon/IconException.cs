using System;


namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Represents an icon exception. This exception should be thrown by <see cref="AbstractIcon"/> implementation
  /// when anything obstructs the nominal creation of an icon. That might be an invalid set of options or features.
  /// The exception message will have to be reported to the user, so make it understandable for both programmers and end-users.
  /// </summary>
  public sealed class IconException : Exception
  {
    /// <summary>
    /// The message is shown to users, so it should read clearly to non-programmers.
    /// </summary>
    public IconException(string message) : base(message)
    { }
  }
}

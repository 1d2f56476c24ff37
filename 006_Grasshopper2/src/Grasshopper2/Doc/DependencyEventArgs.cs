using System;
using Grasshopper2.Doc;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Represents cancellable data passed to edge provider properties. This is used
  /// for property dependencies on file paths.
  /// </summary>
  internal sealed class DependencyEventArgs : EventArgs
  {
    /// <summary>
    /// Provider and recipient are stored as given, without null checks. Cancel starts as false and
    /// can only be set inside this assembly.
    /// </summary>
    public DependencyEventArgs(string provider, string recipient)
    {
      Provider = provider;
      Recipient = recipient;
      Cancel = false;
    }

    /// <summary>
    /// Gets the id of the object being informed.
    /// </summary>
    public string Recipient { get; }

    /// <summary>
    /// Gets the id of the object making the announcement.
    /// </summary>
    public string Provider { get; }

    /// <summary>
    /// Gets or sets a value determining whether to cancel
    /// the creation of an obvious edge.
    /// </summary>
    public bool Cancel { get; internal set; }
  }
}

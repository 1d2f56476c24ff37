using System;
using Grasshopper.Data;
using Grasshopper.Extensions;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Sent when one file provides data to another; handlers can set Cancel from inside the assembly.
  /// </summary>
  internal sealed class DependencyEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DependencyEventArgs"/> class.
    /// </summary>
    /// <param name="provider">Name of the provider file.</param>
    /// <param name="recipient">Name of the recipient file.</param>
    public DependencyEventArgs(string provider, string recipient)
    {
      Provider = provider;
      Recipient = recipient;
      // Starts false; only code in this assembly can change it.
      Cancel = false;
    }

    /// <summary>
    /// Name of the file in which the recipient lives.
    /// </summary>
    public string Recipient { get; }

    /// <summary>
    /// Name of the file in which the provider lives.
    /// </summary>
    public string Provider { get; }

    /// <summary>
    /// Gets a value indicating whether the model expects cancellation.
    /// </summary>
    public bool Cancel { get; internal set; }
  }
}
